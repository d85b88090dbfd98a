/*
 * Tests of the view model behind the dialog's tree and file list: parsing and unit formatting of
 * the file size, culture-dependent date text, names taken from FolderNameID, and change
 * notification. Tests whose output depends on formatting set the thread culture first through
 * UseCulture.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using ThirdPartyUI.ViewModels;
using Xunit;
using static ThirdPartyUI.ViewModels.ThirdPartyFolderViewModel;

namespace ThirdPartyUI.Tests
{
    /// <summary>
    /// Tests of the view model that the dialog's tree and file list bind to.
    /// </summary>
    public class ThirdPartyFolderViewModelTests
    {
        #region Helpers

        /// <summary>
        /// Name and id are fixed, so each test varies only the size and the last-modified date.
        /// </summary>
        private static ThirdPartyFolderViewModel File(string fileSize, string lastModifiedDate = null)
        {
            return new ThirdPartyFolderViewModel("report.pdf", "file-id", FileType.File, fileSize, lastModifiedDate);
        }

        private static void UseCulture(string name)
        {
            // Changes the culture of the calling thread only and never restores it, so every test
            // that checks formatted text sets its own culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
        }

        #endregion

        #region File size and date

        /// <summary>
        /// Worked cases: 512 / 1024 = 0.5 KB, 1572864 / 1048576 = 1.5 MB and 3221225472 /
        /// 1073741824 = 3 GB. 2199023255552 stays at 2048 GB, so GB is the largest unit expected.
        /// Null and "0" both read as 0 and format as empty text.
        /// </summary>
        [Theory]
        [InlineData(null, 0.0, "")]
        [InlineData("0", 0.0, "")]
        [InlineData("512", 512.0, "0.5 KB")]
        [InlineData("1572864", 1572864.0, "1.5 MB")]
        [InlineData("3221225472", 3221225472.0, "3 GB")]
        [InlineData("2199023255552", 2199023255552.0, "2048 GB")]
        public void FileSizeIsReadAsANumberAndFormattedInItsUnit(string fileSize, double asDouble, string formatted)
        {
            UseCulture("en-US");
            ThirdPartyFolderViewModel file = File(fileSize);

            Assert.Equal(asDouble, file.FileSizeAsDouble);
            Assert.Equal(formatted, file.FormattedFileSize);
        }

        /// <summary>
        /// de-DE writes day.month.year with a 24-hour clock. Text that does not parse as a date
        /// gives empty output rather than an exception.
        /// </summary>
        [Theory]
        [InlineData("de-DE", "2024-03-05T14:30:00", "05.03.2024 14:30:00")]
        [InlineData("en-US", "yesterday", "")]
        public void LastModifiedDateIsShownInTheCurrentCulture(string culture, string lastModifiedDate, string formatted)
        {
            UseCulture(culture);

            Assert.Equal(formatted, File("1", lastModifiedDate).FormattedLastModifiedDate);
        }

        #endregion

        #region Magic folder names

        [Theory]
        [InlineData(FolderNameID.MYDRIVE, "My Drive")]
        [InlineData(FolderNameID.SHAREDWITHME, "Shared with me")]
        [InlineData(FolderNameID.STARRED, "Starred")]
        public void FolderNameIdGivesTheFolderItsName(FolderNameID nameId, string name)
        {
            ThirdPartyFolderViewModel folder = new ThirdPartyFolderViewModel(nameId, "root", FileType.Folder, null, null);

            Assert.Equal(name, folder.Name);
        }

        #endregion

        #region Change notification

        [Fact]
        public void ItemsIsRaisedForChildrenOfTheCurrentCollectionOnly()
        {
            ThirdPartyFolderViewModel folder = new ThirdPartyFolderViewModel("Folder", "folder-id", FileType.Folder, null, null);
            List<string> raised = new List<string>();
            folder.PropertyChanged += (sender, args) => raised.Add(args.PropertyName);
            // Keeps the first collection so that changes made to it after it is replaced can still
            // be checked.
            ObservableCollection<ThirdPartyFolderViewModel> oldItems = folder.Items;

            oldItems.Add(File("1"));
            oldItems[0] = File("2");
            oldItems.RemoveAt(0);
            // Adding, replacing and removing a child each raise "Items" once.
            Assert.Equal(new[] { "Items", "Items", "Items" }, raised);

            ObservableCollection<ThirdPartyFolderViewModel> newItems = new ObservableCollection<ThirdPartyFolderViewModel>();
            folder.Items = newItems;
            folder.Items = newItems;
            oldItems.Add(File("3"));
            // The two assignments and the add to the detached collection together raise only one
            // notice.
            Assert.Equal(4, raised.Count);

            newItems.Add(File("4"));
            // Changes to the collection now assigned are forwarded as "Items".
            Assert.Equal(5, raised.Count);
        }

        [Fact]
        public void IsSharedIsRaisedOnlyOnARealChange()
        {
            ThirdPartyFolderViewModel folder = new ThirdPartyFolderViewModel("Folder", "folder-id", FileType.Folder, null, null);
            List<string> raised = new List<string>();
            folder.PropertyChanged += (sender, args) => raised.Add(args.PropertyName);

            // The first assignment leaves the value unchanged, so only the real change to true is
            // reported and the repeated true raises nothing.
            folder.IsShared = false;
            folder.IsShared = true;
            folder.IsShared = true;

            Assert.Equal(new[] { "IsShared" }, raised);
        }

        [Fact]
        public void FolderSelectedAndFolderExpandedAreRaisedWithTheFolderAsSender()
        {
            ThirdPartyFolderViewModel folder = new ThirdPartyFolderViewModel("Folder", "folder-id", FileType.Folder, null, null);
            List<object> senders = new List<object>();
            folder.FolderSelected += (sender, args) => senders.Add(sender);
            folder.FolderExpanded += (sender, args) => senders.Add(sender);

            // Both events fire in call order, and each passes the folder itself as the sender.
            folder.OnFolderSelected();
            folder.OnFolderExpanded();

            Assert.Equal(new object[] { folder, folder }, senders);
        }

        #endregion
    }
}

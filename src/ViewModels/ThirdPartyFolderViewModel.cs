using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ThirdPartyUI.ViewModels
{
    /// <summary>
    /// Folder instance that is associated with a file storage solution
    /// </summary>
    public class ThirdPartyFolderViewModel : INotifyPropertyChanged
    {
        #region Local Member Field Initializations

        /// <summary>
        /// Allow clients to subscribe for property changed events.
        /// Clients who do subscribe will be responsible for unwiring afterwords. Null is possible.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // Let folders subscribe for the folder selection event separately than the property changed
        public event EventHandler FolderSelected;

        // Expanded the particular folder
        public event EventHandler FolderExpanded;

        /// <summary>
        /// Whenever this is not null, OnItemsCollectionChanged is subscribed to it.
        /// </summary>
        private ObservableCollection<ThirdPartyFolderViewModel> _items;

        private bool _isShared = false;

        #endregion

        #region Public Member Fields

        public string Id { get; set; }

        // Folder name
        public string Name { get; set; }

        // Type (file vs. folder)
        public FileType Type { get; set; }

        // Stores what the file type is (based on the file extension)
        public string Extension { get; set; }

        // Download link for the file
        public string DownloadUrl { get; set; }

        // Reference to the parent (i.e. a folder contains other folders)
        public ThirdPartyFolderViewModel Parent { get; set; }

        // Flag to signal if this was constructed as a placeholder while we fetch children content
        public bool IsLoadingPlaceholder { get; set; } = false;

        /// <summary>
        /// Determines if this file instance is a folder type. This is used to determine whether the tree structure can make the item expandable
        /// or not
        /// </summary>
        public bool IsFolderType
        {
            get
            {
                // Only Folder items count as expandable in the tree.
                return (Type == FileType.Folder);
            }
        }

        /// <summary>
        /// Represents the file size associated with the file. Folders will NOT have this set.
        /// UI gets what is returned by the service in Bytes. Devs will handle printing the representation,
        /// whether Bytes, Kilobytes, or Megabytes.
        /// </summary>
        public string FileSize { get; set; }

        /// <summary>
        /// Convenience class to treat the raw file size as a double type rather than a string. NOT to be confused with the formatted variant
        /// </summary>
        public double FileSizeAsDouble
        {
            get
            {
                double answer;
                // A null or non-numeric size reads as zero.
                if (!Double.TryParse(FileSize, out answer))
                    return 0.0;

                return answer;
            }
        }

        /// <summary>
        /// Bytes formatted to Kilobyte representation. The service responds with Bytes as the return value and docs do not
        /// have a formatted value to send back.
        ///
        /// We have to do this in the view model and not delegate to the UI xaml to do this (since we could be in an MVP pattern view).
        /// MVC view layers could use an `IConvert` interface instance to convert this rawly to a literal string format.
        /// </summary>
        public string FormattedFileSize
        {
            get
            {
                double bytes = FileSizeAsDouble;
                // A size of zero, a missing size or a size that doesn't parse all give an empty
                // string, so folders show no size.
                if (bytes.Equals(0.0))
                    return String.Empty;

                // convert to Kb
                double kilobytes = bytes / 1024;

                // less than one megabyte
                if ((kilobytes / 1024.0) < 1.0)
                    return String.Format(Properties.Resources.FILESIZE_KB_FORMAT, kilobytes);

                // ok, convert to Mb
                double megabytes = kilobytes / 1024.0;

                // less than one gigabyte
                if ((megabytes / 1024.0) < 1.0)
                    return String.Format(Properties.Resources.FILESIZE_MB_FORMAT, megabytes, "MB");

                // ok, convert to Gb
                double gigabytes = megabytes / 1024.0;

                // Sizes of 1024 GB and above also stay in GB, so 2 TB shows as 2048 GB.
                if ((gigabytes / 1024.0) < 1.0)
                    return String.Format(Properties.Resources.FILESIZE_GB_FORMAT, gigabytes, "GB");

                return String.Format(Properties.Resources.FILESIZE_GB_FORMAT, gigabytes, "GB");
            }
        }

        // Last modified DateTime object. Only (presumably) top-level folders will have this set
        public string LastModifiedDate { get; set; }

        /// <summary>
        /// Convenience method to represent a literal formatted DateTime string instead of ISO 8601. Needed for display purposes.
        /// </summary>
        public string FormattedLastModifiedDate
        {
            get
            {
                DateTime answer;
                // Parsing and ToString both use the current culture, so the shown text follows the
                // user's date settings. A null or unparseable value gives an empty string.
                if (!DateTime.TryParse(LastModifiedDate, out answer))
                    return String.Empty;

                return answer.ToString();
            }
       }

        // FOLDER MEMBERS

        /// <summary>
        /// This observable collection manages folders and/or files within this folder.
        /// For VMs that represent a file, this property should return a null instance.
        /// To refresh this collection, callers should clear this collection and re-call `DownloadContent` with its ID.
        /// </summary>
        public ObservableCollection<ThirdPartyFolderViewModel> Items
        {
            get
            {
                return _items;
            }
            set
            {
                // unwire it
                if (_items != null) {
                    // Unwire the old collection before it is replaced, or its later changes would
                    // keep raising Items on this folder.
                    _items.CollectionChanged -= OnItemsCollectionChanged;
                }

                // This raises Items only when the new collection is a different instance from the
                // current one.
                UpdateProperty("Items", ref _items, value);

                // wire this up now
                if (_items != null) {
                    // Wire the new collection so adding or removing children raises Items for the
                    // tree binding.
                    _items.CollectionChanged += OnItemsCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Flag to determine if this folder/file is shared
        /// </summary>
        public bool IsShared
        {
            get
            {
                return _isShared;
            }
            set
            {
                UpdateProperty("IsShared", ref _isShared, value);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Convenience static mapping to 'Name' if 'Name' is in string format (like Google Drive folder "Name"). RootIC
        /// </summary>
        /// <param name="nameId"></param>
        /// <returns></returns>
        private static string ConvertFolderNameIdToString(FolderNameID nameId)
        {
            switch (nameId)
            {
                case FolderNameID.MYDRIVE:
                    return Properties.Resources.FOLDER_NAME_MYDRIVE;
                case FolderNameID.SHAREDWITHME:
                    return Properties.Resources.FOLDER_NAME_SHAREDWITHME;
                case FolderNameID.STARRED:
                    return Properties.Resources.FOLDER_NAME_STARRED;
                default:
                    // Unlisted IDs get this fixed text, which is not read from the resources.
                    return "Unknown Folder ID";
            }
        }

        /// <summary>
        /// For supporting magic folders, such as Google Drive has. Root ICs.
        /// </summary>
        /// <param name="nameid"></param>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <param name="fileSize"></param>
        /// <param name="lastModifiedDate"></param>
        /// <param name="url"></param>
        /// <param name="extension"></param>
        /// <param name="isShared"></param>
        public ThirdPartyFolderViewModel(FolderNameID nameid,
                            string id,
                            FileType type,
                            string fileSize,
                            string lastModifiedDate,
                            string url = null,
                            string extension = null,
                            bool isShared = false) :
                            this(ConvertFolderNameIdToString(nameid),
                                    id,
                                    type,
                                    fileSize,
                                    lastModifiedDate,
                                    url,
                                    extension,
                                    isShared) {}

        public ThirdPartyFolderViewModel(string name,
                                    string id,
                                    FileType type,
                                    string fileSize,
                                    string lastModifiedDate,
                                    string url = null,
                                    string extension = null,
                                    bool isShared = false)
        {
            Name = name;
            Id = id;
            Type = type;
            FileSize = fileSize;
            LastModifiedDate = lastModifiedDate;
            DownloadUrl = url;
            Extension = extension;

            // initialize a new observable collection
            Items = new ObservableCollection<ThirdPartyFolderViewModel>();

            // The default of false matches the field, so no event is raised for unshared items.
            IsShared = isShared; // incase this item is a folder and is shared publicly via a URL
        }

        #endregion

        #region Public Functions

        public void OnFolderExpanded()
        {
            // The sender is this folder, and nothing happens when no one has subscribed.
            FolderExpanded?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Callers who wire up this folder can subscribe for this event to know when this folder has been selected in the UI tree view.
        /// This event is separate from the PropertyChanged event.
        /// </summary>
        public void OnFolderSelected()
        {
            // The sender is this folder, and nothing happens when no one has subscribed.
            FolderSelected?.Invoke(this, new EventArgs());
        }

        #endregion

        #region Private/Internal

        // Any changes to the item collection should notify clients that our collection has changed
        private void OnItemsCollectionChanged(
            object sender, EventArgs args)
        {
            // Every add, remove or reset of a child raises Items, so bindings re-read the whole
            // collection.
            OnPropertyChanged("Items");
        }

        private void UpdateProperty<T>(string name, ref T property, T value)
        {
            // Object.Equals handles nulls on either side, and setting an equal value raises no
            // event.
            if (!Object.Equals(property, value))
            {
                property = value;
                OnPropertyChanged(name);
            }
        }

        private void OnPropertyChanged(string name)
        {
            // Nothing is raised while no one is subscribed, which is the case during construction.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Nested Types

        public enum FileType
        {
            File,
            Folder
        }

        /// <summary>
        /// Represents a folder via its String name rather than an ID for magic folders
        /// </summary>
        public enum FolderNameID
        {
            /// <summary>
            /// Each value maps to a localized name in ConvertFolderNameIdToString.
            /// </summary>
            MYDRIVE,
            SHAREDWITHME,
            STARRED
        }

        #endregion

    } // ThirdPartyFolderViewModel
} // ThirdPartyUI.ViewModels

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ThirdPartyUI.Interfaces;
using ThirdPartyUI.ViewModels;

namespace ThirdPartyUI.Example
{
    /// <summary>
    /// Stands in for a provider's API: builds the drive hierarchy from a local folder, with the
    /// folder itself as the "My Drive" root and every Id a full path.
    /// </summary>
    public class LocalFolderImportManager : IImportManager
    {
        #region Local Member Field Initializations

        private readonly string _rootPath;

        #endregion

        #region Constructors

        public LocalFolderImportManager(string rootPath)
        {
            _rootPath = Path.GetFullPath(rootPath);
        }

        #endregion

        #region Public Functions

        public List<ThirdPartyFolderViewModel> GetFullDriveHierarchy()
        {
            ThirdPartyFolderViewModel root = new ThirdPartyFolderViewModel(ThirdPartyFolderViewModel.FolderNameID.MYDRIVE,
                                                                           _rootPath,
                                                                           ThirdPartyFolderViewModel.FileType.Folder,
                                                                           null,
                                                                           null);
            AddChildren(root, new DirectoryInfo(_rootPath));

            return new List<ThirdPartyFolderViewModel> { root };
        }

        #endregion

        #region Private/Internal

        /// <summary>
        /// Adds the subfolders (each filled the same way) and then the files of the directory.
        /// </summary>
        private static void AddChildren(ThirdPartyFolderViewModel folder, DirectoryInfo directory)
        {
            foreach (DirectoryInfo subdirectory in directory.GetDirectories())
            {
                ThirdPartyFolderViewModel child = new ThirdPartyFolderViewModel(subdirectory.Name,
                                                                                subdirectory.FullName,
                                                                                ThirdPartyFolderViewModel.FileType.Folder,
                                                                                null,
                                                                                null);
                try
                {
                    AddChildren(child, subdirectory);
                }
                catch (UnauthorizedAccessException)
                {
                    // A folder that may not be listed, such as Documents\My Music on Windows, shows empty.
                }
                folder.Items.Add(child);
            }

            foreach (FileInfo file in directory.GetFiles())
            {
                folder.Items.Add(new ThirdPartyFolderViewModel(file.Name,
                                                               file.FullName,
                                                               ThirdPartyFolderViewModel.FileType.File,
                                                               file.Length.ToString(CultureInfo.InvariantCulture),
                                                               file.LastWriteTimeUtc.ToString("o", CultureInfo.InvariantCulture),
                                                               extension: file.Extension));
            }
        }

        #endregion
    } // LocalFolderImportManager
} // ThirdPartyUI.Example

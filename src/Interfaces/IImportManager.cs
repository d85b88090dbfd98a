using System.Collections.Generic;
using ThirdPartyUI.ViewModels;

namespace ThirdPartyUI.Interfaces
{
    /// <summary>
    /// C# UI event API handler for a specific third party solution
    /// Allows subclasses (such as Google Drive or Azure StorageBlob) to define methods that make calls to that solutions
    /// RESTful or SOAP API 
    /// </summary>
    public interface IImportManager
    {
        /// <summary>
        /// Retrieve a FULL hierarchy of folders and/or files from the service. Resulting hierarchy will be a tree/graph
        /// strucuture, not a flattened tree.
        /// 
        /// Useful for being able to re-load all folders and children (that have already been retrieved and are not "new".
        /// </summary>
        List<ThirdPartyFolderViewModel> GetFullDriveHierarchy();
    } // IImportManager
} // ThirdPartyUI.Interfaces

/*
 * A WPF modal dialog lets the user pick files to import from, or a folder to export to, a Google
 * Drive or Dropbox account. The constructor fetches the whole folder hierarchy from the import
 * manager on a background thread. The tree view is then filled on the UI thread, each folder is
 * linked to its parent, and a default folder is selected when an id is given. Selecting a tree
 * folder lists its children and watches them for changes. Tree and list selection rebuild
 * SelectedItems and enable the Select button only for valid picks. The caller reads Result and
 * SelectedItems once the window has closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ThirdPartyUI.Interfaces;
using ThirdPartyUI.ViewModels;
using System.Threading;
using System.Globalization;
using System.IO;

namespace ThirdPartyUI
{
    public partial class ThirdPartyFileDialog : Window
    {
        /// <summary>
        /// The constructor sets Cancel as the default. Select comes from the Select button or from
        /// double-clicking a file in import mode, and Logout comes from the log-out button.
        /// </summary>
        public enum FileDialogResult
        {
            Select,
            Logout,
            Cancel
        }

        /// <summary>
        /// Import picks files and Export picks a folder, as IsValidSelection enforces.
        /// </summary>
        public enum DialogMode // Applies to Google Drive & Dropbox.
        {
            Import,
            Export
        }

        public enum ThirdPartyApi
        {
            GoogleDrive,
            Dropbox
        }

        /// <summary>
        /// Static, so it is shared by every instance. Each constructor overwrites it, and
        /// WindowTitle and SelectFolderViewModel read it later.
        /// </summary>
        public static ThirdPartyApi CurrentThirdPartyApi;

        /// <summary>
        /// Remembers the last sorted header and its direction, so a repeated click on it flips the
        /// direction and a click elsewhere can remove its arrow.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked;
        private ListSortDirection _lastDirection;

        #region Hide minimize and maximize buttons

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        static extern int SetWindowLong(IntPtr hwnd, int index, int value);
        /// <summary>
        /// Win32 style index and the style bits for the two caption buttons; clearing the bits
        /// removes the buttons.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_MAXIMIZEBOX = 0x10000; //maximize button
        const int WS_MINIMIZEBOX = 0x20000; //minimize button

        /// <summary>
        /// This is a work around to hide minimize and maximize buttons, as they are not needed for this dialog.
        /// </summary>
        private void HideMinimizeAndMaximizeButtons()
        {
            // The native handle exists only once the window has a source, which is why this runs
            // from the Loaded handler rather than the constructor.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            int currentStyle = GetWindowLong(hwnd, GWL_STYLE);

            // Masks out only the two button bits and keeps every other style bit, e.g. a style
            // containing 0x30000 loses exactly those bits.
            SetWindowLong(hwnd, GWL_STYLE, (currentStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX));
        }

        #endregion Hide minimize and maximize buttons

        #region Properties

        public FileDialogResult Result { get; private set; }

        /// <summary>
        /// Holds the same view-model instances as the tree. It is refilled by list selection, by
        /// tree selection in export mode, or by a file double-click in import mode.
        /// </summary>
        public List<ThirdPartyFolderViewModel> SelectedItems { get; private set; }

        public string Username { get; private set; }

        public SelectionMode FileSelectionMode { get; set; }

        public DialogMode FileDialogMode { get; set; }

        /// <summary>
        /// Empty until the background fetch replaces it with the root folders.
        /// </summary>
        public List<ThirdPartyFolderViewModel> FileTree { get; private set; }

        public bool IsImportMode
        {
            get { return FileDialogMode == DialogMode.Import; }
        }

        #endregion Properties

        #region Static - Dynamically loaded resources
        /// <summary>
        /// Any API value other than the two handled ones yields an empty title.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                if(CurrentThirdPartyApi == ThirdPartyApi.GoogleDrive)
                {
                    return IsImportMode ? Properties.Resources.WINDOW_TITLE_IMPORT_DRIVE : Properties.Resources.WINDOW_TITLE_EXPORT_DRIVE;
                }
                else if(CurrentThirdPartyApi == ThirdPartyApi.Dropbox)
                {
                    return IsImportMode ? Properties.Resources.WINDOW_TITLE_IMPORT_DROPBOX : Properties.Resources.WINDOW_TITLE_EXPORT_DROPBOX;
                }
                else
                {
                    return "";
                }
                
            }
        }

        public string SelectButtonText
        {
            get
            {
                return IsImportMode ? Properties.Resources.SELECT_BUTTON_IMPORT : Properties.Resources.SELECT_BUTTON_EXPORT;
            }
        }
        #endregion

        #region Constructor and Window Functionality

        /// <summary>
        /// An empty defaultFolderId leaves only the first root selected once the tree is filled.
        /// </summary>
        public ThirdPartyFileDialog(IImportManager manager, string username, string defaultFolderId = "", ThirdPartyApi thirdPartyAPI = ThirdPartyApi.GoogleDrive)
        {
            _lastHeaderClicked = null;

            _lastDirection = ListSortDirection.Ascending;
            CurrentThirdPartyApi = thirdPartyAPI;
            InitializeComponent();

            Background = SystemColors.ControlBrush;

            Username = username;

            FileSelectionMode = SelectionMode.Extended;
            FileDialogMode = DialogMode.Import;

            SelectedItems = new List<ThirdPartyFolderViewModel>();
            FileTree = new List<ThirdPartyFolderViewModel>();
            // Any close path that does not set Result, such as the title-bar close button,
            // therefore reports Cancel.
            Result = FileDialogResult.Cancel;

            // Add temporary item to tree, so that it has something to render.
            FileTreeView.Items.Add(new TreeViewItem { Header = ThirdPartyUI.Properties.Resources.FETCHING_FOLDERS_TEMP_STRING });
            // Passing true for handledEventsToo makes the handler run even after the column header
            // has marked the gripper drag as handled.
            FileList.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(ListViewColumnDragHandler), true);

            // Fetch root-node dynamically, using thread that holds CurrentCulture to use the API and create root node.
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            CultureInfo uiCultureInfo = Thread.CurrentThread.CurrentUICulture;

            // Runs on a thread-pool thread. FileTree is assigned there, and InitializeTreeView
            // finds itself off the UI thread and re-queues to the dispatcher before touching
            // controls.
            Action fetchFolderHierarchyAction = () =>
            {
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = uiCultureInfo;
                FileTree = manager.GetFullDriveHierarchy();
                InitializeTreeView(defaultFolderId);
            };

            // The callback ends the call on the UI thread, so an exception from the manager (a network
            // failure or an expired login) closes the open dialog and is rethrown out of ShowDialog
            // instead of being lost with the async result. Once the dialog is closed, no one waits
            // for the folders.
            fetchFolderHierarchyAction.BeginInvoke(asyncResult => Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    fetchFolderHierarchyAction.EndInvoke(asyncResult);
                }
                catch
                {
                    if (IsVisible)
                    {
                        Close();
                        throw;
                    }
                }
            })), null);
        }
        #endregion Constructor and Window Functionality

        #region Column definition
        /// <summary>
        /// A drag that shrinks a column below this width snaps it back, e.g. dragging to 30 resets
        /// the column to 50.
        /// </summary>
        private const double MIN_COLUMN_WIDTH = 50;
        private void ListViewColumnDragHandler(object sender, DragDeltaEventArgs e)
        {
            var thumb = e.OriginalSource as Thumb;
            // Only thumbs templated inside a column header, that is the resize grippers, are
            // handled.
            if (thumb.TemplatedParent is GridViewColumnHeader header)
                if (header.Column.ActualWidth < MIN_COLUMN_WIDTH)
                    header.Column.Width = MIN_COLUMN_WIDTH;
        }
        #endregion Column definition

        #region Event Handlers

        private void FileDialogWindowLoaded(Object sender, RoutedEventArgs e)
        {
            // The dialog raises no property changes, so its bindings read Username, FileSelectionMode,
            // WindowTitle and SelectButtonText once, here, after the caller has set FileDialogMode.
            DataContext = this;
            HideMinimizeAndMaximizeButtons();
        }
       
        /// <summary>
        /// Initializes the tree view.
        /// </summary>
        /// <param name="defaultFolderId">Id of the folder to select once the tree is filled.</param>
        private void InitializeTreeView(string defaultFolderId)
        {
            if (!Dispatcher.CheckAccess())
            {
                // When this method is called (async) from constructor, controls and data-context are not yet available (arrives to late) - Meaning, Dispatcher needed
                Dispatcher.BeginInvoke((Action)(() => InitializeTreeView(defaultFolderId)));
            }
            else
            {
                // Removes the temporary "fetching" item the constructor added.
                FileTreeView.Items.Clear();
                foreach (ThirdPartyFolderViewModel item in FileTree)
                {
                    InitializeParents(item);
                    FileTreeView.Items.Add(item);
                    // The container is generated on layout, so it is forced here before the lookup.
                    FileTreeView.UpdateLayout();
                    // Containers are null until generated, hence the forced layout just above.
                    TreeViewItem viewItem = FileTreeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                    // Items.Count equals 1 only on the first pass, so only the first root gets
                    // selected. That selection raises FolderTreeSelectedItemChanged, which fills
                    // the file list.
                    viewItem.IsSelected = (FileTreeView.Items.Count == 1); // My Drive or Dropbox.
                }

                // Async might cause the folder hierarchy to temporarily be empty, disallowing selection from default.
                if (!string.IsNullOrEmpty(defaultFolderId))
                {
                    // Root containers must exist before SelectItemInTreeView looks them up.
                    FileTreeView.UpdateLayout();
                    SelectFolderWithId(FileTree, defaultFolderId);
                } 
            }
        }

        /// <summary>
        /// Sets Parent on every descendant, depth first. SelectItemInTreeView relies on these links
        /// to walk up to the root, and SelectFolderViewModel uses them to detect roots.
        /// </summary>
        private void InitializeParents(ThirdPartyFolderViewModel item)
        {
            foreach (ThirdPartyFolderViewModel child in item.Items)
            {
                child.Parent = item;
                InitializeParents(child);
            }
        }

        /// <summary>
        /// Recursively searches for a folderViewModel matching folderIdToSelect.
        /// </summary>
        /// <param name="vmList">Root of folder hierarchy.</param>
        /// <param name="folderIdToSelect">Folder to select</param>
        /// <returns>If folderIdToSelect exists</returns>
        private bool SelectFolderWithId(IList<ThirdPartyFolderViewModel> vmList, string folderIdToSelect)
        {
            ThirdPartyFolderViewModel folderVM;
            // Checks the current level first, then recurses into each folder's children. Any stops
            // at the first subtree that finds the id. In export mode, a folder with a parent is
            // shown by opening the parent in the tree and selecting the folder in the list. A root
            // found in export mode selects nothing but still returns true.
            if ((folderVM = vmList.FirstOrDefault(vm => vm.Id == folderIdToSelect)) != null)
            {
                if(FileDialogMode == DialogMode.Export &&
                   folderVM.Parent != null)
                {
                    SelectItemInTreeView(folderVM.Parent);
                    FileList.SelectedItem = folderVM;
                }
                else if (FileDialogMode == DialogMode.Import)
                {
                    SelectItemInTreeView(folderVM);
                }

                return true;
            }
            else
            {
                return vmList.Any(vm => SelectFolderWithId(vm.Items, folderIdToSelect));
            }
        }

        /// <summary>
        /// Updates SelectedItems depending on type of selected folder in export dialog.
        /// </summary>
        /// <param name="folderVM">ViewModel which is selected.</param>
        private void SelectFolderViewModel(ThirdPartyFolderViewModel folderVM)
        {
            // Clearing the list selection raises FileListSelectionChanged. SelectedItems is
            // cleared after that, so only this folder ends up in it.
            FileList.UnselectAll();
            SelectedItems.Clear();
            SelectButton.IsEnabled = false;

            // Operator precedence groups this as (root AND name differs from the service's main
            // root) OR loading placeholder. So the main root and any non-root folder are valid
            // export targets, while another root in the same service, or a placeholder, leaves
            // Select disabled.
            if(folderVM.Parent == null && // First node selected is valid..
               (CurrentThirdPartyApi == ThirdPartyApi.GoogleDrive && folderVM.Name != ThirdPartyUI.Properties.Resources.FOLDER_NAME_MYDRIVE ||
                CurrentThirdPartyApi == ThirdPartyApi.Dropbox && folderVM.Name != ThirdPartyUI.Properties.Resources.FOLDER_NAME_DROPBOX) ||
                folderVM.IsLoadingPlaceholder)
                return;

            SelectedItems.Add(folderVM);
            SelectButton.IsEnabled = true;
        }

        private void SortItemsList(string sortBy, ListSortDirection sortDirection)
        {
            ItemCollection itemCollection = FileList.Items;
            // Replaces any previous sort so only one column orders the list at a time.
            itemCollection.SortDescriptions.Clear();
            SortDescription sortDescription = new SortDescription(sortBy, sortDirection);
            itemCollection.SortDescriptions.Add(sortDescription);
            itemCollection.Refresh();
        }

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            // The padding header fills space to the right of the last column and has no column to
            // sort by.
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                // Example: a first click on Title sorts ascending, a second click on it sorts
                // descending, and a click on the size header then sorts that column ascending and
                // removes Title's arrow.
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (_lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }

                string headerString = headerClicked.Column.Header as string;
                string sortBy = string.Empty;
                
                // Headers are matched by their localized text to choose the property to sort by. A
                // header matching none of them sorts by an empty property name.
                if (headerString == ThirdPartyUI.Properties.Resources.COLUMN_TITLE) sortBy = "Name";
                else if (headerString == ThirdPartyUI.Properties.Resources.COLUMN_FILESIZE) sortBy = "FileSizeAsDouble";
                else if (headerString == ThirdPartyUI.Properties.Resources.COLUMN_LASTMODIFIEDDATE) sortBy = "LastModifiedDate";

                SortItemsList(sortBy, direction);

                if (direction == ListSortDirection.Ascending)
                {
                    headerClicked.Column.HeaderTemplate =
                        Resources["HeaderTemplateArrowUp"] as DataTemplate;
                }
                else
                {
                    headerClicked.Column.HeaderTemplate =
                        Resources["HeaderTemplateArrowDown"] as DataTemplate;
                }

                // Remove arrow from previously sorted header
                if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                {
                    _lastHeaderClicked.Column.HeaderTemplate = null;
                }

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }

        private void FolderTreeGotFocus(Object sender, RoutedEventArgs e)
        {
            // In export mode, list selection can replace SelectedItems with list folders or clear
            // it. Focusing the tree again restores the tree folder as the target.
            if (IsImportMode)
                return;

            ThirdPartyFolderViewModel vm = FileTreeView.SelectedItem as ThirdPartyFolderViewModel;
            if (vm is null)
                return;

            // Skips the reset when the tree folder is already the chosen target.
            if (!SelectedItems.Contains(vm))
            {
                SelectFolderViewModel(vm);
            }
        }

        private void FolderTreeSelectedItemChanged(Object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Unsubscribe from old selection event and folder changes
            ThirdPartyFolderViewModel oldValueVM = e.OldValue as ThirdPartyFolderViewModel;
            if (oldValueVM != null)
            {
                // Detaching from the old folder stops its later changes from refreshing the list
                // while another folder is shown.
                oldValueVM.Items.CollectionChanged -= FolderItemsCollectionChanged;
            }

            // Subscribe to folder changes
            ThirdPartyFolderViewModel newValueVM = e.NewValue as ThirdPartyFolderViewModel;
            if (newValueVM == null)
            {
                return;
            }

            // From now on, changes to the selected folder's children, for instance children
            // arriving after the selection, rebuild the file list.
            newValueVM.Items.CollectionChanged += FolderItemsCollectionChanged;
            newValueVM.OnFolderSelected();

            RefreshFileListItems();

            // Give immediate response, if export folder is selected..
            if(!IsImportMode)
            {
                SelectFolderViewModel(newValueVM);
            }
        }

        /// <summary>
        /// Event handler listening to changes within the current folder selection.
        /// </summary>
        private void FolderItemsCollectionChanged(object sender, EventArgs args)
        {
            RefreshFileListItems();
        }

        /// <summary>
        /// Rebuilds the list from the selected tree folder's children. It is only called while the
        /// tree selection is a folder view model, which the code relies on.
        /// </summary>
        private void RefreshFileListItems()
        {
            ThirdPartyFolderViewModel newValueVM = FileTreeView.SelectedItem as ThirdPartyFolderViewModel;

            FileList.Items.Clear();

            foreach (ThirdPartyFolderViewModel item in newValueVM.Items)
            {
                FileList.Items.Add(item);
            }
        }

        private bool IsValidSelection(ThirdPartyFolderViewModel itemVM)
        {
            return !itemVM.IsLoadingPlaceholder &&
                    (IsImportMode ? itemVM.Type == ThirdPartyFolderViewModel.FileType.File : itemVM.Type == ThirdPartyFolderViewModel.FileType.Folder);
        }

        /// <summary>
        /// Rebuilt from scratch on each change. Select is enabled if at least one valid item is
        /// picked, e.g. in import mode, two files plus a folder give two SelectedItems.
        /// </summary>
        private void FileListSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            SelectButton.IsEnabled = false;
            SelectedItems.Clear();

            foreach (var item in FileList.SelectedItems)
            {
                if (!(item is ThirdPartyFolderViewModel itemVM) ||
                    !IsValidSelection(itemVM))
                {
                    continue;
                }

                SelectedItems.Add(itemVM);
                SelectButton.IsEnabled = true;
            }
        }

        private void ListViewItemMouseDoubleClick(object sender, MouseButtonEventArgs args)
        {
            // Items without a view model, and placeholders, ignore double-clicks.
            if (!(sender is ListViewItem item) ||
               !(item.Content is ThirdPartyFolderViewModel itemVM) ||
               itemVM.IsLoadingPlaceholder)
                return;

            // A folder opens in the tree in either mode. A file closes the dialog only in import
            // mode and does nothing in export mode.
            if (itemVM.Type == ThirdPartyFolderViewModel.FileType.Folder)
            {
                // Select item in treeview
                SelectItemInTreeView(itemVM);
            }
            else if (IsImportMode)
            {
                // Select and close dialog.
                SelectedItems.Clear();
                SelectedItems.Add(itemVM);
                Result = FileDialogResult.Select;
                Close();
            }
        }

        /// <summary>
        /// Selects the folder specified.
        /// </summary>
        private void SelectItemInTreeView(ThirdPartyFolderViewModel folder)
        {
            // Pushes the folder and then its ancestors, so popping returns them root first. For
            // Root > A > B, the root container comes from the tree, A from Root's container and B
            // from A's.
            Stack<ThirdPartyFolderViewModel> parentStack = new Stack<ThirdPartyFolderViewModel>();

            ThirdPartyFolderViewModel current = folder;
            while (current != null)
            {
                parentStack.Push(current);
                current = current.Parent;
            }

            TreeViewItem item = FileTreeView.ItemContainerGenerator.ContainerFromItem(parentStack.Pop()) as TreeViewItem;
            while (parentStack.Count > 0)
            {
                // Each level is expanded, and its layout updated, so its child containers exist
                // before the next lookup.
                if (!item.IsExpanded)
                {
                    item.IsExpanded = true;
                    item.UpdateLayout();
                }

                item = item.ItemContainerGenerator.ContainerFromItem(parentStack.Pop()) as TreeViewItem;
            }

            item.IsSelected = true;
        }

        private void LogOutButtonClick(Object sender, EventArgs e)
        {
            // Each button sets Result before closing, so the caller sees the matching value when
            // ShowDialog returns.
            Result = FileDialogResult.Logout;
            Close();
        }

        private void SelectButtonClick(Object sender, EventArgs e)
        {
            Result = FileDialogResult.Select;
            Close();
        }

        private void CancelButtonClick(Object sender, EventArgs e)
        {
            Result = FileDialogResult.Cancel;
            Close();
        }

        private void FileTreeViewItemExpanded(object sender, RoutedEventArgs e)
        {
            // Expanded bubbles up from nested items, so the expanded item comes from
            // OriginalSource rather than sender.
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            if (item?.Header is ThirdPartyFolderViewModel itemVM)
            {
                itemVM.OnFolderExpanded();
            }
        }
        #endregion Event Handlers
    }
}

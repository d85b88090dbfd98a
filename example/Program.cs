using System;

namespace ThirdPartyUI.Example
{
    /// <summary>
    /// Opens the file dialog on a local folder and prints what the user chose.
    /// Usage: ThirdPartyUI.Example FOLDER [export]
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: ThirdPartyUI.Example FOLDER [export]");
                return 1;
            }

            ThirdPartyFileDialog dialog = new ThirdPartyFileDialog(new LocalFolderImportManager(args[0]), Environment.UserName);
            if (args.Length > 1 && args[1] == "export")
            {
                dialog.FileDialogMode = ThirdPartyFileDialog.DialogMode.Export;
            }

            dialog.ShowDialog();

            Console.WriteLine(dialog.Result);
            foreach (var item in dialog.SelectedItems)
            {
                Console.WriteLine("{0}\t{1}", item.Name, item.Id);
            }

            return 0;
        }
    } // Program
} // ThirdPartyUI.Example

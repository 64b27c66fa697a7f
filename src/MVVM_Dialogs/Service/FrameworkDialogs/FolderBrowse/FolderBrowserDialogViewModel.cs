/*
 * Settable data for a folder browser dialog: description, chosen path, new-folder-button flag.
 */
namespace MVVM_Dialogs.Service.FrameworkDialogs.FolderBrowse
{
    public class FolderBrowserDialogViewModel : IFolderBrowserDialog
    {
        public string Description { get; set; }
        public string SelectedPath { get; set; }
        public bool ShowNewFolderButton { get; set; }
    }
}

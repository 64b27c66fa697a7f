/*
 * File-open dialog view model that adds a flag for multiple selection.
 */
namespace MVVM_Dialogs.Service.FrameworkDialogs.OpenFile
{
    public class OpenFileDialogViewModel : FileDialogViewModel, IOpenFileDialog, IFileDialog
    {
        public bool Multiselect { get; set; }
   }
}

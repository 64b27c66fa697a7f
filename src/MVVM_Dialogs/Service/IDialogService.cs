/*
 * Declares a dialog service contract that lets view models open dialogs, message boxes, and file
 * or folder pickers by passing the owning view model instead of a window, alongside a list of
 * registered views.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Forms;
using CeilingMonitor.ViewModel;
using MVVM_Dialogs.Service.FrameworkDialogs.FolderBrowse;
using MVVM_Dialogs.Service.FrameworkDialogs.OpenFile;

namespace MVVM_Dialogs.Service
{
    public interface IDialogService
    {
        ReadOnlyCollection<FrameworkElement> Views { get; }

        void Register(FrameworkElement view);
        void Unregister(FrameworkElement view);

        bool? ShowDialog(object ownerViewModel, DialogViewModelBase viewModel);
        /// <summary>
        /// The generic form lets the caller choose the Window type used for the dialog.
        /// </summary>
        bool? ShowDialog<T>(object ownerViewModel, DialogViewModelBase viewModel) where T : Window;
        MessageBoxResult ShowMessageBox(object ownerViewModel, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon);
        DialogResult ShowOpenFileDialog(object ownerViewModel, IOpenFileDialog openFileDialog);
        DialogResult ShowFolderBrowserDialog(object ownerViewModel, IFolderBrowserDialog folderBrowserDialog);
    }
}

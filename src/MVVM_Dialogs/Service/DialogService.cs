/*
 * Opens modal windows, message boxes and Windows Forms file and folder dialogs for view models, so
 * no view model touches a window. Views register themselves. An owner view model is matched by
 * reference against each registered view's DataContext. Dialog windows come from the mappings or
 * from a type argument, are created by reflection and stay registered while open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using CeilingMonitor.ViewModel;
using MVVM_Dialogs.Service.FrameworkDialogs.FolderBrowse;
using MVVM_Dialogs.Service.FrameworkDialogs.OpenFile;
using MVVM_Dialogs.WindowViewModelMapping;
using FolderBrowserDialogImpl = System.Windows.Forms.FolderBrowserDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace MVVM_Dialogs.Service
{
    /// <summary>
    /// Shows dialogs for view models. A dialog's owner is the window of the registered view whose
    /// DataContext is the owner view model; with no such view the dialog has no owner.
    /// </summary>
    public class DialogService : IDialogService
    {
        /// <summary>
        /// Order matters: FindOwnerWindow takes the first view whose DataContext matches, so a view
        /// model shown by two views is owned by the earlier one.
        /// </summary>
        private readonly List<FrameworkElement> views = new List<FrameworkElement>();
        private readonly IWindowViewModelMappings windowViewModelMappings;

        public DialogService(IWindowViewModelMappings windowViewModelMappings)
        {
            this.windowViewModelMappings = windowViewModelMappings;
        }

        public ReadOnlyCollection<FrameworkElement> Views
        {
            get { return views.AsReadOnly(); }
        }

        public void Register(FrameworkElement view)
        {
            views.Add(view);
        }

        public void Unregister(FrameworkElement view)
        {
            views.Remove(view);
        }

        public bool? ShowDialog(object ownerViewModel, DialogViewModelBase viewModel)
        {
            return ShowDialog(ownerViewModel, viewModel, windowViewModelMappings.GetWindowTypeFromViewModelType(viewModel.GetType()));
        }

        public bool? ShowDialog<T>(object ownerViewModel, DialogViewModelBase viewModel) where T : Window
        {
            return ShowDialog(ownerViewModel, viewModel, typeof(T));
        }

        public MessageBoxResult ShowMessageBox(object ownerViewModel, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Window owner = FindOwnerWindow(ownerViewModel);
            if (owner == null)
                return MessageBox.Show(messageBoxText, caption, button, icon);

            return MessageBox.Show(owner, messageBoxText, caption, button, icon);
        }

        public DialogResult ShowOpenFileDialog(object ownerViewModel, IOpenFileDialog openFileDialog)
        {
            using (OpenFileDialog dialog = new OpenFileDialog(openFileDialog))
            {
                return dialog.ShowDialog(FindOwnerHandle(ownerViewModel));
            }
        }

        public DialogResult ShowFolderBrowserDialog(object ownerViewModel, IFolderBrowserDialog folderBrowserDialog)
        {
            using (FolderBrowserDialogImpl dialog = new FolderBrowserDialogImpl())
            {
                dialog.Description = folderBrowserDialog.Description;
                dialog.SelectedPath = folderBrowserDialog.SelectedPath;
                dialog.ShowNewFolderButton = folderBrowserDialog.ShowNewFolderButton;

                DialogResult result = dialog.ShowDialog(FindOwnerHandle(ownerViewModel));
                // Copied back even after Cancel, so callers must check the returned result before
                // trusting the path.
                folderBrowserDialog.SelectedPath = dialog.SelectedPath;
                return result;
            }
        }

        /// <summary>
        /// The dialog stays registered while it is open, so that the message boxes and folder
        /// browser its view model shows find it as their owner.
        /// </summary>
        private bool? ShowDialog(object ownerViewModel, DialogViewModelBase viewModel, Type windowType)
        {
            // windowType needs a public parameterless constructor and must derive from Window, or
            // the creation or the cast throws.
            Window dialog = (Window)Activator.CreateInstance(windowType);
            dialog.DataContext = viewModel;
            // Looked up before Register(dialog), so even when ownerViewModel is the dialog's own
            // view model the new window cannot become its own owner.
            dialog.Owner = FindOwnerWindow(ownerViewModel);

            // Setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return that value.
            EventHandler<bool?> closeRequested = (sender, result) => dialog.DialogResult = result;
            viewModel.DialogCloseRequested += closeRequested;
            Register(dialog);
            try
            {
                return dialog.ShowDialog();
            }
            finally
            {
                // Runs even if ShowDialog throws, so neither the service nor the view model's
                // event keeps a reference to the closed window.
                Unregister(dialog);
                viewModel.DialogCloseRequested -= closeRequested;
            }
        }

        private Window FindOwnerWindow(object ownerViewModel)
        {
            // ReferenceEquals, so only the very same instance matches, whatever Equals the view
            // model defines.
            FrameworkElement view = views.FirstOrDefault(v => ReferenceEquals(v.DataContext, ownerViewModel));
            if (view == null)
                return null;

            // A registered Window owns dialogs itself. Any other element gives the window it sits
            // in, which is null while it is not in one.
            return view as Window ?? Window.GetWindow(view);
        }

        private IWin32Window FindOwnerHandle(object ownerViewModel)
        {
            Window owner = FindOwnerWindow(ownerViewModel);
            if (owner == null)
                return null;

            // The Forms dialogs take an IWin32Window, so the WPF window's HWND is wrapped. Before
            // the window is shown that handle is IntPtr.Zero.
            return new Win32Window(new WindowInteropHelper(owner).Handle);
        }

        private class Win32Window : IWin32Window
        {
            public Win32Window(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}

using System;
using System.Windows.Input;

namespace CeilingMonitor.ViewModel
{
    /// <summary>
    /// Base of the view models shown as dialogs. OK closes the dialog with true when
    /// DialogCanClose allows it; Cancel closes it with false.
    /// </summary>
    public abstract class DialogViewModelBase
    {
        ICommand dialogOkCommand;
        ICommand dialogCancelCommand;

        /// <summary>
        /// Raised with the dialog result when the dialog should close.
        /// </summary>
        public event EventHandler<bool?> DialogCloseRequested;

        public ICommand DialogOkCommand
        {
            get
            {
                if (dialogOkCommand == null)
                {
                    dialogOkCommand = new RelayCommand(param =>
                    {
                        if (DialogCanClose(param))
                            OnDialogCloseRequested(true);
                    });
                }
                return dialogOkCommand;
            }
        }

        public ICommand DialogCancelCommand
        {
            get
            {
                if (dialogCancelCommand == null)
                {
                    dialogCancelCommand = new RelayCommand(param => OnDialogCloseRequested(false));
                }
                return dialogCancelCommand;
            }
        }

        public virtual bool DialogCanClose(object obj)
        {
            return true;
        }

        protected void OnDialogCloseRequested(bool? dialogResult)
        {
            EventHandler<bool?> handler = DialogCloseRequested;
            if (handler != null)
            {
                handler(this, dialogResult);
            }
        }
    }
}

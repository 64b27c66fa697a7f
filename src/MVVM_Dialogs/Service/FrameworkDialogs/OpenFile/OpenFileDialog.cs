/*
 * Wraps the Windows Forms open-file dialog behind the IOpenFileDialog settings object. The
 * constructor copies the settings into a new Forms dialog, ShowDialog runs it and copies the
 * chosen file names back onto the settings object, and disposal releases the Forms dialog.
 * Settings changed on the interface after construction never reach the Forms dialog.
 */
using System;
using OpenFileDialogImpl = System.Windows.Forms.OpenFileDialog;

namespace MVVM_Dialogs.Service.FrameworkDialogs.OpenFile
{
	public class OpenFileDialog : IDisposable
	{
		#region Instance fields

		private readonly IOpenFileDialog openFileDialog;
		private OpenFileDialogImpl concreteOpenFileDialog;

		#endregion

		#region Constructors and destructor

		public OpenFileDialog(IOpenFileDialog openFileDialog)
		{
			this.openFileDialog = openFileDialog;
			concreteOpenFileDialog = new OpenFileDialogImpl
			                         {
				                         AddExtension = openFileDialog.AddExtension,
				                         CheckFileExists = openFileDialog.CheckFileExists,
				                         CheckPathExists = openFileDialog.CheckPathExists,
				                         DefaultExt = openFileDialog.DefaultExt,
				                         FileName = openFileDialog.FileName,
				                         Filter = openFileDialog.Filter,
				                         InitialDirectory = openFileDialog.InitialDirectory,
				                         Multiselect = openFileDialog.Multiselect,
				                         Title = openFileDialog.Title
			                         };
		}
		~OpenFileDialog()
		{
			Dispose(false);
		}

		#endregion

		#region Public methods

		public System.Windows.Forms.DialogResult ShowDialog(System.Windows.Forms.IWin32Window owner)
		{
			System.Windows.Forms.DialogResult result = concreteOpenFileDialog.ShowDialog(owner);
			// The names are copied back whatever the result, so callers should check the returned
			// DialogResult before using them.
			openFileDialog.FileName = concreteOpenFileDialog.FileName;
			openFileDialog.FileNames = concreteOpenFileDialog.FileNames;
			return result;
		}

		#endregion

		#region Implementation of IDisposable

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Only an explicit Dispose releases the Forms dialog, because the finalizer passes false.
		/// Setting the field to null lets repeated calls pass harmlessly.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (concreteOpenFileDialog != null)
				{
					concreteOpenFileDialog.Dispose();
					concreteOpenFileDialog = null;
				}
			}
		}

		#endregion
	}
}

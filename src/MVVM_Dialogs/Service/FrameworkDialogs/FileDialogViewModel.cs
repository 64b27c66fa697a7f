/*
 * Holds the settings for a file dialog as plain properties behind IFileDialog; the constructor
 * turns on the add-extension and existence checks and sets every string to empty.
 */
using System;

namespace MVVM_Dialogs.Service.FrameworkDialogs
{
	public abstract class FileDialogViewModel : IFileDialog
	{
		public FileDialogViewModel()
		{
			this.AddExtension = true;
			this.CheckFileExists = true;
			this.CheckPathExists = true;
			this.DefaultExt = String.Empty;
			this.FileName = String.Empty;
			// FileNames starts as a one-element array holding an empty string, not as an empty
			// array.
			this.FileNames = new string[] { String.Empty };
			this.Filter = String.Empty;
			this.InitialDirectory = String.Empty;
			this.Title = String.Empty;
		}

		public bool AddExtension
		{
			get;
			set;
		}

		public bool CheckFileExists
		{
			get;
			set;
		}

		public bool CheckPathExists
		{
			get;
			set;
		}

		public string DefaultExt
		{
			get;
			set;
		}

		public string FileName
		{
			get;
			set;
		}

		public string[] FileNames
		{
			get;
			set;
		}

		public string Filter
		{
			get;
			set;
		}

		public string InitialDirectory
		{
			get;
			set;
		}

		public string Title
		{
			get;
			set;
		}
	}
}

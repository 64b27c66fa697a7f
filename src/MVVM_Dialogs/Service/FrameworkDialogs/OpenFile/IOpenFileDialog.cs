namespace MVVM_Dialogs.Service.FrameworkDialogs.OpenFile
{
	/// <summary>
	/// Settings of the open-file dialog.
	/// </summary>
	public interface IOpenFileDialog : IFileDialog
	{
		bool Multiselect { get; set; }
	}
}

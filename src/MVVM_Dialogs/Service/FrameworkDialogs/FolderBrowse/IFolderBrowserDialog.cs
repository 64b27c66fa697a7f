namespace MVVM_Dialogs.Service.FrameworkDialogs.FolderBrowse
{
    /// <summary>
    /// Settings of the folder browser; SelectedPath also carries the chosen folder back.
    /// </summary>
    public interface IFolderBrowserDialog
    {
        string Description { get; set; }
        string SelectedPath { get; set; }
        bool ShowNewFolderButton { get; set; }
    }
}

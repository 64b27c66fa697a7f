namespace CeilingMonitor.ViewModel
{
    /// <summary>
    /// View model of the help window, which has nothing to bind yet.
    /// </summary>
    public class HelpViewModel : DialogViewModelBase
    {
    }
}

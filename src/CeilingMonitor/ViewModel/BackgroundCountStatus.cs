/*
 * Five possible states for a background count, one of them OK.
 */
namespace CeilingMonitor.ViewModel
{
    public enum BackgroundCountStatus 
    {
        High, Low, Old, Invalid, OK
    }
}

/*
 * Declares an empty view model class with no state or behavior.
 */
using CeilingMonitor.Model;

namespace CeilingMonitor.ViewModel
{
    class BackgroundReadingViewModel
    {
        #region Constructors
        public BackgroundReadingViewModel()
        {
        }
        #endregion
    }
}

/*
 * Dialog view model that holds the caller's room collection by reference for its view to show; the
 * dialog never refuses to close.
 */
using System.Collections.ObjectModel;

namespace CeilingMonitor.ViewModel
{
    class BackgroundCheckerViewModel : DialogViewModelBase
    {

        public BackgroundCheckerViewModel(ObservableCollection<RoomViewModel> rooms)
        {
            Rooms = rooms;
        }

        public ObservableCollection<RoomViewModel> Rooms
        {
            get; private set;
        }

        public override bool DialogCanClose(object obj)
        {
            return true;
        }
    }
}

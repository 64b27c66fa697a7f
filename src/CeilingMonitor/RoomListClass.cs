using System.Collections.ObjectModel;

using CeilingMonitor.ViewModel;


namespace CeilingMonitor
{
    /// <summary>
    /// Used for serializing the rooms in the system
    /// </summary>
    public class RoomListClass
    {
        /// <summary>
        /// The setter replaces the whole collection, so holders of the old instance stop seeing
        /// changes.
        /// </summary>
        ObservableCollection<RoomViewModel> roomList = new ObservableCollection<RoomViewModel>();
        public ObservableCollection<RoomViewModel> RoomList
        {
            get { return roomList; }
            set { roomList = value; }
        }
    }
}

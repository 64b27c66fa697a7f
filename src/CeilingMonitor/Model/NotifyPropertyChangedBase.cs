using System.ComponentModel;

namespace CeilingMonitor.Model
{
    /// <summary>
    /// Change notification for the room, the patient and the background status: SetValue raises PropertyChanged only when
    /// the value really changes.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler PC = PropertyChanged;
            if (PC != null)
            {
                PC(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns true when the value changed.
        /// </summary>
        protected bool SetValue<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}

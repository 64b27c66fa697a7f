using CeilingMonitor.Model;

namespace CeilingMonitor.ViewModel
{
    /// <summary>
    /// Edits one reading. Durations and counts can be changed only when the settings allow
    /// readings editing; the notes always can.
    /// </summary>
    public class ReadingEditorViewModel : DialogViewModelBase
    {
        public ReadingEditorViewModel(Reading reading, bool isNewReading)
        {
            Reading = reading;
            IsNewReading = isNewReading;
        }

        public Reading Reading { get; private set; }

        public bool IsNewReading { get; private set; }

        public bool AllowReadingsEditing
        {
            get { return ((App)App.Current).CMSettings.AllowReadingsEditing; }
        }
    }
}

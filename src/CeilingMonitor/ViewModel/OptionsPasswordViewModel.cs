namespace CeilingMonitor.ViewModel
{
    /// <summary>
    /// Asks for the options password; OK closes the dialog only for the password in the settings.
    /// </summary>
    public class OptionsPasswordViewModel : DialogViewModelBase
    {
        public OptionsPasswordViewModel()
        {
            Password = string.Empty;
        }

        public string Password { get; set; }

        public override bool DialogCanClose(object obj)
        {
            return Password == ((App)App.Current).CMSettings.Password;
        }
    }
}

using System.Windows;


namespace CeilingMonitor.View
{
    /// <summary>
    /// Interaction logic for BackgroundCheckerView.xaml
    /// </summary>
    public partial class BackgroundCheckerView : Window
    {
        /// <summary>
        /// Code-behind only loads the XAML; the window's behaviour is defined there and in its
        /// bindings.
        /// </summary>
        public BackgroundCheckerView()
        {
            InitializeComponent();
        }
    }
}

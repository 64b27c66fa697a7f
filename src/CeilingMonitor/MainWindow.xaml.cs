using System.Windows;
using CeilingMonitor.ViewModel;

namespace CeilingMonitor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Saves the administration notes when their box loses focus.
        /// </summary>
        private void AdminNotes_LostFocus(object sender, RoutedEventArgs e)
        {
            RoomViewModel room = ((FrameworkElement)sender).DataContext as RoomViewModel;
            if (room != null)
            {
                room.AdminTextboxLostFocusCommand.Execute(null);
            }
        }
    }
}

using System.Windows;

namespace CeilingMonitor.View
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : Window
    {
        /// <summary>
        /// Loads the layout from HelpView.xaml, which holds only an empty grid.
        /// </summary>
        public HelpView()
        {
            InitializeComponent();
        }
    }
}

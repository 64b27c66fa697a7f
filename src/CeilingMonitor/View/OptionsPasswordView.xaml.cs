using System.Windows;
using System.Windows.Controls;

namespace CeilingMonitor.View
{
    /// <summary>
    /// Interaction logic for OptionsPasswordView.xaml
    /// </summary>
    public partial class OptionsPasswordView 
    {
        /// <summary>
        /// Only loads the XAML; any password check sits in whatever view model the dialog is shown
        /// with.
        /// </summary>
        public OptionsPasswordView()
        {
            InitializeComponent();
        }
    }

}

using System.Windows;

namespace CeilingMonitor.View
{
    /// <summary>
    /// Interaction logic for OptionsEditorView.xaml
    /// </summary>
    public partial class OptionsEditorView : Window
    {
        public OptionsEditorView()
        {
            InitializeComponent();
        }
    }
}

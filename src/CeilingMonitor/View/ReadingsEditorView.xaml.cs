using System.Windows;

namespace CeilingMonitor.View
{
    /// <summary>
    /// Interaction logic for ReadingsEditorView.xaml
    /// </summary>
    public partial class ReadingsEditorView : Window
    {
        public ReadingsEditorView()
        {
            InitializeComponent();
        }
    }
}

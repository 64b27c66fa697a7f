using System.Windows;

namespace CeilingMonitor.View
{
    /// <summary>
    /// Interaction logic for PatientDetailsEditor.xaml
    /// </summary>
    public partial class PatientDetailsEditor : Window
    {
        public PatientDetailsEditor()
        {
            InitializeComponent();
        }
    }
}

// Stand-in for the DevExpress PasswordBoxEdit editor: a WPF PasswordBox whose Password can be bound.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// Only a bindable Password is provided here; the DevExpress editor also has EditValue and the
    /// other BaseEdit members, which this stub lacks.
    /// </summary>
    public class PasswordBoxEdit : UserControl
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            "Password", typeof(string), typeof(PasswordBoxEdit),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        private readonly PasswordBox passwordBox = new PasswordBox();

        public PasswordBoxEdit()
        {
            passwordBox.PasswordChanged += delegate { Password = passwordBox.Password; };
            Content = passwordBox;
        }

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = ((PasswordBoxEdit)d).passwordBox;
            string password = (string)e.NewValue ?? string.Empty;
            if (box.Password != password)
            {
                box.Password = password;
            }
        }
    }
}

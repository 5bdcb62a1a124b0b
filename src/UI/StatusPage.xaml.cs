using System.Windows;
using System.Windows.Controls;

namespace BankIntegrations.UI
{
    /// <summary>
    /// Interaction logic for StatusPage.xaml
    /// </summary>
    public partial class StatusPage : UserControl
    {
        /// <summary>
        /// InitializeComponent creates the controls declared in XAML and must run before any of
        /// them are used.
        /// </summary>
        public StatusPage()
        {
            InitializeComponent();
        }
    }
}

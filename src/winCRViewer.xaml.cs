using System.Windows;

namespace Accounts
{
    /// <summary>
    /// Interaction logic for winCRViewer.xaml
    /// </summary>
    public partial class winCRViewer : Window
    {
        public winCRViewer()
        {
            InitializeComponent();
        }
    }
}

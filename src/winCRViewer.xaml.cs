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

        //The report handed to the viewer is released when the viewer closes
        protected override void OnClosed(System.EventArgs e)
        {
            (CR.ViewerCore.ReportSource as CrystalDecisions.CrystalReports.Engine.ReportDocument)?.Close();
            base.OnClosed(e);
        }
    }
}

/*
 * Main shell window that shows the caller-set psTitle in lblCompName on load and opens master,
 * transaction and report windows as modal dialogs owned by this window. Toolbar image MouseDown
 * handlers forward to the matching menu handlers, so both routes open the same windows. The cash
 * and journal menus share one window type and tell it apart through piEntryType. F2 opens
 * winTxnNewFinYear, and the exit menu ends the process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Accounts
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

        string _psTitle;
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded copies it into lblCompName
        /// once and later changes are not shown.
        /// </summary>
        public string psTitle
        {
            get { return _psTitle; }
            set { _psTitle = value; }
        }

        string _psUser;
        public string psUser
        {
            get { return _psUser; }
            set { _psUser = value; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after the XAML elements exist, so lblCompName is safe to use here rather than
            // in the constructor.
            lblCompName.Text = psTitle;
        }

        private void menuTxnSale_Click(object sender, RoutedEventArgs e)
        {
            winTxnSaleEntry w = new winTxnSaleEntry();
            // Owner keeps the dialog above this window, and ShowDialog blocks this handler and
            // input to this window until the dialog closes; each menu handler below follows the
            // same pattern.
            w.Owner = this;
            w.ShowDialog();
        }

        private void menuTxnTransfer_Click(object sender, RoutedEventArgs e)
        {
            winTxnTransferBal w = new winTxnTransferBal();
            w.Owner = this;
            w.ShowDialog();
        }

        private void menuMstFirm_Click(object sender, RoutedEventArgs e)
        {
            winMstFirm w = new winMstFirm();
            w.Owner = this;
            w.ShowDialog();
        }

        private void menuMstAcHead_Click(object sender, RoutedEventArgs e)
        {
            winMstAcHeads w = new winMstAcHeads();
            w.Owner = this;
            w.ShowDialog();
        }

        private void menuMstTax_Click(object sender, RoutedEventArgs e)
        {
            winMstTax w = new winMstTax();
            w.Owner = this;
            w.ShowDialog();
        }

        private void menuMstCompany_Click(object sender, RoutedEventArgs e)
        {
            winMstCompany w = new winMstCompany();
            w.Owner = this;
            w.ShowDialog();
        }

        private void menuMstProduct_Click(object sender, RoutedEventArgs e)
        {
            winMstProduct w = new winMstProduct();
            w.Owner = this;
            w.ShowDialog();
        }

        private void menuMstCity_Click(object sender, RoutedEventArgs e)
        {
            winMstCity w = new winMstCity();
            w.Owner = this;
            w.ShowDialog();
        }

        private void menuTxnCash_Click(object sender, RoutedEventArgs e)
        {
            winTxnJournal w = new winTxnJournal();
            // The cash menu passes 1 and menuTxnJournal_Click passes 2 to the same winTxnJournal
            // type; the value must be set before ShowDialog so the window has it when it loads.
            w.piEntryType = 1;
            w.Owner = this;
            w.ShowDialog();
        }

        private void menuTxnJournal_Click(object sender, RoutedEventArgs e)
        {
            winTxnJournal w = new winTxnJournal();
            w.piEntryType = 2;
            w.Owner = this;
            w.ShowDialog();
        }

        private void menuTxnPurchase_Click(object sender, RoutedEventArgs e)
        {
            winTxnPurchaseEntry w = new winTxnPurchaseEntry();
            w.Owner = this;
            w.ShowDialog();
        }

        private void menuRptLedger_Click(object sender, RoutedEventArgs e)
        {
            winLedger w = new winLedger();
            w.Owner = this;
            w.ShowDialog();
        }

        private void menuRptSale_Click(object sender, RoutedEventArgs e)
        {
            winRptSaleReports w=new winRptSaleReports();
            w.Owner = this;
            w.ShowDialog();
        }

        private void menuRptPurchase_Click(object sender, RoutedEventArgs e)
        {
            winRptPurReports w = new winRptPurReports();
            w.Owner = this;
            w.ShowDialog();
        }

        private void menuRptStock_Click(object sender, RoutedEventArgs e)
        {
            winRptStock w = new winRptStock();
            w.Owner = this;
            w.ShowDialog();
        }

        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            // Environment.Exit(0) ends the whole process with exit code 0 rather than closing this
            // window.
            Environment.Exit(0);
        }

        private void imgAcHeads_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // MouseButtonEventArgs derives from RoutedEventArgs, so the image handlers can pass
            // their arguments straight to the menu handlers, which ignore both arguments.
            menuMstAcHead_Click(sender, e);
        }

        private void imgCashEntry_MouseDown(object sender, MouseButtonEventArgs e)
        {
            menuTxnCash_Click(sender, e);
        }

        private void imgPurchaseEntry_MouseDown(object sender, MouseButtonEventArgs e)
        {
            menuTxnPurchase_Click(sender, e);
        }

        private void imgSaleEntry_MouseDown(object sender, MouseButtonEventArgs e)
        {
            menuTxnSale_Click(sender, e);
        }

        private void imgLedger_MouseDown(object sender, MouseButtonEventArgs e)
        {
            menuRptLedger_Click(sender, e);
        }

        private void imgPurchaseRpt_MouseDown(object sender, MouseButtonEventArgs e)
        {
            menuRptPurchase_Click(sender, e);
        }

        private void imgSaleRpt_MouseDown(object sender, MouseButtonEventArgs e)
        {
            menuRptSale_Click(sender, e);
        }

        private void imgStock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            menuRptStock_Click(sender, e);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Only F2 is acted on here; every other key passes through unchanged.
            if(e.Key==Key.F2)
            {
                winTxnNewFinYear w = new winTxnNewFinYear();
                w.Owner = this;
                w.ShowDialog();
            }
        }
    }
}

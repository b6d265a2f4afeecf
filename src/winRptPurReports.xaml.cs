/*
 * Lets the user pick a purchase report type, a date range and, for the party-wise type, one
 * account head, then builds the matching report and shows it in a modal viewer. Loading the window
 * fills the party list and sets default dates. The Show button checks the inputs before showReport
 * runs, and showReport relies on those checks having passed. showReport reads purchase rows and
 * firm details into one DataSet over two shared clsCommon connections. It then picks the report
 * class and heading for the chosen type and hands both to winCRViewer. In cmbType, index 0 is the
 * purchase register and index 1 is party wise throughout.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace Accounts
{
    /// <summary>
    /// Interaction logic for winRptPurReports.xaml
    /// </summary>
    public partial class winRptPurReports : Window
    {
        public winRptPurReports()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The party list is filled before the dates are set. From starts at clsCommon.gdStartDate.
        /// To is today, but if today is already past clsCommon.gdEndDate it is capped at gdEndDate,
        /// so the default range never runs beyond that bound.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            fillCombo();
            dtFrom.Text = clsCommon.gdStartDate.ToShortDateString();
            if (DateTime.Now.Date > clsCommon.gdEndDate)
            {
                dtTo.Text = clsCommon.gdEndDate.ToShortDateString();
            }
            else
            {
                dtTo.Text = DateTime.Now.Date.ToShortDateString();
            }
        }
        private void fillCombo()
        {
            fillAcHeads();
        }
        private void fillAcHeads()
        {
            SqlCommand cmd;
            string strSQl;
            strSQl = "SELECT DISTINCT A.HeadCode, A.HeadName FROM AccMstAcHeads AS A " +
                     "INNER JOIN AccTxnPurchase AS B ON A.HeadCode = B.Headcode";
            // The connection is shared through clsCommon and is opened only when closed. It is not
            // closed here, so later queries find it already open.
            if (clsCommon.con.State == ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }
            cmd = new SqlCommand(strSQl, clsCommon.con);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            da.Fill(dt);

            cmbParty.ItemsSource = dt.DefaultView;
            cmbParty.DisplayMemberPath = "HeadName";
            cmbParty.SelectedValuePath = "HeadCode";
        }
        /// <summary>
        /// The checks run in order and stop at the first failure. showReport reads
        /// SelectedDate.Value without checking it again, so it must only be reached after the date
        /// check here. Equal From and To dates pass and give a one-day range.
        /// </summary>
        private void btnShow_Click(object sender, RoutedEventArgs e)
        {
            if(cmbType.SelectedIndex<0)
            {
                MessageBox.Show("Please Select Report Type");
                return;
            }
            if (dtFrom.SelectedDate == null || dtTo.SelectedDate == null)
            {
                MessageBox.Show("Please Select Date");
                return;
            }
            if (dtTo.SelectedDate < dtFrom.SelectedDate)
            {
                MessageBox.Show("To Date Can't be Smaller Than From Date");
                dtTo.Focus();
                return;
            }
            showReport();
        }
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Only the party-wise type (index 1) shows the party list. Hidden keeps the combo's layout
        /// space. A party picked earlier stays selected while the combo is hidden, but showReport
        /// only looks at it for index 1.
        /// </summary>
        private void setComboBox()
        {
            if (cmbType.SelectedIndex == 1) //Party Wise
            {
                cmbParty.Visibility = Visibility.Visible;
            }
            else
            {
                cmbParty.Visibility = Visibility.Hidden;
            }
        }
        private void cmbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            setComboBox();
        }
        private void showReport()
        {
            SqlCommand cmd;
            string strSQL = "";

            // Both query texts select the same columns and filter on InvDate rather than VrDate.
            // BETWEEN includes both end dates. The dates are written as yyyy-MM-dd text, so the
            // query does not depend on the user's short-date format.
            if (cmbType.SelectedIndex == 0) //Purchase Register
            {
                strSQL = " SELECT        A.Vrno, A.VrDate,A.InvNo,A.InvDate, B.GSTIN, B.HeadName, C.Descr As State, A.TotalAmount, A.TotalDiscount, A.TotalTaxableAmt, A.TotalCGST, A.TotalSGST, "+
                         " A.TotalIGST, A.NetAmt FROM AccTxnPurchase AS A INNER JOIN AccMstAcHeads AS B ON A.Headcode = B.HeadCode LEFT OUTER JOIN AccMstState AS C ON B.StateID = C.id " +
                         " Where A.InvDate Between '"+ dtFrom.SelectedDate.Value.ToString("yyyy-MM-dd")+"' And '"+ dtTo.SelectedDate.Value.ToString("yyyy-MM-dd")+"'";
            }
            if (cmbType.SelectedIndex == 1) //Party Wise
            {
                strSQL = " SELECT        A.Vrno, A.VrDate,A.InvNo,A.InvDate, B.GSTIN, B.HeadName, C.Descr As State, A.TotalAmount, A.TotalDiscount, A.TotalTaxableAmt, A.TotalCGST, A.TotalSGST, " +
                          " A.TotalIGST, A.NetAmt FROM AccTxnPurchase AS A INNER JOIN AccMstAcHeads AS B ON A.Headcode = B.HeadCode LEFT OUTER JOIN AccMstState AS C ON B.StateID = C.id" +
                          " Where A.InvDate Between '" + dtFrom.SelectedDate.Value.ToString("yyyy-MM-dd") + "' And '" + dtTo.SelectedDate.Value.ToString("yyyy-MM-dd") + "'";
                // With no party chosen the filter is left off, so the party-wise report covers
                // every party in the range. The test further down that adds @HeadCode uses the
                // same condition. The two tests must stay in step, or the command would name a
                // parameter that was never supplied.
                if (cmbParty.SelectedIndex >= 0)
                {
                    strSQL = strSQL + " And A.HeadCode=@HeadCode";
                }
            }

            if (clsCommon.con.State == ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }
            cmd = new SqlCommand(strSQL, clsCommon.con);
            if (cmbType.SelectedIndex == 1 && cmbParty.SelectedIndex >= 0)
            {
                cmd.Parameters.AddWithValue("@HeadCode", cmbParty.SelectedValue);
            }
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            // The table name follows the report type, so each report class receives its rows under
            // its own name within the one DataSet.
            if (cmbType.SelectedIndex == 0)
            {
                da.Fill(ds, "PurchaseSummary");
            }
            else if (cmbType.SelectedIndex == 1)
            {
                da.Fill(ds, "PurchasePartyWise");
            }

            // Firm details come over the separate clsCommon.conFirm connection for the current
            // clsCommon.giFirmID. They are added to the same DataSet as a table named Firm, so one
            // SetDataSource call gives the report both the transactions and the company details.
            strSQL = "Select CompanyName,Address,PAN,GSTIN,TagLine,Mobile,BankName,AcNo,IFSC from FiMstFirm Where id=@FirmID";
            if (clsCommon.conFirm.State == ConnectionState.Closed)
            {
                clsCommon.conFirm.Open();
            }
            cmd = new SqlCommand(strSQL, clsCommon.conFirm);
            cmd.Parameters.AddWithValue("@FirmID", clsCommon.giFirmID);
            da = new SqlDataAdapter(cmd);
            da.Fill(ds, "Firm");




            // paramDescr carries the report heading. For the register type it reads 'Purchase
            // Summary From ', then the From date in dd/MM/yyyy form, then ' To ' and the To date
            // in the same form.
            ReportDocument cryRpt = null;
            ParameterFields paramFields = new ParameterFields();
            ParameterField ConditionParamField = new ParameterField();
            ParameterDiscreteValue ParamCondtionDiscreateVal = new ParameterDiscreteValue();
            if (cmbType.SelectedIndex == 0) //Purchase Register
            {
                cryRpt = new Accounts.Reports.rptPurchaseSummary();
                ParamCondtionDiscreateVal.Value = "Purchase Summary From " + dtFrom.SelectedDate.Value.ToString("dd/MM/yyyy") + " To " + dtTo.SelectedDate.Value.ToString("dd/MM/yyyy"); ;

            }
            else if (cmbType.SelectedIndex == 1) //Party Wise
            {
                cryRpt = new Accounts.Reports.rptPurchasePartyWise();
                ParamCondtionDiscreateVal.Value = "Party Wise Purchase Report From " + dtFrom.SelectedDate.Value.ToString("dd/MM/yyyy") + " To " + dtTo.SelectedDate.Value.ToString("dd/MM/yyyy");
            }
            ConditionParamField.Name = "paramDescr";
            ConditionParamField.CurrentValues.Add(ParamCondtionDiscreateVal);
            paramFields.Add(ConditionParamField);




            // ShowDialog blocks until the viewer is closed, so this window waits while the report
            // is open.
            cryRpt.SetDataSource(ds);
            winCRViewer _crv = new winCRViewer();
            _crv.CR.ViewerCore.ReportSource = cryRpt;
            _crv.CR.ViewerCore.ParameterFieldInfo = paramFields;
            _crv.ShowDialog();

        }

    }
}

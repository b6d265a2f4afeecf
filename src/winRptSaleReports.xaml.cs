/*
 * Builds sales reports: a sale register or a party-wise list over a chosen date range, optionally
 * narrowed to one account head, shown in a modal Crystal viewer. Window_Loaded fills the party
 * list from heads that have sales and sets the default dates. btnShow_Click checks the type and
 * dates before showReport runs. showReport gathers sale rows from clsCommon.con and firm details
 * from clsCommon.conFirm into one DataSet and passes it, with a heading parameter, to winCRViewer.
 * cmbType index 0 means the register and index 1 means party wise.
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
    /// Interaction logic for winRptSaleReports.xaml
    /// </summary>
    public partial class winRptSaleReports : Window
    {
        public winRptSaleReports()
        {
            InitializeComponent();
        }
        /// <summary>
        /// From defaults to clsCommon.gdStartDate. To defaults to today, or to clsCommon.gdEndDate
        /// when today is later than that, which keeps the range inside those bounds.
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
                     "INNER JOIN AccTxnSale AS B ON A.HeadCode = B.Headcode";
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
        /// Validation stops at the first failing check. showReport uses SelectedDate.Value
        /// directly, so both dates must be set before it is called. A To date equal to From is
        /// accepted.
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
        /// The party combo is shown only for the party-wise type. Hidden keeps its space in the
        /// layout, and the register query ignores any party still selected.
        /// </summary>
        private void setComboBox()
        {
            if (cmbType.SelectedIndex==1 ) //Party Wise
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
            string strSQL="";

            // The sale queries filter on VrDate and, unlike the purchase queries, select no
            // invoice number or date columns. BETWEEN includes both end dates, and the yyyy-MM-dd
            // text keeps the dates independent of the user's date format.
            if (cmbType.SelectedIndex==0) //Sale Register
            {
                strSQL = " SELECT        A.Vrno, A.VrDate, B.GSTIN, B.HeadName, C.Descr As State, A.TotalAmount, A.TotalDiscount, A.TotalTaxableAmt, A.TotalCGST, A.TotalSGST, " +
                          " A.TotalIGST, A.NetAmt FROM AccTxnSale AS A INNER JOIN AccMstAcHeads AS B ON A.Headcode = B.HeadCode LEFT OUTER JOIN AccMstState AS C ON B.StateID = C.id " +
                         " Where A.VrDate Between '"+ dtFrom.SelectedDate.Value.ToString("yyyy-MM-dd")+"' And '"+ dtTo.SelectedDate.Value.ToString("yyyy-MM-dd")+"'";
            }
            if (cmbType.SelectedIndex==1) //Party Wise
            {
                strSQL = " SELECT        A.Vrno, A.VrDate, B.GSTIN, B.HeadName, C.Descr As State, A.TotalAmount, A.TotalDiscount, A.TotalTaxableAmt, A.TotalCGST, A.TotalSGST, " +
                          " A.TotalIGST, A.NetAmt FROM AccTxnSale AS A INNER JOIN AccMstAcHeads AS B ON A.Headcode = B.HeadCode LEFT OUTER JOIN AccMstState AS C ON B.StateID = C.id" +
                          " Where A.VrDate Between '" + dtFrom.SelectedDate.Value.ToString("yyyy-MM-dd") + "' And '" + dtTo.SelectedDate.Value.ToString("yyyy-MM-dd") + "'";
                // The @HeadCode condition is appended only when a party is chosen. The same test
                // below decides whether the parameter is supplied, so both tests must stay in
                // step.
                if (cmbParty.SelectedIndex >= 0)
                {
                    strSQL = strSQL + " And A.HeadCode=@HeadCode";
                }
            }

            if (clsCommon.con.State==ConnectionState.Closed)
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
            // The rows go into the DataSet as SaleSummary or SalePartyWise according to the type,
            // next to the Firm table added below.
            if (cmbType.SelectedIndex == 0)
            {
                da.Fill(ds, "SaleSummary");
            }
            else if (cmbType.SelectedIndex == 1)
            {
                da.Fill(ds, "SalePartyWise");
            }

            // The company details for the current firm come over the second shared connection and
            // share the DataSet with the sale rows, so one SetDataSource call binds both.
            strSQL = "Select CompanyName,Address,PAN,GSTIN,TagLine,Mobile,BankName,AcNo,IFSC from FiMstFirm Where id=@FirmID";
            if (clsCommon.conFirm.State==ConnectionState.Closed)
            {
                clsCommon.conFirm.Open();
            }
            cmd = new SqlCommand(strSQL, clsCommon.conFirm);
            cmd.Parameters.AddWithValue("@FirmID", clsCommon.giFirmID);
            da = new SqlDataAdapter(cmd);
            da.Fill(ds, "Firm");




            ReportDocument cryRpt =null;
            ParameterFields paramFields = new ParameterFields();
            ParameterField ConditionParamField = new ParameterField();
            ParameterDiscreteValue ParamCondtionDiscreateVal = new ParameterDiscreteValue();
            // For the party-wise type, paramDescr becomes 'Party Wise Sale Report From ', then the
            // From date in dd/MM/yyyy form, then ' To ' and the To date in the same form.
            if (cmbType.SelectedIndex == 0) //Sale Register
            {
                cryRpt = new Accounts.Reports.rptSaleSummary();
                ParamCondtionDiscreateVal.Value = "Sale Summary From " + dtFrom.SelectedDate.Value.ToString("dd/MM/yyyy") + " To " + dtTo.SelectedDate.Value.ToString("dd/MM/yyyy"); ;

            }
            else if (cmbType.SelectedIndex == 1) //Party Wise
            {
                cryRpt = new Accounts.Reports.rptSalePartyWise();
                ParamCondtionDiscreateVal.Value = "Party Wise Sale Report From " + dtFrom.SelectedDate.Value.ToString("dd/MM/yyyy") + " To " + dtTo.SelectedDate.Value.ToString("dd/MM/yyyy");
            }
            ConditionParamField.Name = "paramDescr";
            ConditionParamField.CurrentValues.Add(ParamCondtionDiscreateVal);
            paramFields.Add(ConditionParamField);




            // The viewer is opened modally with ShowDialog, so this method returns only after the
            // report window is closed.
            cryRpt.SetDataSource(ds);
            winCRViewer _crv = new winCRViewer();
            _crv.CR.ViewerCore.ReportSource = cryRpt;
            _crv.CR.ViewerCore.ParameterFieldInfo = paramFields;
            _crv.ShowDialog();

        }

    }
}

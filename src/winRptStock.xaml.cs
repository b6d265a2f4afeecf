/*
 * Shows stock figures as at a chosen date in a grid, filtered by free text from a search box, and
 * can print the same data as a report in a modal viewer. The grid path and the print path both
 * call the stored procedure sp_STOCKREPORT on the shared clsCommon connection, passing the date
 * and the trimmed search text. Printing also adds the firm's details from clsCommon.conFirm to the
 * DataSet before the report is bound.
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
    /// Interaction logic for winRptStock.xaml
    /// </summary>
    public partial class winRptStock : Window
    {
        public winRptStock()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The date is set before FillDataGrid runs because that method reads
        /// dtAsOn.SelectedDate.Value. It defaults to today, capped at clsCommon.gdEndDate when
        /// today lies after it. The grid is filled once on load, and then focus moves to the search
        /// box.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DateTime.Now.Date > clsCommon.gdEndDate)
            {
                dtAsOn.Text = clsCommon.gdEndDate.ToShortDateString();
            }
            else
            {
                dtAsOn.Text = DateTime.Now.Date.ToShortDateString();
            }
            FillDataGrid();
            txtSearch.Focus();

        }
        /// <summary>
        /// Shows whatever rows the procedure returns for the date and search text. An empty search
        /// box is passed as an empty string, not as null. The date is sent as yyyy-MM-dd text
        /// rather than as a DateTime value. Binding to the new table's DefaultView replaces any
        /// earlier result in the grid.
        /// </summary>
        private void FillDataGrid()
        {
            SqlCommand cmd;
            string strSQL;
            string strCond = txtSearch.Text.Trim();

            strSQL = "sp_STOCKREPORT";

 
            if (clsCommon.con.State == ConnectionState.Closed)
                {
                    clsCommon.con.Open();
                }
                cmd = new SqlCommand(strSQL, clsCommon.con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EndDate", dtAsOn.SelectedDate.Value.ToString("yyyy-MM-dd"));
                cmd.Parameters.AddWithValue("@Cond", strCond);
               

            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            da.Fill(dt);
            dataGrid.ItemsSource = dt.DefaultView;
        }

        private void cmdShow_Click(object sender, RoutedEventArgs e)
        {
            // The check is on SelectedDate, so text the picker cannot parse is refused as well.
            if (dtAsOn.SelectedDate == null)
            {
                MessageBox.Show("Please Select Date");
                dtAsOn.Focus();
            }
            else
            {
                FillDataGrid();
            }
        }

        /// <summary>
        /// Printing reruns the procedure with the current date and search text instead of reusing
        /// the grid's rows. Any text typed since the last Show therefore applies to the printout,
        /// even though the grid itself was not refreshed.
        /// </summary>
        private void cmdPrint_Click(object sender, RoutedEventArgs e)
        {
            if (dtAsOn.SelectedDate == null)
            {
                MessageBox.Show("Please Select Date");
                dtAsOn.Focus();
            }
            else
            {
                SqlCommand cmd;
                string strSQL;
                string strCond = txtSearch.Text.Trim();

                strSQL = "sp_STOCKREPORT";

                if (clsCommon.con.State==ConnectionState.Closed)
                {
                    clsCommon.con.Open();
                }
                cmd = new SqlCommand(strSQL, clsCommon.con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EndDate", dtAsOn.SelectedDate.Value.ToString("yyyy-MM-dd"));
                cmd.Parameters.AddWithValue("@Cond", strCond);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                // The stock rows are stored under the table name Stock and the firm details under
                // Firm in the same DataSet, so one SetDataSource call gives the report both.
                da.Fill(ds, "Stock");

                strSQL = "Select CompanyName,Address,PAN,GSTIN,TagLine,Mobile,BankName,AcNo,IFSC from FiMstFirm  Where id=@FirmID";
                if (clsCommon.conFirm.State == ConnectionState.Closed)
                {
                    clsCommon.conFirm.Open();
                }
                cmd = new SqlCommand(strSQL, clsCommon.conFirm);
                cmd.Parameters.AddWithValue("@FirmID", clsCommon.giFirmID);
                da = new SqlDataAdapter(cmd);
                da.Fill(ds, "Firm");

                ParameterFields paramFields = new ParameterFields();
                ParameterField ConditionParamField = new ParameterField();
                ParameterDiscreteValue ParamCondtionDiscreateVal = new ParameterDiscreteValue();

                Accounts.Reports.rptStockReport rpt = new Accounts.Reports.rptStockReport();
                // The heading passed as paramDescr is 'Stock Report As On ' followed by the date
                // in dd/MM/yyyy form.
                ParamCondtionDiscreateVal.Value = "Stock Report As On " + dtAsOn.SelectedDate.Value.ToString("dd/MM/yyyy");
                ConditionParamField.Name = "paramDescr";
                ConditionParamField.CurrentValues.Add(ParamCondtionDiscreateVal);
                paramFields.Add(ConditionParamField);

                rpt.SetDataSource(ds);
                winCRViewer _crv = new winCRViewer();
                _crv.CR.ViewerCore.ReportSource = rpt;
                _crv.CR.ViewerCore.ParameterFieldInfo = paramFields;
                _crv.ShowDialog();
            }
        }

        private void cmdExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Lookup dialog that lists sale vouchers with party details, filters them as the user types, and
 * hands the chosen voucher number back to the owning sale entry window. FillDataGrid builds one
 * query from a fixed SELECT, an optional WHERE fragment and a descending sort. It binds @Value
 * only when a search value is given. Double-click or Enter on a row writes the row's first column
 * into the owner's pmVrNo and closes, so the owner must be a winTxnSaleEntry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Data;

namespace Accounts
{
    /// <summary>
    /// Interaction logic for winFindSale.xaml
    /// </summary>
    public partial class winFindSale : Window
    {
        public winFindSale()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FillDataGrid();
            txtSearch.Focus();
        }
        private void FillDataGrid(string sCondition = "", string sValue = null)
        {
            string sSQL;
            sSQL = "SELECT        A.Vrno As 'Vr No', CONVERT(varchar, A.VrDate, 103) AS  'Vr Date', B.HeadName As 'Party Name', A.Address,B.GSTIN,  A.TotalTaxableAmt As 'Taxable Amount', A.TotalCGST As 'CGST', A.TotalSGST As 'SGST', A.TotalIGST As 'IGST', A.NetAmt As 'Net Amount' ";

            sSQL += "FROM          AccTxnSale AS A INNER JOIN AccMstAcHeads AS B ON A.Headcode = B.HeadCode";

            if (sCondition!="")
            {
                sSQL += sCondition;
            }

            // Sorts on the first selected column, Vr No, with the highest value first.
            sSQL += " order By 1 Desc";

            // Uses the shared clsCommon.con connection, opening it only when it is closed and
            // leaving it open after the fill.
            if(clsCommon.con.State==ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }

            SqlCommand cmd = new SqlCommand(sSQL, clsCommon.con);
            if (sValue != null)
            {
                cmd.Parameters.AddWithValue("@Value", sValue);
            }
            SqlDataAdapter adapt = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            adapt.Fill(dt);
            dataGrid1.ItemsSource = dt.DefaultView;
            tbCount.Text = "Count : " + dataGrid1.Items.Count.ToString();
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            string sValue = txtSearch.Text;
            // The search text is bound as @Value and matched as a substring of the voucher number,
            // party name or GSTIN; an empty box gives '%%', which matches any non-null value.
            FillDataGrid(" Where A.Vrno like '%' + @Value + '%' or B.HeadName like '%' + @Value + '%' or B.GSTIN like '%' + @Value + '%'", sValue);
        }

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SetVrNo();
        }

        private void SetVrNo()
        {
            // With no row selected nothing happens and the dialog stays open.
            if (dataGrid1.SelectedItem == null) return;

            DataRowView drv = dataGrid1.SelectedItem as DataRowView;
            DataRow dr = drv.Row;

            // Vr No is column 0 of the SELECT; it is stored on the owner before Close so the owner
            // can read it once ShowDialog returns.
            winTxnSaleEntry w = (winTxnSaleEntry) Owner;
            w.pmVrNo = dr.ItemArray[0].ToString();

            this.Close();
        }

        private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking the key handled stops the DataGrid's own Enter handling, which would
                // otherwise move the selection to the next row before it is read.
                e.Handled = true;
                SetVrNo();
            }
        }

        private void txtSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key==Key.Down)
            {
                // The Down arrow moves focus from the search box into the grid so the list can be
                // browsed by keyboard.
                dataGrid1.Focus();
            }
        }
    }
}

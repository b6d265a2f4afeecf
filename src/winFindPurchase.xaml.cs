/*
 * Lists purchase vouchers joined with their party heads in a grid and filters them as the user
 * types. When a row is chosen, it hands that voucher number back to the owning purchase entry
 * window and closes. FillDataGrid builds the query, optionally adds a WHERE clause that uses the
 * @Search parameter, and shows the row count. The search box and the grid both route their keys
 * and clicks either into FillDataGrid or into SetVrNo.
 */
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Input;


namespace Accounts
{
	/// <summary>
	/// Interaction logic for winFindPurchase.xaml
	/// </summary>
	public partial class winFindPurchase : Window
	{
		public winFindPurchase()
		{
			this.InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			FillDataGrid();
			this.txtSearch.Focus();
		}

		private void FillDataGrid(string sCondition = "", string sSearch = "")
		{
			string sSql = "SELECT       A.VrNo As 'Vr No', A.Invno As 'Inovice No', CONVERT(varchar, A.InvDate, 103) AS  'Invoice Date', B.HeadName As 'Party Name', A.Address,B.GSTIN,  A.TotalTaxableAmt As 'Taxable Amount', A.TotalCGST As 'CGST', A.TotalSGST As 'SGST', A.TotalIGST As 'IGST', A.NetAmt As 'Net Amount' FROM          AccTxnPurchase AS A INNER JOIN AccMstAcHeads AS B ON A.Headcode = B.HeadCode";
			// The condition has to sit between the joined FROM clause and the ORDER BY, so it is
			// appended before the sort.
			if (sCondition != "")
			{
				sSql = sSql + sCondition;
			}
			sSql = sSql + " order By VrNo Desc";

			if (clsCommon.con.State == ConnectionState.Closed)
			{
				clsCommon.con.Open();
			}

			SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
			// The parameter is added only when a condition is passed, because the unfiltered query
			// has no @Search placeholder. The value is wrapped in % so that LIKE matches anywhere;
			// for example, "12" finds "A12B".
			if (sCondition != "")
			{
				cmd.Parameters.AddWithValue("@Search", "%" + sSearch + "%");
			}
			SqlDataAdapter da = new SqlDataAdapter(cmd);
			DataTable dt = new DataTable();
			da.Fill(dt);
			this.dataGrid1.ItemsSource = dt.DefaultView;
			this.tbCount.Text = "Count : " + this.dataGrid1.Items.Count.ToString();
		}

		private void txtSearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			string sTxt = this.txtSearch.Text;
			FillDataGrid(" Where A.Vrno like @Search or A.InvNo like @Search or B.HeadName like @Search or B.GSTIN like @Search", sTxt);
		}



		private void dataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			SetVrNo();
		}
		private void SetVrNo()
		{
			if (this.dataGrid1.SelectedItem == null) return;

			DataRowView r = this.dataGrid1.SelectedItem as DataRowView;
			DataRow row = r.Row;
			// The Owner must be a winTxnPurchaseEntry, or this cast throws; column 0 is the Vr No
			// column.
			winTxnPurchaseEntry w = (winTxnPurchaseEntry)this.Owner;
			w.pmVrNo = row.ItemArray[0].ToString();
			this.Close();
		}

		private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				e.Handled = true;
				SetVrNo();
			}
		}

		private void txtSearch_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// The Down arrow moves focus from the search box into the grid, so a row can be picked
			// with the keyboard and Return.
			if (e.Key == Key.Down)
			{
				this.dataGrid1.Focus();
			}
		}

	}
}

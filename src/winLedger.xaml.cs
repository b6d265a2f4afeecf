/*
 * Shows every account head with its closing balance and opens winLedgerMonth for the chosen head.
 * The balance is the sum of the head's ledger amounts plus its opening balance, labelled Cr. when
 * negative and Dr. otherwise. FillDataGrid runs the grouped query with an optional @Search filter.
 * Return or a double-click on a row passes the row's hidden HeadCode and its name to the monthly
 * window.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Input;


namespace Accounts
{
	/// <summary>
	/// Interaction logic for winLedger.xaml
	/// </summary>
	public partial class winLedger : Window
	{
		public winLedger()
		{
			this.InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			FillDataGrid();
		}

		private void FillDataGrid(string sCondition = "", string sSearch = "")
		{
			// The LEFT joins keep heads that have no ledger rows or no state, and isnull turns
			// their missing amounts into 0. For example, an opening balance of 500 with a ledger
			// sum of -800 gives -300, shown as "300 Cr.".
			string sSql = "SELECT A.HeadCode, A.HeadName,A.Address1 As 'Address',C.Descr As 'State',A.Mobile, iif(Sum(isnull(B.Amount,0))+isnull(A.OpeningBal,0)<0,Convert(nvarchar, Abs(Sum(isnull(B.Amount,0))+isnull(A.OpeningBal,0))) +' Cr.',Convert(nvarchar, Abs(Sum(isnull(B.Amount,0))+isnull(A.OpeningBal,0))) +' Dr.') As 'Closing Balance' FROM AccMstAcHeads AS A LEFT OUTER JOIN AccTxnLedger AS B ON A.HeadCode = B.HeadCode LEFT OUTER JOIN AccMstState As C ON A.StateID=C.id";
			if (sCondition != "")
			{
				// The filter must come before GROUP BY. GROUP BY lists every plain selected column
				// plus OpeningBal, which is used inside the aggregate expression.
				sSql = sSql + sCondition;
			}
			sSql = sSql + " GRoup By  A.HeadCode, A.HeadName,A.OpeningBal,A.Address1 ,C.Descr,A.Mobile";
			sSql =sSql +" order by A.HeadName";

			if (clsCommon.con.State == ConnectionState.Closed)
			{
				clsCommon.con.Open();
			}

			SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
			if (sCondition != "")
			{
				cmd.Parameters.AddWithValue("@Search", "%" + sSearch + "%");
			}
			SqlDataAdapter da = new SqlDataAdapter(cmd);
			DataTable dt = new DataTable();
			da.Fill(dt);
			this.dataGrid.ItemsSource = dt.DefaultView;
			// Column 0 holds HeadCode; it is hidden but still read by SetACHeadValues.
			this.dataGrid.Columns[0].Visibility = Visibility.Hidden;
			this.tbCount.Text = "Count : " + this.dataGrid.Items.Count.ToString(); 
		}

		private void txtHeadName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			// A query runs only when the text is longer than two characters or is blank after
			// trimming, so typing one or two characters leaves the grid unchanged.
			if (this.txtHeadName.Text.Length > 2 || this.txtHeadName.Text.Trim() == "")
			{
				string sTxt = this.txtHeadName.Text;

				// Starting with 1=1 lets further "And" clauses be appended without checking
				// whether a WHERE already exists.
				string sCondition=" Where 1=1";

				sCondition= sCondition + " And (A.HeadName like @Search or A.GSTIN like @Search or A.Mobile like @Search or C.Descr like @Search )";

				FillDataGrid(sCondition, sTxt);
			}
		}

		private void dataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			SetACHeadValues();
		}
		private void SetACHeadValues()
		{
			if (this.dataGrid.SelectedItem == null) return;

			DataRowView r = this.dataGrid.SelectedItem as DataRowView;
			DataRow row = r.Row;
			winLedgerMonth w = new winLedgerMonth();
			// A HeadCode cell that is not a number makes Convert.ToInt32 throw. The monthly window
			// is modal, so this window waits until it closes.
			w.piHeadCode = Convert.ToInt32(row.ItemArray[0].ToString());
			w.psHeadName = row.ItemArray[1].ToString();
			w.Owner = this;
			w.ShowDialog();


		}

		private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				e.Handled = true;
				SetACHeadValues();
			}
		}

		private void txtHeadName_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Up or Down is marked handled so the text box does not act on it, and focus jumps to
			// the grid.
			if (e.Key == Key.Up||e.Key==Key.Down)
			{
				e.Handled = true;
				this.dataGrid.Focus();
			}
		}
	}
}

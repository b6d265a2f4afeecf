/*
 * Shows one account head's ledger entries for one month, read from the sp_Ledger stored procedure.
 * The procedure uses the head code, month id and month code that the caller sets before showing
 * the window. Return or a double-click on an entry reads its voucher type from column 0 and its
 * voucher number from column 1. For types 5 and 7 it then opens the matching entry window modally
 * on that voucher.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Input;


namespace Accounts
{
	/// <summary>
	/// Interaction logic for winLedgerDetail.xaml
	/// </summary>
	public partial class winLedgerDetail : Window
	{
		public winLedgerDetail()
		{
			this.InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			FillDataGrid();
			// psHeadName is only displayed here, so the caller must set it before the window
			// loads; winLedgerMonth sets it to the head name with the month in brackets.
			this.txtbHeadName.Text = this.psHeadName;
		}

		private void FillDataGrid(string sCondition = "")
		{
			string sSql = "sp_Ledger";

			if (clsCommon.con.State == ConnectionState.Closed)
			{
				clsCommon.con.Open();
			}

			SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
			cmd.CommandType = CommandType.StoredProcedure;
			// These values are read once at load time; any property left unset is sent as 0.
			cmd.Parameters.AddWithValue("@HEADCODE", this.piHeadCode);
			cmd.Parameters.AddWithValue("@MonthID", this.piMonthID);
			cmd.Parameters.AddWithValue("@Month", this.piMonthCode);
			SqlDataAdapter da = new SqlDataAdapter(cmd);
			DataTable dt = new DataTable();
			da.Fill(dt);
			this.dataGrid.ItemsSource = dt.DefaultView;
			// Column 0 is the voucher type; it is hidden but still read by SetACHeadValues.
			this.dataGrid.Columns[0].Visibility = Visibility.Hidden;
		}

		private string _psHeadName;
		public string psHeadName
		{
			get
			{
				return _psHeadName;
			}
			set
			{
				_psHeadName = value;
			}
		}

		private int _piHeadCode;
		public int piHeadCode
		{
			get
			{
				return _piHeadCode;
			}
			set
			{
				_piHeadCode = value;
			}
		}

		private int _piMonthID;
		public int piMonthID
		{
			get
			{
				return _piMonthID;
			}
			set
			{
				_piMonthID = value;
			}
		}

		private int _piMonthCode;
		public int piMonthCode
		{
			get
			{
				return _piMonthCode;
			}
			set
			{
				_piMonthCode = value;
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

			// Both the type and the number must be positive, so rows where either is 0 or less
			// open nothing. A cell that is empty or not numeric makes Convert.ToInt32 throw a
			// FormatException.
			if (Convert.ToInt32(row.ItemArray[0].ToString()) > 0)
			{
				if (Convert.ToInt32(row.ItemArray[1].ToString()) > 0)
				{
					funcShowDetails(Convert.ToInt32(row.ItemArray[1].ToString()), Convert.ToInt32(row.ItemArray[0].ToString()));
				}
			}

		}

		private void funcShowDetails(int iVrNo, int iVrType)
		{
			// Only type 5 (winTxnSaleEntry) and type 7 (winTxnPurchaseEntry) open a window; any
			// other type leaves the switch with no action.
			switch (iVrType)
			{
				case 1:
					break;
				case 2:
					break;
				case 3:
					break;
				case 4:
					break;
				case 5:
					winTxnSaleEntry wSaleEntry = new winTxnSaleEntry();
					// The entry window receives the voucher number as text through pmVrNo before
					// it is shown.
					wSaleEntry.pmVrNo = iVrNo.ToString();
					wSaleEntry.Owner = this;
					wSaleEntry.ShowDialog();
					break;
				case 6:
					break;
				case 7:
					winTxnPurchaseEntry wPurchaseEntry = new winTxnPurchaseEntry();
					wPurchaseEntry.pmVrNo = iVrNo.ToString();
					wPurchaseEntry.Owner = this;
					wPurchaseEntry.ShowDialog();
					break;
				case 8:
					break;
			}
		}

		private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				e.Handled = true;
				SetACHeadValues();
			}
		}
	}
}

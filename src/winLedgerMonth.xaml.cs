/*
 * Lists one account head's figures month by month from the sp_LEDGER_MONTHLY stored procedure and
 * drills into winLedgerDetail for the chosen month. The caller sets piHeadCode and psHeadName
 * before showing it. When a row is opened with Return or a double-click, the two hidden first
 * columns are read as the month id and the month code.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Input;


namespace Accounts
{
	/// <summary>
	/// Interaction logic for winLedgerMonth.xaml
	/// </summary>
	public partial class winLedgerMonth : Window
	{
		public winLedgerMonth()
		{
			this.InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			FillDataGrid();
			this.txtbHeadName.Text = this.psHeadName;
		}

		private void FillDataGrid(string sCondition = "")
		{
			string sSql = "sp_LEDGER_MONTHLY";

			if (clsCommon.con.State == ConnectionState.Closed)
			{
				clsCommon.con.Open();
			}

			SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.AddWithValue("@HEADCODE", this.piHeadCode);
			SqlDataAdapter da = new SqlDataAdapter(cmd);
			DataTable dt = new DataTable();
			da.Fill(dt);
			this.dataGrid.ItemsSource = dt.DefaultView;
			// Columns 0 and 1 hold the month id and month code that SetACHeadValues passes on.
			this.dataGrid.Columns[0].Visibility = Visibility.Hidden;
			this.dataGrid.Columns[1].Visibility = Visibility.Hidden;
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

		private void dataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			SetACHeadValues();
		}
		private void SetACHeadValues()
		{
			if (this.dataGrid.SelectedItem == null) return;

			DataRowView r = this.dataGrid.SelectedItem as DataRowView;
			DataRow row = r.Row;

			// Only rows with a positive month id open the detail window; a row whose id is 0 does
			// nothing.
			if (Convert.ToInt32(row.ItemArray[0].ToString()) > 0)
			{
				winLedgerDetail w = new winLedgerDetail();
				w.piHeadCode = this.piHeadCode;
				// The head code is passed on from this window unchanged; only the month values
				// come from the selected row.
				w.piMonthID =Convert.ToInt32( row.ItemArray[0].ToString());
				w.piMonthCode = Convert.ToInt32(row.ItemArray[1].ToString());
				// The detail title is the head name followed by the third column in brackets; for
				// example, "Cash" and "X" become "Cash-(X)".
				w.psHeadName = this.psHeadName + "-(" + row.ItemArray[2].ToString() + ")";
				w.Owner = this;
				w.ShowDialog();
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

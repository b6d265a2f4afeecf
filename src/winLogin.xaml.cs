/*
 * Collects firm, financial year, user and password, then compares the password with the user's
 * stored value in the firm database. On success it opens MainWindow titled with the firm and year.
 * The firm connection is opened in the constructor, before the combos are filled on load. Picking
 * a firm stores its id in clsCommon.giFirmID and reloads the year list. Picking a year passes its
 * id to clsCommon.funcSetDB before login opens the accounts connection through
 * clsCommon.funcOpenDBCon.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;

namespace Accounts
{
	/// <summary>
	/// Interaction logic for winLogin.xaml
	/// </summary>
	public partial class winLogin : Window
	{
		public winLogin()
		{
			this.InitializeComponent();
			clsCommon.funcOpenFirmCon();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.FillCombo();
			this.txtpassword.Focus();
		}

		private void FillCombo()
		{
			clsCommon.funcFillFirm(ref cboFirm, "");
			clsCommon.funcFillUserName(ref cboUsername, "");
		}

		private void FillFinYear()
		{
			// Returns when nothing is selected or the selection has no value, leaving giFirmID and
			// the year list unchanged.
			if (this.cboFirm.SelectedIndex < 0) return;

			if (this.cboFirm.SelectedValue == null) return;
			clsCommon.giFirmID = Convert.ToInt32(this.cboFirm.SelectedValue.ToString());

			clsCommon.funcFillFinYear(ref cboFinYear, clsCommon.giFirmID);
		}

		private void cboFirm_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			FillFinYear();
		}

		private void funcSetAccDB(int iFinYrID)
		{
			clsCommon.funcSetDB(iFinYrID);
		}

		private void cboFinYear_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// The same guards apply here, so clearing the year list does not call funcSetDB.
			if (this.cboFinYear.SelectedIndex < 0) return;

			if (this.cboFinYear.SelectedValue == null) return;

			funcSetAccDB(Convert.ToInt32(this.cboFinYear.SelectedValue.ToString()));
		}

		private void Button_exit_Click(object sender, RoutedEventArgs e)
		{
			Environment.Exit(0);
		}

		private void Button_login_Click(object sender, RoutedEventArgs e)
		{
			if (ValidateLogin())
			{
				clsCommon.funcOpenDBCon();
				clsCommon.funcStetings();
				MainWindow w;
				w = new MainWindow();
				w.psTitle = cboFirm.Text + " (" + cboFinYear.Text + ")";
				// The login window is hidden while MainWindow runs modally, and it is closed only
				// after MainWindow returns.
				this.Hide();
				w.ShowDialog();

				this.Close();
			}
		}

		private bool CheckNull()
		{
			// The checks run in screen order and stop at the first missing entry, showing one
			// message and focusing that control.
			if (cboFirm.SelectedIndex < 0)
			{
				MessageBox.Show("Please Select Firm");
				cboFirm.Focus();
				return false;
			}
			else if (cboFinYear.SelectedIndex < 0)
			{
				MessageBox.Show("Please Select Fin. Year");
				cboFinYear.Focus();
				return false;
			}
			else if (cboUsername.SelectedIndex < 0)
			{
				MessageBox.Show("Please Select User Name");
				cboUsername.Focus();
				return false;
			}
			else if (this.txtpassword.Password.Trim() == "")
			{
				MessageBox.Show("Please Fill Password");
				txtpassword.Focus();
				return false;
			}

			return true;
		}

		private bool ValidateData()
		{
			return true;
		}

		private bool ValidateLogin()
		{
			if (CheckNull() == false) return false;
			if (ValidateData() == false) return false;

			// Only the entered password is trimmed before the exact, case-sensitive string
			// comparison below.
			string sOldPassword = this.txtpassword.Password.Trim();

			string strSql;
			strSql = "select  Password from FiMstUser where id=@id";

			if (clsCommon.conFirm.State == ConnectionState.Closed)
			{
				clsCommon.conFirm.Open();
			}

			var command = new SqlCommand(strSql, clsCommon.conFirm);
			// The id comes from the user combo's SelectedValue; CheckNull has already ensured that
			// a user is selected.
			command.Parameters.AddWithValue("@id", this.cboUsername.SelectedValue.ToString());

			string sDescriptedPwd;
			SqlDataAdapter da = new SqlDataAdapter(command);
			DataTable dt = new DataTable();
			da.Fill(dt);
			// An unknown user id returns false without any message; only a user who is found but
			// whose password differs triggers "Wrong Password".
			if (dt.Rows.Count > 0)
			{
				sDescriptedPwd = dt.Rows[0][0].ToString();
				if (sOldPassword == sDescriptedPwd)
				{
					return true;
				}
				else
				{
					MessageBox.Show("Wrong Password", "Error!!", MessageBoxButton.OK, MessageBoxImage.Error);
					return false;
				}
			}
			return false;
		}
	}
}

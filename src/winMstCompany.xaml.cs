/*
 * Maintains the rows of the AccMstCompany table from a window. A grid lists the rows, and the two
 * text boxes are used both for saving and for searching. The fields mbUpdateTag and miID carry the
 * edit state from the double-click handler to funcSaveData, and funcClearForm puts the form back
 * into insert mode. Every database step uses the shared clsCommon connection: it is opened only if
 * it is closed and is left open afterwards. A save runs in a transaction that is committed or
 * rolled back before the form is reset and the grid reloaded.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;

namespace Accounts
{
    /// <summary>
    /// Interaction logic for winMstCompany.xaml
    /// </summary>
    public partial class winMstCompany : Window
    {
        #region "Variable Declaration"
        /// <summary>
        /// True while a loaded row is being edited. funcSaveData chooses update over insert on this
        /// flag, so it must change together with miID.
        /// </summary>
        bool mbUpdateTag = false;
        /// <summary>
        /// Id of the row being edited, or 0 when none is loaded. It is put into the update's where
        /// clause and into FillData's query.
        /// </summary>
        int miID = 0;
        #endregion "Variable Declaration"
        public winMstCompany()
        {
            InitializeComponent();
        }
        #region "Function"
        /// <summary>
        /// Putting the flag and id back to their defaults here is what makes the next save an
        /// insert rather than an update of the last edited row.
        /// </summary>
        private void funcClearForm()
        {
            miID = 0;
            txtCode.Text = "";
            txtDescr.Text = "";
            txtCode.Focus();
            mbUpdateTag = false;
        }
        /// <summary>
        /// Fields are checked in screen order and the check stops at the first blank one. Text is
        /// trimmed first, so a code of only spaces counts as blank.
        /// </summary>
        private bool CheckNull()
        {
            if (txtCode.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill Code");
                txtCode.Focus();
                return false;
            }
            if (txtDescr.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill Description");
                txtDescr.Focus();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Always returns true, so in this window only CheckNull can stop a save.
        /// </summary>
        private bool ValidateData()
        {
            return true;
        }
        private void funcSaveData()
        {
            string sCode, sDescr;
            SqlTransaction trnsData = null;
            bool TrnStart = false;
            if (CheckNull() == false)
            { return; }
            if (ValidateData() == false)
            { return; }
            sCode = txtCode.Text.Trim();
            // Each single quote is doubled so the value stays inside the quoted literal built
            // below. For example, O'Brien becomes O''Brien, which the database stores as O'Brien.
            sCode = sCode.Replace("'", "''");
            sDescr = txtDescr.Text.Trim();
            sDescr = sDescr.Replace("'", "''");
            string[] CField = new string[2];
            string[] CVal = new string[2];
            int I = 0;

            CField[I] = "Code"; CVal[I] = "'" + sCode + "'"; I++;
            CField[I] = "Descr"; CVal[I] = "'" + sDescr + "'";
            try
            {
                if (clsCommon.con.State == ConnectionState.Closed)
                {
                    clsCommon.con.Open();
                }
                trnsData = clsCommon.con.BeginTransaction();
                // TrnStart is set only once BeginTransaction has succeeded and is cleared right
                // after Commit. The catch block therefore rolls back only a live transaction, and
                // a failure while refreshing the grid after commit is just reported.
                TrnStart = true;
                if (mbUpdateTag == false)
                {
                    clsCommon.funcInsertData("AccMstCompany", CField, CVal, I, ref trnsData);
                }
                else
                {
                    clsCommon.funcUpdateData("AccMstCompany", CField, CVal, I, ref trnsData, " id=" + miID);
                }
                trnsData.Commit();
                TrnStart = false;
                MessageBox.Show("Data Saved", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                // After commit the buttons return to new mode and the form is cleared. The grid is
                // then reloaded without a filter, so the saved row shows even if a search was
                // active.
                ChangeFunc(1);
                funcClearForm();
                funcFillDataGrid();
            }
            catch (Exception ex)
            {
                if (TrnStart)
                { trnsData.Rollback(); }
                MessageBox.Show(ex.Message.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally { }
        }
        #endregion "Function"
        #region "Event Handling"
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            funcSaveData();
        }
        /// <summary>
        /// sCondition is appended right after the table name, so it must begin with a space and be
        /// a complete clause, such as FindData's " Where ...". Row_Number gives 1, 2, 3 in id order
        /// for the S No column. The id stays in column 0, hidden from view but read through
        /// ItemArray[0] by the double-click and delete handlers.
        /// </summary>
        private void funcFillDataGrid(string sCondition = "")
        {
            string sSql = "select id,Row_Number() over(order by id) as 'S No',Code,Descr from AccMstCompany ";
            if (sCondition != "")
            {
                sSql = sSql + sCondition;
            }
            if (clsCommon.con.State == ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }
            SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
            SqlDataAdapter da = new SqlDataAdapter(cmd);

            DataTable dt = new DataTable();
            da.Fill(dt);
            dataGrid.ItemsSource = dt.DefaultView;
            dataGrid.Columns[0].Visibility = Visibility.Hidden;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            funcFillDataGrid();
            ChangeFunc(1);
        }
        /// <summary>
        /// The id comes from the grid's hidden first column, and the text is then reloaded from the
        /// database. The mode switch and the flag come after this, so the form shows the row before
        /// Update is offered.
        /// </summary>
        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dataGrid.SelectedItem == null) return;
            DataRowView dlr = this.dataGrid.SelectedItem as DataRowView;
            DataRow dr = dlr.Row;
            miID = Convert.ToInt32(dr.ItemArray[0]);
            FillData();
            ChangeFunc(2);
            mbUpdateTag = true;
        }
        /// <summary>
        /// 1 selects new mode and 2 selects modify mode; any other value changes nothing. In modify
        /// mode Find is disabled and Cancel is enabled.
        /// </summary>
        private void ChangeFunc(int iType)
        {
            if (iType == 1) //New Mode
            {
                btnAdd.Content = "Add";
                btnCancel.IsEnabled = false;
                btnFind.IsEnabled = true;
            }
            if (iType == 2) //Modify Mode
            {
                btnAdd.Content = "Update";
                btnCancel.IsEnabled = true;
                btnFind.IsEnabled = false;
            }
        }
        /// <summary>
        /// If no row has that id, the query returns nothing and the text boxes keep whatever they
        /// held.
        /// </summary>
        private void FillData()
        {
            string sSql = "select Code,Descr from AccMstCompany where Id=" + miID;
            if (clsCommon.con.State == ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }
            SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
            SqlDataAdapter da = new SqlDataAdapter(cmd);

            DataTable dt = new DataTable();
            da.Fill(dt);
            if (dt.Rows.Count > 0)
            {
                txtCode.Text = dt.Rows[0][0].ToString();
                txtDescr.Text = dt.Rows[0][1].ToString();
            }
        }
        /// <summary>
        /// Cancel only clears the form and restores the buttons. Nothing is written to the
        /// database.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ChangeFunc(1);
            funcClearForm();
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            FindData();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Each box becomes a contains pattern. For example, code AB gives Code like '%AB%'. A
        /// blank box gives '%%', which matches any non-null value, so filling only one box filters
        /// on that column alone.
        /// </summary>
        private void FindData()
        {
            string sCode, sDescr;
            sCode = txtCode.Text.Trim();
            sCode = sCode.Replace("'", "''");
            sDescr = txtDescr.Text.Trim();
            sDescr = sDescr.Replace("'", "''");
            string sCondition = " Where Code like '%" + sCode + "%' And Descr like '%" + sDescr + "%'";
            funcFillDataGrid(sCondition);
        }

        /// <summary>
        /// On a failed delete the handler returns before the refresh, so the grid keeps its current
        /// rows.
        /// </summary>
        private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (dataGrid.SelectedItem == null) return;
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                if (MessageBox.Show("Do You Want To Delete?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    DataRowView dlr = this.dataGrid.SelectedItem as DataRowView;
                    DataRow dr = dlr.Row;
                    SqlCommand cmd;
                    // The delete is sent without checking for products that reference this
                    // company. Whether it succeeds depends on the database's constraints; a
                    // refused delete is shown as an error.
                    string sSql = "delete from AccMstCompany where ID=" + Convert.ToInt32(dr.ItemArray[0]);
                    try
                    {
                        if (clsCommon.con.State == ConnectionState.Closed)
                        {
                            clsCommon.con.Open();
                        }
                        cmd = new SqlCommand(sSql, clsCommon.con);
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    funcFillDataGrid();
                }
            }
        }
        #endregion "Event Handling"
    }
}

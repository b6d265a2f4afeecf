/*
 * Maintains the city list in AccMstCity through one description box and a grid. Double-clicking a
 * grid row copies its id and description into the form and switches to modify mode, after which
 * Add updates that row instead of inserting one. miID and mbUpdateTag carry this state between the
 * handlers and are reset together by funcClearForm, while ChangeFunc matches the button labels and
 * enabled buttons to the mode. Each database step uses the shared clsCommon.con and opens it first
 * if it is closed.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Data.SqlClient;

namespace Accounts
{
    /// <summary>
    /// Interaction logic for winMstCity.xaml
    /// </summary>
    public partial class winMstCity : Window
    {
        #region "Variable Declaration"
        /// <summary>
        /// False means Add inserts a new row, and true means it updates the city whose id is in
        /// miID.
        /// </summary>
        bool mbUpdateTag = false;
        int miID = 0;
        #endregion "Variable Declaration"
        public winMstCity()
        {
            InitializeComponent();
        }
        #region "Function"
        private void funcClearForm()
        {
            miID = 0;
            txtDescr.Text = "";
            txtDescr.Focus();
            mbUpdateTag = false;
        }
        private bool CheckNull()
        {
            if (txtDescr.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill Description");
                txtDescr.Focus();
                return false;
            }
            return true;
        }
        private void funcSaveData()
        {
            SqlTransaction trnsData = null;
            bool TrnStart = false;
            // Validation runs before any SQL is built or a transaction begun, so rejected input
            // touches no data.
            if (CheckNull() == false)
            { return; }
            string sSql;
            if (mbUpdateTag == false)
            {
                sSql = "insert into AccMstCity(Descr) values(@Descr)";
            }
            else
            {
                sSql = "Update AccMstCity Set Descr=@Descr Where id=@ID";
            }
            try
            {
                if (clsCommon.con.State == ConnectionState.Closed)
                {
                    clsCommon.con.Open();
                }
                trnsData = clsCommon.con.BeginTransaction();
                // TrnStart tells the catch block whether a transaction is open; it is cleared
                // right after Commit so that an exception from the later refresh does not try to
                // roll back a committed transaction.
                TrnStart = true;
                SqlCommand cmd = new SqlCommand(sSql, clsCommon.con, trnsData);
                cmd.Parameters.AddWithValue("@Descr", txtDescr.Text.Trim());
                cmd.Parameters.AddWithValue("@ID", miID);
                cmd.ExecuteNonQuery();
                trnsData.Commit();
                TrnStart = false;
                MessageBox.Show("Data Saved", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                // After the commit the form returns to new mode and is cleared, and the grid is
                // reloaded so the saved row shows with its renumbered S No.
                ChangeFunc(1);
                funcClearForm();
                funcFillDataGrid();
            }
            catch (Exception ex)
            {
                // If Open or BeginTransaction throws, TrnStart is still false and trnsData may be
                // null, so no rollback is tried.
                if (TrnStart)
                { trnsData.Rollback(); }
                MessageBox.Show(ex.Message.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion "Function"
        #region "Event Handling"
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            funcSaveData();
        }
        /// <summary>
        /// sCondition is appended as raw SQL and must include its own WHERE; sValue fills its
        /// @Value. Column 0 is the id, which is hidden, and the double-click handler reads it by
        /// position.
        /// </summary>
        private void funcFillDataGrid(string sCondition = "", string sValue = null)
        {
            // S No is a display position, not the id: ids 3, 7 and 9 show as 1, 2 and 3, and a
            // filtered list renumbers from 1.
            string sSql = "select id,Row_Number() over(order by id) as 'S No',Descr from AccMstCity ";
            if (sCondition != "")
            {
                sSql = sSql + sCondition;
            }
            if (clsCommon.con.State == ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }
            // @Value is bound only when a value is passed, so a condition naming @Value must come
            // with one.
            SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
            if (sValue != null)
            {
                cmd.Parameters.AddWithValue("@Value", sValue);
            }
            SqlDataAdapter da = new SqlDataAdapter(cmd);

            DataTable dt = new DataTable();
            da.Fill(dt);
            dataGrid.ItemsSource = dt.DefaultView;
            // The hidden column still carries the id that the double-click and Delete handlers
            // read by position.
            dataGrid.Columns[0].Visibility = Visibility.Hidden;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            funcFillDataGrid();
            ChangeFunc(1);
        }
        /// <summary>
        /// The grid already holds the one field, so it is copied from the row.
        /// </summary>
        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dataGrid.SelectedItem == null) return;
            DataRowView dlr = this.dataGrid.SelectedItem as DataRowView;
            DataRow dr = dlr.Row;
            // Index 0 is the hidden id and index 2 is Descr, because index 1 holds the computed S
            // No.
            miID = Convert.ToInt32(dr.ItemArray[0]);
            txtDescr.Text = dr.ItemArray[2].ToString();
            ChangeFunc(2);
            // From here Add updates the row with id miID until Cancel or a successful save resets
            // the mode.
            mbUpdateTag = true;
        }
        private void ChangeFunc(int iType)
        {
            // Modify mode relabels Add as Update, enables Cancel and disables Find; any iType
            // other than 1 or 2 changes nothing.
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
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ChangeFunc(1);
            funcClearForm();
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            // The search term is the description box itself; an empty box gives '%%', which
            // matches every row, and 'ab' matches any description containing ab.
            funcFillDataGrid(" Where Descr like '%' + @Value + '%'", txtDescr.Text.Trim());
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (dataGrid.SelectedItem == null) return;
            // Only the Delete key acts, and only after Yes; the id comes from the hidden column of
            // the selected row, and the grid is reloaded afterwards.
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                if (MessageBox.Show("Do You Want To Delete?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    DataRowView dlr = this.dataGrid.SelectedItem as DataRowView;
                    DataRow dr = dlr.Row;
                    string sSql = "delete from AccMstCity where id=@ID";
                    if (clsCommon.con.State == ConnectionState.Closed)
                    {
                        clsCommon.con.Open();
                    }
                    SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
                    cmd.Parameters.AddWithValue("@ID", Convert.ToInt32(dr.ItemArray[0]));
                    cmd.ExecuteNonQuery();
                    funcFillDataGrid();
                }
            }
        }
        #endregion "Event Handling"
    }
}

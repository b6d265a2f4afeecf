/*
 * Maintains the tax rates in AccMstTax: a description plus CGST, SGST and IGST rates entered as
 * text. Saving checks in two stages, first that no box is empty and then that each rate passes
 * winMstProduct.IsNumber, and only then inserts or updates inside a transaction. Double-clicking a
 * row records its id, and FillData then re-reads that row from the database to fill the form. A
 * keystroke filter on the rate boxes refuses input that cannot form a decimal number.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;

namespace Accounts
{
    /// <summary>
    /// Interaction logic for winMstTax.xaml
    /// </summary>
    public partial class winMstTax : Window
    {
        #region "Variable Declaration"
        /// <summary>
        /// False means Add inserts a new row, and true means it updates the tax whose id is in
        /// miID.
        /// </summary>
        bool mbUpdateTag = false;
        int miID = 0;
        #endregion "Variable Declaration"
        public winMstTax()
        {
            InitializeComponent();
        }
        #region "Function"
        private void funcClearForm()
        {
            miID = 0;
            txtDescr.Text = "";
            // The rates reset to "0" rather than to empty, so a new entry does not have to fill
            // every rate to get past CheckNull.
            txtCGST.Text = "0";
            txtSGST.Text = "0";
            txtIGST.Text = "0";
            txtDescr.Focus();
            mbUpdateTag = false;
        }
        private bool CheckNull()
        {
            // Checks stop at the first empty box, which gets the message and the focus, in the
            // order description, CGST, SGST, IGST.
            if (txtDescr.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill Description");
                txtDescr.Focus();
                return false;
            }
            if (txtCGST.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill CGST");
                txtCGST.Focus();
                return false;
            }
            if (txtSGST.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill SGST");
                txtSGST.Focus();
                return false;
            }
            if (txtIGST.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill IGST");
                txtIGST.Focus();
                return false;
            }
            return true;
        }
        /// <summary>
        /// The rates are checked as winMstProduct checks its Rate.
        /// </summary>
        private bool ValidateData()
        {
            // The keystroke filter still admits text such as a lone '.', and pasted text does not
            // pass through it, so each rate is checked again here; CheckNull has already rejected
            // empty boxes.
            if (!winMstProduct.IsNumber(txtCGST.Text.Trim()))
            {
                MessageBox.Show("Please Fill Valid CGST");
                txtCGST.Focus();
                return false;
            }
            if (!winMstProduct.IsNumber(txtSGST.Text.Trim()))
            {
                MessageBox.Show("Please Fill Valid SGST");
                txtSGST.Focus();
                return false;
            }
            if (!winMstProduct.IsNumber(txtIGST.Text.Trim()))
            {
                MessageBox.Show("Please Fill Valid IGST");
                txtIGST.Focus();
                return false;
            }
            return true;
        }
        private void funcSaveData()
        {
            SqlTransaction trnsData = null;
            bool TrnStart = false;
            if (CheckNull() == false)
            { return; }
            // Both checks pass before any SQL is built, so a rejected form never opens a
            // transaction.
            if (ValidateData() == false)
            { return; }
            string sSql;
            if (mbUpdateTag == false)
            {
                sSql = "insert into AccMstTax(Descr,CGST,SGST,IGST) values(@Descr,@CGST,@SGST,@IGST)";
            }
            else
            {
                sSql = "Update AccMstTax Set Descr=@Descr,CGST=@CGST,SGST=@SGST,IGST=@IGST Where ID=@ID";
            }
            try
            {
                if (clsCommon.con.State == ConnectionState.Closed)
                {
                    clsCommon.con.Open();
                }
                trnsData = clsCommon.con.BeginTransaction();
                // Cleared after Commit so that a failure in the later refresh cannot attempt a
                // rollback of committed data; if Open or BeginTransaction throws, it is still
                // false and no rollback is tried.
                TrnStart = true;
                SqlCommand cmd = new SqlCommand(sSql, clsCommon.con, trnsData);
                cmd.Parameters.AddWithValue("@Descr", txtDescr.Text.Trim());
                // The rates go as trimmed strings, so the server converts them to the columns'
                // types; a value a column cannot take makes ExecuteNonQuery throw, and the catch
                // rolls the transaction back.
                cmd.Parameters.AddWithValue("@CGST", txtCGST.Text.Trim());
                cmd.Parameters.AddWithValue("@SGST", txtSGST.Text.Trim());
                cmd.Parameters.AddWithValue("@IGST", txtIGST.Text.Trim());
                cmd.Parameters.AddWithValue("@ID", miID);
                cmd.ExecuteNonQuery();
                trnsData.Commit();
                TrnStart = false;
                MessageBox.Show("Data Saved", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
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
            // S No is computed per query, so ids 4, 5 and 8 show as 1, 2 and 3; the grid's
            // positions depend on this select list, while FillData uses its own.
            string sSql = "select ID,Row_Number() over(order by ID) as 'S No',Descr,CGST,SGST,IGST from AccMstTax ";
            if (sCondition != "")
            {
                sSql = sSql + sCondition;
            }
            if (clsCommon.con.State == ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }
            SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
            if (sValue != null)
            {
                cmd.Parameters.AddWithValue("@Value", sValue);
            }
            SqlDataAdapter da = new SqlDataAdapter(cmd);

            DataTable dt = new DataTable();
            da.Fill(dt);
            dataGrid.ItemsSource = dt.DefaultView;
            // Hidden column 0 holds ID, which the double-click and Delete handlers read by
            // position.
            dataGrid.Columns[0].Visibility = Visibility.Hidden;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            funcFillDataGrid();
            ChangeFunc(1);
        }
        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dataGrid.SelectedItem == null) return;
            DataRowView dlr = this.dataGrid.SelectedItem as DataRowView;
            DataRow dr = dlr.Row;
            // miID must be set before FillData, which queries by it.
            miID = Convert.ToInt32(dr.ItemArray[0]);
            // The form is filled from the stored row, not from the grid, so values changed since
            // the grid was loaded still appear.
            FillData();
            // If the row has gone, FillData finds nothing and leaves the boxes as they were, yet
            // the form still enters modify mode for that id.
            ChangeFunc(2);
            mbUpdateTag = true;
        }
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
        private void FillData()
        {
            // Columns are read by position, so this select list must keep the order Descr, CGST,
            // SGST, IGST.
            string sSql = "select Descr,CGST,SGST,IGST from AccMstTax where ID=@ID";
            if (clsCommon.con.State == ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }
            SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
            cmd.Parameters.AddWithValue("@ID", miID);
            SqlDataAdapter da = new SqlDataAdapter(cmd);

            DataTable dt = new DataTable();
            da.Fill(dt);
            if (dt.Rows.Count > 0)
            {
                txtDescr.Text = dt.Rows[0][0].ToString();
                txtCGST.Text = dt.Rows[0][1].ToString();
                txtSGST.Text = dt.Rows[0][2].ToString();
                txtIGST.Text = dt.Rows[0][3].ToString();
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ChangeFunc(1);
            funcClearForm();
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            // Find filters by the description box only and ignores the rates; an empty box matches
            // every row.
            funcFillDataGrid(" Where Descr like '%' + @Value + '%'", txtDescr.Text.Trim());
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// As in winMstProduct: digits with at most one '.', checked on the text as it would look
        /// after the keystroke.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The first branch admits a leading point followed by digits, such as ".5"; the second
            // admits digits with at most one point, such as "12.", "12.5" or "".
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            // The candidate is the current text with the typed characters inserted at the caret,
            // and setting Handled to true drops the keystroke; typing '.' into "1.2" gives "1.2."
            // and is refused.
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
        }

        private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (dataGrid.SelectedItem == null) return;
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                // After Yes the id comes from the hidden column of the selected row, and the grid
                // reloads, renumbering S No.
                if (MessageBox.Show("Do You Want To Delete?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    DataRowView dlr = this.dataGrid.SelectedItem as DataRowView;
                    DataRow dr = dlr.Row;
                    string sSql = "delete from AccMstTax where ID=@ID";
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

/*
 * Maintains product rows in AccMstProduct. Each product points by id to a company, a tax and a
 * unit, which are chosen from combo boxes filled from their own tables. A grid lists the products
 * joined with those names. A double-click or the Enter key copies the selected grid row into the
 * form and switches to update mode through mbUpdateTag and miID. funcSaveData then inserts or
 * updates inside a transaction on the shared clsCommon connection. FindData builds a filter from
 * whichever fields are filled. Pressing F2 in the company combo opens the company window as a
 * dialog and reloads the company list when it closes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;

namespace Accounts
{
    /// <summary>
    /// Interaction logic for winMstProduct.xaml
    /// </summary>
    public partial class winMstProduct : Window
    {
        #region "Variable Declaration"
        /// <summary>
        /// Chooses update over insert in funcSaveData. It is set by FillData and cleared by
        /// funcClearForm.
        /// </summary>
        bool mbUpdateTag = false;
        /// <summary>
        /// Id of the product being edited, or 0 when none is loaded. It is used only in the
        /// update's where clause.
        /// </summary>
        int miID = 0;
        #endregion "Variable Declaration"
        public winMstProduct()
        {
            InitializeComponent();
        }
        #region "Function"
        /// <summary>
        /// Rate and opening quantity are reset to "0", not to blank, so CheckNull passes them and
        /// FindData ignores them as filters. The combos are reset to no selection.
        /// </summary>
        private void funcClearForm()
        {
            miID = 0;
            cmbCompany.SelectedIndex = -1;
            txtHSNCode.Text = "";
            txtDescr.Text = "";
            txtRate.Text = "0";
            txtOPQty.Text = "0";
            cmbTax.SelectedIndex = -1;
            cmbUnit.SelectedIndex = -1;
            txtHSNCode.Focus();
            mbUpdateTag = false;
        }
        /// <summary>
        /// Checks run in screen order and stop at the first missing field, which receives focus.
        /// The combos count as missing when SelectedIndex is below zero.
        /// </summary>
        private bool CheckNull()
        {
            if (cmbCompany.SelectedIndex < 0)
            {
                MessageBox.Show("Please Select Company");
                cmbCompany.Focus();
                return false;
            }
            if (txtHSNCode.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill HSN Code");
                txtHSNCode.Focus();
                return false;
            }
            if (txtDescr.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill Description");
                txtDescr.Focus();
                return false;
            }
            if (txtRate.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill Rate");
                txtRate.Focus();
                return false;
            }
            if (txtOPQty.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill Opening Qty");
                txtOPQty.Focus();
                return false;
            }
            if (cmbTax.SelectedIndex < 0)
            {
                MessageBox.Show("Please Select Tax");
                cmbTax.Focus();
                return false;
            }
            if (cmbUnit.SelectedIndex < 0)
            {
                MessageBox.Show("Please Select Unit");
                cmbUnit.Focus();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Runs only after CheckNull, so both texts are already non-blank here. They are parsed
        /// with IsNumber after trimming.
        /// </summary>
        private bool ValidateData()
        {
            if (!IsNumber(txtRate.Text.Trim()))
            {
                MessageBox.Show("Please Fill Valid Rate");
                txtRate.Focus();
                return false;
            }
            if (!IsNumber(txtOPQty.Text.Trim()))
            {
                MessageBox.Show("Please Fill Valid Opening Qty");
                txtOPQty.Focus();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Uses invariant culture and allows only a decimal point and a leading sign. For example,
        /// "12.50" and "-3" pass, while "1,000", "1e3" and " 5" fail. A comma decimal separator
        /// fails whatever the machine's culture is.
        /// </summary>
        internal static bool IsNumber(string sValue)
        {
            decimal dValue;
            return decimal.TryParse(sValue, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out dValue);
        }
        /// <summary>
        /// Only text values are quoted and have their quotes doubled. Rate, OPQty and the three
        /// combo ids go in as bare numbers, which relies on ValidateData and CheckNull having
        /// passed first.
        /// </summary>
        private void funcSaveData()
        {
            string sHSNCode, sDescr, sRate, sOPQty;
            SqlTransaction trnsData = null;
            bool TrnStart = false;
            if (CheckNull() == false)
            { return; }
            if (ValidateData() == false)
            { return; }
            sHSNCode = txtHSNCode.Text.Trim();
            sHSNCode = sHSNCode.Replace("'", "''");
            sDescr = txtDescr.Text.Trim();
            sDescr = sDescr.Replace("'", "''");
            sRate = txtRate.Text.Trim();
            sOPQty = txtOPQty.Text.Trim();
            string[] CField = new string[7];
            string[] CVal = new string[7];
            int I = 0;

            // SelectedValue is read without a null test. CheckNull has already required each of
            // the three combos to have a selection.
            CField[I] = "CompID"; CVal[I] = cmbCompany.SelectedValue.ToString(); I++;
            CField[I] = "HSNCode"; CVal[I] = "'" + sHSNCode + "'"; I++;
            CField[I] = "Descr"; CVal[I] = "'" + sDescr + "'"; I++;
            CField[I] = "Rate"; CVal[I] = sRate; I++;
            CField[I] = "OPQty"; CVal[I] = sOPQty; I++;
            CField[I] = "TaxID"; CVal[I] = cmbTax.SelectedValue.ToString(); I++;
            CField[I] = "UnitID"; CVal[I] = cmbUnit.SelectedValue.ToString();
            try
            {
                if (clsCommon.con.State == ConnectionState.Closed)
                {
                    clsCommon.con.Open();
                }
                trnsData = clsCommon.con.BeginTransaction();
                // As in the company window, TrnStart limits the rollback to a transaction that has
                // begun and not yet been committed.
                TrnStart = true;
                if (mbUpdateTag == false)
                {
                    clsCommon.funcInsertData("AccMstProduct", CField, CVal, I, ref trnsData);
                }
                else
                {
                    clsCommon.funcUpdateData("AccMstProduct", CField, CVal, I, ref trnsData, " id=" + miID);
                }
                trnsData.Commit();
                TrnStart = false;
                MessageBox.Show("Data Saved", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                // After commit the form returns to new mode and is cleared, and the grid is
                // reloaded without any search filter.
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
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            funcSaveData();
        }
        /// <summary>
        /// Inner joins mean a product is listed only if its company, tax and unit ids all have
        /// matching rows. Column positions matter: ids sit at 0 to 3, and FillData reads
        /// Description, HSN, Rate and OPQTY at 6 to 9. Conditions must use the A. prefix because
        /// Descr and id appear in several joined tables.
        /// </summary>
        private void funcFillDataGrid(string sCondition = "")
        {
            string sSql = "select A.id, A.Compid, A.Taxid, A.UnitId, Row_Number() over(order by A.id) as 'S No'," +
                            "B.Descr AS 'Company', A.Descr AS 'Description', A.HSNCode AS 'HSN', A.Rate, A.OPQTY, C.Descr AS Tax, D.Descr AS Unit " +
                            " FROM AccMstProduct AS A INNER JOIN " +
                            "     AccMstCompany AS B ON A.Compid = B.id INNER JOIN " +
                            "     AccMstTax AS C ON A.Taxid = C.ID INNER JOIN " +
                            "     AccMstUnit AS D ON A.UnitId = D.id";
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
            // The first four columns hold the product, company, tax and unit ids. They are kept in
            // the row for FillData and delete, but hidden from view.
            dataGrid.Columns[0].Visibility = Visibility.Hidden;
            dataGrid.Columns[1].Visibility = Visibility.Hidden;
            dataGrid.Columns[2].Visibility = Visibility.Hidden;
            dataGrid.Columns[3].Visibility = Visibility.Hidden;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The combos are filled before any row can be loaded, because FillData picks combo
            // items by value.
            FillCombo();
            funcFillDataGrid();
            ChangeFunc(1);
            cmbCompany.Focus();
        }
        private void FillCombo()
        {
            clsCommon.funcFillCombo(ref cmbCompany, "AccMstCompany", "");
            clsCommon.funcFillCombo(ref cmbTax, "AccMstTax", "");
            clsCommon.funcFillCombo(ref cmbUnit, "AccMstUnit", "");
        }
        /// <summary>
        /// FillData itself returns when nothing is selected, so a double-click on an empty area
        /// does nothing.
        /// </summary>
        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FillData();
        }
        private void ChangeFunc(int iType)
        {
            if (iType == 1) //New Mode
            {
                btnSave.Content = "Save";
                btnCancel.IsEnabled = false;
                btnFind.IsEnabled = true;
            }
            if (iType == 2) //Modify Mode
            {
                btnSave.Content = "Update";
                btnCancel.IsEnabled = true;
                btnFind.IsEnabled = false;
            }
        }
        /// <summary>
        /// Values come from the grid row, not from the database, so they reflect the last grid
        /// load. Indexes 1 to 3 set the company, tax and unit combos by id, and indexes 6 to 9 fill
        /// the text boxes.
        /// </summary>
        private void FillData()
        {
            if (dataGrid.SelectedItem == null) return;
            DataRowView dlr = this.dataGrid.SelectedItem as DataRowView;
            DataRow dr = dlr.Row;
            miID = Convert.ToInt32(dr.ItemArray[0]);
            cmbCompany.SelectedValue = dr.ItemArray[1].ToString();
            cmbTax.SelectedValue = dr.ItemArray[2].ToString();
            cmbUnit.SelectedValue = dr.ItemArray[3].ToString();
            txtDescr.Text = dr.ItemArray[6].ToString();
            txtHSNCode.Text = dr.ItemArray[7].ToString();
            txtRate.Text = dr.ItemArray[8].ToString();
            txtOPQty.Text = dr.ItemArray[9].ToString();
            ChangeFunc(2);
            mbUpdateTag = true;
        }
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
        /// " Where 1=1 " lets every filter be appended with " And" whichever ones are present. For
        /// example, company id 3 with HSN 1001 gives " Where 1=1  And A.CompID =3 And A.HSNCode
        /// ='1001'". HSN and description match exactly here, not as contains patterns.
        /// </summary>
        private void FindData()
        {
            string sHSNCode, sDescr, sRate, sOPQty;
            string sCondition = " Where 1=1 ";
            sHSNCode = txtHSNCode.Text.Trim();
            sHSNCode = sHSNCode.Replace("'", "''");
            sDescr = txtDescr.Text.Trim();
            sDescr = sDescr.Replace("'", "''");
            sRate = txtRate.Text.Trim();
            sOPQty = txtOPQty.Text.Trim();

            if (cmbCompany.SelectedIndex >= 0)
            {
                sCondition = sCondition + " And A.CompID =" + cmbCompany.SelectedValue.ToString();
            }
            if (cmbTax.SelectedIndex >= 0)
            {
                sCondition = sCondition + " And A.TaxID =" + cmbTax.SelectedValue.ToString();
            }
            if (cmbUnit.SelectedIndex >= 0)
            {
                sCondition = sCondition + " And A.UnitID =" + cmbUnit.SelectedValue.ToString();
            }
            if (sHSNCode != "")
            {
                sCondition = sCondition + " And A.HSNCode ='" + sHSNCode + "'";
            }
            if (sDescr != "")
            {
                sCondition = sCondition + " And A.Descr ='" + sDescr + "'";
            }
            if (sRate != "")
            {
                // A rate of "0" is skipped so the cleared form's default does not filter.
                // Non-numeric text is skipped too, but "0.00" still filters on zero.
                if (sRate != "0" && IsNumber(sRate))
                    sCondition = sCondition + " And A.Rate =" + sRate;
            }
            if (sOPQty != "")
            {
                if (sOPQty != "0" && IsNumber(sOPQty))
                    sCondition = sCondition + " And A.OPQty =" + sOPQty;
            }
            funcFillDataGrid(sCondition);
        }

        /// <summary>
        /// Builds the text as it would look with the typed characters inserted at the caret and
        /// cancels the keystroke if the result is not digits with at most one point. For example,
        /// "12" plus "." is accepted but "1.2" plus "." is refused. A minus sign can never be
        /// typed, although IsNumber accepts one.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
        }

        private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This check covers both keys below, so Delete and Enter do nothing without a selected
            // row.
            if (dataGrid.SelectedItem == null) return;
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                if (MessageBox.Show("Do You Want To Delete?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    DataRowView dlr = this.dataGrid.SelectedItem as DataRowView;
                    DataRow dr = dlr.Row;
                    SqlCommand cmd;
                    string sSql = "delete from AccMstProduct where ID=" + Convert.ToInt32(dr.ItemArray[0]);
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
                    // The success message and the refresh are reached only when the delete command
                    // did not throw.
                    MessageBox.Show("Deleted", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    funcFillDataGrid();
                }
            }
            // Enter loads the selected row into the form, the same as a double-click.
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                FillData();
            }
        }

        private void cmbCompany_KeyDown(object sender, KeyEventArgs e)
        {
            // ShowDialog blocks until the company window closes. The company list is then reloaded
            // so that companies added or changed there appear in the combo.
            if (e.Key == Key.F2)
            {
                winMstCompany winComp = new winMstCompany();
                winComp.Owner = this;
                winComp.ShowDialog();
                clsCommon.funcFillCombo(ref cmbCompany, "AccMstCompany", "");
            }
        }

        #endregion "Event Handling"
    }
}

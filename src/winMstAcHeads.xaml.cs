/*
 * Maintains account heads in the AccMstAcHeads table through a form and a grid, all on the shared
 * connection clsCommon.con. The grid lists heads joined to their group and state. Find narrows the
 * grid with exact-match filters built from whichever fields are filled. Double-clicking a row or
 * pressing Enter copies it into the form and switches to update mode, tracked by mbUpdateTag and
 * miHeadCode. Save then validates, builds parallel field and value arrays, and inserts or updates
 * inside a transaction. Heads with a code below 10 are treated as permanent: their fields are
 * locked when loaded and Delete refuses them.
 */
namespace Accounts
{
    /// <summary>
    /// Interaction logic for winMstAcHeads.xaml
    /// </summary>
    public partial class winMstAcHeads
    {
        /// <summary>
        /// False means Save inserts a new head under a freshly computed code; true means it updates
        /// the row whose code is in miHeadCode. FillData sets it and funcClearForm resets it.
        /// </summary>
        private bool mbUpdateTag = false;
        /// <summary>
        /// Holds the code of the head being edited, or the new code computed by funcSaveData during
        /// an insert; a value below 10 marks a permanent head.
        /// </summary>
        private int miHeadCode = 0;
        public winMstAcHeads()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the form to new-entry mode: empties the text fields and the state, drops the
        /// loaded code and the update flag, and re-enables the inputs that checkPermanentHeadCode
        /// may have locked. The group selection and the IGST tick are left as they were.
        /// </summary>
        private void funcClearForm()
        {
            miHeadCode = 0;
            txtHeadName.Text = "";
            txtAddress1.Text = "";
            txtAddress2.Text = "";
            txtGSTIN.Text = "";
            txtPAN.Text = "";
            txtMobile.Text = "";
            txtOpeningBal.Text = "";
            cmbState.SelectedIndex = -1;
            txtHeadName.Focus();
            mbUpdateTag = false;
            cmbGroup.IsEnabled = true;
            cmbState.IsEnabled = true;
            txtHeadName.IsEnabled = true;
            txtAddress1.IsEnabled = true;
            txtAddress2.IsEnabled = true;
            txtGSTIN.IsEnabled = true;
            txtPAN.IsEnabled = true;
            txtMobile.IsEnabled = true;
            chkIGST.IsEnabled = true;
        }
        /// <summary>
        /// Checks the required fields: a group must be chosen and the name must not be blank after
        /// trimming. The first failure is reported, gets focus and stops the save.
        /// </summary>
        private bool CheckNull()
        {
            if (cmbGroup.SelectedIndex < 0)
            {
                System.Windows.MessageBox.Show("Please Select Group");
                cmbGroup.Focus();
                return false;
            }
            if (txtHeadName.Text.Trim() == "")                                                              //Validation for Check Null
            {
                System.Windows.MessageBox.Show("Please Fill Head Name");
                txtHeadName.Focus();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks only length, and only for non-empty values: a GSTIN needs at least 15 characters
        /// and a PAN at least 10 after trimming, so blanks pass and longer values are accepted.
        /// </summary>
        private bool ValidateData()
        {
            if (txtGSTIN.Text.Trim() != "")
            {
                if (txtGSTIN.Text.Trim().Length < 15)
                {
                    System.Windows.MessageBox.Show("Please Fill Valid GSTIN.");
                    txtGSTIN.Focus();
                    return false;
                }
            }
            if (txtPAN.Text.Trim() != "")
            {
                if (txtPAN.Text.Trim().Length < 10)
                {
                    System.Windows.MessageBox.Show("Please Fill Valid PAN.");
                    txtPAN.Focus();
                    return false;
                }
            }
            return true;
        }
        private void funcSaveData()                     //Function For Save Data
        {
            if (!CheckNull())                           //Null Check
            {
                return;
            }
            if (!ValidateData())                        //Extra Validations
            {
                return;
            }

            int iIGST = 0;
            System.Data.SqlClient.SqlTransaction trans = null;
            bool bTransStart = false;
            // For a new head, the code is the current highest HeadCode plus one, read before the
            // transaction starts. ISNULL makes an empty table give 1, and a highest code of 57
            // gives 58. Updates keep the miHeadCode set by FillData.
            if (!mbUpdateTag)
            {
                string sqlHeadCode = " SELECT ISNULL(max(HeadCode),0)+1 as HeadCode from AccMstAcHeads";
                if (clsCommon.con.State == System.Data.ConnectionState.Closed)
                {
                    clsCommon.con.Open();
                }
                System.Data.SqlClient.SqlCommand SQLComHeadCode = new System.Data.SqlClient.SqlCommand(sqlHeadCode, clsCommon.con);
                System.Data.SqlClient.SqlDataAdapter daHeadCode = new System.Data.SqlClient.SqlDataAdapter(SQLComHeadCode);
                System.Data.DataTable dtHeadCode = new System.Data.DataTable();
                daHeadCode.Fill(dtHeadCode);
                if (dtHeadCode.Rows.Count > 0)
                {
                    miHeadCode = System.Convert.ToInt32(dtHeadCode.Rows[0][0].ToString());
                }
                else
                {
                    miHeadCode = 2;
                }
            }


            // Each text is trimmed and each single quote doubled, so the value stays one SQL
            // string literal once wrapped in quotes; for example, O'Neil is sent as 'O''Neil'.
            string cname = txtHeadName.Text.Trim();
            cname = cname.Replace("'", "''");
            string cAddress1 = txtAddress1.Text.Trim();
            cAddress1 = cAddress1.Replace("'", "''");
            string cAddress2 = txtAddress2.Text.Trim();
            cAddress2 = cAddress2.Replace("'", "''");
            string cGSTIN = txtGSTIN.Text.Trim();
            cGSTIN = cGSTIN.Replace("'", "''");
            string cPAN = txtPAN.Text.Trim();
            cPAN = cPAN.Replace("'", "''");
            string cMobile = txtMobile.Text.Trim();
            cMobile = cMobile.Replace("'", "''");
            // IsChecked is a nullable bool, so an unset checkbox counts as 0, the same as an
            // unticked one.
            iIGST = chkIGST.IsChecked == true ? 1 : 0;
            string cOpeningBal = txtOpeningBal.Text.Trim();
            // A blank opening balance becomes the bare Null keyword, so the column gets SQL NULL;
            // otherwise the text is quoted, for example 1500 becomes '1500'.
            cOpeningBal = cOpeningBal == "" ? "Null" : "'" + cOpeningBal.Replace("'", "''") + "'";


            // FldName and VarValue are parallel: slot k holds a column name and its ready-made SQL
            // text. The twelve slots leave room for the eleven filled on insert.
            string[] FldName = new string[12];
            string[] VarValue = new string[12];
            int i = 0;

            FldName[i] = "GroupID";
            VarValue[i] = cmbGroup.SelectedValue.ToString();
            // HeadCode is written only on insert. An update leaves the key unchanged and finds the
            // row through the where clause instead, so the later slots shift down by one.
            if (!mbUpdateTag)
            {
                i = i + 1;
                FldName[i] = "HeadCode";
                VarValue[i] = miHeadCode.ToString();
            }
            i = i + 1;
            FldName[i] = "HeadName";
            VarValue[i] = "'" + cname + "'";
            i = i + 1;
            FldName[i] = "Address1";
            VarValue[i] = "'" + cAddress1 + "'";
            i = i + 1;
            FldName[i] = "Address2";
            VarValue[i] = "'" + cAddress2 + "'";
            i = i + 1;
            FldName[i] = "GSTIN";
            VarValue[i] = "'" + cGSTIN + "'";
            i = i + 1;
            FldName[i] = "Pan";
            VarValue[i] = "'" + cPAN + "'";
            i = i + 1;
            FldName[i] = "Mobile";
            VarValue[i] = "'" + cMobile + "'";
            i = i + 1;
            FldName[i] = "StateID";
            // When no state is selected, SQL NULL is stored rather than a value.
            VarValue[i] = cmbState.SelectedIndex < 0 ? "Null" : cmbState.SelectedValue.ToString();
            i = i + 1;
            FldName[i] = "IGSTTag";
            VarValue[i] = iIGST.ToString();
            i = i + 1;
            FldName[i] = "OpeningBal";
            VarValue[i] = cOpeningBal;

            try
            {
                if (clsCommon.con.State == System.Data.ConnectionState.Closed)
                {
                    clsCommon.con.Open();
                }
                // bTransStart is true only between BeginTransaction and Commit, so the catch rolls
                // back only a transaction that is still open. A failure in Open or
                // BeginTransaction reaches the catch with nothing to roll back.
                trans = clsCommon.con.BeginTransaction();
                bTransStart = true;
                if (!mbUpdateTag)
                {
                    // Here i is the index of the last filled slot, 10 on insert and 9 on update,
                    // not the number of slots.
                    clsCommon.funcInsertData("AccMstAcHeads", FldName, VarValue, i, ref trans);
                }
                else
                {
                    // The row to change is picked by the head code that FillData loaded.
                    clsCommon.funcUpdateData("AccMstAcHeads", FldName, VarValue, i, ref trans, " HeadCode=" + miHeadCode);
                }
                trans.Commit(); bTransStart = false;
                System.Windows.MessageBox.Show("Data Saved", "Success", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                // After a successful save, the form goes back to Save mode, clears, and reloads
                // the full, unfiltered grid so the new or changed head appears.
                ChangeFunc(1);
                funcClearForm();
                funcFillDataGrid();
            }
            catch (System.Exception ex)
            {
                if (bTransStart)
                {
                    trans.Rollback();
                }
                System.Windows.MessageBox.Show(ex.Message.ToString(), "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            finally
            {
            }
        }
        private void btnSave_Click(object sender, System.Windows.RoutedEventArgs e)             //Button Click Event
        {
            funcSaveData();
        }
        /// <summary>
        /// Loads the grid with all heads, or only those matching sCondition. sCondition must begin
        /// with a where clause, because it is appended right after the joins, as FindData builds
        /// it. The inner join leaves out heads whose group is missing, while the left join keeps
        /// heads with no state and shows an empty State. S No numbers the rows in name order and is
        /// recomputed after each filter.
        /// </summary>
        private void funcFillDataGrid(string sCondition = "")
        {
            string cQry = "select A.HeadCode, A.GroupID, A.StateID, Row_Number() over(order by A.HeadName) as 'S No', A.HeadName AS 'Head Name', A.Address1, A.Address2, " +
                "A.GSTIN, A.Pan, A.Mobile, C.Descr AS State, A.IGSTTag, B.Descr As 'Group',A.OpeningBal As 'Opening Balance' FROM AccMstAcHeads AS A INNER JOIN " +
                "AccMstGroup AS B ON A.GroupID = B.id LEFT OUTER JOIN " +
                "AccMstState AS C ON A.StateID = C.id";
            if (sCondition != "")
            {
                cQry = cQry + sCondition;
            }
            cQry = cQry + " order by A.HeadName";
            if (clsCommon.con.State == System.Data.ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }
            System.Data.SqlClient.SqlCommand SQLCom = new System.Data.SqlClient.SqlCommand(cQry, clsCommon.con);
            System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter(SQLCom);
            System.Data.DataTable dt = new System.Data.DataTable();
            da.Fill(dt);
            dataGrid.ItemsSource = dt.DefaultView;
            // The first three columns carry the keys that FillData reads back, so they are hidden
            // but must stay first and in this order.
            dataGrid.Columns[0].Visibility = System.Windows.Visibility.Hidden;
            dataGrid.Columns[1].Visibility = System.Windows.Visibility.Hidden;
            dataGrid.Columns[2].Visibility = System.Windows.Visibility.Hidden;
        }
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The combos are filled before any row can be loaded, because FillData selects the
            // group and state by value.
            FillCombo();
            funcFillDataGrid();
            ChangeFunc(1);
            cmbGroup.Focus();
        }

        private void FillCombo()
        {
            clsCommon.funcFillCombo(ref cmbGroup, "AccMstGroup", "");
            clsCommon.funcFillCombo(ref cmbState, "AccMstState", "");
        }

        private void dataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FillData();
        }
        /// <summary>
        /// Mode 1 is new entry (Save, Cancel off, Find on); mode 2 is editing a loaded row (Update,
        /// Cancel on, Find off). Any other value changes nothing.
        /// </summary>
        private void ChangeFunc(int iType)
        {
            if (iType == 1)
            {
                btnSave.Content = "Save";
                btnCancel.IsEnabled = false;
                btnFind.IsEnabled = true;
            }
            if (iType == 2)
            {
                btnSave.Content = "Update";
                btnCancel.IsEnabled = true;
                btnFind.IsEnabled = false;
            }
        }

        /// <summary>
        /// Copies the selected grid row into the form by column position, so these indexes must
        /// follow the select list in funcFillDataGrid: 0 code, 1 group, 2 state, 4 to 9 the text
        /// fields, 11 the IGST tag and 13 the opening balance. Columns 3, 10 and 12 are for display
        /// only.
        /// </summary>
        private void FillData()
        {
            if (dataGrid.SelectedItem == null) return;

            // Get the selected row
            System.Data.DataRowView oItem = dataGrid.SelectedItem as System.Data.DataRowView;
            System.Data.DataRow dr = oItem.Row;
            miHeadCode = System.Convert.ToInt32(dr.ItemArray[0]);
            cmbGroup.SelectedValue = dr.ItemArray[1].ToString();
            // A NULL state reads as empty text and clears the state selection instead of selecting
            // a value.
            cmbState.SelectedValue = dr.ItemArray[2].ToString() == "" ? null : dr.ItemArray[2].ToString();
            txtHeadName.Text = dr.ItemArray[4].ToString();
            txtAddress1.Text = dr.ItemArray[5].ToString();
            txtAddress2.Text = dr.ItemArray[6].ToString();
            txtGSTIN.Text = dr.ItemArray[7].ToString();
            txtPAN.Text = dr.ItemArray[8].ToString();
            txtMobile.Text = dr.ItemArray[9].ToString();
            // Convert.ToBoolean parses the tag's text, which it accepts as True or False.
            chkIGST.IsChecked = System.Convert.ToBoolean(dr.ItemArray[11].ToString());
            txtOpeningBal.Text = dr.ItemArray[13].ToString();
            ChangeFunc(2);
            // Update mode is set last, and permanent heads are locked after it.
            mbUpdateTag = true;
            checkPermanentHeadCode();
        }

        /// <summary>
        /// A head with a code below 10 is permanent: group, state, name, addresses, GSTIN, PAN,
        /// mobile and IGST are locked, so only the opening balance can change. Any other code
        /// unlocks them.
        /// </summary>
        private void checkPermanentHeadCode()
        {
            if (miHeadCode < 10)
            {
                cmbGroup.IsEnabled = false;
                cmbState.IsEnabled = false;
                txtHeadName.IsEnabled = false;
                txtAddress1.IsEnabled = false;
                txtAddress2.IsEnabled = false;
                txtGSTIN.IsEnabled = false;
                txtPAN.IsEnabled = false;
                txtMobile.IsEnabled = false;
                chkIGST.IsEnabled = false;
            }
            else
            {
                cmbGroup.IsEnabled = true;
                cmbState.IsEnabled = true;
                txtHeadName.IsEnabled = true;
                txtAddress1.IsEnabled = true;
                txtAddress2.IsEnabled = true;
                txtGSTIN.IsEnabled = true;
                txtPAN.IsEnabled = true;
                txtMobile.IsEnabled = true;
                chkIGST.IsEnabled = true;
            }
        }

        /// <summary>
        /// Discards an edit or a half-filled entry and returns to Save mode; the grid keeps its
        /// current filter.
        /// </summary>
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ChangeFunc(1);
            funcClearForm();
        }

        private void btnFind_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FindData();
        }
        private void btnExit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Builds exact-match filters from every filled field. Each filter starts with And after
        /// the always-true 1=1, so any subset joins cleanly; for example, group 3 and name Cash
        /// give " Where 1=1 And A.GroupID =3 And A.HeadName ='Cash'". With nothing filled, the full
        /// list is shown.
        /// </summary>
        private void FindData()
        {
            string cWhr = "";
            cWhr = " Where 1=1";
            string cname = txtHeadName.Text.Trim();
            cname = cname.Replace("'", "''");
            string cAddress1 = txtAddress1.Text.Trim();
            cAddress1 = cAddress1.Replace("'", "''");
            string cAddress2 = txtAddress2.Text.Trim();
            cAddress2 = cAddress2.Replace("'", "''");
            string cGSTIN = txtGSTIN.Text.Trim();
            cGSTIN = cGSTIN.Replace("'", "''");
            string cPAN = txtPAN.Text.Trim();
            cPAN = cPAN.Replace("'", "''");
            string cMobile = txtMobile.Text.Trim();
            cMobile = cMobile.Replace("'", "''");
            string cOpeningBal = txtOpeningBal.Text.Trim();

            cOpeningBal = cOpeningBal.Replace("'", "''");
            if (cmbGroup.SelectedIndex >= 0)
            {
                cWhr = cWhr + " And A.GroupID =" + cmbGroup.SelectedValue.ToString();
            }
            if (cname != "")
            {
                cWhr = cWhr + " And A.HeadName ='" + cname + "'";
            }
            if (cAddress1 != "")
            {
                cWhr = cWhr + " And A.Address1 ='" + cAddress1 + "'";
            }
            if (cAddress2 != "")
            {
                cWhr = cWhr + " And A.Address2 ='" + cAddress2 + "'";
            }
            if (cGSTIN != "")
            {
                cWhr = cWhr + " And A.GSTIN ='" + cGSTIN + "'";
            }
            if (cPAN != "")
            {
                cWhr = cWhr + " And A.PAN ='" + cPAN + "'";
            }
            if (cMobile != "")
            {
                cWhr = cWhr + " And A.Mobile ='" + cMobile + "'";
            }
            if (cmbState.SelectedIndex >= 0)
            {
                cWhr = cWhr + " And A.StateID =" + cmbState.SelectedValue.ToString();
            }
            // The opening balance is compared as quoted text, not as a number.
            if (cOpeningBal != "")
            {
                cWhr = cWhr + " And A.OpeningBal ='" + cOpeningBal + "'";
            }
            funcFillDataGrid(cWhr);
        }
        /// <summary>
        /// Rejects a keystroke when the text it would produce fails the pattern. The typed
        /// characters, with whitespace removed, are inserted at the caret and the result is
        /// checked. The pattern allows an optional leading minus, digits and at most one dot, so
        /// typing . after 12 gives 12. and is kept, while a second dot or a letter is blocked by
        /// setting Handled.
        /// </summary>
        private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[-]?[.][0-9]+$|^[-]?[0-9]*[.]{0,1}[0-9]*$");
            string FormattedText = System.Text.RegularExpressions.Regex.Replace(e.Text, @"\s+", "");

            e.Handled = !regex.IsMatch((sender as System.Windows.Controls.TextBox).Text.Insert((sender as System.Windows.Controls.TextBox).SelectionStart, FormattedText));
        }

        /// <summary>
        /// Delete asks for confirmation, then refuses permanent heads (code below 10) and heads for
        /// which clsCommon.funcCheckLedgerPosting returns true. Otherwise it deletes the row
        /// outside any transaction and reloads the full grid. Enter loads the selected row, as a
        /// double-click does.
        /// </summary>
        private void dataGrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (dataGrid.SelectedItem == null) return;
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                if (System.Windows.MessageBox.Show("Do You Want To Delete?", "Confirm", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                {
                    System.Data.DataRowView oItem = dataGrid.SelectedItem as System.Data.DataRowView;
                    System.Data.DataRow dr = oItem.Row;
                    if (System.Convert.ToInt32(dr.ItemArray[0]) < 10)
                    {
                        System.Windows.MessageBox.Show("Can't Delete Permanent Heads", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }
                    if (clsCommon.funcCheckLedgerPosting(System.Convert.ToInt32(dr.ItemArray[0])))
                    {
                        System.Windows.MessageBox.Show("Can't Delete Head Data in Ledger", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }

                    string cQry = "delete from AccMstAcHeads where HeadCode=" + dr.ItemArray[0].ToString();
                    if (clsCommon.con.State == System.Data.ConnectionState.Closed)
                    {
                        clsCommon.con.Open();
                    }
                    System.Data.SqlClient.SqlCommand SQLCom = new System.Data.SqlClient.SqlCommand(cQry, clsCommon.con);
                    SQLCom.ExecuteNonQuery();
                    System.Windows.MessageBox.Show("Deleted", "Success", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    funcFillDataGrid();
                }
            }
            if (e.Key == System.Windows.Input.Key.Return)
            {
                FillData();
            }
        }

        private void cmbGroup_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }
    }
}

/*
 * Records cash and journal vouchers in AccTxnJournal and posts each row to the ledger through the
 * shared connection clsCommon.con. The party is chosen in a separate window and read back from the
 * static clsAccountHeads, which funcSaveData uses as the head code. A cash voucher (type 1) is
 * saved in one step and gets a Cash mirror row. A journal voucher takes two saves that share one
 * voucher number, tracked by mbDoubleEntry. Rows picked from the grid are loaded by FillData and
 * then updated, and the Delete key removes a whole voucher.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Accounts
{
    public partial class winTxnJournal : Window
    {
        /// <summary>
        /// Voucher type: 1 means a cash entry and any other value a journal entry; every query
        /// filters VrType by it.
        /// </summary>
        private int miEntryType;
        /// <summary>
        /// True after FillData loads a row, so the next save updates row msID instead of inserting;
        /// funcClearForm resets it.
        /// </summary>
        private bool mbUpdateTag = false;
        /// <summary>
        /// True while a journal voucher waits for its second leg; while set, a save reuses msVrNo
        /// instead of fetching a new number.
        /// </summary>
        private bool mbDoubleEntry = false;
        /// <summary>
        /// Number of the current voucher, kept between the two legs and set by FillData; held as
        /// text because it is joined into SQL.
        /// </summary>
        private string msVrNo = "1";
        /// <summary>
        /// Key of the row loaded by FillData, used as the WHERE clause of the update.
        /// </summary>
        private string msID = "";

        public winTxnJournal()
        {
            InitializeComponent();
        }

        #region " Get and Set Functions "
        /// <summary>
        /// Set this before the window is shown, because Window_Loaded picks the title from it and
        /// the grid is filled right away.
        /// </summary>
        public int piEntryType
        {
            get { return miEntryType; }
            set { miEntryType = value; }
        }
        #endregion

        #region "Functions"

        //Clear The form for wise to fill new record
        private void funcClearForm()
        {
            dtVrDt.Text = DateTime.Now.Date.ToShortDateString();
            // The selected party lives in the static clsAccountHeads, so it is reset along with
            // the text box and the old head code is not carried into the next voucher.
            clsAccountHeads.HeadCode = 0;
            clsAccountHeads.HeadName = "";
            clsAccountHeads.Address = "";
            clsAccountHeads.IGSTTag = false;

            txtPartyName.Text = "";
            txtAmount.Text = "0";
            txtParticulars.Text = "";
            tbType.IsChecked = false;
            txtPartyName.Focus();
            // Clearing both flags drops any pending second leg and any loaded row, so the next
            // save inserts a new voucher with a fresh number.
            mbDoubleEntry = false;
            mbUpdateTag = false;
        }

        //Trap null entries before saving data
        private bool CheckNull()
        {
            // The checks run in order and stop at the first failure, which moves focus to that
            // field. Only the exact text "0" or blank counts as a missing amount; any other text
            // is parsed later in funcSaveData.
            if (dtVrDt.SelectedDate == null)
            {
                MessageBox.Show("Please Select Date");
                dtVrDt.Focus();
                return false;
            }
            else if (txtPartyName.Text.Trim() == "")
            {
                MessageBox.Show("Please Select Party");
                txtPartyName.Focus();
                return false;
            }
            else if (txtAmount.Text.Trim() == "0" || txtAmount.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill Amount");
                txtAmount.Focus();
                return false;
            }
            else
            {
                return true;
            }
        }

        private bool ValidateData()
        {
            // Runs after CheckNull, so a date is selected. The comparisons are strict, so dates
            // equal to the financial year's start or end are accepted.
            if (dtVrDt.SelectedDate > clsCommon.gdEndDate)
            {
                MessageBox.Show("Can't Enter Date After Financial Year End Date");
                dtVrDt.Focus();
                return false;
            }
            else if (dtVrDt.SelectedDate < clsCommon.gdStartDate)
            {
                MessageBox.Show("Can't Enter Date Before Financial Year Start Date");
                dtVrDt.Focus();
                return false;
            }
            else
            {
                return true;
            }
        }

        //Save Data To database
        private void funcSaveData()
        {
            // Both checks run before any value is read or any query is sent, so a failed check
            // leaves the database and the flags unchanged.
            if (CheckNull() == false) return;
            if (ValidateData() == false) return;
            string sVrDate, sHeadCode, sAmount, sParticulars;
            SqlCommand Cmd = new SqlCommand();
            SqlTransaction lTrans = null;
            bool trnFlag = false;

            // Formatting as yyyy-MM-dd keeps the SQL date literal the same whatever the machine's
            // culture.
            sVrDate = dtVrDt.SelectedDate.Value.ToString("yyyy-MM-dd");
            sHeadCode = clsAccountHeads.HeadCode.ToString();
            double dAmount;
            // Text the regex allows but that does not parse, such as ".", is caught here before
            // any flag changes.
            if (!double.TryParse(txtAmount.Text.Trim(), out dAmount) || double.IsNaN(dAmount) || double.IsInfinity(dAmount))
            {
                MessageBox.Show("Please Fill Amount");
                txtAmount.Focus();
                return;
            }
            // Unchecked means a debit, stored positive, and checked means a credit, stored
            // negative; for example, 250 with the toggle checked becomes "-250". The invariant
            // culture keeps the decimal point as "." in the SQL text.
            if (tbType.IsChecked == false)
            {
                sAmount = dAmount.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                sAmount = (-1 * dAmount).ToString(CultureInfo.InvariantCulture);
            }
            sParticulars = txtParticulars.Text.Trim();

            // A new number is fetched only for an insert with no first leg pending, so a journal
            // voucher's second leg keeps the number of its first. For example, if the highest VrNo
            // of this type is 41, the voucher gets 42. On an empty table the aggregate still
            // returns one row, where ISNULL gives 0+1=1.
            if (mbUpdateTag == false)
            {
                if (mbDoubleEntry == false)
                {
                    Cmd.CommandText = " SELECT ISNULL(max(VrNo),0)+1 as VrNo from AccTxnJournal Where VrType=" + piEntryType;
                    if (clsCommon.con.State == ConnectionState.Closed)
                    {
                        clsCommon.con.Open();
                    }
                    Cmd = new SqlCommand(Cmd.CommandText, clsCommon.con);
                    SqlDataAdapter adapt = new SqlDataAdapter(Cmd);
                    DataTable ds = new DataTable();
                    adapt.Fill(ds);
                    if (ds.Rows.Count > 0)
                    {
                        msVrNo = ds.Rows[0][0].ToString();
                    }
                    else
                    {
                        msVrNo = "1";
                    }
                }
            }

            // Parallel arrays of column names and ready-made SQL literals: text and dates carry
            // their quotes, while numbers go in bare.
            string[] sColumns = new string[6];
            string[] sValues = new string[6];
            int Count = 0;

            sColumns[Count] = "VrNo";
            sValues[Count] = msVrNo;
            Count += 1;

            sColumns[Count] = "VrDate";
            sValues[Count] = "'" + sVrDate + "'";
            Count += 1;

            sColumns[Count] = "VrType";
            sValues[Count] = piEntryType.ToString();
            Count += 1;

            sColumns[Count] = "HeadCode";
            sValues[Count] = sHeadCode;
            Count += 1;

            sColumns[Count] = "Amount";
            sValues[Count] = sAmount;
            Count += 1;

            sColumns[Count] = "Particulars";
            // Single quotes are doubled because the values are joined straight into SQL text; the
            // ledger posting takes sParticulars as a parameter, as it is.
            sValues[Count] = "'" + sParticulars.Replace("'", "''") + "'";

            // The flag's value before the toggle is kept so the catch block can restore it when
            // nothing was committed.
            bool bDoubleEntry = mbDoubleEntry;
            try
            {
                // This flag flips on every save: a journal voucher's first leg sets it and its
                // second leg clears it, so two saves make one voucher. Cash entries and updates
                // clear it again below.
                if (mbDoubleEntry == false)
                {
                    mbDoubleEntry = true;
                }
                else
                {
                    mbDoubleEntry = false;
                }
                // The connection must be open before BeginTransaction.
                if (clsCommon.con.State == ConnectionState.Closed)
                {
                    clsCommon.con.Open();
                }
                lTrans = clsCommon.con.BeginTransaction();
                // Marks an open transaction so the catch block rolls back only one that was
                // started; it is cleared right after the commit.
                trnFlag = true;

                if (mbUpdateTag == false)
                {
                    // The journal insert and its ledger posting share lTrans, so both commit or
                    // roll back together.
                    clsCommon.funcInsertData("AccTxnJournal", sColumns, sValues, Count, ref lTrans);
                    clsCommon.funcLedgerPosting(msVrNo, sVrDate, piEntryType.ToString(), sHeadCode, sAmount, sParticulars, ref lTrans);
                }
                else
                {
                    // An update rewrites the one row loaded by FillData and starts no second leg.
                    mbDoubleEntry = false;
                    clsCommon.funcUpdateData("AccTxnJournal", sColumns, sValues, Count, ref lTrans, " id=" + msID);
                    if (piEntryType == 1)
                    {
                        // The voucher's one Cash mirror row follows its party row.
                        Cmd = new SqlCommand("Update C Set VrDate=P.VrDate,Amount=-1*P.Amount,Particulars=P.Particulars From AccTxnJournal AS C INNER JOIN AccTxnJournal AS P ON P.id=@ID Where C.VrNo=P.VrNo And C.VrType=1 And C.HeadCode=1", clsCommon.con, lTrans);
                        Cmd.Parameters.AddWithValue("@ID", msID);
                        Cmd.ExecuteNonQuery();
                    }
                    // The voucher's ledger postings are written again, one for each of its rows.
                    clsCommon.funcDeleteLedgerPosting(msVrNo, piEntryType.ToString(), ref lTrans);
                    // Every journal row of the voucher is copied back into the ledger, including a
                    // cash voucher's mirror row, so the postings match the rows just updated.
                    Cmd = new SqlCommand("Insert Into AccTxnLedger (VrNo,VrDate,VrType,HeadCode,Amount,Particulars) Select VrNo,VrDate,VrType,HeadCode,Amount,Particulars From AccTxnJournal Where VrNo=@VrNo And VrType=@VrType", clsCommon.con, lTrans);
                    Cmd.Parameters.AddWithValue("@VrNo", msVrNo);
                    Cmd.Parameters.AddWithValue("@VrType", piEntryType);
                    Cmd.ExecuteNonQuery();
                }

                // New cash vouchers (type 1) get a mirror row on head code 1 with the amount negated.
                // For example, a 500 debit to the party adds a -500 credit to head 1 under the
                // same voucher number.
                if (piEntryType == 1 && mbUpdateTag == false)
                {
                    // Inside this transaction the new cash voucher holds only the party row just
                    // inserted, so this copies that one row.
                    Cmd.CommandText = "Insert Into AccTxnJournal (VrNo,VrDate,VrType,HeadCode,Amount,Particulars) (Select VrNo,VrDate,VrType,1,-1*Amount,Particulars From AccTxnJournal Where VrNo=" + msVrNo + " and VrType=1)";
                    Cmd = new SqlCommand(Cmd.CommandText, clsCommon.con, lTrans);
                    Cmd.ExecuteNonQuery();
                    // The ledger gets the mirror amount by negating sAmount again; for example,
                    // "-250" is posted as 250 on head 1.
                    clsCommon.funcLedgerPosting(msVrNo, sVrDate, piEntryType.ToString(), "1", (-1 * Convert.ToDouble(sAmount, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture), sParticulars, ref lTrans);
                    // A cash voucher is complete after one save, so no second leg is left pending.
                    mbDoubleEntry = false;
                }

                lTrans.Commit();
                trnFlag = false;
                // After the commit the flag decides the next step: false means the voucher is
                // complete and the form is cleared, while true means a journal's first leg was
                // saved and the form is kept for the second leg.
                if (mbDoubleEntry == false)
                {
                    MessageBox.Show("Data Saved", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    funcSetForm();
                    funcClearForm();
                }
                else
                {
                    funcSetForm();
                    MessageBox.Show("Data Saved Enter Second Entry", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                // Puts the button back into Save mode and refreshes the grid for the chosen date,
                // showing the new rows.
                ChangeFunc(1);
                funcFillDataGrid();
            }
            catch (Exception ex)
            {
                // A transaction is rolled back only if it was started, since lTrans stays null
                // when the connection or BeginTransaction fails.
                if (trnFlag == true)
                {
                    lTrans.Rollback();
                }
                // Nothing was saved, so the flag goes back and the same leg is entered again.
                if (trnFlag == true || lTrans == null)
                {
                    mbDoubleEntry = bDoubleEntry;
                }
                MessageBox.Show(ex.Message.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //Lock the date, amount, type and grid while the second leg of a double entry is pending
        private void funcSetForm()
        {
            // While a second leg is pending, the party is cleared but the date and amount stay,
            // and the type toggle flips so the second leg posts the opposite side. For example, a
            // first leg of 500 debit makes the second leg a 500 credit, stored as -500.
            if (mbDoubleEntry == true)
            {
                clsAccountHeads.HeadCode = 0;
                clsAccountHeads.HeadName = "";
                clsAccountHeads.Address = "";
                clsAccountHeads.IGSTTag = false;
                txtPartyName.Text = "";
                txtAmount.IsEnabled = false;
                tbType.IsEnabled = false;
                dtVrDt.IsEnabled = false;
                dataGrid.IsEnabled = false;
                tbType.IsChecked = !tbType.IsChecked;
                txtPartyName.Focus();
            }
            else
            {
                txtAmount.IsEnabled = true;
                tbType.IsEnabled = true;
                dtVrDt.IsEnabled = true;
                dataGrid.IsEnabled = true;
            }
        }

        //Save data if button save clicked
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            funcSaveData();
        }

        //To fill the show selection grid with saved entries
        private void funcFillDataGrid(string sCondition = "")
        {
            // With no date selected there is nothing to query, and the grid keeps its current
            // rows.
            if (dtVrDt.SelectedDate == null) return;
            SqlCommand Cmd;
            // The sign of Amount splits into two columns; for example, -300 shows Credit 300 and
            // Debit 0. FillData and the Delete handler read column 0 as the voucher number and
            // column 1 as the head name, so the column order matters.
            string sqlc = "SELECT A.VrNo As 'Vr No', B.HeadName As 'Account Head' ,IIF( A.Amount>0,abs(A.Amount),0) as Debit,IIF( A.Amount<0,abs(A.Amount),0) as Credit, A.Particulars"
                + " FROM AccTxnJournal AS A INNER JOIN AccMstAcHeads AS B ON A.HeadCode = B.HeadCode Where VrDate='" + dtVrDt.SelectedDate.Value.ToString("yyyy-MM-dd") + "' And A.VrType=" + piEntryType;
            // The condition is added right after the VrType filter, so it has to start with a
            // connector such as " And".
            if (sCondition != "")
            {
                sqlc = sqlc + sCondition;
            }
            // Column 1 is the voucher number, so the newest vouchers are listed first.
            sqlc = sqlc + " order by 1 Desc";
            if (clsCommon.con.State == ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }
            Cmd = new SqlCommand(sqlc, clsCommon.con);
            SqlDataAdapter adapt = new SqlDataAdapter(Cmd);
            DataTable ds = new DataTable();
            adapt.Fill(ds);

            dataGrid.ItemsSource = ds.DefaultView;
        }

        //set the all field if form is loaded
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only type 1 is treated as a cash entry; every other value gets the journal title.
            if (piEntryType == 1)
            {
                Title = "Cash Entry";
                lblDescr.Content = "Cash Entry";
            }
            else
            {
                Title = "Journal Entry";
                lblDescr.Content = "Journal Entry";
            }

            dtVrDt.Text = DateTime.Now.Date.ToShortDateString();
            funcFillDataGrid();
            ChangeFunc(1);
            txtPartyName.Focus();
        }

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FillData();
        }

        //switch between save and update button
        private void ChangeFunc(int iType)
        {
            // 1 selects Save mode and 2 selects Update mode, and any other value changes nothing.
            // Cancel is enabled only in Update mode.
            if (iType == 1)
            {
                btnSave.Content = "Save";
                btnCancel.IsEnabled = false;
            }
            if (iType == 2)
            {
                btnSave.Content = "Update";
                btnCancel.IsEnabled = true;
            }
        }

        private void FillData()
        {
            if (dataGrid.SelectedItem == null) return;
            DataRowView selectedRow = dataGrid.SelectedItem as DataRowView;
            DataRow row = selectedRow.Row;
            // The grid shows no id, so the row is found by its voucher number, type and head name.
            // A cash voucher is always edited through its party row, never its Cash mirror.
            string sqlc = "SELECT A.id, A.HeadCode, B.HeadName, A.Amount, A.Particulars FROM AccTxnJournal AS A INNER JOIN AccMstAcHeads AS B ON A.HeadCode = B.HeadCode"
                + " Where A.VrNo=@VrNo And A.VrType=@VrType And (A.VrType=1 And A.HeadCode<>1 Or A.VrType<>1 And B.HeadName=@HeadName)";
            if (clsCommon.con.State == ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }
            SqlCommand Cmd = new SqlCommand(sqlc, clsCommon.con);
            // Columns 0 and 1 of the grid row are the voucher number and the head name, in the
            // order set by the grid query.
            Cmd.Parameters.AddWithValue("@VrNo", row.ItemArray[0]);
            Cmd.Parameters.AddWithValue("@VrType", piEntryType);
            Cmd.Parameters.AddWithValue("@HeadName", row.ItemArray[1]);
            SqlDataAdapter adapt = new SqlDataAdapter(Cmd);
            DataTable ds = new DataTable();
            adapt.Fill(ds);
            // When no row matches, the form and the flags are left as they were.
            if (ds.Rows.Count == 0) return;

            // msID is the key for the update, and msVrNo is the voucher whose ledger postings are
            // written again on save.
            msID = ds.Rows[0][0].ToString();
            msVrNo = row.ItemArray[0].ToString();
            clsAccountHeads.HeadCode = Convert.ToInt32(ds.Rows[0][1]);
            clsAccountHeads.HeadName = ds.Rows[0][2].ToString();
            txtPartyName.Text = clsAccountHeads.HeadName;
            double dAmount = Convert.ToDouble(ds.Rows[0][3]);
            // The amount is shown without its sign, and the side goes to the toggle.
            txtAmount.Text = Math.Abs(dAmount).ToString();
            // A credit is stored negative and shown with the toggle checked, as funcSaveData writes it.
            tbType.IsChecked = dAmount < 0;
            txtParticulars.Text = ds.Rows[0][4].ToString();
            // The next save now updates this row; the button shows Update until the form is saved
            // or cancelled.
            mbUpdateTag = true;
            ChangeFunc(2);
        }

        //set the form to fill the data to save on clicking cancel button
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Returns to Save mode and clears the form, dropping the loaded row and any pending
            // second leg.
            ChangeFunc(1);
            funcClearForm();
        }

        //close the window if pressed close button
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //select party if enter is pressed or open the account heads window if f2 is pressed when field is focused
        private void txtPartyName_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter opens party selection, while F2 opens the account heads window as a modal
            // dialog without reading anything back into the text box.
            if (e.Key == Key.Return)
            {
                funcSelectParty();
            }
            if (e.Key == Key.F2)
            {
                winMstAcHeads wMstHeads = new winMstAcHeads();
                wMstHeads.Owner = this;
                wMstHeads.ShowDialog();
            }
        }

        //call party window selection form to select party
        private void txtPartyName_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            funcSelectParty();
        }

        private void funcSelectParty()
        {
            // After the dialog closes, the text box is filled from clsAccountHeads, which is where
            // the chosen head is read from and which funcSaveData uses for the head code.
            winSelectParty wSelect = new winSelectParty();
            wSelect.pbJournal = true;
            wSelect.ShowDialog();
            txtPartyName.Text = clsAccountHeads.HeadName;
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The text that would result is tested with the typed characters inserted at the
            // caret. Digits with at most one point, or a point followed by digits, pass; for
            // example, typing "." after "12" gives "12." and is accepted, but a second "." gives
            // "12.." and is blocked.
            Regex regex = new Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            string text = Regex.Replace(e.Text, "\\s+", "");
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, text));
        }

        //delete row and record on pressing delete key in grid selected row
        private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With no row selected, the Delete and Enter keys do nothing here.
            if (dataGrid.SelectedItem == null) return;
            if (e.Key == Key.Delete)
            {
                if (MessageBox.Show("Do You Want To Delete?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    DataRowView selectedRow = dataGrid.SelectedItem as DataRowView;
                    DataRow row = selectedRow.Row;
                    SqlCommand Cmd;
                    // Every row sharing the voucher number and type is deleted, so both legs of a
                    // voucher go together, and so are their ledger postings.
                    string sqlc = "delete from AccTxnJournal where Vrno=@VrNo And VrType=" + piEntryType;
                    if (clsCommon.con.State == ConnectionState.Closed)
                    {
                        clsCommon.con.Open();
                    }
                    Cmd = new SqlCommand(sqlc, clsCommon.con);
                    Cmd.Parameters.AddWithValue("@VrNo", row.ItemArray[0]);
                    // No transaction is opened here: the journal rows are deleted on their own,
                    // and the ledger deletion is given a null lTrans.
                    Cmd.ExecuteNonQuery();
                    SqlTransaction lTrans = null;
                    clsCommon.funcDeleteLedgerPosting(row.ItemArray[0].ToString(), piEntryType.ToString(), ref lTrans);
                    funcFillDataGrid();
                }
            }
            // Enter on a grid row loads it for editing, the same as a double-click.
            if (e.Key == Key.Return)
            {
                FillData();
            }
        }

        //Reset the mstheads if window is closed
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The party selection is static, so it is reset when the window closes and does not
            // carry into later use of clsAccountHeads.
            clsAccountHeads.HeadCode = 0;
            clsAccountHeads.HeadName = "";
            clsAccountHeads.Address = "";
            clsAccountHeads.IGSTTag = false;
        }

        private void dtVrDt_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Refreshes the grid for the newly chosen date; while a second leg is pending, the
            // date picker is disabled, so the date cannot change.
            funcFillDataGrid();
        }
        #endregion
    }
}

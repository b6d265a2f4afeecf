/*
 * Runs a purchase voucher window that browses stored vouchers, creates or edits a voucher's header
 * and product lines, and posts the voucher to the ledger. To add a voucher, Add fetches the next
 * voucher number and switches the form to edit mode. Each product line is then saved on its own to
 * AccTxnPurchaseDtl under that number, and every line save reloads the grid and recomputes the
 * header totals from the stored lines. Update then writes the AccTxnPurchase header and its ledger
 * postings in one transaction. The Add/Update and Edit/Cancel captions set by ChangeFunc act as
 * the mode flag, and the static clsAccountHeads holds the chosen party for every method here.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Accounts
{
    /// <summary>
    /// Interaction logic for winTxnPurchaseEntry.xaml
    /// </summary>
    public partial class winTxnPurchaseEntry : Window
    {
        /// <summary>
        /// Picks insert or update for the header save: Edit sets it true, while clearing the form
        /// and each successful save reset it to false.
        /// </summary>
        bool mbUpdateTag = false;
        /// <summary>
        /// Picks insert or update for a line save; FillPurchaseDtl sets it when a grid row is
        /// loaded, and funcClearDtl resets it.
        /// </summary>
        bool mbDtlUpdateTag = false;
        /// <summary>
        /// Id of the AccTxnPurchaseDtl row being edited; it is used only when mbDtlUpdateTag is
        /// true, as the WHERE key of the update.
        /// </summary>
        int miPurDtlID = 0;
        public winTxnPurchaseEntry()
        {
            InitializeComponent();
        }

        string msVrNo;
        /// <summary>
        /// A voucher number to open. A caller can set it before the window loads; btnFind blanks it
        /// and reads it back after the find dialog closes.
        /// </summary>
        public string pmVrNo
        {
            get { return msVrNo; }
            set { msVrNo = value; }
        }

        /// <summary>
        /// Starts in browse mode with an empty form and filled combos, then shows either the
        /// requested voucher or the highest one.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ChangeFunc(1);
            funcClearForm();
            FillCombo();
            // A voucher number handed in by the ledger opens that voucher; otherwise the highest.
            if (pmVrNo != null && pmVrNo != "")
            {
                txtVrno.Text = pmVrNo;
                funcGetPurchase(" VrNo=@VrNo", "", txtVrno.Text);
            }
            else
            {
                funcGetPurchase();
            }
        }
        /// <summary>
        /// Resets the header boxes, the shared party data and then the line editor. It leaves
        /// txtVrno alone, so a number that btnAdd has just fetched survives the clear.
        /// </summary>
        private void funcClearForm()
        {
            dtVrDt.Text = DateTime.Now.Date.ToShortDateString();
            // The party lives in static clsAccountHeads, which other windows also read and write,
            // so it is cleared here as well as the boxes.
            clsAccountHeads.HeadCode = 0;
            clsAccountHeads.HeadName = "";
            clsAccountHeads.Address = "";
            clsAccountHeads.IGSTTag = false;
            txtPartyName.Text = "";
            txtAddress.Text = "";
            txtInvNo.Text = "";
            dtInvDt.Text = DateTime.Now.Date.ToShortDateString();
            txtTotalAmount.Text = "0";
            txtTotalDiscount.Text = "0";
            txtTotalTaxableAmt.Text = "0";
            txtTotalCGST.Text = "0";
            txtTotalSGST.Text = "0";
            txtTotalIGST.Text = "0";
            txtNetAmt.Text = "0";
            // The next header save will insert rather than update.
            mbUpdateTag = false;

            funcClearDtl();
        }
        /// <summary>
        /// Empties the line editor and drops any link to an existing line, so the next line save
        /// inserts a new row.
        /// </summary>
        private void funcClearDtl()
        {
            miPurDtlID = 0;
            cmbProduct.SelectedIndex = -1;
            txtRate.Text = "0";
            // Qty starts at 1, so picking a product makes Amount equal to the product's rate.
            txtQty.Text = "1";
            txtAmount.Text = "0";
            txtDiscount.Text = "0";
            txtTaxableAmt.Text = "0";
            cmbTax.SelectedIndex = -1;
            txtCGST.Text = "0";
            txtSGST.Text = "0";
            txtIGST.Text = "0";
            txtTotalAmt.Text = "0";

            mbDtlUpdateTag = false;
        }
        /// <summary>
        /// The same button does two jobs: in browse mode (caption Add) it starts a new voucher, and
        /// in edit mode (caption Update) it saves the header.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (btnAdd.Content == "Add")
            {
                string sSql;

                // ISNULL makes an empty table give 1. Otherwise it gives the highest stored number
                // plus one, so stored numbers 1, 2 and 7 give 8.
                sSql = " SELECT ISNULL(max(VrNo),0)+1 as Vrno from AccTxnPurchase";

                if (clsCommon.con.State == ConnectionState.Closed) { clsCommon.con.Open(); }

                SqlDataAdapter sda;
                DataTable dt;

                SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
                sda = new SqlDataAdapter(cmd);
                dt = new DataTable();
                sda.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    txtVrno.Text = dt.Rows[0][0].ToString();
                }
                else { txtVrno.Text = "1"; }

                // The new number is written before the clear, which is safe because funcClearForm
                // does not touch txtVrno.
                funcClearForm();
                ChangeFunc(2);
                // Shows any lines already stored under the new number, since lines are keyed only
                // by VrNo.
                funcFillDataGrid();
                txtPartyName.Focus();

            }
            else
            {
                // Caption Update: validate and save the header and its ledger postings.
                funcSaveData();
            }
        }

        private void FillCombo()
        {
            clsCommon.funcFillCombo(ref cmbProduct, "AccMstProduct", "");
            clsCommon.funcFillCombo(ref cmbTax, "AccMstTax", "");
        }


        /// <summary>
        /// Checks that the required header fields are present before ValidateData compares and
        /// parses them.
        /// </summary>
        private Boolean CheckNull()
        {
            if (dtVrDt.SelectedDate == null)
            {
                MessageBox.Show("Please Select Date");
                dtVrDt.Focus();
                return false;
            }

            if (dtInvDt.SelectedDate == null)
            {
                MessageBox.Show("Please Select Invoice Date");
                dtInvDt.Focus();
                return false;
            }

            if (txtPartyName.Text.Trim() == "")
            {
                MessageBox.Show("Please Select Party");
                txtPartyName.Focus();
                return false;
            }

            // Lines are saved to the database before the header, so a voucher needs at least one
            // stored line before the header can be saved.
            if (dataGrid.Items.Count < 1)
            {
                MessageBox.Show("Please Save Products First");
                cmbProduct.Focus();
                return false;
            }
            return true;
        }
        private Boolean ValidateData()
        {
            // Keeps the voucher date inside the financial year bounds held in clsCommon.
            if (dtVrDt.SelectedDate > clsCommon.gdEndDate)
            {
                MessageBox.Show("Can't Enter Date After Financial Year End Date");
                dtVrDt.Focus();
                return false;
            }

            if (dtVrDt.SelectedDate < clsCommon.gdStartDate)
            {
                MessageBox.Show("Can't Enter Date Before Financial Year Start Date");
                dtVrDt.Focus();
                return false;
            }

            // Each number is checked here so that funcSqlNumber's decimal.Parse cannot throw while
            // the save builds its values.
            if (!funcIsNumber(txtVrno.Text, NumberStyles.Integer))
            {
                MessageBox.Show("Please Enter Valid Vr No");
                txtVrno.Focus();
                return false;
            }

            if (!(funcIsNumber(txtTotalAmount.Text) && funcIsNumber(txtTotalDiscount.Text) && funcIsNumber(txtTotalTaxableAmt.Text)
                && funcIsNumber(txtTotalCGST.Text) && funcIsNumber(txtTotalSGST.Text) && funcIsNumber(txtTotalIGST.Text)
                && funcIsNumber(txtNetAmt.Text)))
            {
                MessageBox.Show("Please Check Amounts");
                return false;
            }

            return true;

        }

        /// <summary>
        /// Reports whether the text parses as a decimal under the current culture. Null becomes an
        /// empty string, which fails to parse.
        /// </summary>
        private static bool funcIsNumber(string sText, NumberStyles style = NumberStyles.Number)
        {
            decimal dValue;
            return decimal.TryParse((sText ?? "").Trim(), style, CultureInfo.CurrentCulture, out dValue);
        }

        /// <summary>
        /// Turns text typed in the current culture into invariant text for SQL. Under en-US,
        /// "1,234.50" becomes "1234.50", and under a comma-decimal culture "12,5" becomes "12.5".
        /// It throws on text that does not parse, so its callers validate first.
        /// </summary>
        private static string funcSqlNumber(string sText, NumberStyles style = NumberStyles.Number)
        {
            return decimal.Parse(sText.Trim(), style, CultureInfo.CurrentCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Saves the voucher header and replaces its ledger postings in one transaction. The header
        /// totals come from the total boxes, which funcGetTotal fills from the stored lines.
        /// </summary>
        private void funcSaveData()
        {
            if (!CheckNull())
            {
                return;
            }
            if (!ValidateData())
            {
                return;
            }



            string sVrno, sVrDt, sInvoiceNo, sInvoiceDate, sHeadCode, sAddress, sAmount, sDiscount, sTAmt, sCGST, sSGST, sIGST, sNetAmt;
            SqlTransaction trans = null;
            Boolean lTransStart = false;


            sVrno = txtVrno.Text.Trim();
            // Dates go into the SQL as quoted yyyy-MM-dd text, which does not depend on the
            // machine's date format.
            sVrDt = dtVrDt.SelectedDate.Value.ToString("yyyy-MM-dd");
            sInvoiceNo = txtInvNo.Text.Trim();
            // Doubling quotes keeps the value inside its SQL string literal, so A'B is sent as
            // 'A''B'.
            sInvoiceNo = sInvoiceNo.Replace("'", "''");
            sInvoiceDate = dtInvDt.SelectedDate.Value.ToString("yyyy-MM-dd");
            sHeadCode = clsAccountHeads.HeadCode.ToString();
            sAddress = txtAddress.Text.Trim();
            sAddress = sAddress.Replace("'", "''");
            sAmount = txtTotalAmount.Text.Trim();
            sDiscount = txtTotalDiscount.Text.Trim();
            sTAmt = txtTotalTaxableAmt.Text.Trim();
            sCGST = txtTotalCGST.Text.Trim();
            sSGST = txtTotalSGST.Text.Trim();
            sIGST = txtTotalIGST.Text.Trim();
            sNetAmt = txtNetAmt.Text.Trim();

            // Field names and SQL-ready values are filled in step, so slot i of sValues belongs to
            // the column named in slot i of sFields.
            string[] sFields = new string[22];
            string[] sValues = new string[22];

            // iCnt is raised after every field except the last, so it ends at 12, the index of the
            // last filled slot, with 13 fields filled. That value is what gets passed as the
            // count.
            int iCnt = 0;
            sFields[iCnt] = "VrNo";
            sValues[iCnt] = funcSqlNumber(sVrno, NumberStyles.Integer);
            iCnt += 1;
            sFields[iCnt] = "VrDate";
            sValues[iCnt] = "'" + sVrDt + "'";
            iCnt += 1;
            sFields[iCnt] = "InvNo";
            sValues[iCnt] = "'" + sInvoiceNo + "'";
            iCnt += 1;
            sFields[iCnt] = "InvDate";
            sValues[iCnt] = "'" + sInvoiceDate + "'";
            iCnt += 1;
            sFields[iCnt] = "HeadCode";
            sValues[iCnt] = sHeadCode;
            iCnt += 1;
            sFields[iCnt] = "Address";
            sValues[iCnt] = "'" + sAddress + "'";
            iCnt += 1;
            sFields[iCnt] = "TotalAmount";
            sValues[iCnt] = funcSqlNumber(sAmount);
            iCnt += 1;
            sFields[iCnt] = "TotalDiscount";
            sValues[iCnt] = funcSqlNumber(sDiscount);
            iCnt += 1;
            sFields[iCnt] = "TotalTaxableAmt";
            sValues[iCnt] = funcSqlNumber(sTAmt);
            iCnt += 1;
            sFields[iCnt] = "TotalCGST";
            sValues[iCnt] = funcSqlNumber(sCGST);
            iCnt += 1;
            sFields[iCnt] = "TotalSGST";
            sValues[iCnt] = funcSqlNumber(sSGST);
            iCnt += 1;
            sFields[iCnt] = "TotalIGST";
            sValues[iCnt] = funcSqlNumber(sIGST);
            iCnt += 1;
            sFields[iCnt] = "NetAmt";
            sValues[iCnt] = funcSqlNumber(sNetAmt);
           

            try
            {
                if (clsCommon.con.State == ConnectionState.Closed) { clsCommon.con.Open(); }

                // The header write and the ledger postings share this transaction, so either all
                // of them persist or none do.
                trans = clsCommon.con.BeginTransaction();
                lTransStart = true;

                // Insert for a new voucher; after Edit, update the row whose VrNo matches the
                // number in the box.
                if (!mbUpdateTag)
                {
                    clsCommon.funcInsertData("AccTxnPurchase", sFields, sValues, iCnt, ref trans);
                }
                else
                {
                    clsCommon.funcUpdateData("AccTxnPurchase", sFields, sValues, iCnt, ref trans, " VrNo=" + funcSqlNumber(sVrno, NumberStyles.Integer));
                }



                // Runs inside the same transaction, so a posting failure also undoes the header
                // write.
                LedgerPosting(sVrno, sVrDt, sHeadCode, sNetAmt, ref trans);


                trans.Commit();
                lTransStart = false;


                MessageBox.Show("Data Saved", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // After a successful save the form goes back to browse mode.
                ChangeFunc(1);
                mbUpdateTag = false;


            }
            catch (Exception ex)
            {
                // The flag is set only after BeginTransaction succeeds, so a failure while opening
                // the connection skips the rollback, when there is no transaction to roll back.
                if (lTransStart)
                {
                     trans.Rollback();
                }
                MessageBox.Show(ex.Message.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {

            }
        }
        /// <summary>
        /// Rebuilds the voucher's ledger entries. The party gets the net amount as a negative,
        /// while the taxable total and the tax totals go in as positives from the total boxes. Net
        /// 330.40 with taxable 280, CGST 25.20 and SGST 25.20 posts -330.40, 280, 25.20 and 25.20,
        /// which sum to zero.
        /// </summary>
        private void LedgerPosting(string pVrNo, string pVrDate, string pHeadCode, string pAmount, ref SqlTransaction pTrans)
        {

            // Old postings for this voucher are removed first, so saving an edited voucher again
            // replaces its entries instead of adding a second set.
            clsCommon.funcDeleteLedgerPosting(pVrNo, "7", ref pTrans);

            //Party Ledger Posting
            clsCommon.funcLedgerPosting(pVrNo, pVrDate, "7", pHeadCode, (-1 * Convert.ToDouble(pAmount)).ToString(), "Purchase Entry", ref pTrans);

            //Taxable Ledger Posting
            clsCommon.funcLedgerPosting(pVrNo, pVrDate, "7", "7", txtTotalTaxableAmt.Text, "Purchase Entry", ref pTrans);



            //IGST / CGST Ledger Posting
            if (clsAccountHeads.IGSTTag == true)
            {
                // A party flagged for IGST gets one IGST entry and no CGST or SGST entries.
                clsCommon.funcLedgerPosting(pVrNo, pVrDate, "7", "4", txtTotalIGST.Text, "IGST FOR VR NO " + pVrNo, ref pTrans);
            }
            else
            {
                // Otherwise the tax is posted as a CGST entry plus an SGST entry.
                clsCommon.funcLedgerPosting(pVrNo, pVrDate, "7", "2", txtTotalCGST.Text, "CGST FOR VR NO " + pVrNo, ref pTrans);


                //SGST Ledger Posting

                clsCommon.funcLedgerPosting(pVrNo, pVrDate, "7", "3", txtTotalSGST.Text, "SGST FOR VR NO " + pVrNo, ref pTrans);
            }




        }
        /// <summary>
        /// Checks that a line has a party, a product, a rate, a quantity, a discount and a tax. The
        /// party is needed because funcCalcAmount cannot work out the tax split without one.
        /// </summary>
        private Boolean CheckNullDtl()
        {

            if (txtPartyName.Text.Trim() == "")
            {
                MessageBox.Show("Please Select Party");
                txtPartyName.Focus();
                return false;
            }

            if (cmbProduct.SelectedIndex < 0)
            {
                MessageBox.Show("Please Select Product");
                cmbProduct.Focus();
                return false;
            }

            if (txtRate.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill Rate");
                txtRate.Focus();
                return false;
            }

            // The quantity must be neither empty nor the text "0".
            if (txtQty.Text.Trim() == "0" || txtQty.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill Qty");
                txtQty.Focus();
                return false;
            }

            if (txtDiscount.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill Discount");
                txtDiscount.Focus();
                return false;
            }

            if (cmbTax.SelectedIndex < 0)
            {
                MessageBox.Show("Please Select Tax");
                cmbTax.Focus();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Every box the line save parses must hold a number, so funcSqlNumber cannot throw.
        /// </summary>
        private Boolean ValidateDataDtl()
        {
            if (!funcIsNumber(txtVrno.Text, NumberStyles.Integer))
            {
                MessageBox.Show("Please Enter Valid Vr No");
                txtVrno.Focus();
                return false;
            }

            if (!(funcIsNumber(txtRate.Text) && funcIsNumber(txtQty.Text) && funcIsNumber(txtAmount.Text)
                && funcIsNumber(txtDiscount.Text) && funcIsNumber(txtTaxableAmt.Text) && funcIsNumber(txtCGST.Text)
                && funcIsNumber(txtSGST.Text) && funcIsNumber(txtIGST.Text) && funcIsNumber(txtTotalAmt.Text)))
            {
                MessageBox.Show("Please Check Amounts");
                txtRate.Focus();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Saves the line in the editor as a new row or as an update of the loaded row. It then
        /// refreshes the grid and the header totals, so the header always mirrors the stored lines.
        /// </summary>
        private void funcSaveDtlData()
        {
            if (!CheckNullDtl())
            {
                return;
            }
            if (!ValidateDataDtl())
            {
                return;
            }



            string sVrno, sRate, sQty, sAmount, sDiscount, sTAmt, sCGST, sSGST, sIGST, sTotalAmt;
            SqlTransaction trans = null;
            Boolean lTransStart = false;


            sVrno = txtVrno.Text.Trim();
            sRate = txtRate.Text.Trim();
            sQty = txtQty.Text.Trim();
            sAmount = txtAmount.Text.Trim();
            sDiscount = txtDiscount.Text.Trim();
            sTAmt = txtTaxableAmt.Text.Trim();
            sCGST = txtCGST.Text.Trim();
            sSGST = txtSGST.Text.Trim();
            sIGST = txtIGST.Text.Trim();
            sTotalAmt = txtTotalAmt.Text.Trim();


            string[] sFields = new string[12];
            string[] sValues = new string[12];

            int iCnt = 0;
            sFields[iCnt] = "VrNo";
            sValues[iCnt] = funcSqlNumber(sVrno, NumberStyles.Integer);
            iCnt += 1;
            sFields[iCnt] = "ProdID";
            // The combo's SelectedValue is the product id and is written into the SQL unquoted;
            // CheckNullDtl has already ensured that a product is selected.
            sValues[iCnt] = cmbProduct.SelectedValue.ToString();
            iCnt += 1;
            sFields[iCnt] = "Rate";
            sValues[iCnt] = funcSqlNumber(sRate);
            iCnt += 1;
            sFields[iCnt] = "Qty";
            sValues[iCnt] = funcSqlNumber(sQty);
            iCnt += 1;
            sFields[iCnt] = "Amount";
            sValues[iCnt] = funcSqlNumber(sAmount);
            iCnt += 1;
            sFields[iCnt] = "Discount";
            sValues[iCnt] = funcSqlNumber(sDiscount);
            iCnt += 1;
            sFields[iCnt] = "TaxableAmt";
            sValues[iCnt] = funcSqlNumber(sTAmt);
            iCnt += 1;
            sFields[iCnt] = "TaxID";
            sValues[iCnt] = cmbTax.SelectedValue.ToString();
            iCnt += 1;
            sFields[iCnt] = "CGST";
            sValues[iCnt] = funcSqlNumber(sCGST);
            iCnt += 1;
            sFields[iCnt] = "SGST";
            sValues[iCnt] = funcSqlNumber(sSGST);
            iCnt += 1;
            sFields[iCnt] = "IGST";
            sValues[iCnt] = funcSqlNumber(sIGST);
            iCnt += 1;
            sFields[iCnt] = "TotalAmt";
            sValues[iCnt] = funcSqlNumber(sTotalAmt);



            try
            {
                if (clsCommon.con.State == ConnectionState.Closed) { clsCommon.con.Open(); }

                trans = clsCommon.con.BeginTransaction();
                lTransStart = true;

                // A new line is inserted under the voucher number; a line loaded from the grid is
                // updated by its id.
                if (!mbDtlUpdateTag)
                {
                    clsCommon.funcInsertData("AccTxnPurchaseDtl", sFields, sValues, iCnt, ref trans);
                }
                else
                {
                    clsCommon.funcUpdateData("AccTxnPurchaseDtl", sFields, sValues, iCnt, ref trans, " id=" + miPurDtlID);
                }

                trans.Commit();
                lTransStart = false;



                // Clear first, then reload the grid, then re-sum, so the totals read the line that
                // was just committed.
                funcClearDtl();
                funcFillDataGrid();
                funcGetTotal();
                cmbProduct.Focus();



                MessageBox.Show("Data Saved", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                mbDtlUpdateTag = false;


            }
            catch (Exception ex)
            {
                if (lTransStart)
                {
                    trans.Rollback();
                }
                MessageBox.Show(ex.Message.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {

            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            funcSaveDtlData();
        }

        /// <summary>
        /// Loads the current voucher's lines into the grid; with no voucher number it leaves the
        /// grid as it is.
        /// </summary>
        private void funcFillDataGrid()
        {
            if (txtVrno.Text == "") return;
            string sSql;
            // Column positions are fixed by this SELECT: 0 S No, 1 Id, 2 ProdId, 3 Taxid, 6 Rate,
            // 7 Qty, 8 Amount, 9 Discount, 10 Taxable Amt, 12 CGST, 13 SGST, 14 IGST and 15 Total
            // Amount. FillPurchaseDtl and the Delete key read rows by these ordinals.
            sSql = "SELECT      ROW_NUMBER() over (order by A.id) as 'S No', A.Id,A.ProdId,A.Taxid, B.Descr AS 'Product', B.HSNCode AS ' HSN Code', A.Rate, A.Qty, A.Amount,A.Discount, A.TaxableAmt AS 'Taxable Amt',C.Descr as 'Tax', A.CGST, A.SGST, A.IGST, A.TotalAmt AS 'Total Amount' FROM            AccTxnPurchaseDtl AS A INNER JOIN    AccMstProduct AS B ON A.ProdId = B.id INNER JOIN    AccMstTax AS C ON A.Taxid = C.ID where A.Vrno=@VrNo";

            if (clsCommon.con.State == ConnectionState.Closed) { clsCommon.con.Open(); }

            SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
            cmd.Parameters.AddWithValue("@VrNo", txtVrno.Text);
            SqlDataAdapter sda = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            sda.Fill(dt);

            dataGrid.ItemsSource = dt.DefaultView;
            // Hides the id columns and the Amount and Discount columns. They stay in the row data
            // for editing and deleting.
            dataGrid.Columns[1].Visibility = System.Windows.Visibility.Hidden;
            dataGrid.Columns[2].Visibility = System.Windows.Visibility.Hidden;
            dataGrid.Columns[3].Visibility = System.Windows.Visibility.Hidden;
            dataGrid.Columns[8].Visibility = System.Windows.Visibility.Hidden;
            dataGrid.Columns[9].Visibility = System.Windows.Visibility.Hidden;


        }

        /// <summary>
        /// Recomputes the line figures from rate, quantity, discount and tax rate. It stops early
        /// whenever an input is still missing, and a later change event then fills the rest in.
        /// </summary>
        private void funcCalcAmount()
        {
            // In browse mode the button reads Add, and nothing is recomputed, so showing a voucher
            // does not overwrite any boxes.
            if (btnAdd.Content == "Add") return;

            if (cmbProduct.SelectedIndex < 0) return;
            if (cmbProduct.SelectedValue == null) return;

            if (txtRate.Text.Trim() == "") return;
            if (txtQty.Text.Trim() == "") return;

            // The box filter lets a lone "." through, which does not parse yet.
            if (!double.TryParse(txtRate.Text.Trim(), out double dRate)) return;
            double dQty = Convert.ToDouble(txtQty.Text.Trim());

            // Amount is rate times quantity rounded to 2 places: rate 100 and quantity 3 give 300.
            txtAmount.Text = Math.Round(dRate * dQty, 2).ToString();

            // An empty discount is written back as "0" so that the subtraction below can run.
            txtDiscount.Text = txtDiscount.Text.Trim() == "" ? "0" : txtDiscount.Text.Trim();

            if (!double.TryParse(txtDiscount.Text.Trim(), out double dDiscount)) return;

            // Taxable is amount minus discount: 300 - 20 = 280.
            double dTAmt = Math.Round(Convert.ToDouble(txtAmount.Text.Trim()) - dDiscount, 2);

            txtTaxableAmt.Text = dTAmt.ToString();

            // Without a party the IGST flag is unknown, so the tax split waits until a party is
            // chosen.
            if (clsAccountHeads.HeadCode == 0) return;


            if (cmbTax.SelectedIndex < 0) return;
            if (cmbTax.SelectedValue == null) return;

            string sSql;
            double dCGST = 0, dSGST = 0, dIGST = 0;
            sSql = "SELECT cgst,sgst,igst from AccMstTax where Id=@Id";

            if (clsCommon.con.State == ConnectionState.Closed) { clsCommon.con.Open(); }

            SqlDataAdapter da;
            DataTable dt;
            SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
            cmd.Parameters.AddWithValue("@Id", cmbTax.SelectedValue.ToString());
            da = new SqlDataAdapter(cmd);
            dt = new DataTable();
            da.Fill(dt);

            // If the tax row is missing, all three rates stay 0, and the line carries no tax.
            if (dt.Rows.Count > 0)
            {
                dCGST = Convert.ToDouble(dt.Rows[0][0].ToString());
                dSGST = Convert.ToDouble(dt.Rows[0][1].ToString());
                dIGST = Convert.ToDouble(dt.Rows[0][2].ToString());

            }
            double dCGSTAmt, dSGSTAmt, dIGSTAmt;
            // When giPurchaseTax is 0, tax is added on top of the taxable amount. For 280 at CGST
            // 9 and SGST 9, each tax is 25.20 and the total is 330.40; at IGST 18 it is 50.40 and
            // the total is 330.40.
            if (clsCommon.giPurchaseTax == 0)
            {
                if (clsAccountHeads.IGSTTag == true)
                {
                    dCGSTAmt = 0; dSGSTAmt = 0; dIGSTAmt = Math.Round(dTAmt * dIGST / 100, 2);
                }
                else
                {
                    dCGSTAmt = Math.Round(dTAmt * dCGST / 100, 2);
                    dSGSTAmt = Math.Round(dTAmt * dSGST / 100, 2);
                    dIGSTAmt = 0;
                }

                txtCGST.Text = dCGSTAmt.ToString();
                txtSGST.Text = dSGSTAmt.ToString();
                txtIGST.Text = dIGSTAmt.ToString();
                txtTotalAmt.Text = Math.Round(dTAmt + dCGSTAmt + dSGSTAmt + dIGSTAmt, 2).ToString();
            }
            else
            {
                // For any other giPurchaseTax value, the taxable amount is treated as
                // tax-inclusive and the tax is taken out of it. For 280 at CGST 9 and SGST 9, each
                // is 280*9/118, which rounds to 21.36, leaving a taxable amount of 237.28 and a
                // total of 280; at IGST 18 the tax is 42.71.
                if (clsAccountHeads.IGSTTag == true)
                {
                    dCGSTAmt = 0; dSGSTAmt = 0; dIGSTAmt = Math.Round(dTAmt * dIGST / (dIGST + 100), 2);
                }
                else
                {
                    dCGSTAmt = Math.Round(dTAmt * dCGST / (dCGST + dSGST + 100), 2);
                    dSGSTAmt = Math.Round(dTAmt * dSGST / (dCGST + dSGST + 100), 2);
                    dIGSTAmt = 0;
                }
                txtTaxableAmt.Text = Math.Round(dTAmt - dCGSTAmt - dSGSTAmt - dIGSTAmt, 2).ToString();
                txtCGST.Text = dCGSTAmt.ToString();
                txtSGST.Text = dSGSTAmt.ToString();
                txtIGST.Text = dIGSTAmt.ToString();
                txtTotalAmt.Text = dTAmt.ToString();
            }


        }

        /// <summary>
        /// Enter opens the party picker. F2 opens the account heads master as a modal child of this
        /// window.
        /// </summary>
        private void txtPartyName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                funcSelectParty();
            }
            if (e.Key == Key.F2)
            {
                winMstAcHeads winMstAcHeads = new winMstAcHeads();
                winMstAcHeads.Owner = this;
                winMstAcHeads.ShowDialog();

            }
        }

      

        private void txtPartyName_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            funcSelectParty();
        }
        /// <summary>
        /// The picker writes the chosen party into static clsAccountHeads, and the form copies the
        /// name and address from there after the dialog closes.
        /// </summary>
        private void funcSelectParty()
        {
            winSelectParty win = new winSelectParty();
            win.ShowDialog();

            txtPartyName.Text = clsAccountHeads.HeadName;
            txtAddress.Text = clsAccountHeads.Address;
        }

        /// <summary>
        /// Tests the text as it would be with the typed characters inserted at the caret, and
        /// blocks the input if the result is not digits with at most one dot. Typing "." into "12"
        /// gives "12." and is allowed; typing "." into "12.5" gives "12.5." and is blocked.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            String textData = Regex.Replace(e.Text, @"\s+", "");
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, textData));

        }
        /// <summary>
        /// Only digits may result, so "5" typed into "12" gives "125" and is allowed, while a dot
        /// or a sign is blocked.
        /// </summary>
        private void NumberValidationWPTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"^[0-9]+$");
            String textData = Regex.Replace(e.Text, @"\s+", "");
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, textData));



        }

        /// <summary>
        /// Fills the chosen product's master rate and default tax into the editor; if the product
        /// row is missing, it falls back to rate 0 and no tax.
        /// </summary>
        private void funcFillRateNTax()
        {
            if (cmbProduct.SelectedIndex < 0) return;
            if (cmbProduct.SelectedValue == null) return;

            string sSql;
            sSql = "SELECT Rate,TaxID from AccMstProduct where Id=@Id";

            if (clsCommon.con.State == ConnectionState.Closed) { clsCommon.con.Open(); }

            SqlDataAdapter da;
            DataTable dt;
            SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
            cmd.Parameters.AddWithValue("@Id", cmbProduct.SelectedValue.ToString());
            da = new SqlDataAdapter(cmd);
            dt = new DataTable();
            da.Fill(dt);

            if (dt.Rows.Count > 0)
            {
                txtRate.Text = dt.Rows[0][0].ToString();
                // The tax id is matched against the combo's SelectedValue, so it must match the
                // values funcFillCombo loaded.
                cmbTax.SelectedValue = dt.Rows[0][1].ToString();
            }
            else
            {
                txtRate.Text = "0"; cmbTax.SelectedIndex = -1;
            }


        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            funcClearDtl();
        }

        /// <summary>
        /// Master rate and tax are filled in first, and the recompute runs after them, so it sees
        /// both values whichever change events fire along the way.
        /// </summary>
        private void cmbProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbProduct.SelectedValue == null) return;
            funcFillRateNTax();
            funcCalcAmount();
        }

        private void txtRate_TextChanged(object sender, TextChangedEventArgs e)
        {

            funcCalcAmount();
        }

        /// <summary>
        /// Loads the nearest lower voucher: with vouchers 3, 5 and 9 and 5 shown, TOP 1 ordered
        /// DESC gives 3.
        /// </summary>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if(txtVrno.Text !="")
                funcGetPurchase("Vrno<@VrNo", "DESC", txtVrno.Text);
        }

        /// <summary>
        /// Edit opens the shown voucher for change, and its header save will update it. Cancel
        /// returns to browse mode.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (btnEdit.Content == "Edit")
            {
                ChangeFunc(2);
                mbUpdateTag = true;
            }
            else
            {
                ChangeFunc(1);
                mbUpdateTag = false;
                // Cancel reloads the highest voucher and drops unsaved header edits; lines already
                // saved stay stored.
                funcGetPurchase();

            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (txtVrno.Text.Trim() == "")
                return;

            if (MessageBox.Show("Are You Sure?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                string sSql;

                // The header row, its lines and its ledger postings are deleted here. After
                // deletion the form shows the highest remaining voucher.
                sSql = "delete from AccTxnPurchase where Vrno=@VrNo";
                sSql += "; delete from AccTxnPurchaseDtl where Vrno=@VrNo";

                if (clsCommon.con.State == ConnectionState.Closed) { clsCommon.con.Open(); }

                SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
                cmd.Parameters.AddWithValue("@VrNo", txtVrno.Text);
                cmd.ExecuteNonQuery();
                SqlTransaction trans = null;
                clsCommon.funcDeleteLedgerPosting(txtVrno.Text, "7", ref trans);
                funcGetPurchase();
            }
        }

        /// <summary>
        /// pmVrNo is blanked first, so a value left from an earlier search is not reopened when the
        /// find dialog returns nothing.
        /// </summary>
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            pmVrNo = "";
             winFindPurchase winFindPurchase = new winFindPurchase();
             winFindPurchase.Owner = this;
             winFindPurchase.ShowDialog();
            if (pmVrNo != null)
            {
                if (pmVrNo != "")
                {
                    txtVrno.Text = pmVrNo;
                    funcGetPurchase(" VrNo=@VrNo", "", txtVrno.Text);
                }
            }

        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Loads the nearest higher voucher: with vouchers 3, 5 and 9 and 5 shown, the ascending
        /// TOP 1 gives 9.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if(txtVrno.Text !="")
                funcGetPurchase("Vrno>@VrNo", "Asc", txtVrno.Text);
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            funcGetPurchase();
        }

        /// <summary>
        /// Mode 1 is browse: navigation is enabled, the entry groups are locked, and the captions
        /// read Add and Edit. Mode 2 is edit: navigation and Exit are disabled, the groups are
        /// unlocked, and the captions read Update and Cancel. Any other value changes nothing.
        /// </summary>
        private void ChangeFunc(int iType)
        {
            if (iType == 1)
            {
                btnFirst.IsEnabled = true;
                btnPrev.IsEnabled = true;
                btnDelete.IsEnabled = true;
                btnFind.IsEnabled = true;
                btnExit.IsEnabled = true;
                btnNext.IsEnabled = true;
                btnLast.IsEnabled = true;

                btnAdd.Content = "Add";
                btnEdit.Content = "Edit";

                grpHead.IsEnabled = false;
                grpProduct.IsEnabled = false;
                grpTotal.IsEnabled = false;
            }


            if (iType == 2)
            {
                btnFirst.IsEnabled = false;
                btnPrev.IsEnabled = false;
                btnDelete.IsEnabled = false;
                btnFind.IsEnabled = false;
                btnExit.IsEnabled = false;
                btnNext.IsEnabled = false;
                btnLast.IsEnabled = false;

                btnAdd.Content = "Update";
                btnEdit.Content = "Cancel";

                grpHead.IsEnabled = true;
                grpProduct.IsEnabled = true;
                grpTotal.IsEnabled = true;
            }

        }

        /// <summary>
        /// Loads one voucher header into the form. An empty condition means the highest VrNo;
        /// otherwise the condition is appended after WHERE, and an optional ORDER BY picks which
        /// match TOP 1 returns.
        /// </summary>
        private void funcGetPurchase(string sCond="",string sOrder="", string sVrNo=null)
        {
            string sSql;
            sSql = " SELECT    top(1)    Vrno, VrDate, Headcode, Address, TotalTaxableAmt, TotalDiscount, "
                                   + " TotalAmount, TotalCGST, TotalSGST, TotalIGST, NetAmt,InvNo,InvDate FROM "
                                   + " AccTxnPurchase";

            if (sCond == "")
            {
                sSql = sSql + " WHERE        (Vrno = (SELECT        MAX(Vrno) AS MVr "
                                    + "FROM            AccTxnPurchase AS Purchase_1))";
            }
            else
            {
                // The condition is pasted in as SQL text. @VrNo is bound only when sVrNo is given,
                // so a condition that uses @VrNo needs the third argument.
                sSql = sSql + " Where " + sCond;
            }

            if (sOrder != "")
            {
                // With no order, TOP 1 over a condition with several matches returns an
                // unspecified row, so callers that use < or > pass an order.
                sSql = sSql + " ORDER BY Vrno " + sOrder;
            }

               


            SqlDataAdapter sda;
            DataTable dt;

            if (clsCommon.con.State == ConnectionState.Closed) { clsCommon.con.Open(); }

            SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
            if (sVrNo != null) { cmd.Parameters.AddWithValue("@VrNo", sVrNo); }
            sda = new SqlDataAdapter(cmd);
            dt = new DataTable();
            sda.Fill(dt);

            // When no voucher matches, for example Next on the highest one, the form keeps showing
            // what it had.
            if (dt.Rows.Count > 0)
            {
                txtVrno.Text = dt.Rows[0][0].ToString();
                dtVrDt.Text = Convert.ToDateTime(dt.Rows[0][1].ToString()).ToString();
                // The party goes into shared clsAccountHeads, and its name comes from the head
                // code, not from the voucher row.
                clsAccountHeads.HeadCode = Convert.ToInt32(dt.Rows[0][2].ToString());
                clsAccountHeads.HeadName = clsCommon.funcFillHeadName(clsAccountHeads.HeadCode);
                txtPartyName.Text = clsAccountHeads.HeadName;
                txtAddress.Text = dt.Rows[0][3].ToString();
                txtTotalAmount.Text = dt.Rows[0][6].ToString();
                txtTotalDiscount.Text = dt.Rows[0][5].ToString();
                txtTotalTaxableAmt.Text = dt.Rows[0][4].ToString();
                txtTotalCGST.Text = dt.Rows[0][7].ToString();
                txtTotalSGST.Text = dt.Rows[0][8].ToString();
                txtTotalIGST.Text = dt.Rows[0][9].ToString();
                txtNetAmt.Text = dt.Rows[0][10].ToString();
                txtInvNo.Text = dt.Rows[0][11].ToString();
                dtInvDt.Text = Convert.ToDateTime(dt.Rows[0][12].ToString()).ToString();

                funcFillDataGrid();

            } 
        }

        /// <summary>
        /// Loads the lowest voucher number.
        /// </summary>
        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            funcGetPurchase(" vrno=(Select min(vrno) as mvr from AccTxnPurchase AS Purchase_1)");
        }

        /// <summary>
        /// Clears the shared party data, so the next window that uses clsAccountHeads does not
        /// inherit this window's party.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            clsAccountHeads.HeadCode = 0;
            clsAccountHeads.HeadName = "";
            clsAccountHeads.Address = "";
            clsAccountHeads.IGSTTag = false;
        }

        /// <summary>
        /// Sums the current voucher's stored lines into the header total boxes, so the header
        /// totals are always derived from the lines.
        /// </summary>
        private void funcGetTotal()
        {
            string sSql;
            sSql = " SELECT        SUM(TaxableAmt) AS TaxableAmt, SUM(Discount) AS Discount, SUM(Amount) AS AMount, "
                    + " SUM(CGST) AS CGST, SUM(SGST) AS SGST, SUM(IGST) AS IGST, "
                    + " SUM(TotalAmt) AS NetAmt FROM AccTxnPurchaseDtl where vrno=@VrNo";

            SqlDataAdapter sda;
            DataTable dt;

            if (clsCommon.con.State == ConnectionState.Closed) { clsCommon.con.Open(); }

            SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
            cmd.Parameters.AddWithValue("@VrNo", txtVrno.Text);
            sda = new SqlDataAdapter(cmd);
            dt = new DataTable();
            sda.Fill(dt);

            // SUM over no rows returns one row of NULLs, so after the last line is deleted the
            // total boxes become empty text.
            if (dt.Rows.Count > 0)
            {
                txtTotalAmount.Text = dt.Rows[0][2].ToString();
                txtTotalDiscount.Text = dt.Rows[0][1].ToString();
                txtTotalTaxableAmt.Text = dt.Rows[0][0].ToString();
                txtTotalCGST.Text = dt.Rows[0][3].ToString();
                txtTotalSGST.Text = dt.Rows[0][4].ToString();
                txtTotalIGST.Text = dt.Rows[0][5].ToString();
                txtNetAmt.Text = dt.Rows[0][6].ToString();
            }
        }

        /// <summary>
        /// Delete removes the selected line after confirmation. Enter loads the selected line into
        /// the editor.
        /// </summary>
        private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (dataGrid.SelectedItem == null) return;

            if (e.Key == Key.Delete)
            {
                if (MessageBox.Show("Do You Want To Delete?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    DataRowView dr = dataGrid.SelectedItem as DataRowView;
                    DataRow row = dr.Row;

                    string sSql;
                    sSql = "delete from AccTxnPurchaseDtl where ID=@Id";

                    if (clsCommon.con.State == ConnectionState.Closed) { clsCommon.con.Open(); }

                    SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
                    // Column 1 of the grid row is the line Id from the SELECT in funcFillDataGrid.
                    cmd.Parameters.AddWithValue("@Id", row.ItemArray[1]);
                    cmd.ExecuteNonQuery();
                    funcFillDataGrid();
                    funcGetTotal();
                }
            }

            if (e.Key == Key.Return)
            {
                FillPurchaseDtl();
            }
        }

        /// <summary>
        /// Loads the selected line into the editor and marks it for update, so the next line save
        /// rewrites that row.
        /// </summary>
        private void FillPurchaseDtl()
        {
            if (dataGrid.SelectedItem == null) return;

            mbDtlUpdateTag = true;

            DataRowView drv = dataGrid.SelectedItem as DataRowView;
            DataRow dr = drv.Row;

            miPurDtlID = Convert.ToInt32(dr.ItemArray[1].ToString());
            // The combos are set before the boxes because a product change fills in the master
            // rate and tax; the stored values written after it then take their place.
            cmbProduct.SelectedValue = dr.ItemArray[2].ToString();
            cmbTax.SelectedValue = dr.ItemArray[3].ToString();
            txtRate.Text = dr.ItemArray[6].ToString();
            txtQty.Text = dr.ItemArray[7].ToString();
            txtAmount.Text = dr.ItemArray[8].ToString();
            txtDiscount.Text = dr.ItemArray[9].ToString();
            txtTaxableAmt.Text = dr.ItemArray[10].ToString();
            txtCGST.Text = dr.ItemArray[12].ToString();
            txtSGST.Text = dr.ItemArray[13].ToString();
            txtIGST.Text = dr.ItemArray[14].ToString();
            txtTotalAmt.Text = dr.ItemArray[15].ToString();

            cmbProduct.Focus();
        }
        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FillPurchaseDtl();
        }

        private void cmbTax_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            funcCalcAmount();
        }

        /// <summary>
        /// F2 opens the product master and then reloads the product list, so a product created
        /// there can be picked at once.
        /// </summary>
        private void cmbProduct_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                winMstProduct winMstProduct = new winMstProduct();
                winMstProduct.Owner = this;
                winMstProduct.ShowDialog();
                clsCommon.funcFillCombo(ref cmbProduct, "AccMstProduct", "");
            }
        }
    }
}

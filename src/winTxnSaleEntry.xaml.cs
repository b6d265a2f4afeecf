/*
 * Runs a sales voucher window. The header (voucher number, date, party, address and totals) is
 * stored in AccTxnSale, the product lines in AccTxnSaleDtl, and ledger postings are written
 * through clsCommon. In view mode, First/Prev/Next/Last/Find load one voucher through funcGetSale.
 * Add or Edit switch to edit mode, where lines are saved one at a time and Update writes the
 * header last. funcCalcAmount prices each line from the product rate, the AccMstTax rates and the
 * party's IGST flag, and funcGetTotal re-sums the header totals from the saved lines. The chosen
 * party lives in the static members of clsAccountHeads, and every query shares clsCommon.con,
 * which is opened whenever it is found closed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Accounts.Reports;

namespace Accounts
{
    /// <summary>
    /// Interaction logic for winTxnSaleEntry.xaml
    /// </summary>
    public partial class winTxnSaleEntry : Window
    {
        public winTxnSaleEntry()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chooses insert or update for the header in funcSaveData. Edit sets it; funcClearForm,
        /// Cancel and a successful save clear it.
        /// </summary>
        bool mbUpdateTag = false;
        /// <summary>
        /// Together with miSaleDtlID, marks that the line entry boxes hold an existing
        /// AccTxnSaleDtl row loaded by FillSaleDtl, so funcSaveDtlData updates the row with that id
        /// instead of inserting a new one.
        /// </summary>
        bool mbDtlUpdateTag = false;
        int miSaleDtlID = 0;

        /// <summary>
        /// Voucher number handed in from outside. Window_Loaded and btnFind_Click read it, and a
        /// non-empty value is loaded as the current voucher.
        /// </summary>
        String msVrNo;
        public String pmVrNo
        {
            get { return msVrNo; }
            set { msVrNo = value; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ChangeFunc(1);
            FillCombo();
            // A null number loads the latest voucher and a non-empty one loads that voucher. An
            // empty string leaves the form without a voucher.
            if (pmVrNo != null) 
            {
                if(pmVrNo !="")
                {
                    txtVrno.Text = pmVrNo;
                    // Converting to Int64 first means the condition text carries only a number;
                    // non-numeric text throws here.
                    funcGetSale(" VrNo=" + Convert.ToInt64(txtVrno.Text));
                }
            }
            else
            {
                funcGetSale();
            }
            
        }

        #region Utilities
        /// <summary>
        /// Resets the header, the shared party state in clsAccountHeads and all totals to zero,
        /// then the line entry boxes. txtVrno is left untouched, which btnAdd relies on after it
        /// has put the new number there.
        /// </summary>
        private void funcClearForm()
        {
            dtVrDt.Text = DateTime.Now.Date.ToShortDateString();
            clsAccountHeads.HeadCode = 0;
            clsAccountHeads.HeadName = "";
            clsAccountHeads.Address = "";
            clsAccountHeads.IGSTTag = false;
            txtPartyName.Text = "";
            txtAddress.Text = "";
            txtTotalAmount.Text = "0";
            txtTotalDiscount.Text = "0";
            txtTotalTaxableAmt.Text = "0";
            txtTotalCGST.Text = "0";
            txtTotalSGST.Text = "0";
            txtTotalIGST.Text = "0";
            txtNetAmt.Text = "0";
            mbUpdateTag = false;
            funcClearDtl();
           
        }

        /// <summary>
        /// Empties the line entry boxes and drops any line being edited, so the next line save is
        /// an insert. Quantity starts at 1 rather than 0, so CheckNullDtl accepts it unchanged.
        /// </summary>
        private void funcClearDtl()
        {
            miSaleDtlID = 0;
            cmbProduct.SelectedIndex = -1;
            txtRate.Text = "0";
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
        /// Trims the text and accepts anything double.TryParse reads with NumberStyles.Float in the
        /// current culture, such as "12.5" or "1e3". Blank text fails.
        /// </summary>
        private bool IsNumber(string sText)
        {
            double dValue;
            return double.TryParse(sText.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out dValue);
        }
        #endregion
        #region Save & cancel
        /// <summary>
        /// The same button starts a new voucher while it reads "Add" and saves the header once
        /// ChangeFunc has turned it into "Update".
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if(btnAdd.Content == "Add")
            {
                // MAX over an empty table yields NULL, which ISNULL turns into 0, so the first
                // voucher is 1; with 41 as the highest number the next is 42. The aggregate
                // returns one row even for an empty table.
                string sql = " SELECT ISNULL(max(VrNo),0)+1 as Vrno from AccTxnSale";
                if (clsCommon.con.State == ConnectionState.Closed)
                {
                    clsCommon.con.Open();
                }

                SqlCommand cmd = new SqlCommand(sql, clsCommon.con);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                da.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    txtVrno.Text = dt.Rows[0][0].ToString();
                }
                else
                {
                    txtVrno.Text = "1";
                }
                // Clearing after the number is set keeps that number. Filling the grid with it
                // then shows an empty line list ready for entry.
                funcClearForm();
                ChangeFunc(2);
                funcFillDataGrid();
                txtPartyName.Focus();
            }
            else
            {
                funcSaveData();
            }
        }

        /// <summary>
        /// Both combos take their items from the named master tables; their SelectedValue is later
        /// used as the product id and the tax id in queries and saves.
        /// </summary>
        private void FillCombo()
        {
            clsCommon.funcFillCombo(ref cmbProduct, "AccMstProduct", "");
            clsCommon.funcFillCombo(ref cmbTax, "AccMstTax", "");
        }

        /// <summary>
        /// Header checks run before ValidateData. The voucher needs at least one saved line,
        /// because lines go to AccTxnSaleDtl as they are entered and the header is written only
        /// afterwards.
        /// </summary>
        private bool CheckNull()
        {
            if(dtVrDt.SelectedDate==null)
            {
                MessageBox.Show("Please Select Date");
                dtVrDt.Focus();
                return false;
            }
            else if(txtPartyName.Text.Trim()=="")
            {
                MessageBox.Show("Please Select Party");
                txtPartyName.Focus();
                return false;
            }
            else if (dataGrid.Items.Count < 1)
            {
                MessageBox.Show("Please Save Products First");
                cmbProduct.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps the voucher date between clsCommon.gdStartDate and gdEndDate. It also refuses a
        /// non-integer voucher number or a non-numeric total, since these texts are later placed
        /// into SQL unquoted.
        /// </summary>
        private bool ValidateData()
        {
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
            long lVrNo;
            if (!long.TryParse(txtVrno.Text.Trim(), out lVrNo))
            {
                MessageBox.Show("Invalid Vr No");
                return false;
            }
            if (!IsNumber(txtTotalAmount.Text) || !IsNumber(txtTotalDiscount.Text) || !IsNumber(txtTotalTaxableAmt.Text)
                || !IsNumber(txtTotalCGST.Text) || !IsNumber(txtTotalSGST.Text) || !IsNumber(txtTotalIGST.Text) || !IsNumber(txtNetAmt.Text))
            {
                MessageBox.Show("Invalid Total Amounts");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes the header and its ledger postings in one transaction, so both commit together.
        /// Any exception rolls both back and is shown as a message, and the form stays in edit
        /// mode.
        /// </summary>
        private void funcSaveData()
        {
            if(!CheckNull())
            {
                return;
            }
            if(!ValidateData())
            {
                return;
            }
            String sVrNo, sVrDate, sHeadCode, sAddress, sTotalAmount, sTotalDiscount, sTotalTaxableAmt, sTotalCGST, sTotalSGST, sTotalIGST, sNetAmt;
            SqlTransaction trans = null;
            bool lTransStart = false;

            sVrNo = txtVrno.Text.Trim();
            // The date is written in fixed yyyy-MM-dd form rather than the culture-dependent short
            // date shown in the picker.
            sVrDate = dtVrDt.SelectedDate.Value.ToString("yyyy-MM-dd");
            sHeadCode = clsAccountHeads.HeadCode.ToString();
            sAddress = txtAddress.Text.Trim();
            sTotalAmount = txtTotalAmount.Text.Trim();
            sTotalDiscount = txtTotalDiscount.Text.Trim();
            sTotalTaxableAmt = txtTotalTaxableAmt.Text.Trim();
            sTotalCGST = txtTotalCGST.Text.Trim();
            sTotalSGST = txtTotalSGST.Text.Trim();
            sTotalIGST = txtTotalIGST.Text.Trim();
            sNetAmt = txtNetAmt.Text.Trim();
            // Field names and SQL value texts go in parallel arrays. Numbers are passed bare,
            // while text and dates are wrapped in quotes, and a quote inside the address is
            // doubled, so Shop's Lane becomes 'Shop''s Lane'.
            String[] sFields = new String[20];
            String[] sValues = new String[20];
            // iIndex is raised before each new pair, so after the last one it holds NetAmt's slot,
            // 10, and that is the value handed to the insert and update helpers. A new field must
            // follow the same pattern and fit within the 20 slots.
            int iIndex = 0;

            sFields[iIndex] = "VrNo";
            sValues[iIndex] = sVrNo;
            iIndex += 1;
            sFields[iIndex] = "VrDate";
            sValues[iIndex] = "'" + sVrDate + "'";
            iIndex += 1;
            sFields[iIndex] = "HeadCode";
            sValues[iIndex] = sHeadCode;
            iIndex += 1;
            sFields[iIndex] = "Address";
            sValues[iIndex] = "'" + sAddress.Replace("'", "''") + "'";
            iIndex += 1;
            sFields[iIndex] = "TotalAmount";
            sValues[iIndex] = sTotalAmount;
            iIndex += 1;
            sFields[iIndex] = "TotalDiscount";
            sValues[iIndex] = sTotalDiscount;
            iIndex += 1;
            sFields[iIndex] = "TotalTaxableAmt";
            sValues[iIndex] = sTotalTaxableAmt;
            iIndex += 1;
            sFields[iIndex] = "TotalCGST";
            sValues[iIndex] = sTotalCGST;
            iIndex += 1;
            sFields[iIndex] = "TotalSGST";
            sValues[iIndex] = sTotalSGST;
            iIndex += 1;
            sFields[iIndex] = "TotalIGST";
            sValues[iIndex] = sTotalIGST;
            iIndex += 1;
            sFields[iIndex] = "NetAmt";
            sValues[iIndex] = sNetAmt;
            

            try
            {
                if (clsCommon.con.State == ConnectionState.Closed)
                {
                    clsCommon.con.Open();
                }
                trans = clsCommon.con.BeginTransaction();
                lTransStart = true;

                // Inserts a new voucher, or updates the row with this VrNo when the voucher was
                // opened with Edit.
                if (!mbUpdateTag)
                {
                    clsCommon.funcInsertData("AccTxnSale", sFields, sValues, iIndex,ref trans);
                }
                else
                {
                    clsCommon.funcUpdateData("AccTxnSale", sFields, sValues, iIndex,ref trans, " VrNo=" + sVrNo);
                }
                // Postings run on the same transaction after the header, so a posting failure also
                // undoes the header write.
                LedgerPosting(sVrNo,sVrDate,sHeadCode,sNetAmt,ref trans);

                trans.Commit();
                lTransStart = false;
                MessageBox.Show("Data Saved", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                
                // View mode returns only after the commit; on failure the form stays editable so
                // the entry can be corrected and saved again.
                ChangeFunc(1);
                mbUpdateTag = false;
            }
            catch (Exception ex)
            {
                // Rollback is attempted only once BeginTransaction has succeeded; if opening the
                // connection fails, trans is still null.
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
        /// Replaces the voucher's ledger entries: postings for this voucher number and type code
        /// "5" are deleted before the new set is written. The signs sum to zero: net 118, taxable
        /// 100, CGST 9 and SGST 9 give +118, -100, -9, -9, and an IGST party gives +118, -100, -18.
        /// </summary>
        private void LedgerPosting(string pVrNo,string pVrDate,string pHeadCode, string pAmount, ref SqlTransaction pTrans)
        {
            clsCommon.funcDeleteLedgerPosting(pVrNo,"5",ref pTrans);

            clsCommon.funcLedgerPosting(pVrNo, pVrDate, "5", pHeadCode, pAmount, "Sale Entry", ref pTrans); //Party account is debited
            // The credits read the total boxes directly rather than parameters, so those boxes
            // must still hold the totals validated and saved with the header.
            clsCommon.funcLedgerPosting(pVrNo, pVrDate, "5", "5", (-1 * Convert.ToDouble(txtTotalTaxableAmt.Text)).ToString(), "Sale Entry", ref pTrans); //Sale account is credited
            if (clsAccountHeads.IGSTTag == true)
            {
                clsCommon.funcLedgerPosting(pVrNo, pVrDate, "5", "9", (-1 * Convert.ToDouble(txtTotalIGST.Text)).ToString(), "IGST FOR VR NO " + pVrNo, ref pTrans); // IGST A/c is Credited
            }
            else
            {
                clsCommon.funcLedgerPosting(pVrNo, pVrDate, "5", "6", (-1 * Convert.ToDouble(txtTotalCGST.Text)).ToString(), "CGST FOR VR NO " + pVrNo, ref pTrans); // CGST A/c is Credited
                clsCommon.funcLedgerPosting(pVrNo, pVrDate, "5", "8", (-1 * Convert.ToDouble(txtTotalSGST.Text)).ToString(), "SGST FOR VR NO " + pVrNo, ref pTrans); // SGST A/c is Credited 
            }
        }
       

        /// <summary>
        /// Line checks. A party must be chosen first because funcCalcAmount's tax split depends on
        /// it. Only the literal text "0" counts as a zero quantity here.
        /// </summary>
        private bool CheckNullDtl()
        {
            if (txtPartyName.Text.Trim() == "")
            {
                MessageBox.Show("Please Select Party");
                txtPartyName.Focus();
                return false;
            }
            else if (cmbProduct.SelectedIndex <0)
            {
                MessageBox.Show("Please Select Product");
                cmbProduct.Focus();
                return false;
            }
            else if (txtRate.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill Rate");
                txtRate.Focus();
                return false;
            }
            else if (txtQty.Text.Trim() == "0" || txtQty.Text.Trim()=="")
            {
                MessageBox.Show("Please Fill Qty");
                txtQty.Focus();
                return false;
            }
            else if (txtDiscount.Text.Trim() == "")
            {
                MessageBox.Show("Please Fill Discount");
                txtDiscount.Focus();
                return false;
            }
            else if (cmbTax.SelectedIndex < 0)
            {
                MessageBox.Show("Please Select Tax");
                cmbTax.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Numeric checks for the line. The computed boxes are checked too, since their text goes
        /// into the SQL unquoted.
        /// </summary>
        private bool ValidateDataDtl()
        {        
            long lVrNo;
            if (!long.TryParse(txtVrno.Text.Trim(), out lVrNo))
            {
                MessageBox.Show("Invalid Vr No");
                return false;
            }
            if (!IsNumber(txtRate.Text))
            {
                MessageBox.Show("Please Fill Valid Rate");
                txtRate.Focus();
                return false;
            }
            if (!IsNumber(txtQty.Text))
            {
                MessageBox.Show("Please Fill Valid Qty");
                txtQty.Focus();
                return false;
            }
            if (!IsNumber(txtDiscount.Text))
            {
                MessageBox.Show("Please Fill Valid Discount");
                txtDiscount.Focus();
                return false;
            }
            if (!IsNumber(txtAmount.Text) || !IsNumber(txtTaxableAmt.Text) || !IsNumber(txtCGST.Text)
                || !IsNumber(txtSGST.Text) || !IsNumber(txtIGST.Text) || !IsNumber(txtTotalAmt.Text))
            {
                MessageBox.Show("Invalid Amounts");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves one line in its own transaction. It inserts under the current voucher number, or
        /// updates row miSaleDtlID when a grid line was opened for edit. The header row need not
        /// exist yet.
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
            String sVrNo, sRate,sQty, sAmount, sDiscount, sTaxableAmt, sCGST, sSGST, sIGST, sTotalAmt;
            SqlTransaction trans = null;
            bool lTransStart = false;

            sVrNo = txtVrno.Text.Trim();
            sRate = txtRate.Text.Trim();
            sQty = txtQty.Text.Trim();
            sAmount = txtAmount.Text.Trim();
            sDiscount = txtDiscount.Text.Trim();
            sTaxableAmt = txtTaxableAmt.Text.Trim();
            sCGST = txtCGST.Text.Trim();
            sSGST = txtSGST.Text.Trim();
            sIGST = txtIGST.Text.Trim();
            sTotalAmt = txtTotalAmt.Text.Trim();
            String[] sFields = new String[12];
            String[] sValues = new String[12];
            int iIndex = 0;

            sFields[iIndex] = "VrNo";
            sValues[iIndex] = sVrNo;
            iIndex += 1;
            sFields[iIndex] = "ProdID";
            // SelectedValue supplies the product id here and the tax id below.
            sValues[iIndex] = cmbProduct.SelectedValue.ToString();
            iIndex += 1;
            sFields[iIndex] = "Rate";
            sValues[iIndex] = sRate;
            iIndex += 1;
            sFields[iIndex] = "Qty";
            sValues[iIndex] = sQty;
            iIndex += 1;
            sFields[iIndex] = "Amount";
            sValues[iIndex] = sAmount;
            iIndex += 1;
            sFields[iIndex] = "Discount";
            sValues[iIndex] = sDiscount;
            iIndex += 1;
            sFields[iIndex] = "TaxableAmt";
            sValues[iIndex] = sTaxableAmt;
            iIndex += 1;
            sFields[iIndex] = "TaxID";
            sValues[iIndex] = cmbTax.SelectedValue.ToString();
            iIndex += 1;
            sFields[iIndex] = "CGST";
            sValues[iIndex] = sCGST;
            iIndex += 1;
            sFields[iIndex] = "SGST";
            sValues[iIndex] = sSGST;
            iIndex += 1;
            sFields[iIndex] = "IGST";
            sValues[iIndex] = sIGST;
            iIndex += 1;
            sFields[iIndex] = "TotalAmt";
            sValues[iIndex] = sTotalAmt;
            
            

            try
            {
                if (clsCommon.con.State == ConnectionState.Closed)
                {
                    clsCommon.con.Open();
                }
                trans = clsCommon.con.BeginTransaction();
                lTransStart = true;

                if (!mbDtlUpdateTag)
                {
                    clsCommon.funcInsertData("AccTxnSaleDtl", sFields, sValues, iIndex,ref trans);
                }
                else
                {
                    clsCommon.funcUpdateData("AccTxnSaleDtl", sFields, sValues, iIndex,ref trans, " id=" + miSaleDtlID);
                }

                trans.Commit();
                lTransStart = false;
                // After the commit the entry boxes are cleared, the grid is re-read and the header
                // totals are re-summed from the database, so the totals on screen reflect the
                // saved lines.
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
        #endregion

        #region User Defined

        /// <summary>
        /// Shows the current voucher's lines, numbered in id order by ROW_NUMBER. Column positions
        /// follow the SELECT list: 1 Id, 2 ProdId and 3 Taxid are hidden keys, 8 Amount and 9
        /// Discount are hidden too, and FillSaleDtl reads the same positions from each row.
        /// </summary>
        private void funcFillDataGrid()
        {
            // With no voucher number there is nothing to filter on.
            if (txtVrno.Text == "")
                return;
            string sSql = @"SELECT      ROW_NUMBER() over (order by A.id) as 'S No', A.Id,A.ProdId,A.Taxid, B.Descr AS 'Product', B.HSNCode AS ' HSN Code', A.Rate, A.Qty, A.Amount,A.Discount, A.TaxableAmt AS 'Taxable Amt',C.Descr as 'Tax', A.CGST, A.SGST, A.IGST, A.TotalAmt AS 'Total Amount' FROM            AccTxnSaleDtl AS A INNER JOIN    AccMstProduct AS B ON A.ProdId = B.id INNER JOIN    AccMstTax AS C ON A.Taxid = C.ID where A.Vrno=@VrNo";
            if (clsCommon.con.State == ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }
            SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
            cmd.Parameters.AddWithValue("@VrNo", txtVrno.Text);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            da.Fill(dt);
            dataGrid.ItemsSource = dt.DefaultView;
            dataGrid.Columns[1].Visibility = System.Windows.Visibility.Hidden;
            dataGrid.Columns[2].Visibility = System.Windows.Visibility.Hidden;
            dataGrid.Columns[3].Visibility = System.Windows.Visibility.Hidden;
            dataGrid.Columns[8].Visibility = System.Windows.Visibility.Hidden;
            dataGrid.Columns[9].Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Prices the line in the entry boxes. Amount is rate times quantity and taxable amount is
        /// amount less discount, each rounded to 2 places: rate 250, qty 2 and discount 50 give 500
        /// and 450. Tax is added only once a party and a tax are chosen.
        /// </summary>
        private void funcCalcAmount()
        {
            // In view mode the button reads "Add", and returning then stops loads and selection
            // changes from rewriting a displayed voucher.
            if (btnAdd.Content=="Add")
                return; 
            if (cmbProduct.SelectedIndex < 0)
                return;
            if (cmbProduct.SelectedValue == null)
                return;
            if (txtRate.Text.Trim() == "")
                return;
            if (txtQty.Text.Trim() == "")
                return;
                
            // The box filter lets a lone "." through, which does not parse yet.
            if (!double.TryParse(txtRate.Text.Trim(), out double dRate))
                return;
            double dQty = Convert.ToDouble(txtQty.Text.Trim());
            txtAmount.Text = Math.Round(dRate * dQty, 2).ToString();

            // A blank discount becomes "0" in the box itself, so the saved line carries a number.
            txtDiscount.Text = (txtDiscount.Text.Trim() == "") ? "0" : txtDiscount.Text.Trim();
            if (!double.TryParse(txtDiscount.Text, out double dDiscount))
                return;
            double dTaxableAmt = Math.Round(Convert.ToDouble(txtAmount.Text.Trim()) - dDiscount,2);
            txtTaxableAmt.Text = dTaxableAmt.ToString();
            
            // Tax waits for a party because the party's IGST flag decides between one IGST amount
            // and a CGST plus SGST split.
            if (clsAccountHeads.HeadCode == 0)
                return;
            if (cmbTax.SelectedIndex < 0)
                return;
            if (cmbTax.SelectedValue == null)
                return;
            

            //Tax Calc

            string sSql;
            SqlCommand cmd;
            double dCGST = 0;
            double dSGST = 0;
            double dIGST = 0;
            // Percent rates for the chosen tax. When no row matches they stay 0 and the line gets
            // no tax.
            sSql = "SELECT cgst,sgst,igst from AccMstTax where Id=@Id";
            if (clsCommon.con.State == ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }
            cmd = new SqlCommand(sSql, clsCommon.con);
            cmd.Parameters.AddWithValue("@Id", cmbTax.SelectedValue.ToString());
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            da.Fill(dt);
            if (dt.Rows.Count > 0)
            {
                dCGST = Convert.ToDouble(dt.Rows[0][0].ToString());
                dSGST = Convert.ToDouble(dt.Rows[0][1].ToString());
                dIGST = Convert.ToDouble(dt.Rows[0][2].ToString());
            }

            // A giSaleTax of 0 treats the taxable amount as tax-exclusive and adds tax on top: 450
            // at CGST 9 and SGST 9 gives 40.5 each and a total of 531.
            if (clsCommon.giSaleTax == 0)
            {
                double dCGSTAmt;
                double dSGSTAmt;
                double dIGSTAmt;
                if (clsAccountHeads.IGSTTag == true)
                {
                    dCGSTAmt = 0;
                    dSGSTAmt = 0;
                    dIGSTAmt = Math.Round(dTaxableAmt*dIGST / 100,2);
                }
                else
                {
                    dCGSTAmt = Math.Round(dTaxableAmt * dCGST / 100,2);
                    dSGSTAmt = Math.Round(dTaxableAmt * dSGST / 100,2);
                    dIGSTAmt = 0;
                }
                txtCGST.Text = dCGSTAmt.ToString();
                txtSGST.Text = dSGSTAmt.ToString();
                txtIGST.Text = dIGSTAmt.ToString();
                txtTotalAmt.Text = Math.Round(dTaxableAmt + dCGSTAmt + dSGSTAmt + dIGSTAmt,2).ToString();
            }
            else
            {
                // Any other giSaleTax treats the entered amount as tax-inclusive and extracts the
                // tax from it. 450 at 9 plus 9 gives 450 × 9 / 118 = 34.32 each, a taxable amount
                // of 381.36 and a total of 450; IGST uses its own rate the same way.
                double dCGSTAmt;
                double dSGSTAmt;
                double dIGSTAmt;
                if (clsAccountHeads.IGSTTag == true)
                {
                    dCGSTAmt = 0;
                    dSGSTAmt = 0;
                    dIGSTAmt = Math.Round(dTaxableAmt * dIGST / (dIGST + 100),2);
                }
                else
                {
                    dCGSTAmt = Math.Round(dTaxableAmt * dCGST / (dCGST + dSGST + 100),2);
                    dSGSTAmt = Math.Round(dTaxableAmt * dSGST / (dCGST + dSGST + 100),2);
                    dIGSTAmt = 0;
                }
                txtTaxableAmt.Text = Math.Round(dTaxableAmt - dCGSTAmt - dSGSTAmt - dIGSTAmt,2).ToString();
                txtCGST.Text = dCGSTAmt.ToString();
                txtSGST.Text = dSGSTAmt.ToString();
                txtIGST.Text = dIGSTAmt.ToString();
                txtTotalAmt.Text = dTaxableAmt.ToString();
            }
        }
        #endregion

        #region Form Events
        /// <summary>
        /// Enter opens party selection. F2 opens the account head master, so a missing party can be
        /// created and then picked.
        /// </summary>
        private void txtPartyName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                funcSelectParty();
            }
            if (e.Key == Key.F2)
            {
                winMstAcHeads obj = new winMstAcHeads();
                obj.Owner = this;
                obj.ShowDialog();
            }
        }

        private void txtPartyName_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            funcSelectParty();
        }

        /// <summary>
        /// The party fields are copied from the static clsAccountHeads once the modal dialog
        /// closes. HeadCode and IGSTTag are read from there later by pricing, saving and printing.
        /// </summary>
        private void funcSelectParty()
        {
            winSelectParty obj = new winSelectParty();
            obj.ShowDialog();
            txtPartyName.Text = clsAccountHeads.HeadName;
            txtAddress.Text = clsAccountHeads.Address;
        }
        /// <summary>
        /// Tests the text that would result from the keystroke: the input, stripped of whitespace,
        /// is inserted at the caret. "12" plus "." gives "12." and is allowed, while a second
        /// point, as in "1.5.", is refused.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            string sText = Regex.Replace(e.Text, @"\s+", "");
            e.Handled = !(regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, sText)));
        }
        /// <summary>
        /// Same test for whole-number boxes, where only digits pass, so points, signs and spaces
        /// are refused.
        /// </summary>
        private void NumberValidationWPTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("^[0-9]+$");
            string sText = Regex.Replace(e.Text, @"\s+", "");
            e.Handled = !(regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, sText)));
        }

        /// <summary>
        /// Fills the chosen product's default rate and tax from AccMstProduct. Setting them fires
        /// the rate and tax change handlers, which reprice the line. A product with no row gets
        /// rate 0 and no tax.
        /// </summary>
        private void funcFillRateNTax()
        {
            if (cmbProduct.SelectedIndex < 0)
                return;
            if (cmbProduct.SelectedValue == null)
                return;
            string sSql = "SELECT Rate,TaxID from AccMstProduct where Id=@Id";
            if (clsCommon.con.State == ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }

            SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
            cmd.Parameters.AddWithValue("@Id", cmbProduct.SelectedValue.ToString());
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            da.Fill(dt);
            if (dt.Rows.Count > 0)
            {
                txtRate.Text = dt.Rows[0][0].ToString();
                cmbTax.SelectedValue = dt.Rows[0][1].ToString();
            }
            else
            {
                txtRate.Text = "0";
                cmbTax.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Discards only the line being entered or edited; saved lines and the header are
        /// untouched.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            funcClearDtl();
        }

        /// <summary>
        /// Loads the product's defaults before pricing, so funcCalcAmount sees the new rate and
        /// tax.
        /// </summary>
        private void cmbProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbProduct.SelectedValue == null)
                return;
            funcFillRateNTax();
            funcCalcAmount();
        }

        private void txtRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            funcCalcAmount();
        }

        /// <summary>
        /// Loads the voucher with the lowest number through a MIN subquery.
        /// </summary>
        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            funcGetSale(" vrno=(Select min(vrno) as mvr from AccTxnSale AS Sale_1)", "");
        }

        /// <summary>
        /// Takes the highest number below the current one by sorting DESC, while Next takes the
        /// lowest above it by sorting ascending. When none exists, funcGetSale finds no row and the
        /// current voucher stays shown.
        /// </summary>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (txtVrno.Text != "")
            {
                funcGetSale("Vrno<" + txtVrno.Text, "DESC");
            }
        }

        /// <summary>
        /// Edit unlocks the shown voucher and marks the header save as an update. The same button,
        /// reading "Cancel", returns to view mode and shows the latest voucher; lines saved while
        /// editing stay saved.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if(btnEdit.Content == "Edit")
            {
                ChangeFunc(2);
                mbUpdateTag = true;
            }
            else
            {
                ChangeFunc(1);
                mbUpdateTag = false;
                funcGetSale();
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (txtVrno.Text.Trim() == "")
                return;
            if (MessageBox.Show("Are You Sure?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) ==MessageBoxResult.Yes)
            {
                // Header and lines are removed in one batched command sharing the @VrNo parameter.
                string sql = "delete from AccTxnSale where Vrno=@VrNo";
                sql += "; delete from AccTxnSaleDtl where Vrno=@VrNo";
                if (clsCommon.con.State == ConnectionState.Closed)
                {
                    clsCommon.con.Open();
                }

                SqlCommand cmd = new SqlCommand(sql, clsCommon.con);
                cmd.Parameters.AddWithValue("@VrNo", txtVrno.Text);
                cmd.ExecuteNonQuery();
                // The voucher's lines and ledger postings go with it.
                SqlTransaction trans = null;
                clsCommon.funcDeleteLedgerPosting(txtVrno.Text, "5", ref trans);
                // Afterwards the latest remaining voucher is shown.
                funcGetSale();
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            funcPrint();
        }

        /// <summary>
        /// pmVrNo is cleared before the find dialog opens, so only a number present after it closes
        /// loads a voucher; winFindSale gets this window as its owner.
        /// </summary>
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            pmVrNo = "";
            winFindSale obj = new winFindSale();
            obj.Owner = this;
            obj.ShowDialog();
            if (pmVrNo != null)
            {
                if (pmVrNo != "")
                {
                    txtVrno.Text = pmVrNo;
                    funcGetSale(" VrNo=" + Convert.ToInt64(txtVrno.Text));
                }
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (txtVrno.Text != "")
            {
                funcGetSale("Vrno>" + txtVrno.Text, "Asc");
            }
        }

        /// <summary>
        /// With no condition, funcGetSale loads the voucher with the highest number.
        /// </summary>
        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            funcGetSale();
        }
        #endregion

        #region Get Function
        /// <summary>
        /// Switches between view mode (1), where navigation is enabled and the three entry groups
        /// are locked, and edit mode (2), where it is the reverse and Exit is disabled. The
        /// captions of Add and Edit double as the mode flag read by btnAdd_Click, btnEdit_Click and
        /// funcCalcAmount. Other values change nothing.
        /// </summary>
        private void ChangeFunc(int iType)
        {
            if (iType == 1)
            {
                //HOME
                btnFirst.IsEnabled = true;
                btnPrev.IsEnabled = true;
                btnDelete.IsEnabled = true;
                btnPrint.IsEnabled = true;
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
                // ADD
                btnFirst.IsEnabled = false;
                btnPrev.IsEnabled = false;
                btnDelete.IsEnabled = false;
                btnPrint.IsEnabled = false;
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
        /// Loads one header row into the form. With no condition it takes the voucher with the
        /// highest number; otherwise it takes the first row matching sCond, sorted by sOrder when
        /// given. The condition text is appended to the SQL as it stands, and if nothing matches
        /// the form is left as it was.
        /// </summary>
        private void funcGetSale(String sCond="",String sOrder="")
        {
            string sSql = @" SELECT    top(1)    isnull(Vrno,0), VrDate, Headcode, Address, TotalTaxableAmt, TotalDiscount, TotalAmount, TotalCGST, TotalSGST, TotalIGST, NetAmt FROM AccTxnSale";
            if (sCond == "")
            {
                sSql += " WHERE        (Vrno = (SELECT        MAX(Vrno) AS MVr FROM           AccTxnSale AS Sale_1))";
            }
            else
            {
                sSql += " Where " + sCond;
            }
            if (sOrder != "")
            {
                sSql += " ORDER BY Vrno " + sOrder;
            }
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
                // Column positions follow the SELECT list, where taxable amount (4) comes before
                // discount (5) and amount (6). The party name is looked up from the stored head
                // code and becomes the shared party.
                txtVrno.Text = dt.Rows[0][0].ToString();
                dtVrDt.Text =Convert.ToDateTime(dt.Rows[0][1].ToString()).ToString();
                clsAccountHeads.HeadCode = Convert.ToInt32(dt.Rows[0][2].ToString());
                clsAccountHeads.HeadName = clsCommon.funcFillHeadName(clsAccountHeads.HeadCode);
                txtPartyName.Text = clsAccountHeads.HeadName ;
                txtAddress.Text = dt.Rows[0][3].ToString();
                txtTotalAmount.Text = dt.Rows[0][6].ToString();
                txtTotalDiscount.Text = dt.Rows[0][5].ToString();
                txtTotalTaxableAmt.Text = dt.Rows[0][4].ToString();
                txtTotalCGST.Text = dt.Rows[0][7].ToString();
                txtTotalSGST.Text = dt.Rows[0][8].ToString();
                txtTotalIGST.Text = dt.Rows[0][9].ToString();
                txtNetAmt.Text = dt.Rows[0][10].ToString();
                funcFillDataGrid();
            }
        }

        /// <summary>
        /// The party is held in static members, so they are reset on close and the next window does
        /// not start with this one's party.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            clsAccountHeads.HeadCode = 0;
            clsAccountHeads.HeadName = "";
            clsAccountHeads.Address = "";
            clsAccountHeads.IGSTTag = false;
        }

        /// <summary>
        /// Re-sums the header totals from the voucher's saved lines. With no lines the sums are
        /// NULL and the boxes become empty.
        /// </summary>
        private void funcGetTotal()
        {
            string sSql = @" SELECT        SUM(TaxableAmt) AS TaxableAmt, SUM(Discount) AS Discount, SUM(Amount) AS AMount, SUM(CGST) AS CGST, SUM(SGST) AS SGST, SUM(IGST) AS IGST,  SUM(TotalAmt) AS NetAmt FROM AccTxnSaleDtl where vrno=@VrNo";
            if (clsCommon.con.State == ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }

            SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
            cmd.Parameters.AddWithValue("@VrNo", txtVrno.Text);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            da.Fill(dt);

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
        #endregion

        /// <summary>
        /// Delete removes the selected line from AccTxnSaleDtl at once and re-sums the totals on
        /// screen; AccTxnSale keeps its stored totals until the voucher is saved with Update. Enter
        /// opens the line for edit.
        /// </summary>
        private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (dataGrid.SelectedItem == null)
                return;

            if (e.Key == Key.Delete)
            {
                if (MessageBox.Show("Do You Want To Delete?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    DataRowView dr = dataGrid.SelectedItem as DataRowView;
                    DataRow row = dr.Row;
                    string sql = "delete from AccTxnSaleDtl where ID=@ID";
                    if (clsCommon.con.State == ConnectionState.Closed)
                    {
                        clsCommon.con.Open();
                    }

                    SqlCommand cmd = new SqlCommand(sql, clsCommon.con);
                    // Position 1 of the row is the line's Id.
                    cmd.Parameters.AddWithValue("@ID", row.ItemArray[1].ToString());
                    cmd.ExecuteNonQuery();

                    funcFillDataGrid();
                    funcGetTotal();

                }
            }
            if (e.Key == Key.Return)
            {

                FillSaleDtl();
            }
            
        }
        /// <summary>
        /// Loads the selected grid line into the entry boxes and marks it for update. Product and
        /// tax are set first because their change handlers refill the rate and reprice the line;
        /// the assignments that follow then restore the saved figures.
        /// </summary>
        private void FillSaleDtl()
        {
            if (dataGrid.SelectedItem == null)
                return;

            mbDtlUpdateTag = true;
            DataRowView dr = dataGrid.SelectedItem as DataRowView;
            DataRow row = dr.Row;
            miSaleDtlID = Convert.ToInt32(row.ItemArray[1].ToString());
            cmbProduct.SelectedValue = row.ItemArray[2].ToString();
            cmbTax.SelectedValue = row.ItemArray[3].ToString();
            txtRate.Text = row.ItemArray[6].ToString();
            txtQty.Text = row.ItemArray[7].ToString();
            txtAmount.Text = row.ItemArray[8].ToString();
            txtDiscount.Text=row.ItemArray[9].ToString();
            txtTaxableAmt.Text = row.ItemArray[10].ToString();
            txtCGST.Text = row.ItemArray[12].ToString();
            txtSGST.Text = row.ItemArray[13].ToString();
            txtIGST.Text = row.ItemArray[14].ToString();
            txtTotalAmt.Text = row.ItemArray[15].ToString();
            cmbProduct.Focus();

        }
        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FillSaleDtl();
        }

        private void cmbTax_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            funcCalcAmount();
        }

        /// <summary>
        /// Builds the invoice data set. Table SalePrint holds the voucher's lines joined with
        /// header, party, product and tax, plus unit and state through left joins; table Firm holds
        /// the firm details read over the separate firm connection. The shared IGST flag picks the
        /// layout, and the report is shown modally in winCRViewer.
        /// </summary>
        private void funcPrint()
        {
            string sSql = "SELECT        B.Vrno, B.VrDate, C.HeadName, B.Address, C.GSTIN, G.Descr AS State, G.StateCode,  D.Descr AS Product, D.HSNCode, A.Rate, A.Qty, A.Amount, A.Discount, A.TaxableAmt, E.Descr AS Tax, A.CGST, A.SGST, A.IGST,  A.TotalAmt, B.TotalAmount, B.TotalDiscount, B.TotalTaxableAmt, B.TotalCGST, B.TotalSGST, B.TotalIGST, B.NetAmt, E.CGST AS CGSTPer, E.SGST AS SGSTPer, E.IGST AS IGSTPer FROM AccTxnSaleDtl AS A INNER JOIN AccTxnSale AS B ON A.Vrno = B.Vrno INNER JOIN AccMstAcHeads AS C ON B.Headcode = C.HeadCode INNER JOIN AccMstProduct AS D ON A.ProdId = D.id INNER JOIN AccMstTax AS E ON A.Taxid = E.ID LEFT OUTER JOIN AccMstUnit AS F ON D.UnitId = F.id LEFT OUTER JOIN AccMstState AS G ON C.StateID = G.id Where B.Vrno=@VrNo";
            if (clsCommon.con.State == ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }

            SqlCommand cmd = new SqlCommand(sSql, clsCommon.con);
            cmd.Parameters.AddWithValue("@VrNo", txtVrno.Text);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            da.Fill(ds, "SalePrint");

            sSql = "Select CompanyName,Address,PAN,GSTIN,TagLine,Mobile,BankName,AcNo,IFSC from FiMstFirm Where id=@FirmID";
            if (clsCommon.conFirm.State == ConnectionState.Closed)
            {
                clsCommon.conFirm.Open();
            }
            cmd = new SqlCommand(sSql, clsCommon.conFirm);
            cmd.Parameters.AddWithValue("@FirmID", clsCommon.giFirmID);
            da = new SqlDataAdapter(cmd);
            da.Fill(ds, "Firm");
            if (clsAccountHeads.IGSTTag == true)
            {
                rptSalePrintIGST rpt = new rptSalePrintIGST();
                rpt.SetDataSource(ds);
                winCRViewer CR = new winCRViewer();
                CR.CR.ViewerCore.ReportSource = rpt;
                CR.ShowDialog();
                
            }
            else
            {
                rptSalePrint rpt = new rptSalePrint();
                rpt.SetDataSource(ds);
                winCRViewer CR = new winCRViewer();
                CR.CR.ViewerCore.ReportSource = rpt;
                CR.ShowDialog();
            }
        }

        /// <summary>
        /// F2 opens the product master, then reloads the product list so products added there can
        /// be picked.
        /// </summary>
        private void cmbProduct_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                winMstProduct obj = new winMstProduct();
                obj.Owner = this;
                obj.ShowDialog();
                clsCommon.funcFillCombo(ref cmbProduct, "AccMstProduct", "");
            }
        }
    }
}

/*
 * Edits the details of existing firms in FiMstFirm over the separate connection clsCommon.conFirm;
 * it only updates rows and never inserts or deletes them. Choosing a firm in the combo loads its
 * address, tax, bank and contact fields and shows its stored logo. Browse reads a PNG into
 * _imageBytes and previews it. Save validates, writes the text fields through
 * clsCommon.funcUpdateDataFirm and, when _imageBytes is set, the logo as well, all in one
 * transaction. Because changing the firm drops _imageBytes, a picture is saved only for the firm
 * selected when Save runs.
 */
namespace Accounts
{
    /// <summary>
    /// Interaction logic for winMstFirm.xaml
    /// </summary>
    public partial class winMstFirm
    {
        /// <summary>
        /// Holds the bytes of a picture read by Browse and not yet saved; null means Save leaves
        /// the stored logo as it is.
        /// </summary>
        private byte[] _imageBytes = null;
        public winMstFirm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Empties the fields and the preview but keeps the chosen firm. The stored logo is not
        /// removed: with _imageBytes null, a following save leaves Logo unchanged, and the empty
        /// address blocks the save until it is filled again.
        /// </summary>
        private void funcClearForm()
        {
            txtAddress.Text = "";
            txtPAN.Text = "";
            txtGSTIN.Text = "";
            txtTagLine.Text = "";
            txtBankName.Text = "";
            txtAcNo.Text = "";
            txtIFSC.Text = "";
            txtMobile.Text = "";
            txtLogo.Text = "";
            _imageBytes = null;
            imgLogo.Source = null;
            txtAddress.Focus();
        }
        /// <summary>
        /// A firm must be chosen, and the address must not be blank after trimming.
        /// </summary>
        private bool CheckNull()
        {
            if (cmbFirm.SelectedIndex < 0)
            {
                System.Windows.MessageBox.Show("Please Select Firm");
                cmbFirm.Focus();
                return false;
            }
            if (txtAddress.Text.Trim() == "")                                                              //Validation for Check Null
            {
                System.Windows.MessageBox.Show("Please Fill Address");
                txtAddress.Focus();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks only length, and only for non-empty values: a GSTIN needs at least 15 characters
        /// and a PAN at least 10.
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
            System.Data.SqlClient.SqlTransaction trans = null;
            bool bTransStart = false;
            if (!CheckNull())                           //Null Check
            {
                return;
            }
            if (!ValidateData())                        //Extra Validations
            {
                return;
            }

            // Single quotes are doubled, so each value stays one SQL string literal once wrapped
            // in quotes.
            string cAddress = txtAddress.Text.Trim();
            cAddress = cAddress.Replace("'", "''");
            string cPAN = txtPAN.Text.Trim();
            cPAN = cPAN.Replace("'", "''");
            string cGSTIN = txtGSTIN.Text.Trim();
            cGSTIN = cGSTIN.Replace("'", "''");
            string cTagLine = txtTagLine.Text.Trim();
            cTagLine = cTagLine.Replace("'", "''");
            string cBankName = txtBankName.Text.Trim();
            cBankName = cBankName.Replace("'", "''");
            string cAcNo = txtAcNo.Text.Trim();
            cAcNo = cAcNo.Replace("'", "''");
            string cIFSC = txtIFSC.Text.Trim();
            cIFSC = cIFSC.Replace("'", "''");
            string cMobile = txtMobile.Text.Trim();
            cMobile = cMobile.Replace("'", "''");

            // Parallel column and value arrays. Eight slots are filled, so i ends at 7, the index
            // of the last one, and that is what funcUpdateDataFirm receives.
            string[] FldName = new string[9];
            string[] VarValue = new string[9];
            int i = 0;

            FldName[i] = "Address";
            VarValue[i] = "'" + cAddress + "'";
            i = i + 1;
            FldName[i] = "Pan";
            VarValue[i] = "'" + cPAN + "'";
            i = i + 1;
            FldName[i] = "GSTIN";
            VarValue[i] = "'" + cGSTIN + "'";
            i = i + 1;
            FldName[i] = "TagLine";
            VarValue[i] = "'" + cTagLine + "'";
            i = i + 1;
            FldName[i] = "BankName";
            VarValue[i] = "'" + cBankName + "'";
            i = i + 1;
            FldName[i] = "AcNo";
            VarValue[i] = "'" + cAcNo + "'";
            i = i + 1;
            FldName[i] = "IFSC";
            VarValue[i] = "'" + cIFSC + "'";
            i = i + 1;
            FldName[i] = "Mobile";
            VarValue[i] = "'" + cMobile + "'";

            try
            {
                if (clsCommon.conFirm.State == System.Data.ConnectionState.Closed)
                {
                    clsCommon.conFirm.Open();
                }
                trans = clsCommon.conFirm.BeginTransaction();
                bTransStart = true;
                // The text fields of the selected firm are updated first, in the same transaction
                // as the logo write, so a failure in either rolls back both.
                clsCommon.funcUpdateDataFirm("FiMstFirm", FldName, VarValue, i, ref trans, " id=" + cmbFirm.SelectedValue.ToString());
                // The logo is written only when Browse has read a picture.
                if (_imageBytes != null)
                {
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("update FiMstFirm set Logo=@Logo where id=@id", clsCommon.conFirm, trans);
                    // The picture is passed as a varbinary(max) parameter (size -1) rather than
                    // written into the SQL text.
                    cmd.Parameters.Add("@Logo", System.Data.SqlDbType.VarBinary, -1).Value = _imageBytes;
                    cmd.Parameters.AddWithValue("@id", cmbFirm.SelectedValue);
                    cmd.ExecuteNonQuery();
                }
                trans.Commit(); bTransStart = false;
                System.Windows.MessageBox.Show("Data Saved", "Success", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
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
        private void funcFillDataGrid(string sCondition = "")
        {
        }
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            FillCombo();
            // Selecting the first firm raises SelectionChanged, which loads that firm into the
            // form.
            cmbFirm.SelectedIndex = 0;
            cmbFirm.Focus();
        }

        private void FillCombo()
        {
            clsCommon.funcFillFirm(ref cmbFirm, "");
        }

        /// <summary>
        /// Reads the selected firm's fields by column position, so the indexes follow the order of
        /// the select list. The two guards stop it while the combo has no selection or no value
        /// yet.
        /// </summary>
        private void FillData()
        {
            if (cmbFirm.SelectedIndex < 0) return;
            if (cmbFirm.SelectedValue == null) return;
            string QryName = "select  Address, PAN, GSTIN, TagLine, BankName, AcNo, IFSC, Mobile from FiMstFirm where id=" + cmbFirm.SelectedValue.ToString();
            if (clsCommon.conFirm.State == System.Data.ConnectionState.Closed)
            {
                clsCommon.conFirm.Open();
            }
            System.Data.SqlClient.SqlCommand SQLCom = new System.Data.SqlClient.SqlCommand(QryName, clsCommon.conFirm);
            System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter(SQLCom);
            System.Data.DataTable dt = new System.Data.DataTable();
            da.Fill(dt);
            if (dt.Rows.Count > 0)
            {
                txtAddress.Text = dt.Rows[0][0].ToString();
                txtPAN.Text = dt.Rows[0][1].ToString();
                txtGSTIN.Text = dt.Rows[0][2].ToString();
                txtTagLine.Text = dt.Rows[0][3].ToString();
                txtBankName.Text = dt.Rows[0][4].ToString();
                txtAcNo.Text = dt.Rows[0][5].ToString();
                txtIFSC.Text = dt.Rows[0][6].ToString();
                txtMobile.Text = dt.Rows[0][7].ToString();
                // The stored logo is shown; a picture chosen for another firm is dropped.
                txtLogo.Text = "";
                _imageBytes = null;
                SQLCom = new System.Data.SqlClient.SqlCommand("select Logo from FiMstFirm where id=@id", clsCommon.conFirm);
                SQLCom.Parameters.AddWithValue("@id", cmbFirm.SelectedValue);
                // ExecuteScalar gives DBNull for an empty Logo, which the as cast turns into null,
                // so no picture is shown.
                funcShowLogo(SQLCom.ExecuteScalar() as byte[]);
            }
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            funcClearForm();
        }

        private void btnExit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void cmbFirm_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            FillData();
        }

        private void btnBrowse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // Only PNG files are offered. Cancelling the dialog leaves the current preview and
            // _imageBytes unchanged.
            dlg.DefaultExt = ".png";
            dlg.Filter = "PNG Files (.png)|*.png";
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                // The picture is read now and shown; Save stores it with the firm.
                txtLogo.Text = dlg.FileName;
                _imageBytes = System.IO.File.ReadAllBytes(dlg.FileName);
                funcShowLogo(_imageBytes);
            }
        }

        //Show the picture held in bLogo, or none when it is null
        private void funcShowLogo(byte[] bLogo)
        {
            // OnLoad decodes the whole stream when the frame is created, so the image does not
            // rely on the stream afterwards.
            imgLogo.Source = bLogo == null ? null : System.Windows.Media.Imaging.BitmapFrame.Create(new System.IO.MemoryStream(bLogo), System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
        }
    }
}

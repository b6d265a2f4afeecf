/*
 * Carries closing figures from the current year's database into the next year's as opening
 * figures. cmbType index 0 moves account-head balances and index 1 moves product stock.
 * funcTransfer reads the current year's NextDBName from FiMstFinYear and opens conNext to that
 * database. The chosen method then reads its key list on clsCommon.con and starts a background
 * task. That task zeroes the opening column in the next year and computes each item's closing
 * value with a SQL function on clsCommon.con. It writes each value through conNext and posts
 * progress to the bar through the dispatcher. The conNext and tskTransfer fields are shared
 * between the click handler and the task, and the task closes conNext when it ends.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Windows.Threading;
using System.Threading.Tasks;


namespace Accounts
{
    /// <summary>
    /// Interaction logic for wintxntransferbal.xaml
    /// </summary>
    public partial class winTxnTransferBal : Window
    {
        #region Varialble
        /// <summary>
        /// Connection to the next year's database. It is opened in funcTransfer and closed by the
        /// transfer task when that ends, or by funcTransfer's catch if no task starts.
        /// </summary>
        private SqlConnection conNext = null;
        private Task tskTransfer = null;
        #endregion

        #region Constructor
        public winTxnTransferBal()
        {
            InitializeComponent();

        }
        #endregion

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            pbr.Value = 0;
        }
        private void btnTrasnfer_Click(object sender, RoutedEventArgs e)
        {
            if (cmbType.SelectedIndex < 0)
            {
                MessageBox.Show("Please Select Transfer Type");
            }
            // A transfer still running keeps its connection, so a second click waits for it.
            else if (tskTransfer == null || tskTransfer.IsCompleted)
                funcTransfer();
        }
        #endregion

        #region Functions
        private void funcTransfer()
        {
            SqlCommand cmd;
            string sqltxt = "";
            string sDBNext = "";

            // NextDBName is the link that winTxnNewFinYear writes when it creates the next year.
            // If no row comes back the name stays empty, and any failure of the open below is
            // reported by the catch.
            sqltxt = "select NextDBName from FiMstFinYear where id=@ID";
            try
            {
                if (clsCommon.conFirm.State == System.Data.ConnectionState.Closed)
                    clsCommon.conFirm.Open();
                cmd = new SqlCommand(sqltxt, clsCommon.conFirm);
                cmd.Parameters.AddWithValue("@ID", clsCommon.giFinYrID);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                da.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    sDBNext = dt.Rows[0][0].ToString();
                }
                // Catalog and attached file both use that name under the application's DB folder,
                // where the new-year restore placed the .mdf.
                conNext = new SqlConnection("server=(LocalDB)\\MSSQLLocalDB;Initial Catalog=" + sDBNext + "; Integrated Security=true ;AttachDbFileName=" + clsCommon.gsAppPath + @"\DB\" + sDBNext + ".mdf;");

                conNext.Open();
                // Each method returns as soon as its task has started, so funcTransfer finishes
                // before the transfer does.
                if (cmbType.SelectedIndex == 0)
                {
                    funcTransferBalance();
                }
                else if (cmbType.SelectedIndex == 1)
                {
                    funcTransferStock();
                }

            }
            catch (Exception ex)
            {
                // Only failures before a task starts arrive here; a task catches and reports its
                // own failures and closes conNext itself.
                if (conNext != null) conNext.Close();
                MessageBox.Show(ex.Message.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void funcTransferBalance()
        {
            SqlCommand cmd;
            string sqltxt = "";
            double step = 0;
            // Heads with codes 2 through 9 are left out, since BETWEEN includes both ends. The
            // list is read on the UI thread before the task starts, and the task only reads it.
            sqltxt = "select HeadCode from AccMstAcHeads where Headcode not between 2 and 9";
            if (clsCommon.con.State == System.Data.ConnectionState.Closed)
                clsCommon.con.Open();
            cmd = new SqlCommand(sqltxt, clsCommon.con);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            da.Fill(dt);

            tskTransfer = Task.Run(() =>
            {
                try
                {
                    // With no heads in the list nothing is zeroed or written, yet the success
                    // message is still shown.
                    if (dt.Rows.Count > 0)
                    {
                        // Zeroing every head in the next year first means any head the loop does
                        // not update, including codes 2 to 9, starts the year at 0.
                        sqltxt = "Update AccMstAcHeads set OpeningBal=0";
                        if (conNext.State == System.Data.ConnectionState.Closed)
                            conNext.Open();
                        cmd = new SqlCommand(sqltxt, conNext);
                        cmd.ExecuteNonQuery();

                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // The value counts the row that is shown as done below, so the bar
                            // reaches 100 with the last head; with 4 heads it shows 25, 50, 75, 100.
                            step = (double)((i + 1) * 100) / dt.Rows.Count;
                            // The closing balance is computed in the current year's database
                            // through clsCommon.con and written to the next year's through
                            // conNext.
                            sqltxt = "Select dbo.funGetClosingBal(@HeadCode)";
                            cmd = new SqlCommand(sqltxt, clsCommon.con);
                            cmd.CommandType = System.Data.CommandType.Text;
                            cmd.Parameters.AddWithValue("@HeadCode", dt.Rows[i][0].ToString());
                            double dBal = Convert.ToDouble(cmd.ExecuteScalar());

                            sqltxt = "Update AccMstAcHeads set OpeningBal=@Bal where HeadCode=@HeadCode";
                            if (conNext.State == System.Data.ConnectionState.Closed)
                                conNext.Open();
                            cmd = new SqlCommand(sqltxt, conNext);
                            cmd.Parameters.AddWithValue("@Bal", dBal);
                            cmd.Parameters.AddWithValue("@HeadCode", dt.Rows[i][0]);
                            cmd.ExecuteNonQuery();
                            // BeginInvoke queues the update on the UI thread without waiting, so
                            // the loop moves on to the next head at once.
                            UpdateProgressBar(this.Dispatcher, this.pbr, step);

                        }
                    }
                    MessageBox.Show("Balance transfered", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // This runs whether the loop finishes or fails, so every transfer leaves
                    // conNext closed; the next click creates a new connection anyway.
                    conNext.Close();
                }
            }
    );
        }
        /// <summary>
        /// The bar belongs to the UI thread, so the task hands each value to the window's
        /// dispatcher rather than setting it directly.
        /// </summary>
        private void UpdateProgressBar(Dispatcher dispatcher, ProgressBar progressBar, double value)
        {
            dispatcher.BeginInvoke((Action<ProgressBar, double>)((progressBarInstance, newValue) =>
            {
                progressBarInstance.Value = newValue;
            }), progressBar, value);
        }

        /// <summary>
        /// Follows funcTransferBalance for stock, with the same zeroing, progress and error
        /// handling. Every product id is taken, and the quantity from funcGetStock in the current
        /// year becomes OPQTY in the next.
        /// </summary>
        private void funcTransferStock()
        {
            SqlCommand cmd;
            string sqltxt = "";
            double step = 0;
            sqltxt = "select id from AccMstProduct";
            if (clsCommon.con.State == System.Data.ConnectionState.Closed)
                clsCommon.con.Open();
            cmd = new SqlCommand(sqltxt, clsCommon.con);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            da.Fill(dt);

            tskTransfer = Task.Run(() =>
            {
                try
                {
                    if (dt.Rows.Count > 0)
                    {
                        // Any product in the next year that the loop does not reach keeps OPQTY at
                        // 0.
                        sqltxt = "Update AccMstProduct set OPQTY=0";
                        if (conNext.State == System.Data.ConnectionState.Closed)
                            conNext.Open();
                        cmd = new SqlCommand(sqltxt, conNext);
                        cmd.ExecuteNonQuery();

                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // With 5 products the bar shows 20, 40, 60, 80, 100.
                            step = (double)((i + 1) * 100) / dt.Rows.Count;
                            sqltxt = "Select dbo.funGetStock(@ProdID)";
                            cmd = new SqlCommand(sqltxt, clsCommon.con);
                            cmd.CommandType = System.Data.CommandType.Text;
                            cmd.Parameters.AddWithValue("@ProdID", dt.Rows[i][0].ToString());
                            // A NULL quantity throws here as for balances, leaving the remaining
                            // products at 0.
                            double dQty = Convert.ToDouble(cmd.ExecuteScalar());

                            sqltxt = "Update AccMstProduct set OPQTY=@Qty where id=@ProdID";
                            if (conNext.State == System.Data.ConnectionState.Closed)
                                conNext.Open();
                            cmd = new SqlCommand(sqltxt, conNext);
                            cmd.Parameters.AddWithValue("@Qty", dQty);
                            cmd.Parameters.AddWithValue("@ProdID", dt.Rows[i][0]);
                            cmd.ExecuteNonQuery();
                            UpdateProgressBar(this.Dispatcher, this.pbr, step);

                        }
                    }
                    MessageBox.Show("Stock transfered", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    conNext.Close();
                }
            }
    );
        }
        #endregion

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


    }



}

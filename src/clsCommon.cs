/*
 * Keeps the program-wide session state (chosen firm, financial year, its database and dates, tax
 * switches) and two shared SQL Server connections. It also holds helpers that load lookup rows
 * into WPF combo boxes and run insert, update and ledger-posting commands. funcOpenFirmCon must
 * run first. funcSetDB then reads the chosen year's row and sets gsDBName, which funcOpenDBCon
 * needs before it can open the data connection. Each helper reopens its connection if it is closed
 * and never closes it. Write helpers run inside a transaction the caller supplies, so several
 * writes commit or roll back together.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

namespace Accounts
{
    public static class clsCommon
    {
        public static string gsServerName = "";
        /// <summary>
        /// Set by funcSetDB from the year's DBName column. funcOpenDBCon uses it both as the
        /// catalog name and as the .mdf file name.
        /// </summary>
        public static string gsDBName = "";
        /// <summary>
        /// Used as the CompId filter in funcStetings. This class only reads it, so it must be set
        /// before that call.
        /// </summary>
        public static int giFirmID = 0;
        public static int giFinYrID = 0;
        /// <summary>
        /// The year's Code column, which is separate from giFinYrID, the row id of the same year.
        /// </summary>
        public static int giFinYrCode = 0;
        /// <summary>
        /// Becomes 1 or 0 from the firm's setting with Code 1 in funcStetings. If no row is found,
        /// it keeps its earlier value.
        /// </summary>
        public static int giSaleTax = 0;
        public static int giPurchaseTax = 0;
        /// <summary>
        /// Both dates hold today until funcSetDB loads the year's start and end dates.
        /// </summary>
        public static DateTime gdStartDate = DateTime.Today;
        public static DateTime gdEndDate = DateTime.Today;
        public static string gsUID = "";

        /// <summary>
        /// The folder the DB subfolder and its .mdf files are looked up under.
        /// </summary>
        public static string gsAppPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// con points at the per-year data database and conFirm at FirmInfo. Both are null until
        /// opened, and the helpers use them directly, so calling a helper before its open method
        /// throws.
        /// </summary>
        public static SqlConnection con = null;
        public static SqlConnection conFirm = null;

        //Function to open connection with FirmInfo database
        public static void funcOpenFirmCon()
        {
            // Attaches DB\FirmInfo.mdf under gsAppPath to LocalDB using Windows authentication.
            conFirm = new SqlConnection("server=(LocalDB)\\MSSQLLocalDB;Initial Catalog=FirmInfo; Integrated Security=true ;AttachDbFileName=" + gsAppPath + "\\DB\\FirmInfo.mdf;");
            conFirm.Open();
        }

        //Function to open connection with Data database
        public static void funcOpenDBCon()
        {
            // gsDBName must already be set. For example, gsDBName "X" opens catalog X from
            // DB\X.mdf.
            con = new SqlConnection("server=(LocalDB)\\MSSQLLocalDB;Initial Catalog=" + gsDBName + "; Integrated Security=true ;AttachDbFileName=" + gsAppPath + "\\DB\\" + gsDBName + ".mdf;");
            con.Open();
        }

        //Function for fill particular of account head
        public static string funcFillHeadName(int iHeadCode)
        {
            // Returns the head's name and also stores column 1, IGSTTag, into
            // clsAccountHeads.IGSTTag as a side effect.
            string sSQL = "select HeadName,IGSTTag from AccMstAcHeads where HeadCode=" + iHeadCode;
            if (con.State == ConnectionState.Closed)
            {
                con.Open();
            }

            SqlCommand cmd = new SqlCommand(sSQL, con);
            SqlDataAdapter adap = new SqlDataAdapter(cmd);
            DataTable dtbl = new DataTable();

            adap.Fill(dtbl);
            if (dtbl.Rows.Count > 0)
            {
                // The flag is parsed through its text, so the column must read True or False. A
                // NULL becomes an empty string, which Convert.ToBoolean rejects with a
                // FormatException.
                Accounts.clsAccountHeads.IGSTTag = Convert.ToBoolean(dtbl.Rows[0][1].ToString());
                return dtbl.Rows[0][0].ToString();
            }
            else
            {
                // An unknown code resets the flag so an earlier lookup's value does not carry
                // over, and returns an empty name.
                Accounts.clsAccountHeads.IGSTTag = false;
                return "";
            }
        }



        //Function for fill firm combo
        public static void funcFillFirm(ref ComboBox cmb, string sCondition = "")
        {
            string sSQL = "select id,CompanyName from FiMstFirm";
            // sCondition is appended with no separator, so the caller must supply the leading
            // space and keyword, for example " where id=3".
            if (sCondition != "")
            {
                sSQL = sSQL + sCondition;
            }

            if (conFirm.State == ConnectionState.Closed)
            {
                conFirm.Open();
            }

            SqlCommand cmd = new SqlCommand(sSQL, conFirm);
            SqlDataAdapter adap = new SqlDataAdapter(cmd);
            DataTable dtbl = new DataTable();

            adap.Fill(dtbl);
            // Binds the rows, shows CompanyName, exposes id as SelectedValue, and preselects the
            // first row.
            cmb.ItemsSource = dtbl.DefaultView;
            cmb.DisplayMemberPath = "CompanyName";
            cmb.SelectedValuePath = "id";
            cmb.SelectedIndex = 0;
        }

        //Function for fill finyear combo
        public static void funcFillFinYear(ref ComboBox cmb, int iCompID)
        {
            // Lists one company's years with the highest code first, so SelectedIndex 0 preselects
            // the latest year.
            string sSQL = "select  id,Descr from FiMstFinYear where CompID=" + iCompID + " order by code desc";
            if (conFirm.State == ConnectionState.Closed)
            {
                conFirm.Open();
            }

            SqlCommand cmd = new SqlCommand(sSQL, conFirm);
            SqlDataAdapter adap = new SqlDataAdapter(cmd);
            DataTable dtbl = new DataTable();

            adap.Fill(dtbl);
            cmb.ItemsSource = dtbl.DefaultView;
            cmb.DisplayMemberPath = "Descr";
            cmb.SelectedValuePath = "id";
            cmb.SelectedIndex = 0;
        }

        //Function to open Database
        public static void funcSetDB(int iFinYrID)
        {
            // Loads the year's database name, dates and code into the globals so funcOpenDBCon can
            // follow. If no row matches, it shows an error and ends the process with exit code 0.
            string sSQL = "select  DBName,StartDate,EndDate,Code from FiMstFinYear where id=" + iFinYrID;
            if (conFirm.State == ConnectionState.Closed)
            {
                conFirm.Open();
            }

            SqlCommand cmd = new SqlCommand(sSQL, conFirm);
            SqlDataAdapter adap = new SqlDataAdapter(cmd);
            DataTable dtbl = new DataTable();

            adap.Fill(dtbl);
            if (dtbl.Rows.Count > 0)
            {
                giFinYrID = iFinYrID;
                gsDBName = dtbl.Rows[0][0].ToString();
                // The dates pass through ToString and then Convert.ToDateTime, so parsing follows
                // the current culture.
                gdStartDate = Convert.ToDateTime(dtbl.Rows[0][1].ToString());
                gdEndDate = Convert.ToDateTime(dtbl.Rows[0][2].ToString());
                giFinYrCode = Convert.ToInt32(dtbl.Rows[0][3].ToString());
            }
            else
            {
                MessageBox.Show("Database not Found", "Error!!", MessageBoxButton.OK, MessageBoxImage.Error);
                System.Environment.Exit(0);
            }
        }

        //Function to open setting 
        public static void funcStetings()
        {
            // Setting Code 1 drives giSaleTax and Code 2 drives giPurchaseTax. Each value is
            // stored as boolean text and turned into an int: "True" gives 1, "False" gives 0.
            string sSQL = "select  Value from FiMstSettings where Code=1 and CompId=" + giFirmID;
            if (conFirm.State == ConnectionState.Closed)
            {
                conFirm.Open();
            }

            SqlCommand cmd = new SqlCommand(sSQL, conFirm);
            SqlDataAdapter adap = new SqlDataAdapter(cmd);
            DataTable dtbl = new DataTable();

            adap.Fill(dtbl);
            if (dtbl.Rows.Count > 0)
            {
                giSaleTax = Convert.ToInt32(Convert.ToBoolean(dtbl.Rows[0][0].ToString()));
            }


            // Same lookup for the purchase switch. It reuses the command, adapter and table
            // variables with new objects.
            sSQL = "select  Value from FiMstSettings where Code=2 and CompId=" + giFirmID;
            if (conFirm.State == ConnectionState.Closed)
            {
                conFirm.Open();
            }

            cmd = new SqlCommand(sSQL, conFirm);
            adap = new SqlDataAdapter(cmd);
            dtbl = new DataTable();

            adap.Fill(dtbl);
            if (dtbl.Rows.Count > 0)
            {
                giPurchaseTax = Convert.ToInt32(Convert.ToBoolean(dtbl.Rows[0][0].ToString()));
            }
        }

        //Functuion to fill username
        public static void funcFillUserName(ref ComboBox cmb, string sCondition = "")
        {
            // Same pattern as funcFillFirm, but over FiMstUser with UserName as the display text.
            string sSQL = "select id,UserName from FiMstUser";
            if (sCondition != "")
            {
                sSQL = sSQL + sCondition;
            }

            if (conFirm.State == ConnectionState.Closed)
            {
                conFirm.Open();
            }

            SqlCommand cmd = new SqlCommand(sSQL, conFirm);
            SqlDataAdapter adap = new SqlDataAdapter(cmd);
            DataTable dtbl = new DataTable();

            adap.Fill(dtbl);
            cmb.ItemsSource = dtbl.DefaultView;
            cmb.DisplayMemberPath = "UserName";
            cmb.SelectedValuePath = "id";
            cmb.SelectedIndex = 0;
        }

        //To fill combo box
        public static void funcFillCombo(ref ComboBox cmb, string sTableName, string sCondition = "")
        {
            // Works for any table that has id and Descr columns in the data database. Unlike the
            // other fillers, it sets no SelectedIndex, so the combo keeps whatever selection the
            // control starts with.
            string sSQL = "select id,Descr from " + sTableName;
            if (sCondition != "")
            {
                sSQL = sSQL + sCondition;
            }

            if (con.State == ConnectionState.Closed)
            {
                con.Open();
            }

            SqlCommand cmd = new SqlCommand(sSQL, con);
            SqlDataAdapter adap = new SqlDataAdapter(cmd);
            DataTable dtbl = new DataTable();

            adap.Fill(dtbl);
            cmb.ItemsSource = dtbl.DefaultView;
            cmb.DisplayMemberPath = "Descr";
            cmb.SelectedValuePath = "id";
        }

        //To delete data in AccTxnledger
        public static void funcDeleteLedgerPosting(string pVrNo, string pVrType, ref SqlTransaction pTrans)
        {
            // Removes every ledger line for one voucher number and type inside the caller's
            // transaction. This lets a voucher be reposted by deleting it and then calling
            // funcLedgerPosting. The transaction must belong to con.
            string sSQL = "Delete from AccTxnLedger where VrNO=@VrNo And VrType=@VrType";
            if (con.State == ConnectionState.Closed)
            {
                con.Open();
            }

            SqlCommand cmd = new SqlCommand(sSQL, con, pTrans);
            cmd.Parameters.AddWithValue("@VrNo", pVrNo);
            cmd.Parameters.AddWithValue("@VrType", pVrType);
            cmd.ExecuteNonQuery();

        }

        //To post in AccTxnledger
        public static void funcLedgerPosting(string pVrNo, string pVrDate, string pVrType,
            string pHeadCode, string pAmount, string pParticulars, ref SqlTransaction pTrans)
        {
            // Writes one ledger line per call. All values go in as string parameters, and SQL
            // Server converts them to the column types. A null date or null particulars becomes an
            // empty string.
            string sSQL = "insert into AccTxnLedger(VrNo,VrDate,VrType,HeadCode,Amount,Particulars) values(@VrNo,@VrDate,@VrType,@HeadCode,@Amount,@Particulars)";
            if (con.State == ConnectionState.Closed)
            {
                con.Open();
            }

            SqlCommand cmd = new SqlCommand(sSQL, con, pTrans);
            cmd.Parameters.AddWithValue("@VrNo", pVrNo);
            cmd.Parameters.AddWithValue("@VrDate", pVrDate ?? "");
            cmd.Parameters.AddWithValue("@VrType", pVrType);
            cmd.Parameters.AddWithValue("@HeadCode", pHeadCode);
            cmd.Parameters.AddWithValue("@Amount", pAmount);
            cmd.Parameters.AddWithValue("@Particulars", pParticulars ?? "");
            cmd.ExecuteNonQuery();
        }



        //To Entry data
        public static void funcInsertData(string sTableName, string[] sField, string[] sValue, int iLen, ref SqlTransaction vTrans)
        {

            // iLen is the last index, not the count. For example, fields {A,B}, values {"'x'","5"}
            // and iLen 1 build insert into T(A,B) values('x',5). Values are pasted in verbatim, so
            // text values must carry their own quotes. Arrays shorter than iLen+1 throw
            // IndexOutOfRangeException.
            string sSQL = "insert into " + sTableName + "(";
            for (int i = 0; i <= iLen; i++)
            {
                sSQL = sSQL + sField[i].ToString();
                if (i < iLen)
                {
                    sSQL = sSQL + ",";
                }
            }
            sSQL = sSQL + ") values(";

            for (int i = 0; i <= iLen; i++)
            {
                sSQL = sSQL + sValue[i].ToString();
                if (i < iLen)
                {
                    sSQL = sSQL + ",";
                }
            }

            sSQL = sSQL + ")";
            if (con.State == ConnectionState.Closed)
            {
                con.Open();
            }

            // Runs on con inside vTrans. Nothing is kept until the caller commits.
            SqlCommand cmd = new SqlCommand(sSQL, con, vTrans);
            cmd.ExecuteNonQuery();
        }

        //To Modify Data
        public static void funcUpdateData(string sTableName, string[] sField, string[] sValue, int iLen, ref SqlTransaction vTrans, String sCondition = "")
        {

            // For example, fields {Name,Rate}, values {"'X'","5"}, iLen 1 and condition "id=2"
            // build Update T Set Name='X',Rate=5 Where id=2. An empty condition updates every row
            // of the table.
            string sSQL = "Update " + sTableName + " Set ";
            for (int i = 0; i <= iLen; i++)
            {
                sSQL = sSQL + sField[i].ToString() + "=" + sValue[i].ToString();
                if (i < iLen)
                {
                    sSQL = sSQL + ",";
                }
            }
            if (sCondition != "")
            {
                sSQL = sSQL + " Where " + sCondition;
            }
            if (con.State == ConnectionState.Closed)
            {
                con.Open();
            }

            SqlCommand cmd = new SqlCommand(sSQL, con, vTrans);
            cmd.ExecuteNonQuery();
        }

        //To Entry data
        public static void funcInsertDataFirm(string sTableName, string[] sField, string[] sValue, int iLen, ref SqlTransaction vTrans)
        {

            // Builds the same statement as funcInsertData but runs it on conFirm, so vTrans must
            // come from conFirm.
            string sSQL = "insert into " + sTableName + "(";
            for (int i = 0; i <= iLen; i++)
            {
                sSQL = sSQL + sField[i].ToString();
                if (i < iLen)
                {
                    sSQL = sSQL + ",";
                }
            }
            sSQL = sSQL + ") values(";

            for (int i = 0; i <= iLen; i++)
            {
                sSQL = sSQL + sValue[i].ToString();
                if (i < iLen)
                {
                    sSQL = sSQL + ",";
                }
            }

            sSQL = sSQL + ")";
            if (conFirm.State == ConnectionState.Closed)
            {
                conFirm.Open();
            }

            SqlCommand cmd = new SqlCommand(sSQL, conFirm, vTrans);
            cmd.ExecuteNonQuery();
        }

        //To Modify Data
        public static void funcUpdateDataFirm(string sTableName, string[] sField, string[] sValue, int iLen, ref SqlTransaction vTrans, String sCondition = "")
        {

            // Same as funcUpdateData but on conFirm. Leaving out the condition still updates every
            // row.
            string sSQL = "Update " + sTableName + " Set ";
            for (int i = 0; i <= iLen; i++)
            {
                sSQL = sSQL + sField[i].ToString() + "=" + sValue[i].ToString();
                if (i < iLen)
                {
                    sSQL = sSQL + ",";
                }
            }
            if (sCondition != "")
            {
                sSQL = sSQL + " Where " + sCondition;
            }
            if (conFirm.State == ConnectionState.Closed)
            {
                conFirm.Open();
            }

            SqlCommand cmd = new SqlCommand(sSQL, conFirm, vTrans);
            cmd.ExecuteNonQuery();
        }

        //Function to check the head is used in posting or not
        public static bool funcCheckLedgerPosting(int iHeadCode)
        {
            // Returns true when at least one ledger line uses the head.
            string sSQL = "select  count(*) from AccTxnLedger where HeadCode=" + iHeadCode;

            if (con.State == ConnectionState.Closed)
            {
                con.Open();
            }

            SqlCommand cmd = new SqlCommand(sSQL, con);

            SqlDataAdapter adap = new SqlDataAdapter(cmd);
            DataTable dtbl = new DataTable();

            adap.Fill(dtbl);
            // count(*) always returns exactly one row, so the result depends only on whether the
            // count is above zero.
            if (dtbl.Rows.Count > 0)
            {
                int iCount = Convert.ToInt32(dtbl.Rows[0][0]);
                if (iCount > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

    }
}

/*
 * Creates the next financial year's database for the current firm by copying the current one. It
 * first checks FiMstFinYear for a row with the next code and stops if one exists. Otherwise it
 * backs up the current database to a file and reads its logical file names. It then drops any
 * database under the target name, restores the backup under that name with its own files, and runs
 * sp_EMPTYTXNTABLES inside the copy. Finally it records the new year and links the current year's
 * row to it through NextDBName. Paths, names, firm and year ids, and the connections all come from
 * clsCommon, and each connection is opened on demand.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Windows.Threading;
using System.IO;


namespace Accounts
{
    /// <summary>
    /// Interaction logic for wintxnnewfinyear.xaml
    /// </summary>
    public partial class winTxnNewFinYear : Window
    {
        #region Varialble
        /// <summary>
        /// Connection to the restored copy, created and closed within funcCreateNewDB.
        /// </summary>
        private SqlConnection conNext = null;
        #endregion

        #region Constructor
        public winTxnNewFinYear()
        {
            InitializeComponent();

        }
        #endregion

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            pbr.Value = 0;
        }
        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            funcCreateNewDB();
        }
        #endregion

        #region Functions
        private void funcCreateNewDB()
        {
            SqlCommand cmd;
            string sqltxt = "";
            // The Backup folder under the application path is created on first use so the backup
            // below has somewhere to write.
            string Path = clsCommon.gsAppPath + @"Backup\";

            if (!Directory.Exists(Path))
            {
                Directory.CreateDirectory(Path);
            }

            string sBackup = Path + clsCommon.gsDBName + ".bak";
            int iCnt = 0;
            // The new code is the current one plus one; a current code of 2024 gives 2025, which
            // is also used below as the starting calendar year.
            int iFinCode = clsCommon.giFinYrCode + 1;

            // Counting the firm's year rows that have the new code guards against creating the
            // same year twice; an empty result leaves iCnt at 0.
            sqltxt = "Select Count(*) from FiMstFinYear where CompID=@CompID and Code =@Code";

            if (clsCommon.conFirm.State == System.Data.ConnectionState.Closed)
                clsCommon.conFirm.Open();
            cmd = new SqlCommand(sqltxt, clsCommon.conFirm);
            cmd.Parameters.AddWithValue("@CompID", clsCommon.giFirmID);
            cmd.Parameters.AddWithValue("@Code", iFinCode);

            SqlDataAdapter da = new SqlDataAdapter(cmd);

            DataTable dt = new DataTable();
            da.Fill(dt);
            if (dt.Rows.Count > 0)
            {
                iCnt = Convert.ToInt32(dt.Rows[0][0].ToString());
            }
            if (iCnt > 0)
            {
                MessageBox.Show("Database Already Exist", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // The current database is backed up to Backup\ plus its name plus .bak, and the
                // restore below reads that same file.
                sqltxt = "backup database @DBName to disk =@Backup";
                if (clsCommon.con.State == System.Data.ConnectionState.Closed)
                    clsCommon.con.Open();
                cmd = new SqlCommand(sqltxt, clsCommon.con);
                cmd.Parameters.AddWithValue("@DBName", clsCommon.gsDBName);
                cmd.Parameters.AddWithValue("@Backup", sBackup);
                cmd.ExecuteNonQuery();

                // A restored copy keeps the logical file names of its source, so they are read from
                // the current database rather than derived from its name.
                sqltxt = "Select (Select top(1) name from sys.database_files where type=0), (Select top(1) name from sys.database_files where type=1)";
                cmd = new SqlCommand(sqltxt, clsCommon.con);
                da = new SqlDataAdapter(cmd);
                dt = new DataTable();
                da.Fill(dt);
                // Column 0 holds the first data file's logical name and column 1 the first log
                // file's, following the type filters in the query.
                string sDataName = dt.Rows[0][0].ToString();
                string sLogName = dt.Rows[0][1].ToString();

                // The new name joins Acc, the firm id and the new code with no separator; for
                // example, firm 3 and code 2025 give Acc32025.
                string sDBName = "Acc" + clsCommon.giFirmID + "" + iFinCode;

                // The drop runs on conFirm. If it fails, for example because no such database
                // exists yet, the message is shown and the restore still goes ahead, with REPLACE
                // covering a database that does exist.
                sqltxt = "Drop Database " + sDBName;
                if (clsCommon.conFirm.State == System.Data.ConnectionState.Closed)
                    clsCommon.conFirm.Open();
                cmd = new SqlCommand(sqltxt, clsCommon.conFirm);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message.ToString());
                }


                // MOVE gives the restored copy its own data and log files under DB, and REPLACE
                // allows overwriting a database of the same name, so the restore does not clash
                // with the current year's files. The logical file names are those read above.
                sqltxt = "RESTORE DATABASE @NewDB FROM DISK =@Backup WITH MOVE @DataName " +
                            "TO @DataFile, MOVE @LogName TO @LogFile, Replace";

                if (clsCommon.con.State == System.Data.ConnectionState.Closed)
                    clsCommon.con.Open();
                cmd = new SqlCommand(sqltxt, clsCommon.con);
                cmd.Parameters.AddWithValue("@NewDB", sDBName);
                cmd.Parameters.AddWithValue("@Backup", sBackup);
                cmd.Parameters.AddWithValue("@DataName", sDataName);
                cmd.Parameters.AddWithValue("@DataFile", clsCommon.gsAppPath + "DB\\" + sDBName + ".mdf");
                cmd.Parameters.AddWithValue("@LogName", sLogName);
                cmd.Parameters.AddWithValue("@LogFile", clsCommon.gsAppPath + "DB\\" + sDBName + "_log.ldf");
                cmd.ExecuteNonQuery();

                // conNext names the restored copy both by catalog and by the .mdf path given to
                // MOVE, so it reaches the new database and not the current one.
                conNext = new SqlConnection("server=(LocalDB)\\MSSQLLocalDB;Initial Catalog=" + sDBName + "; Integrated Security=true ;AttachDbFileName=" + clsCommon.gsAppPath + "DB\\" + sDBName + ".mdf;");
               
                conNext.Open();
                // The procedure runs inside the new copy through conNext, so it acts on that
                // database rather than on the current year.
                sqltxt = "Exec sp_EMPTYTXNTABLES";
                if (conNext.State == System.Data.ConnectionState.Closed)
                    conNext.Open();
                cmd = new SqlCommand(sqltxt, conNext);
                cmd.ExecuteNonQuery();
                conNext.Close();

                // The year runs April to March. With code 2025 the description is 2025-2026, the
                // start 2025-04-01 and the end 2026-03-31, all passed as text.
                int iEndYear = iFinCode + 1;
                string sDescr = iFinCode + "-" + iEndYear;
                string sStartDate = iFinCode + "-04-01";
                string sEndDate = iEndYear + "-03-31";
                // The year row is written only after the copy has been restored and the procedure
                // has run; an exception in those steps leaves FiMstFinYear unchanged.
                sqltxt = "Insert into FiMstFinYear (Code, Descr ,CompID,DBName,StartDate,EndDate) Values (@Code,@Descr,@CompID,@DBName,@StartDate,@EndDate)";
                if (clsCommon.conFirm.State == System.Data.ConnectionState.Closed)
                    clsCommon.conFirm.Open();
                cmd = new SqlCommand(sqltxt, clsCommon.conFirm);
                cmd.Parameters.AddWithValue("@Code", iFinCode);
                cmd.Parameters.AddWithValue("@Descr", sDescr);
                cmd.Parameters.AddWithValue("@CompID", clsCommon.giFirmID);
                cmd.Parameters.AddWithValue("@DBName", sDBName);
                cmd.Parameters.AddWithValue("@StartDate", sStartDate);
                cmd.Parameters.AddWithValue("@EndDate", sEndDate);
                cmd.ExecuteNonQuery();

                // The current year hands on to the new one, so Transfer Balance can open it.
                sqltxt = "Update FiMstFinYear set NextDBName=@NextDBName where id=@ID";
                cmd = new SqlCommand(sqltxt, clsCommon.conFirm);
                cmd.Parameters.AddWithValue("@NextDBName", sDBName);
                cmd.Parameters.AddWithValue("@ID", clsCommon.giFinYrID);
                cmd.ExecuteNonQuery();

                MessageBox.Show("New DB Created Successfully", "Success", MessageBoxButton.OK, MessageBoxImage.Information);

            }
        }
        #endregion

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


    }



}

/*
 * Party picker dialog that lists account heads with their state names, filters them as the user
 * types, and passes the chosen head back through static members of clsAccountHeads. When pbJournal
 * is set, the initial load and every search exclude HeadCode 1. FillDataGrid hides and sizes
 * columns by position, so the SELECT column order must stay in step with the indexes used there
 * and in SetACHeadValues. Callers read clsAccountHeads after the dialog closes; closing without a
 * choice leaves those values unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Data;

namespace Accounts
{
    /// <summary>
    /// Interaction logic for winSelectParty.xaml
    /// </summary>
    public partial class winSelectParty : Window
    {
        public winSelectParty()
        {
            InitializeComponent();
        }

        string _psHeadName;
        public string psHeadName
        {
            get { return _psHeadName; }
            set { _psHeadName = value; }
        }

        bool _pbJournal;
        /// <summary>
        /// Must be set before the window loads, because both the initial load and each search read
        /// it to add the HeadCode&lt;&gt;1 clause.
        /// </summary>
        public bool pbJournal
        {
            get { return _pbJournal; }
            set { _pbJournal = value; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The condition ' Where 1=1' lets every later clause begin with ' And', whether or not
            // pbJournal added one.
            string sCondition = " Where 1=1";

            if(pbJournal)
            {
                sCondition += " And (A.HeadCode<>1)";
            }
            FillDataGrid(sCondition);
        }

        private void FillDataGrid(string sCondition = "", string sValue = null)
        {
            string sSQL;
            // Row_Number numbers the rows by HeadName to fill S No; the column order is 0
            // HeadCode, 1 S No, 2 Name, 3 Address, 4 State, 5 GSTIN, 6 Mobile, 7 IGSTTag.
            sSQL = "select A.HeadCode, Row_Number() over(order by HeadName) as 'S No', A.HeadName AS 'Name', A.Address1 AS Address, B.Descr AS State, A.GSTIN, A.Mobile,A.IGSTTag ";

            // The LEFT OUTER JOIN keeps heads that have no matching state, and their State cell
            // shows empty.
            sSQL += "FROM AccMstAcHeads AS A LEFT OUTER JOIN AccMstState AS B ON A.StateID = B.id";

            if (sCondition != "")
            {
                sSQL += sCondition;
            }
            if (clsCommon.con.State == ConnectionState.Closed)
            {
                clsCommon.con.Open();
            }
            SqlCommand cmd = new SqlCommand(sSQL, clsCommon.con);
            if (sValue != null)
            {
                cmd.Parameters.AddWithValue("@Value", sValue);
            }
            SqlDataAdapter adapt = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            adapt.Fill(dt);
            dataGrid.ItemsSource = dt.DefaultView;

            // HeadCode and IGSTTag stay in the row data for SetACHeadValues but are hidden from
            // view; these indexes assume the columns are generated in SELECT order.
            dataGrid.Columns[0].Visibility = Visibility.Hidden;
            dataGrid.Columns[2].Width = 500;
            dataGrid.Columns[3].Width = 200;
            dataGrid.Columns[7].Visibility = Visibility.Hidden;
            tbCount.Text = "Count : " + dataGrid.Items.Count.ToString();
        }

        private void txtHeadName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Filtering starts at three characters, so typing 'a' and then 'ab' leaves the list as
            // it is and 'abc' runs a query; a box that is empty or holds only spaces also runs a
            // query, so clearing it refreshes the list.
            if(txtHeadName.Text.Length>2||txtHeadName.Text.Trim()=="")
            {
                string sValue = txtHeadName.Text;
                string sCondition = " Where 1=1";

                if (pbJournal)
                {
                    sCondition += " And (A.HeadCode<>1)";
                }

                // @Value is matched as a substring of the name, GSTIN, mobile number or state
                // description.
                sCondition += " And (A.HeadName like '%' + @Value + '%' or A.GSTIN like '%' + @Value + '%' or A.Mobile like '%' + @Value + '%' or B.Descr like '%' + @Value + '%' )";

                FillDataGrid(sCondition, sValue);
            }
        }

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SetACHeadValues();
        }

        private void SetACHeadValues()
        {
            if (dataGrid.SelectedItem == null) return;

            DataRowView drv = dataGrid.SelectedItem as DataRowView;
            DataRow dr = drv.Row;

            // Values are read by column index: 0 HeadCode, 2 Name, 3 Address and 7 IGSTTag.
            // IGSTTag is parsed from its string form, so it must read as True or False.
            clsAccountHeads.HeadCode = Convert.ToInt32(dr.ItemArray[0]);
            clsAccountHeads.HeadName = dr.ItemArray[2].ToString();
            clsAccountHeads.Address = dr.ItemArray[3].ToString();
            clsAccountHeads.IGSTTag = Convert.ToBoolean(dr.ItemArray[7].ToString());
            this.Close();
        }

        private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key==Key.Return)
            {
                // Marking the key handled keeps the grid from moving to the next row before the
                // selected head is read.
                e.Handled = true;
                SetACHeadValues();
            }
        }
    }
}

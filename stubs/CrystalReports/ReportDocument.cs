// Stand-in for the Crystal Reports runtime, written from this program's calls: a report keeps the
// data it is handed and renders nothing.
using System.Data;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument
    {
        public DataSet DataSource { get; private set; }

        public void SetDataSource(DataSet dataSet)
        {
            DataSource = dataSet;
        }

        public void Close()
        {
            DataSource = null;
        }
    }

    public class ReportClass : ReportDocument
    {
    }
}

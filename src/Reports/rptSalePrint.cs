// Its design (rptSalePrint.rpt) is not part of this source.
using CrystalDecisions.CrystalReports.Engine;

namespace Accounts.Reports
{
    public class rptSalePrint : ReportClass
    {
    }
}

// Its design (rptSalePrintIGST.rpt) is not part of this source.
using CrystalDecisions.CrystalReports.Engine;

namespace Accounts.Reports
{
    public class rptSalePrintIGST : ReportClass
    {
    }
}

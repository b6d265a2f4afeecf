// Its design (rptSalePartyWise.rpt) is not part of this source.
using CrystalDecisions.CrystalReports.Engine;

namespace Accounts.Reports
{
    public class rptSalePartyWise : ReportClass
    {
    }
}

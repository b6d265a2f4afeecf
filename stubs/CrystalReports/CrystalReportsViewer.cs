// Stand-in for the Crystal Reports runtime, written from this program's calls: the viewer control
// draws nothing and keeps the report and parameters it is handed.
using System.Windows.Controls;
using CrystalDecisions.Shared;

namespace SAPBusinessObjects.WPF.Viewer
{
    public class CrystalReportsViewer : Control
    {
        public ViewerCore ViewerCore { get; } = new ViewerCore();
    }

    public class ViewerCore
    {
        public object ReportSource { get; set; }

        public ParameterFields ParameterFieldInfo { get; set; }
    }
}

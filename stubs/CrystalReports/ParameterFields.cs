// Stand-in for the Crystal Reports runtime, written from this program's calls: the parameters
// that a report's heading is filled from.
using System.Collections.Generic;

namespace CrystalDecisions.Shared
{
    public class ParameterFields : List<ParameterField>
    {
    }

    public class ParameterField
    {
        public string Name { get; set; }

        public List<ParameterDiscreteValue> CurrentValues { get; } = new List<ParameterDiscreteValue>();
    }

    public class ParameterDiscreteValue
    {
        public object Value { get; set; }
    }
}

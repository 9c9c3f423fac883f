namespace Dranonor
{
    /// <summary>
    /// What a measuring line measures: the length of a polyline or the area it encloses.
    /// </summary>
    public enum RuleLineType
    {
        Distance = 0,
        Area = 1,
    }

    /// <summary>
    /// Parameter handed to the measuring state when it is entered, telling it which measure to
    /// draw.
    /// </summary>
    public class LineDrawParam
    {
        public RuleLineType LineType;

        public LineDrawParam()
        {
            LineType = RuleLineType.Distance;
        }

        public LineDrawParam(RuleLineType lineType)
        {
            LineType = lineType;
        }
    }
}

using System.Collections.Generic;

namespace HUAWEIDATA
{
    /// <summary>
    /// An imported building and its floors.
    /// </summary>
    public class Building : BaseObject
    {
        public List<FloorPlan> FloorPlans = new List<FloorPlan>();
    }
}

using System.Collections.Generic;

namespace HUAWEIDATA
{
    /// <summary>
    /// The imported site and its buildings.
    /// </summary>
    public class World : BaseObject
    {
        public List<Building> Buildings = new List<Building>();
    }
}

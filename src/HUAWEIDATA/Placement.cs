namespace HUAWEIDATA
{
    /// <summary>
    /// An imported device: its class and its product (model) name.
    /// </summary>
    public class Placement : BaseObject
    {
        public string ClsID { get; set; }

        public string Product { get; set; }
    }
}

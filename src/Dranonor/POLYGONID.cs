namespace Dranonor
{
    /// <summary>
    /// Class ids of the polygon-shaped areas, as their ClsID returns them (ObjectFactory.CLSID_*).
    /// </summary>
    public enum POLYGONID
    {
        CRICULARAREA = ObjectFactory.CLSID_CIRCULARAREA,
    }
}

namespace Dranonor
{
    /// <summary>
    /// Names the kinds of editor objects by their class ids (ObjectFactory.CLSID_*), as their ClsID
    /// returns them and the scene files store them.
    /// </summary>
    public static class EditorObjectSelectManager
    {
        public enum EditorObjectType
        {
            TEXT = ObjectFactory.CLSID_TEXT3D,
        }
    }
}

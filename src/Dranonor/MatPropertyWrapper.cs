namespace Dranonor
{
    /// <summary>
    /// Type codes of a material property, as the shader config and the saved matList write them.
    /// ST and RREVMP are accepted when loading and otherwise ignored.
    /// </summary>
    public enum MpType
    {
        COLOR = 0,
        VECTOR = 1,
        FLOAT = 2,
        RANGE = 3,
        TEX = 4,
        ST = 5,
        RREVMP = 6
    }

    /// <summary>
    /// One material property: its name, its type code (MpType) and its value. The value is a
    /// Color, a Vector4, a float, or for a texture the hash of its TextureWrapper (a string).
    /// </summary>
    public class MatPropertyWrapper
    {
        /// <summary>
        /// Position of the property in its shader's config list.
        /// </summary>
        public int index;
        public string name;
        public int type;
        private object value;

        public MatPropertyWrapper(int index, string name, int type, object value)
        {
            this.index = index;
            this.name = name;
            this.type = type;
            this.value = value;
        }

        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }
}

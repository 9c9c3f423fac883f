using System;

namespace QuameLor
{
    /// <summary>
    /// A property row of buttons side by side, one per name, such as the four directions of a
    /// wall's slope. It holds no value: pressing a button raises Click with its index.
    /// </summary>
    public class ClickButtonGroup
    {
        public event Action<int> Click;

        string[] names;

        public ClickButtonGroup(string[] names)
        {
            this.names = names != null ? names : new string[0];
        }

        public string[] Names
        {
            get { return names; }
        }

        /// <summary>
        /// Presses the button at index, as the menu drawing the row does on a click.
        /// </summary>
        public void Press(int index)
        {
            if (index < 0 || index >= names.Length)
                return;
            if (Click != null)
                Click(index);
        }
    }
}

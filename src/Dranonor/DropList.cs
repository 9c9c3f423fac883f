using System;

namespace Dranonor
{
    /// <summary>
    /// A choice of one item from a list of names, as the property menus show it: Items are the
    /// names, CurItem the chosen one. Choosing another item calls ChangeIndex with its index.
    /// </summary>
    public class DropList
    {
        public delegate void ChangeIndexHandler(int index);

        /// <summary>
        /// Called with the new index whenever CurItem changes to another item of the list.
        /// </summary>
        public ChangeIndexHandler ChangeIndex;

        string[] items;
        string curItem;

        public DropList(string[] items, string curItem)
        {
            this.items = items != null ? items : new string[0];
            this.curItem = curItem != null ? curItem : string.Empty;
        }

        public string[] Items
        {
            get { return items; }
        }

        public string CurItem
        {
            get { return curItem; }
            set
            {
                if (curItem == value)
                    return;
                curItem = value;
                int index = Array.IndexOf(items, value);
                if (index >= 0 && ChangeIndex != null)
                    ChangeIndex(index);
            }
        }
    }
}

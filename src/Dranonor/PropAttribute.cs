using System;

namespace Dranonor
{
    /// <summary>
    /// Marks a public field, property or method of a property wrapper (PropWarper) as a row of
    /// the property menus. A field or property becomes an editor for its value, a method a
    /// button, and the title "___" a separator line. Rows are sorted by ascending Priority; rows
    /// without one have priority 0 and keep the order of their members. A member may carry
    /// several marks, one row each.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
    public class PropAttribute : Attribute
    {
        /// <summary>
        /// Text of the row, passed through Language.get when drawn.
        /// </summary>
        public string Title { get; private set; }

        public int Priority { get; private set; }

        /// <summary>
        /// Name of a public method of the wrapper that takes the edited value when the editor
        /// loses focus and returns the value to keep. Empty for none.
        /// </summary>
        public string EditEndCallback { get; private set; }

        /// <summary>
        /// Name of a public parameterless method of the wrapper returning bool; the row is shown
        /// only while it returns true. Empty for always.
        /// </summary>
        public string ShowCheck { get; private set; }

        /// <summary>
        /// Share of the row's width that the value's editor takes; 0 leaves it to the menu.
        /// </summary>
        public float WidthRatio { get; private set; }

        public PropAttribute(string title)
            : this(0, title, string.Empty, string.Empty, 0f)
        {
        }

        public PropAttribute(string title, string editEndCallback)
            : this(0, title, editEndCallback, string.Empty, 0f)
        {
        }

        public PropAttribute(string title, string editEndCallback, string showCheck)
            : this(0, title, editEndCallback, showCheck, 0f)
        {
        }

        public PropAttribute(string title, string editEndCallback, string showCheck, float widthRatio)
            : this(0, title, editEndCallback, showCheck, widthRatio)
        {
        }

        public PropAttribute(int priority, string title)
            : this(priority, title, string.Empty, string.Empty, 0f)
        {
        }

        public PropAttribute(int priority, string title, string editEndCallback, string showCheck, float widthRatio)
        {
            Priority = priority;
            Title = title;
            EditEndCallback = editEndCallback;
            ShowCheck = showCheck;
            WidthRatio = widthRatio;
        }
    }
}

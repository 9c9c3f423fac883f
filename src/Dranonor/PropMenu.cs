using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Draws the property form of the wrapper that PropWarper.GetPropWarper gives for a target:
    /// its Title, then one row per PropAttribute mark on its public members, by ascending
    /// Priority. Fields and properties get an editor for their type and take the edited value at
    /// once; methods get a button; the title "___" draws a separator. A mark's EditEndCallback
    /// runs when its editor loses the keyboard, and its result is stored in the member.
    /// </summary>
    public class PropMenu
    {
        const float rowStep = 25f;
        const float widgetHeight = 20f;
        const float leftAligned = 10f;
        const float rightAligned = 30f;

        public Vector2 scrollPos = Vector2.zero;
        /// <summary>
        /// Size of the scrolled content. -1 is unset; the first draw takes the visible size, and
        /// every draw measures the height anew for the next frame.
        /// </summary>
        public Rect viewRect = new Rect(0, 0, -1, -1);

        /// <summary>
        /// Text typed into the focused numeric box, by control name.
        /// </summary>
        Dictionary<string, string> numberText = new Dictionary<string, string>();

        /// <summary>
        /// Name of the choice list (enum or DropList) that is open, if any.
        /// </summary>
        string openList = string.Empty;

        /// <summary>
        /// A choice list that is open, drawn after every row so it lies over the rows below it.
        /// </summary>
        class OpenChoice
        {
            public Rect rect;
            public string[] names;
            public Action<string> choose;
        }
        List<OpenChoice> openChoices = new List<OpenChoice>();

        /// <summary>
        /// The editor that has the keyboard: which member of which wrapper it edits, the value it
        /// holds, and the method to run when the edit ends.
        /// </summary>
        string editCtrl = string.Empty;
        object editObj;
        MemberInfo editMember;
        MethodInfo editEnd;
        object editValue;

        public virtual void DrawProperty(object target, Rect rect)
        {
            // A null target still goes to GetPropWarper, which lets go of the last wrapper.
            object warper = PropWarper.GetPropWarper(target);
            if (warper == null)
                return;

            if (viewRect.width < 0) viewRect.width = rect.width;
            if (viewRect.height < 0) viewRect.height = rect.height;

            scrollPos = GUI.BeginScrollView(rect, scrollPos, viewRect);
            viewRect.height = 0;
            DrawContent(warper, ref viewRect);
            GUI.EndScrollView();
        }

        /// <summary>
        /// Draws the rows of one wrapper below rect and grows rect.height by what it drew.
        /// </summary>
        public virtual void DrawContent(object warper, ref Rect rect)
        {
            FieldInfo titleField = warper.GetType().GetField("Title");
            if (titleField != null && titleField.FieldType == typeof(string))
            {
                string title = (string)titleField.GetValue(warper);
                GUI.Label(new Rect(rect.x, rect.yMax + 10, rect.width, 32), Language.get(title), SkinStyle(1));
                rect.height += 52;
            }

            List<KeyValuePair<MemberInfo, PropAttribute>> rows = GetRows(warper);
            for (int i = 0; i < rows.Count; i++)
            {
                MemberInfo member = rows[i].Key;
                PropAttribute attr = rows[i].Value;

                if (attr.Title == "___")
                {
                    DrawSplitLine(ref rect);
                    continue;
                }

                string title = Language.get(attr.Title);
                if (member is MethodInfo)
                {
                    DrawButtonField(title, warper, (MethodInfo)member, ref rect);
                    continue;
                }

                Type type = MemberType(member);
                if (type == null)
                    continue;
                object value = GetMember(warper, member);
                object result = DrawUIField(warper, member, attr, title, type, value, ref rect);
                if (!Equals(result, value))
                    SetMember(warper, member, result);
            }

            for (int i = 0; i < openChoices.Count; i++)
            {
                DrawOpenChoice(openChoices[i]);
            }
            openChoices.Clear();
        }

        /// <summary>
        /// The marked members of the wrapper whose ShowCheck passes, one entry per mark, stably
        /// sorted by Priority.
        /// </summary>
        List<KeyValuePair<MemberInfo, PropAttribute>> GetRows(object warper)
        {
            List<KeyValuePair<MemberInfo, PropAttribute>> rows = new List<KeyValuePair<MemberInfo, PropAttribute>>();
            MemberInfo[] members = warper.GetType().GetMembers();
            for (int i = 0; i < members.Length; i++)
            {
                PropAttribute[] attrs = (PropAttribute[])members[i].GetCustomAttributes(typeof(PropAttribute), false);
                for (int j = 0; j < attrs.Length; j++)
                {
                    if (!string.IsNullOrEmpty(attrs[j].ShowCheck))
                    {
                        MethodInfo check = warper.GetType().GetMethod(attrs[j].ShowCheck,
                            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        if (check != null && !(bool)check.Invoke(warper, null))
                            continue;
                    }
                    rows.Add(new KeyValuePair<MemberInfo, PropAttribute>(members[i], attrs[j]));
                }
            }

            // Insertion sort keeps rows of equal priority in member order.
            for (int i = 1; i < rows.Count; i++)
            {
                KeyValuePair<MemberInfo, PropAttribute> row = rows[i];
                int j = i - 1;
                while (j >= 0 && rows[j].Value.Priority > row.Value.Priority)
                {
                    rows[j + 1] = rows[j];
                    j--;
                }
                rows[j + 1] = row;
            }
            return rows;
        }

        object DrawUIField(object warper, MemberInfo member, PropAttribute attr, string title, Type type, object value, ref Rect rect)
        {
            object result = value;
            Rect label = new Rect(rect.x + leftAligned, rect.yMax + 5, rect.width / 4, widgetHeight);
            Rect field = new Rect(label.xMax, rect.yMax + 5, rect.width * 3 / 4 - leftAligned - rightAligned, widgetHeight);
            string ctrlName = warper.GetType().Name + "." + member.Name + "." + attr.Priority;

            if (type == typeof(string))
            {
                GUI.Label(label, title);
                GUI.SetNextControlName(ctrlName);
                result = GUI.TextField(field, value == null ? string.Empty : (string)value);
                result = TrackEdit(warper, member, attr, ctrlName, result);
                rect.height += rowStep;
            }
            else if (type == typeof(float) || type == typeof(double) || type == typeof(int))
            {
                GUI.Label(label, title);
                double number = DrawNumber(ctrlName, field, Convert.ToDouble(value), type == typeof(int) ? "0" : "0.##");
                result = Convert.ChangeType(type == typeof(int) ? Math.Round(number) : number, type);
                result = TrackEdit(warper, member, attr, ctrlName, result);
                rect.height += rowStep;
            }
            else if (type == typeof(bool))
            {
                result = GUI.Toggle(new Rect(rect.x + leftAligned, rect.yMax + 5, rect.width - leftAligned - rightAligned, widgetHeight), (bool)value, title);
                rect.height += rowStep;
            }
            else if (type == typeof(Vector2) || type == typeof(Vector3))
            {
                GUI.Label(label, title);
                Vector3 v = type == typeof(Vector2) ? (Vector3)(Vector2)value : (Vector3)value;
                int count = type == typeof(Vector2) ? 2 : 3;
                float w = field.width / count;
                for (int i = 0; i < count; i++)
                {
                    Rect box = new Rect(field.x + w * i, field.y, w - 2, field.height);
                    v[i] = (float)DrawNumber(ctrlName + "." + i, box, v[i], "0.##");
                }
                result = type == typeof(Vector2) ? (object)(Vector2)v : (object)v;
                // The components edit one value: the edit ends when none of them has the keyboard.
                string focused = GUI.GetNameOfFocusedControl();
                string vectorCtrl = focused != null && focused.StartsWith(ctrlName + ".") ? focused : ctrlName;
                result = TrackEdit(warper, member, attr, vectorCtrl, result);
                rect.height += rowStep;
            }
            else if (type.IsEnum)
            {
                GUI.Label(label, title);
                string[] names = Enum.GetNames(type);
                string cur = value.ToString();
                if (GUI.Button(field, cur))
                    openList = openList == ctrlName ? string.Empty : ctrlName;
                if (openList == ctrlName)
                {
                    OpenChoice choice = new OpenChoice();
                    choice.rect = new Rect(field.x, field.yMax, field.width, widgetHeight * names.Length);
                    choice.names = names;
                    choice.choose = delegate (string name)
                    {
                        SetMember(warper, member, Enum.Parse(type, name));
                    };
                    openChoices.Add(choice);
                }
                rect.height += rowStep;
            }
            else if (type == typeof(DropList))
            {
                // A wrapper with nothing to choose gives no list and no row.
                DropList drop = (DropList)value;
                if (drop != null)
                {
                    GUI.Label(label, title);
                    if (GUI.Button(field, drop.CurItem))
                        openList = openList == ctrlName ? string.Empty : ctrlName;
                    if (openList == ctrlName)
                    {
                        OpenChoice choice = new OpenChoice();
                        choice.rect = new Rect(field.x, field.yMax, field.width, widgetHeight * drop.Items.Length);
                        choice.names = drop.Items;
                        choice.choose = delegate (string name)
                        {
                            drop.CurItem = name;
                        };
                        openChoices.Add(choice);
                    }
                    rect.height += rowStep;
                }
            }
            else if (type == typeof(Dictionary<string, string>))
            {
                DrawDictField(title, (Dictionary<string, string>)value, ctrlName, ref rect);
            }
            return result;
        }

        /// <summary>
        /// A numeric box. While it has the keyboard it shows the text as typed, so a half-typed
        /// number such as "1." stays; the value is the last text that parses.
        /// </summary>
        double DrawNumber(string ctrlName, Rect r, double value, string format)
        {
            string text;
            bool focused = GUI.GetNameOfFocusedControl() == ctrlName;
            if (!focused || !numberText.TryGetValue(ctrlName, out text))
                text = value.ToString(format);

            GUI.SetNextControlName(ctrlName);
            text = GUI.TextField(r, text);
            if (focused)
                numberText[ctrlName] = text;
            else
                numberText.Remove(ctrlName);

            double parsed;
            if (double.TryParse(text, out parsed))
                return parsed;
            return value;
        }

        /// <summary>
        /// Follows the keyboard across editors. The editor that gets it starts an edit; when it
        /// loses it, the mark's EditEndCallback runs on the last value and its result is stored
        /// in the member and returned.
        /// </summary>
        object TrackEdit(object warper, MemberInfo member, PropAttribute attr, string ctrlName, object value)
        {
            string focused = GUI.GetNameOfFocusedControl();
            if (focused == ctrlName)
            {
                if (editCtrl != ctrlName)
                {
                    FinishEdit();
                    editCtrl = ctrlName;
                    editObj = warper;
                    editMember = member;
                    editEnd = string.IsNullOrEmpty(attr.EditEndCallback) ? null : warper.GetType().GetMethod(attr.EditEndCallback);
                }
                editValue = value;
            }
            else if (editCtrl == ctrlName)
            {
                object ended = FinishEdit();
                if (ended != null)
                    value = ended;
            }
            return value;
        }

        /// <summary>
        /// Ends the running edit, if any, and returns the value stored in its member.
        /// </summary>
        object FinishEdit()
        {
            if (string.IsNullOrEmpty(editCtrl))
                return null;

            object result = editValue;
            if (editEnd != null)
            {
                result = editEnd.Invoke(editObj, new object[] { editValue });
                SetMember(editObj, editMember, result);
            }

            editCtrl = string.Empty;
            editObj = null;
            editMember = null;
            editEnd = null;
            editValue = null;
            return result;
        }

        /// <summary>
        /// One row per entry: the key, and a box that edits its value.
        /// </summary>
        void DrawDictField(string title, Dictionary<string, string> dict, string ctrlName, ref Rect rect)
        {
            GUI.Label(new Rect(rect.x + leftAligned, rect.yMax + 5, rect.width - leftAligned, widgetHeight), title);
            rect.height += rowStep;
            if (dict == null)
                return;

            List<string> keys = new List<string>(dict.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                Rect label = new Rect(rect.x + leftAligned * 2, rect.yMax + 5, rect.width / 4, widgetHeight);
                Rect field = new Rect(label.xMax, rect.yMax + 5, rect.width * 3 / 4 - leftAligned * 2 - rightAligned, widgetHeight);
                GUI.Label(label, keys[i]);
                GUI.SetNextControlName(ctrlName + "." + keys[i]);
                string value = GUI.TextField(field, dict[keys[i]] == null ? string.Empty : dict[keys[i]]);
                if (value != dict[keys[i]])
                    dict[keys[i]] = value;
                rect.height += rowStep;
            }
        }

        void DrawOpenChoice(OpenChoice choice)
        {
            GUI.Box(choice.rect, string.Empty);
            for (int i = 0; i < choice.names.Length; i++)
            {
                if (GUI.Button(new Rect(choice.rect.x, choice.rect.y + i * widgetHeight, choice.rect.width, widgetHeight), choice.names[i]))
                {
                    choice.choose(choice.names[i]);
                    openList = string.Empty;
                    return;
                }
            }
            // A click outside the list closes it.
            if (Event.current != null && Event.current.type == UnityEngine.EventType.MouseDown && !choice.rect.Contains(Event.current.mousePosition))
            {
                openList = string.Empty;
            }
        }

        public void DrawSplitLine(ref Rect rect)
        {
            GUI.Label(new Rect(rect.x, rect.yMax + 5, rect.width, 2), string.Empty, SkinStyle(0));
            rect.height += 12;
        }

        /// <summary>
        /// A centred button that calls the wrapper's parameterless method.
        /// </summary>
        public void DrawButtonField(string title, object target, MethodInfo method, ref Rect rect)
        {
            float x = (rect.width - 267) * 0.5f;
            if (GUI.Button(new Rect(rect.x + x, rect.yMax + 5, 267, 28), title))
            {
                method.Invoke(target, null);
            }
            rect.height += 33;
        }

        /// <summary>
        /// A custom style of the property panel's skin, or the default label style when the skin
        /// has none.
        /// </summary>
        GUIStyle SkinStyle(int index)
        {
            if (PropPanel.Instance != null && PropPanel.Instance.guiSkin != null)
            {
                GUIStyle[] styles = PropPanel.Instance.guiSkin.customStyles;
                if (styles != null && index < styles.Length)
                    return styles[index];
            }
            return GUI.skin.label;
        }

        static Type MemberType(MemberInfo member)
        {
            if (member is FieldInfo)
                return ((FieldInfo)member).FieldType;
            if (member is PropertyInfo)
                return ((PropertyInfo)member).PropertyType;
            return null;
        }

        static object GetMember(object obj, MemberInfo member)
        {
            if (member is FieldInfo)
                return ((FieldInfo)member).GetValue(obj);
            PropertyInfo prop = (PropertyInfo)member;
            return prop.CanRead ? prop.GetValue(obj, null) : null;
        }

        static void SetMember(object obj, MemberInfo member, object value)
        {
            if (member is FieldInfo)
            {
                ((FieldInfo)member).SetValue(obj, value);
                return;
            }
            PropertyInfo prop = member as PropertyInfo;
            if (prop != null && prop.CanWrite)
                prop.SetValue(obj, value, null);
        }
    }
}

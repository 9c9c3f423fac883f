/*
 * Draws an immediate-mode inspector panel for an object: members marked with PropAttribute are
 * read by reflection, each is drawn as a label plus a widget chosen by its type, and the widget's
 * result is written back. DrawProperty wraps a scroll view around DrawContent. DrawContent gets a
 * wrapper object from PropWarper, orders the marked members by Priority and passes each one to
 * DrawUIField. DrawUIField calls the per-type Draw methods and recurses into DrawContent for
 * nested classes, structs, list elements and dictionary values. A Rect passed by reference works
 * as a layout cursor: each row is placed at its yMax, then its height grows by the row's size.
 * Edit buffers and open flags in limitFlag, and the focus tracking in prevCtrl that fires
 * EditEndCallback methods, live in the instance, so the same PropMenu must be reused across GUI
 * passes.
 */
using UnityEngine;
using Dranonor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Reflection;

namespace GallaTo
{
    /// <summary>
    /// All layout constants, edit buffers and focus state are per instance. Two panels drawn by the
    /// same instance share limitFlag entries and the tracked control.
    /// </summary>
    public class PropMenu
    {
        /// <summary>
        /// Records an enum or DropList field that was drawn in the main pass, so DrawContent can
        /// draw it again at the same place once all other rows are done.
        /// </summary>
        protected class EnumObj
        {
            public string title;
            public Type type;
            public object value;
            /// <summary>
            /// The row rect as it was when the field was drawn, before the caller added the row
            /// height. Its yMax is therefore the same one the first draw used, and the redraw lands
            /// exactly over it.
            /// </summary>
            public Rect rect;
            public EnumObj(string title, Type type, object value, Rect rect)
            {
                this.title = title;
                this.type = type;
                this.value = value;
                this.rect = rect;
            }
        }
        /// <summary>
        /// Layout constants shared by every widget. The defaults used by PropMenu are 10, 30, 25
        /// and 20.
        /// </summary>
        public class Format
        {
            /// <summary>
            /// Left indent of each row's title label from rect.x.
            /// </summary>
            public float leftaligned;
            /// <summary>
            /// Right margin subtracted from the width of the value widgets.
            /// </summary>
            public float rightaligned;
            /// <summary>
            /// Vertical step added to the cursor rect's height after a one-line row. A Rect field
            /// takes two steps.
            /// </summary>
            public float addHeight;
            /// <summary>
            /// Height of labels, text fields and buttons. The enum and drop-list option rows are
            /// spaced by a hard-coded 20, which matches the default.
            /// </summary>
            public float widgetHeight;

            public Format(float l, float r, float a, float w)
            {
                leftaligned = l;
                rightaligned = r;

                addHeight = a;
                widgetHeight = w;
            }
        }
        public object target;

        //保存Enum的各个信息，因为Enum的都需要用到Toggle
        //layout会导致画布多次更远，为了解决GUILayout导致的Toggle开关，需要用GUI.Toggle替换
        //绘制要从最后画，所以menu的界面要最后画
        protected List<EnumObj> enumList = new List<EnumObj>();

        /// <summary>
        /// With these defaults and a 400-wide panel at x 0, a title label spans x 10 to 110 and a
        /// text field spans 110 to 380 (width 400 - 100 - 30 = 270), with rows 25 apart.
        /// </summary>
        public Format myformat = new Format(10, 30, 25, 20);
        /// <summary>
        /// Per-control edit state keyed by the displayed title: the text being typed for each
        /// number component, or the open flag of an enum or drop-list menu. An entry is created on
        /// the first draw of a title and never removed. Two fields with the same title therefore
        /// share one buffer, as do a number field and an enum that happen to share a title.
        /// </summary>
        private Dictionary<string, FigureEdite[]> limitFlag = new Dictionary<string, FigureEdite[]>();
        //当前控件的委托
        struct PrevCtrlInfo
        {
            /// <summary>
            /// Name of the text control currently tracked as being edited. It is null before
            /// anything has ever been focused and string.Empty after Reset.
            /// </summary>
            public string ctrlName;
            /// <summary>
            /// Public method on obj named by the field's EditEndCallback, or null when none was
            /// given or no such method exists.
            /// </summary>
            public MethodInfo endDelegate;
            public MethodInfo beginDelegate;
            /// <summary>
            /// Latest value of the tracked control. It is refreshed on every draw while the control
            /// has focus, and it is the argument handed to the end callback.
            /// </summary>
            public object value;
            /// <summary>
            /// The wrapper object whose field is being edited; the end callback is invoked on it.
            /// </summary>
            public object obj;
            /// <summary>
            /// A control whose edit ended as focus went straight on to another one, and what its
            /// callback returned: the control takes that as its value when it is drawn next.
            /// </summary>
            public string endedName;
            /// <summary>
            /// Only one ended value is held at a time: a second control ending before the first is
            /// redrawn overwrites it.
            /// </summary>
            public object endedValue;
            /// <summary>
            /// Clears the tracking only. obj, endedName and endedValue are kept, so a value waiting
            /// for its control's next draw is still delivered after a reset.
            /// </summary>
            public void Reset()
            {
                ctrlName = string.Empty;
                endDelegate = null;
                beginDelegate = null;
                value = null;
            }
            /// <summary>
            /// With no end callback the stored value comes back as is. Otherwise the method named
            /// by EditEndCallback is called on obj with the value as its only argument. Its return
            /// becomes the field's new value, so it must return the field's own type: a null return
            /// cannot be unboxed to float, double, int or the vector types.
            /// </summary>
            public object CallEnd()
            {
                if (endDelegate != null)
                {
                    return endDelegate.Invoke(obj, new object[] { value });
                }
                return value;
            }
            /// <summary>
            /// Ends this control's edit as focus goes straight on to another control: the callback
            /// runs now, and its return waits for this control's next draw (TakeEnded).
            /// </summary>
            public void CallEndOnLeave()
            {
                endedName = ctrlName;
                endedValue = CallEnd();
            }
            /// <summary>
            /// Clearing the name makes the waiting value apply to exactly one draw.
            /// </summary>
            public object TakeEnded()
            {
                endedName = null;
                return endedValue;
            }
        }
        /// <summary>
        /// A mutable struct held in a field. Every call such as prevCtrl.CallEnd() works on the
        /// field itself; copying it into a local first would drop the changes.
        /// </summary>
        private PrevCtrlInfo prevCtrl = new PrevCtrlInfo();

        //当前界面的rect，已经滚动
        public Vector2 scrollPos = Vector2.zero;
        /// <summary>
        /// A negative width or height marks "not sized yet". DrawProperty then copies the visible
        /// rect's size on the first call, and after that the width is never changed again.
        /// </summary>
        public Rect viewRect = new Rect(0, 0, -1, -1);
        /// <summary>
        /// Name of the dictionary key field that most recently gained focus, as set in
        /// DrawDictField.
        /// </summary>
        string prevCtrlName = string.Empty;

        /// <summary>
        /// The panel's entry point. It draws target's marked members into a scroll area filling
        /// rect.
        /// </summary>
        public virtual void DrawProperty(object target, Rect rect)
        {
            //无界面返回
            if (target == null)
            {
                PropWarper.GetPropWarper(null);
                return;
            }

            // Only the first call sets the scrollable width, so the content keeps that width even
            // if rect is resized later.
            if (viewRect.width < 0)
            {
                viewRect.width = rect.width;
            }
            if (viewRect.height < 0)
            {
                viewRect.height = rect.height;
            }

            // The returned offset is stored so the scroll position persists between frames.
            scrollPos = GUI.BeginScrollView(rect, scrollPos, viewRect);
            //滚动界面
            //viewRect的width，height根据GUI动态扩大
            //scrollPos.x和scrollPos.y为viewRect的左上角和界面左上角的偏移量
            {
                // The content height is rebuilt from zero on every draw, so the scroll range
                // follows what is actually drawn. For example, a heading (52) plus three number
                // rows (3 × 25) gives a height of 127.
                viewRect.height = 0;
                DrawContent(target, ref viewRect);
            }
            GUI.EndScrollView();
        }

        /// <summary>
        /// Lays out one object's marked members below rect.yMax and grows rect.height by everything
        /// it draws. It is called again for nested objects, with a fresh rect of height 0.
        /// </summary>
        public virtual void DrawContent(object target, ref Rect rect)
        {
            object pw = PropWarper.GetPropWarper(target);
            if (pw == null)
            {
                return;
            }

            // Only public members are seen. Fields, properties and methods all count, so a marked
            // method becomes a button.
            MemberInfo[] members = pw.GetType().GetMembers();

            // The wrapper's type must have a public Title field holding a string; otherwise
            // GetField returns null and this line throws.
            String name = (string)pw.GetType().GetField("Title").GetValue(pw);

            GUI.Label(new Rect(rect.x, rect.yMax + 10, rect.width, 32), Language.get(name), PropPanel.Instance.guiSkin.customStyles[1]);
            // Reserves 52 for the heading: 10 above, 32 for the label, 10 below.
            rect.height += 52;

            // A member with several PropAttribute instances appears once per attribute, so it is
            // drawn once per attribute.
            List<KeyValuePair<MemberInfo, PropAttribute>> members_attr = new List<KeyValuePair<MemberInfo, PropAttribute>>();
            for (int i = 0; i < members.Length; i++)
            {
                //获得每个字段的属性
                var attrs = (PropAttribute[])members[i].GetCustomAttributes(typeof(PropAttribute), false);

                if (attrs != null && attrs.Length > 0)
                {
                    for (int j = 0; j < attrs.Length; j++)
                    {
                        // ShowCheck names a public parameterless method on the wrapper that
                        // returns bool. It is invoked on every draw, and false hides that
                        // attribute's row.
                        if (!string.IsNullOrEmpty(attrs[j].ShowCheck))
                        {
                            var showMethod = pw.GetType().GetMethod(attrs[j].ShowCheck);
                            if (!(bool)showMethod.Invoke(pw, null))
                                continue;
                        }
                        members_attr.Add(new KeyValuePair<MemberInfo, PropAttribute>(members[i], attrs[j]));
                    }
                }
            }
            // Rows are drawn in ascending Priority order; members with equal priority keep their
            // reflection order.
            SortPropAttr(members_attr);
            for (int i_attr = 0; i_attr < members_attr.Count; i_attr++)
            {
                //属性与字段一一对应
                var info = members_attr[i_attr].Key;
                var attr = members_attr[i_attr].Value;
                if (info is FieldInfo)
                {
                    FieldInfo field = info as FieldInfo;
                    // The result is written back on every draw, even when nothing changed.
                    object result = DrawUIField(pw, attr, Language.get(attr.Title), field.FieldType, field.GetValue(pw), ref rect);
                    field.SetValue(pw, result);
                }
                else if (info is PropertyInfo)
                {
                    PropertyInfo property = info as PropertyInfo;
                    object result = DrawUIField(pw, attr, Language.get(attr.Title), property.PropertyType, property.GetValue(pw, null), ref rect);
                    // A marked property must have a public setter, because SetValue is called on
                    // every draw.
                    property.SetValue(pw, result, null);
                }
                else if (info is MethodInfo)
                {
                    MethodInfo method = info as MethodInfo;
                    // A method whose title is "___" draws a separator instead of a button.
                    if (attr.Title == "___")
                    {
                        DrawSplitLine(ref rect);
                    }
                    else
                    {
                        DrawButtonField(Language.get(attr.Title), pw, method, ref rect);
                    }
                }
            }
            // The first pass already produced the value written back to the member. This pass only
            // paints each queued field and any open option list on top of the rows drawn after it.
            // The value it returns is stored in the entry, which is then discarded.
            if (enumList.Count > 0)
            {
                for (int i = 0; i < enumList.Count; i++)
                {
                    if (enumList[i].type == typeof(DropList))
                    {
                        enumList[i].value = DrawDropListField(enumList[i].title, enumList[i].type, enumList[i].value, ref enumList[i].rect);
                    }
                    else
                    {
                        enumList[i].value = DrawEnumField(enumList[i].title, enumList[i].type, enumList[i].value, ref enumList[i].rect);
                    }
                }
                // enumList is shared across recursion, so a nested DrawContent also repaints and
                // clears any entries its caller queued before it.
                enumList.Clear();
            }
        }

        /// <summary>
        /// Bubble sort by Priority that swaps only on strictly smaller, so it is stable. Priorities
        /// [3,1,2] become [1,3,2] after the first pass and [1,2,3] after the second.
        /// </summary>
        private void SortPropAttr(List<KeyValuePair<MemberInfo, PropAttribute>> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = list.Count - 1; j > 0; j--)
                {
                    if (list[j].Value.Priority < list[j - 1].Value.Priority)
                    {
                        var temp = list[j];
                        list[j] = list[j - 1];
                        list[j - 1] = temp;
                    }
                }
            }
        }
        /// <summary>
        /// Picks the widget for type and returns the value to store. For any type it cannot draw,
        /// it returns value unchanged and leaves rect alone. The per-type methods take rect by
        /// value, so this method advances the cursor for them, while list, dictionary, enum and
        /// nested drawing advance it themselves.
        /// </summary>
        object DrawUIField(object obj, PropAttribute attr, String title, Type type, object value, ref Rect rect)
        {
            object result = value;
            // The title is checked before the type, so any member titled "___" becomes a separator
            // and keeps its value.
            if (title == "___")
            {
                DrawSplitLine(ref rect);
            }
            else if (type == typeof(string))
            {
                result = DrawStringField(obj, attr, title, value, rect);
                rect.height += myformat.addHeight;
            }
            else if (type == typeof(float))
            {
                result = DrawFloatField(obj, attr, title, value, rect);
                rect.height += myformat.addHeight;
            }
            else if (type == typeof(double))
            {
                result = DrawDoubleField(obj, attr, title, value, rect);
                rect.height += myformat.addHeight;
            }
            else if (type == typeof(int))
            {
                result = DrawIntField(obj, attr, title, value, rect);
                rect.height += myformat.addHeight;
            }
            else if (type == typeof(bool))
            {
                result = DrawBoolField(obj, attr, title, value, rect);
                rect.height += myformat.addHeight;
            }
            else if (type == typeof(Vector2))
            {
                result = DrawVector2Field(obj, attr, title, value, rect);
                rect.height += myformat.addHeight;
            }
            else if (type == typeof(Vector3))
            {
                result = DrawVector3Field(obj, attr, title, value, rect);
                rect.height += myformat.addHeight;
            }
            else if (type == typeof(Rect))
            {
                result = DrawRectField(obj, attr, title, value, rect);
                // A Rect needs two rows (X/Y, then W/H), so the cursor moves by two steps.
                rect.height += myformat.addHeight * 2;
            }
            else if (type.IsGenericType)
            {
                Type[] types = type.GetGenericArguments();

                // GetInterface by simple name matches the non-generic System.Collections
                // interfaces. A generic type that is neither a list nor a dictionary draws
                // nothing.
                if (type.GetInterface("IList") != null)
                {
                    result = DrawListField(obj, attr, title, type, types[0], value, ref rect);
                }
                else if (type.GetInterface("IDictionary") != null)
                {
                    result = DrawDictField(obj, attr, title, type, types, value, ref rect);
                }
            }
            else if (type.IsEnum)
            {
                // The enum is drawn now and also queued, so DrawContent paints it again after the
                // remaining rows.
                result = DrawEnumField(title, type, value, ref rect);
                enumList.Add(new EnumObj(title, type, value, rect));
                rect.height += myformat.addHeight;
            }
            // 新增下拉列表
            else if(type == typeof(DropList))
            {
                // A null DropList draws nothing and takes no height.
                if (value != null)
                {
                    result = DrawDropListField(title, type, value, ref rect);
                    enumList.Add(new EnumObj(title, type, value, rect));
                    rect.height += myformat.addHeight;
                }
            }
            else if (type.IsValueType)
            {
                if (type.IsEnum)
                {
                }
                else if (type.IsPrimitive)
                {
                }
                else
                {
                    // A struct other than the vector and Rect types gets its own label row, then
                    // its members are drawn through DrawContent, indented by 30. Primitive types
                    // not handled above, such as long, draw nothing.
                    GUI.Label(new Rect(rect.x, rect.yMax, 50, myformat.widgetHeight), title);
                    rect.height += 25;

                    // The nested block starts with height 0 at the cursor, and its final height is
                    // added to the parent.
                    Rect newRect = new Rect(rect.x + 30, rect.yMax, rect.width - 30, 0);
                    DrawContent(value, ref newRect);
                    rect.height += newRect.height;
                }
            }
            else if (type.IsClass)
            {
                // A class value is drawn as a labelled block of its own marked members, the same
                // way as a struct.
                GUI.Label(new Rect(rect.x, rect.yMax, 50, myformat.widgetHeight), title);
                rect.height += 25;

                Rect newRect = new Rect(rect.x + 30, rect.yMax, rect.width - 30, 0);
                DrawContent(value, ref newRect);
                rect.height += newRect.height;
            }

            return result;
        }

        /// <summary>
        /// A 2-high line drawn with the panel skin's first custom style, taking 12 of height (5
        /// gap, 2 line, 5 gap).
        /// </summary>
        public void DrawSplitLine(ref Rect rect)
        {
            GUI.Label(new Rect(rect.x, rect.yMax + 5, rect.width, 2), string.Empty, PropPanel.Instance.guiSkin.customStyles[0]);
            rect.height += 12;
        }
        public string DrawStringField(object obj, PropAttribute attr, String title, object value, Rect rect)
        {
            // Text field width: xMax minus a quarter of the width minus the right margin. With x 0
            // and width 400 this is 270; for an indented nested rect it also includes the indent.
            var xx = rect.xMax - rect.width / 4 - myformat.rightaligned;
            object n_result = value;

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            if (value == null)
            {
                value = string.Empty;
            }

            //设置焦点切换事件
            string ctrlName = title;
            GUI.SetNextControlName(ctrlName);
            n_result = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, xx, myformat.widgetHeight), (string)value);

            //编辑控件的回调通知
            string focusedCtrl = GUI.GetNameOfFocusedControl();
            // If this control's edit was ended because focus moved to another control, the
            // callback's return replaces whatever the text field returned this frame.
            if (prevCtrl.endedName == ctrlName)
                n_result = prevCtrl.TakeEnded();
            //ctrlName为focuse
            if (ctrlName == focusedCtrl && prevCtrl.ctrlName != ctrlName)
            {
                // Focus went straight from another tracked control to this one. That control's
                // callback runs now, and that control takes its return when it is drawn next.
                // Before the first focus ctrlName is null rather than empty, which passes this
                // check, and CallEnd then just returns null.
                if (prevCtrl.ctrlName != string.Empty)
                {
                    prevCtrl.CallEndOnLeave();
                }
                prevCtrl.ctrlName = ctrlName;
                prevCtrl.obj = obj;
                prevCtrl.value = n_result;
                // The callback is looked up by name among the public methods of obj's runtime
                // type. If no method has that name, the lookup gives null and the edit simply ends
                // with the field's own value.
                if (!string.IsNullOrEmpty(attr.EditEndCallback))
                {
                    prevCtrl.endDelegate = obj.GetType().GetMethod(attr.EditEndCallback);
                }
                else
                {
                    prevCtrl.endDelegate = null;
                }
            }
            // While focused, the tracked value follows every keystroke, so the callback receives
            // the final text.
            if (ctrlName == focusedCtrl)
            {
                prevCtrl.value = n_result;
            }
            //任何控件没有focuse，并且prevCtrl.ctrlName有效
            if (string.IsNullOrEmpty(focusedCtrl) && prevCtrl.ctrlName == ctrlName)
            {
                if (prevCtrl.ctrlName != string.Empty)
                {
                    n_result = prevCtrl.CallEnd();
                }
                prevCtrl.Reset();
            }

            // A null text field result only arises from the callback, and it is returned as a null
            // string.
            return (string)n_result;
        }
        /// <summary>
        /// A plain text field with no focus tracking or callbacks. Unlike DrawStringField, it
        /// advances rect itself.
        /// </summary>
        public string DrawSimpleStringField(String title, Type type, object value, ref Rect rect)
        {
            var xx = rect.xMax - rect.width / 4 - myformat.rightaligned;
            object n_result = value;
            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            if (value == null)
            {
                value = string.Empty;
            }
            n_result = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, xx, myformat.widgetHeight), (string)value);
            rect.height += myformat.addHeight;
            return (string)n_result;
        }
        /// <summary>
        /// The number is shown through a FigureEdite text buffer rather than formatted anew each
        /// frame. LimiteStringOut gets the current value before the field is drawn, the typed text
        /// is stored back in figureStr, and LimiteStringIn, given the previous value, turns it into
        /// the double that becomes the result. The focus and callback handling then matches
        /// DrawStringField.
        /// </summary>
        public float DrawFloatField(object obj, PropAttribute attr, String title, object value, Rect rect)
        {
            var xx = rect.xMax - rect.width / 4 - myformat.rightaligned;
            float n_result = (float)value;
            // A buffer is created the first time this title is drawn, seeded with the value's
            // text, and then kept for the life of the menu.
            if (!limitFlag.ContainsKey(title))
            {
                FigureEdite[] temp = { new FigureEdite(n_result.ToString()) };
                limitFlag.Add(title, (FigureEdite[])temp.Clone());
            }
            //转换输入框中的数值，启动！
            limitFlag[title][0].LimiteStringOut(n_result);

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);

            string ctrlName = title;
            GUI.SetNextControlName(ctrlName);
            // The edited text is kept in the buffer instead of the float, so partial input
            // survives between frames.
            limitFlag[title][0].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, xx, myformat.widgetHeight), limitFlag[title][0].figureStr);

            double newResult = limitFlag[title][0].LimiteStringIn(n_result);
            n_result = (float)newResult;

            string focusedCtrl = GUI.GetNameOfFocusedControl();
            if (prevCtrl.endedName == ctrlName)
                n_result = (float)prevCtrl.TakeEnded();
            if (ctrlName == focusedCtrl && prevCtrl.ctrlName != ctrlName)
            {
                if (prevCtrl.ctrlName != string.Empty)
                {
                    prevCtrl.CallEndOnLeave();
                }
                prevCtrl.ctrlName = ctrlName;
                prevCtrl.obj = obj;
                prevCtrl.value = n_result;
                if (!string.IsNullOrEmpty(attr.EditEndCallback))
                {
                    prevCtrl.endDelegate = obj.GetType().GetMethod(attr.EditEndCallback);
                }
                else
                {
                    prevCtrl.endDelegate = null;
                }
            }
            if (ctrlName == focusedCtrl)
            {
                prevCtrl.value = n_result;
            }
            if (string.IsNullOrEmpty(focusedCtrl) && prevCtrl.ctrlName == ctrlName)
            {
                if (prevCtrl.ctrlName != string.Empty)
                {
                    n_result = (float)prevCtrl.CallEnd();
                }
                prevCtrl.Reset();
            }

            return n_result;
        }
        
        /// <summary>
        /// Same flow as DrawFloatField. typeof(double) is passed to LimiteStringOut, and value must
        /// be a boxed double.
        /// </summary>
        public double DrawDoubleField(object obj, PropAttribute attr, String title, object value, Rect rect)
        {
            var xx = rect.xMax - rect.width / 4 - myformat.rightaligned;
            double n_result = (double)value;
            if (!limitFlag.ContainsKey(title))
            {
                FigureEdite[] temp = { new FigureEdite(n_result.ToString()) };
                limitFlag.Add(title, (FigureEdite[])temp.Clone());
            }

            //转换输入框中的数值，启动！
            limitFlag[title][0].LimiteStringOut(n_result, typeof(double));

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);

            string ctrlName = title;
            GUI.SetNextControlName(ctrlName);
            limitFlag[title][0].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, xx, myformat.widgetHeight), limitFlag[title][0].figureStr);

            double newResult = limitFlag[title][0].LimiteStringIn(n_result);
            n_result = (double)newResult;

            string focusedCtrl = GUI.GetNameOfFocusedControl();
            if (prevCtrl.endedName == ctrlName)
                n_result = (double)prevCtrl.TakeEnded();
            if (ctrlName == focusedCtrl && prevCtrl.ctrlName != ctrlName)
            {
                if (prevCtrl.ctrlName != string.Empty)
                {
                    prevCtrl.CallEndOnLeave();
                }
                prevCtrl.ctrlName = ctrlName;
                prevCtrl.obj = obj;
                prevCtrl.value = n_result;
                if (!string.IsNullOrEmpty(attr.EditEndCallback))
                {
                    prevCtrl.endDelegate = obj.GetType().GetMethod(attr.EditEndCallback);
                }
                else
                {
                    prevCtrl.endDelegate = null;
                }
            }
            if (ctrlName == focusedCtrl)
            {
                prevCtrl.value = n_result;
            }
            if (string.IsNullOrEmpty(focusedCtrl) && prevCtrl.ctrlName == ctrlName)
            {
                if (prevCtrl.ctrlName != string.Empty)
                {
                    n_result = (double)prevCtrl.CallEnd();
                }
                prevCtrl.Reset();
            }

            return n_result;
        }
        /// <summary>
        /// Same flow as DrawFloatField for a boxed int, with the typed text filtered to integer
        /// characters before it is parsed.
        /// </summary>
        public int DrawIntField(object obj, PropAttribute attr, String title, object value, Rect rect)
        {
            var xx = rect.xMax - rect.width / 4 - myformat.rightaligned;
            int n_result = (int)value;
            if (!limitFlag.ContainsKey(title))
            {
                FigureEdite[] temp = { new FigureEdite(n_result.ToString()) };
                limitFlag.Add(title, (FigureEdite[])temp.Clone());
            }

            //转换输入框中的数值，启动！
            limitFlag[title][0].LimiteStringOut(n_result, typeof(int));

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);

            string ctrlName = title;
            GUI.SetNextControlName(ctrlName);
            // After this field, every character other than a digit or '-' is removed, so "12a3"
            // becomes "123" and "-4.5" becomes "-45". The buffer keeps the filtered text, so the
            // field shows it next frame.
            limitFlag[title][0].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, xx, myformat.widgetHeight), limitFlag[title][0].figureStr);

            //仅处理整数的输入
            limitFlag[title][0].figureStr = Regex.Replace(limitFlag[title][0].figureStr, @"[^0-9-]", string.Empty);

            double newResult = limitFlag[title][0].LimiteStringIn(n_result);
            // The double from LimiteStringIn is truncated toward zero to an int.
            n_result = (int)newResult;

            string focusedCtrl = GUI.GetNameOfFocusedControl();
            if (prevCtrl.endedName == ctrlName)
                n_result = (int)prevCtrl.TakeEnded();
            if (ctrlName == focusedCtrl && prevCtrl.ctrlName != ctrlName)
            {
                if (prevCtrl.ctrlName != string.Empty)
                {
                    prevCtrl.CallEndOnLeave();
                }
                prevCtrl.ctrlName = ctrlName;
                prevCtrl.obj = obj;
                prevCtrl.value = n_result;
                if (!string.IsNullOrEmpty(attr.EditEndCallback))
                {
                    prevCtrl.endDelegate = obj.GetType().GetMethod(attr.EditEndCallback);
                }
                else
                {
                    prevCtrl.endDelegate = null;
                }
            }
            if (ctrlName == focusedCtrl)
            {
                prevCtrl.value = n_result;
            }
            if (string.IsNullOrEmpty(focusedCtrl) && prevCtrl.ctrlName == ctrlName)
            {
                if (prevCtrl.ctrlName != string.Empty)
                {
                    n_result = (int)prevCtrl.CallEnd();
                }
                prevCtrl.Reset();
            }

            return n_result;
        }

        /// <summary>
        /// Three buffered number fields in one row. Focus tracking runs per component, but the
        /// tracked value and the callback argument are always the whole Vector3.
        /// </summary>
        public Vector3 DrawVector3Field(object obj, PropAttribute attr, String title, object value, Rect rect)
        {
            // Each component box gets a third of the space after the title column and margins,
            // minus 15 for its letter label. With width 400 that is (400 - 100 - 10 - 30) / 3 - 15
            // ≈ 71.7.
            var xx = (rect.width - rect.width / 4 - myformat.leftaligned - myformat.rightaligned) / 3 - 15;
            float xx2 = 15;

            Vector3 n_result = (Vector3)value;

            if (!limitFlag.ContainsKey(title))
            {
                FigureEdite[] temp = { new FigureEdite(n_result.x.ToString()), new FigureEdite(n_result.y.ToString()), new FigureEdite(n_result.z.ToString()) };
                limitFlag.Add(title, (FigureEdite[])temp.Clone());
            }
            //转换输入框中的数值，启动！
            limitFlag[title][0].LimiteStringOut(n_result.x);
            limitFlag[title][1].LimiteStringOut(n_result.y);
            limitFlag[title][2].LimiteStringOut(n_result.z);

            // The suffixes give each component its own control name, so moving focus from X to Y
            // counts as leaving one control and entering another, and the end callback fires.
            string[] ctrlName = { title + "x", title + "y", title + "z" };

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, xx2, myformat.widgetHeight), "X");
            GUI.SetNextControlName(ctrlName[0]);
            limitFlag[title][0].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + xx2, rect.yMax + 5, xx, myformat.widgetHeight), limitFlag[title][0].figureStr);
            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + xx + xx2 + 5, rect.yMax + 5, xx2, myformat.widgetHeight), "Y");
            GUI.SetNextControlName(ctrlName[1]);
            limitFlag[title][1].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + xx + 2 * xx2 + 5, rect.yMax + 5, xx, myformat.widgetHeight), limitFlag[title][1].figureStr);
            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + 2 * xx + 2 * xx2 + 10, rect.yMax + 5, xx2, myformat.widgetHeight), "Z");
            GUI.SetNextControlName(ctrlName[2]);
            limitFlag[title][2].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + 2 * xx + 3 * xx2 + 10, rect.yMax + 5, xx, myformat.widgetHeight), limitFlag[title][2].figureStr);

            // The vector is rebuilt from the three buffers, each parsed against its previous
            // component.
            object tt = new Vector3(limitFlag[title][0].LimiteStringIn(n_result.x), limitFlag[title][1].LimiteStringIn(n_result.y), limitFlag[title][2].LimiteStringIn(n_result.z));
            n_result = (Vector3)tt;

            string focusedCtrl = GUI.GetNameOfFocusedControl();
            // Each component name is checked in turn. Only the one that matches the focus or the
            // tracked name does anything, since at most one is focused.
            for (int i = 0; i < ctrlName.Length; i++)
            {
                if (prevCtrl.endedName == ctrlName[i])
                    n_result = (Vector3)prevCtrl.TakeEnded();
                if (ctrlName[i] == focusedCtrl && prevCtrl.ctrlName != ctrlName[i])
                {
                    if (prevCtrl.ctrlName != string.Empty)
                    {
                        prevCtrl.CallEndOnLeave();
                    }
                    prevCtrl.ctrlName = ctrlName[i];
                    prevCtrl.obj = obj;
                    prevCtrl.value = n_result;
                    if (!string.IsNullOrEmpty(attr.EditEndCallback))
                    {
                        prevCtrl.endDelegate = obj.GetType().GetMethod(attr.EditEndCallback);
                    }
                    else
                    {
                        prevCtrl.endDelegate = null;
                    }
                }
                if (ctrlName[i] == focusedCtrl)
                {
                    prevCtrl.value = n_result;
                }
                if (string.IsNullOrEmpty(focusedCtrl) && prevCtrl.ctrlName == ctrlName[i])
                {
                    if (prevCtrl.ctrlName != string.Empty)
                    {
                        n_result = (Vector3)prevCtrl.CallEnd();
                    }
                    prevCtrl.Reset();
                }
            }
            return n_result;
        }
        /// <summary>
        /// The two-component form of DrawVector3Field. Each box is half the free width minus 12.5,
        /// which is (400 - 100 - 10 - 30) / 2 - 12.5 = 117.5 for width 400.
        /// </summary>
        public Vector2 DrawVector2Field(object obj, PropAttribute attr, String title, object value, Rect rect)
        {
            float xx2 = 15;
            var xx = (rect.width - rect.width / 4 - myformat.leftaligned - myformat.rightaligned) / 2 - 12.5f;
            Vector2 n_result = (Vector2)value;

            if (!limitFlag.ContainsKey(title))
            {
                FigureEdite[] temp = { new FigureEdite(n_result.x.ToString()), new FigureEdite(n_result.y.ToString()) };
                limitFlag.Add(title, (FigureEdite[])temp.Clone());
            }
            //转换输入框中的数值，启动！
            limitFlag[title][0].LimiteStringOut(n_result.x);
            limitFlag[title][1].LimiteStringOut(n_result.y);

            string[] ctrlName = { title + "x", title + "y" };
            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, xx2, myformat.widgetHeight), "X");
            GUI.SetNextControlName(ctrlName[0]);
            limitFlag[title][0].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + xx2, rect.yMax + 5, xx, myformat.widgetHeight), limitFlag[title][0].figureStr);
            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + xx + xx2 + 5, rect.yMax + 5, xx2, myformat.widgetHeight), "Y");
            GUI.SetNextControlName(ctrlName[1]);
            limitFlag[title][1].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + xx + 2 * xx2 + 5, rect.yMax + 5, xx, myformat.widgetHeight), limitFlag[title][1].figureStr);

            object tt = new Vector2(limitFlag[title][0].LimiteStringIn(n_result.x), limitFlag[title][1].LimiteStringIn(n_result.y));
            n_result = (Vector2)tt;

            string focusedCtrl = GUI.GetNameOfFocusedControl();
            for (int i = 0; i < ctrlName.Length; i++)
            {
                if (prevCtrl.endedName == ctrlName[i])
                    n_result = (Vector2)prevCtrl.TakeEnded();
                if (ctrlName[i] == focusedCtrl && prevCtrl.ctrlName != ctrlName[i])
                {
                    if (prevCtrl.ctrlName != string.Empty)
                    {
                        prevCtrl.CallEndOnLeave();
                    }
                    prevCtrl.ctrlName = ctrlName[i];
                    prevCtrl.obj = obj;
                    prevCtrl.value = n_result;
                    if (!string.IsNullOrEmpty(attr.EditEndCallback))
                    {
                        prevCtrl.endDelegate = obj.GetType().GetMethod(attr.EditEndCallback);
                    }
                    else
                    {
                        prevCtrl.endDelegate = null;
                    }
                }
                if (ctrlName[i] == focusedCtrl)
                {
                    prevCtrl.value = n_result;
                }
                if (string.IsNullOrEmpty(focusedCtrl) && prevCtrl.ctrlName == ctrlName[i])
                {
                    if (prevCtrl.ctrlName != string.Empty)
                    {
                        n_result = (Vector2)prevCtrl.CallEnd();
                    }
                    prevCtrl.Reset();
                }
            }
            return n_result;
        }
        /// <summary>
        /// A 30 × 30 toggle. A bool has no edit buffer and no end callback; its value changes on
        /// the click itself.
        /// </summary>
        public bool DrawBoolField(object obj, PropAttribute attr, String title, object value, Rect rect)
        {
            bool n_result = (bool)value;

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            n_result = GUI.Toggle(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, 30, 30), n_result, string.Empty);

            return n_result;
        }

        /// <summary>
        /// X and Y share the first row and W and H the second. Each of the four has its own buffer
        /// and control name, and the whole Rect is passed to the callback.
        /// </summary>
        public Rect DrawRectField(object obj, PropAttribute attr, String title, object value, Rect rect)
        {
            var xx = (rect.width - rect.width / 4 - myformat.leftaligned - myformat.rightaligned) / 2 - 12.5f;
            float xx2 = 15;

            Rect n_result = (Rect)value;

            if (!limitFlag.ContainsKey(title))
            {
                FigureEdite[] temp = { new FigureEdite(n_result.x.ToString()), new FigureEdite(n_result.y.ToString()), new FigureEdite(n_result.width.ToString()), new FigureEdite(n_result.height.ToString()) };
                limitFlag.Add(title, (FigureEdite[])temp.Clone());
            }
            //转换输入框中的数值，启动！
            limitFlag[title][0].LimiteStringOut(n_result.x);
            limitFlag[title][1].LimiteStringOut(n_result.y);
            limitFlag[title][2].LimiteStringOut(n_result.width);
            limitFlag[title][3].LimiteStringOut(n_result.height);

            string[] ctrlName = { title + "x", title + "y", title + "w", title + "h" };
            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, xx2, myformat.widgetHeight), "X");
            GUI.SetNextControlName(ctrlName[0]);
            limitFlag[title][0].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + xx2, rect.yMax + 5, xx, myformat.widgetHeight), limitFlag[title][0].figureStr);
            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + xx + xx2 + 5, rect.yMax + 5, xx2, myformat.widgetHeight), "Y");
            GUI.SetNextControlName(ctrlName[1]);
            limitFlag[title][1].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + xx + 2 * xx2 + 5, rect.yMax + 5, xx, myformat.widgetHeight), limitFlag[title][1].figureStr);
            // This moves only the local copy's yMax down one row for W and H; DrawUIField adds
            // both rows to the real cursor.
            rect.height += myformat.addHeight;
            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, xx2, myformat.widgetHeight), "W");
            GUI.SetNextControlName(ctrlName[2]);
            limitFlag[title][2].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + xx2, rect.yMax + 5, xx, myformat.widgetHeight), limitFlag[title][2].figureStr);
            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + xx + 20, rect.yMax + 5, xx2, myformat.widgetHeight), "H");
            GUI.SetNextControlName(ctrlName[3]);
            limitFlag[title][3].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + xx + 2 * xx2 + 5, rect.yMax + 5, xx, myformat.widgetHeight), limitFlag[title][3].figureStr);

            object tt = new Rect(limitFlag[title][0].LimiteStringIn(n_result.x), limitFlag[title][1].LimiteStringIn(n_result.y),
                limitFlag[title][2].LimiteStringIn(n_result.width), limitFlag[title][3].LimiteStringIn(n_result.height));
            n_result = (Rect)tt;

            string focusedCtrl = GUI.GetNameOfFocusedControl();
            for (int i = 0; i < ctrlName.Length; i++)
            {
                if (prevCtrl.endedName == ctrlName[i])
                    n_result = (Rect)prevCtrl.TakeEnded();
                if (ctrlName[i] == focusedCtrl && prevCtrl.ctrlName != ctrlName[i])
                {
                    if (prevCtrl.ctrlName != string.Empty)
                    {
                        prevCtrl.CallEndOnLeave();
                    }
                    prevCtrl.ctrlName = ctrlName[i];
                    prevCtrl.obj = obj;
                    prevCtrl.value = n_result;
                    if (!string.IsNullOrEmpty(attr.EditEndCallback))
                    {
                        prevCtrl.endDelegate = obj.GetType().GetMethod(attr.EditEndCallback);
                    }
                    else
                    {
                        prevCtrl.endDelegate = null;
                    }
                }
                if (ctrlName[i] == focusedCtrl)
                {
                    prevCtrl.value = n_result;
                }
                if (string.IsNullOrEmpty(focusedCtrl) && prevCtrl.ctrlName == ctrlName[i])
                {
                    if (prevCtrl.ctrlName != string.Empty)
                    {
                        n_result = (Rect)prevCtrl.CallEnd();
                    }
                    prevCtrl.Reset();
                }
            }
            return n_result;
        }
        /// <summary>
        /// Draws a header row with a "+" button and size, then one row per element through
        /// DrawUIField. The list is changed in place and returned.
        /// </summary>
        object DrawListField(object obj, PropAttribute attr, String title, Type type, Type elemType, object value, ref Rect rect)
        {
            IList n_result = (IList)value;

            // The count is taken before "+" is handled, so the label shows the size from before
            // this frame's addition.
            int size = n_result.Count;


            #region 添加按钮
            float xx = rect.xMax - rect.width / 4 - myformat.rightaligned;
            // The "+" button sits 50 past the text field's width from the left indent.
            if (GUI.Button(new Rect(rect.x + myformat.leftaligned + xx + 50, rect.yMax + 5, myformat.widgetHeight, myformat.widgetHeight), "+"))
            {
                if (elemType == typeof(string))
                {
                    n_result.Add(string.Empty);
                }
                else if (elemType == typeof(Vector3))
                {
                    n_result.Add(new Vector3(0, 0, 0));
                }
                else if (elemType == typeof(Vector2))
                {
                    n_result.Add(new Vector2(0, 0));
                }
                else if (elemType == typeof(Rect))
                {
                    n_result.Add(new Rect(0, 0, 0, 0));
                }
                else if (elemType == typeof(bool))
                {
                    n_result.Add(false);
                }
                else
                {
                    // Any other value type receives its default value; other element types receive
                    // a boxed int 0, which the list must accept.
                    n_result.Add(elemType.IsValueType ? Activator.CreateInstance(elemType) : 0);
                }
            }
            #endregion

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            GUI.Label(new Rect(rect.width - myformat.rightaligned - rect.width / 4, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), "Size :  " + size.ToString());
            rect.height += myformat.addHeight;

            if (n_result.Count > 0)
            {
                for (int i = 0; i < n_result.Count; i++)
                {
                    // Each element's remove button is drawn at the cursor before the element's own
                    // row moves it, so the button sits on that row.
                    if (GUI.Button(new Rect(rect.x + myformat.leftaligned + 45, rect.yMax + 5, myformat.widgetHeight, myformat.widgetHeight), "×"))
                    {
                        // Remove deletes the first element equal to this one. When it is pressed,
                        // the element is not drawn this frame.
                        n_result.Remove(n_result[i]);
                    }
                    else
                    {
                        // Each element gets its own title, for example "\t\tPos2" for element 2 of
                        // "Pos", so every element has its own edit buffer and control name.
                        n_result[i] = DrawUIField(obj, attr, "\t\t" + title + i.ToString(), elemType, n_result[i], ref rect);
                    }
                }
            }

            return n_result;
        }

        /// <summary>
        /// Draws an editable dictionary: a header with "+" and size, a column of key text fields in
        /// newrect, and the values through DrawUIField in newrect2. The dictionary is changed in
        /// place and returned.
        /// </summary>
        object DrawDictField(object obj, PropAttribute attr, String title, Type type, Type[] elemTypes, object value, ref Rect rect)
        {
            var remove_index = -1;
            float xx1 = 20;
            float xx2 = 30;

            IDictionary dict = (IDictionary)value;
            int size = dict.Count;

            #region 添加按钮
            // "+" adds an entry only for string keys with int or string values, using the first
            // free name among "key0" to "key<size>". Size keys cannot fill size + 1 names, so one
            // is always free.
            if (GUI.Button(new Rect(rect.xMax - myformat.rightaligned - 10, rect.yMax + 5, myformat.widgetHeight, myformat.widgetHeight), "+"))
            {
                //keystring int
                if (elemTypes[0] == typeof(string) && elemTypes[1] == typeof(int))
                {
                    for (int i = 0; i <= size; i++)
                    {
                        if (!dict.Contains("key" + i))
                        {
                            dict.Add("key" + i, 0);
                            break;
                        }
                    }
                }
                //key string key string
                if (elemTypes[0] == typeof(string) && elemTypes[1] == typeof(string))
                {
                    for (int i = 0; i <= size; i++)
                    {
                        if (!dict.Contains("key" + i))
                        {
                            dict.Add("key" + i, string.Empty);
                            break;
                        }
                    }
                }
            }
            #endregion

            // Keys and values are copied to arrays so the dictionary can be changed while the rows
            // are drawn. Keys renamed below are updated in the keys array so the value loop
            // follows them.
            object[] keys = new object[dict.Count];
            object[] values = new object[dict.Count];
            dict.Keys.CopyTo(keys, 0);
            dict.Values.CopyTo(values, 0);

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            GUI.Label(new Rect(rect.xMax - myformat.widgetHeight * 3 - myformat.rightaligned - 10, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), "Size :  " + size.ToString());
            rect.height += myformat.addHeight;

            // The key column starts a quarter of the way across, 20 wide. With x 0 and width 400
            // it spans 95 to 115, and its text field covers x 110 with width 115 - 5 - 30 = 80.
            // The values start at 115 + 100 - 30 = 185.
            Rect newrect = new Rect(rect.x + rect.width / 4 - xx1 / 4, rect.yMax, xx1, 0);
            Rect newrect2 = new Rect(newrect.xMax + rect.width / 4 - myformat.rightaligned, rect.yMax, xx2, 0);

            for (int i = 0; i < keys.Length; i++)
            {
                // A removal is only recorded here and carried out after both loops. When the
                // button is pressed, that key's field is skipped this frame.
                if (GUI.Button(new Rect(rect.x + rect.width / 4 + myformat.leftaligned - myformat.widgetHeight - 5, newrect.yMax + 5, myformat.widgetHeight, myformat.widgetHeight), "×"))
                {
                    remove_index = i;
                }
                else
                {
                    // The key field is named by its index so that the code below can tell when it
                    // loses focus.
                    string ctrname = i.ToString();
                    GUI.SetNextControlName(ctrname);
                    object new_key_result = DrawSimpleStringField("key" + i.ToString(), elemTypes[0], keys[i], ref newrect);

                    if (prevCtrlName != ctrname && GUI.GetNameOfFocusedControl() == ctrname)
                    {
                        prevCtrlName = ctrname;
                    }

                    // Both sides are typed object, so this compares references rather than text.
                    // When they differ, the value is moved from the old key to the new one.
                    if (new_key_result != keys[i])
                    {
                        dict.Remove(keys[i]);
                        if (dict.Contains(new_key_result))
                        {
                            // Typing a key that already exists would make Add throw, so a '\0' is
                            // appended instead. For example, with "a" and "b" present, renaming
                            // "b" to "a" stores "a\0" until the field loses focus.
                            new_key_result += "\0";
                        }
                        dict.Add(new_key_result, values[i]);
                        keys[i] = new_key_result;
                    }
                    //失去焦点时进行操作，提升交互体验
                    if (GUI.GetNameOfFocusedControl() != ctrname)
                    {
                        // On losing focus, an empty key, or a marked key whose unmarked name is
                        // still taken, is replaced by the first free "key<j>" with j below the
                        // original size.
                        if (new_key_result.ToString() == string.Empty ||
                            (dict.Contains(new_key_result.ToString().Substring(0, new_key_result.ToString().Length - 1))
                            && new_key_result.ToString()[new_key_result.ToString().Length - 1] == '\0'))
                        {
                            dict.Remove(new_key_result);
                            for (int j = 0; j < size; j++)
                            {
                                if (!dict.Contains("key" + j.ToString()))
                                {
                                    dict.Add("key" + j.ToString(), values[i]);
                                    keys[i] = "key" + j.ToString();
                                    break;
                                }
                            }
                        }
                        else if (new_key_result.ToString()[new_key_result.ToString().Length - 1] == '\0')
                        {
                            // The marked key no longer clashes, so the '\0' is dropped and the
                            // entry moves back to the plain name.
                            string new_key_resultszzz = new_key_result.ToString().Substring(0, new_key_result.ToString().Length - 1);
                            dict.Remove(new_key_result);
                            dict.Add(new_key_resultszzz, values[i]);
                            keys[i] = new_key_resultszzz;
                        }
                    }
                }
            }
            // Values are drawn after all keys, with titles such as "\t\t\tMapvalue0", and stored
            // under the possibly renamed keys.
            for (int i = 0; i < values.Length; i++)
            {
                dict[keys[i]] = DrawUIField(obj, attr, "\t\t\t" + title + "value" + i.ToString(), elemTypes[1], values[i], ref newrect2);
            }

            //删除要在迭代之后，避免remove的时候通过下标访问的越界问题
            //由于两个迭代分开，所以要在循环外处理
            if (remove_index >= 0)
            {
                // keys holds the current name after any renaming, so the chosen entry is removed
                // under the key it has now.
                dict.Remove(keys[remove_index]);
            }

            // Only the key column's height is added to the parent cursor.
            rect.height += newrect.height;

            return dict;
        }
        /// <summary>
        /// 菜单输出m_LimitFlag[0]，对应的enum类型在点击的时候获得
        /// </summary>
        object DrawEnumField(string title, Type type, object value, ref Rect rect)
        {
            // The buffer's first flag is this menu's open state, kept per title between frames.
            if (!limitFlag.ContainsKey(title))
            {
                FigureEdite[] temp ={ new FigureEdite(string.Empty) };
                limitFlag.Add(title, (FigureEdite[])temp.Clone());
            }
            String[] names = Enum.GetNames(type);
            // value must be a named member of the enum: GetName returns null otherwise, and
            // Enum.Parse then throws.
            String name = Enum.GetName(type, value);

            // The option box opens 30 below the cursor, 80 wide, with one widgetHeight per name.
            // Four names give a box 80 high.
            Rect subListRect = new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 30, 80, myformat.widgetHeight * names.Length);

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            // The toggle shows the current name, and clicking it opens or closes the list.
            limitFlag[title][0].limitFlag[0] = GUI.Toggle(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, 80, 30), limitFlag[title][0].limitFlag[0], name);

            if (limitFlag[title][0].limitFlag[0])
            {
                GUI.Box(subListRect, string.Empty);
                for (int i = 0; i < names.Length; i++)
                {
                    // Options are spaced 20 apart. Choosing one updates the result and closes the
                    // list.
                    if (GUI.Button(new Rect(subListRect.x, subListRect.y + i * 20, 80, myformat.widgetHeight), names[i]))
                    {
                        name = names[i];

                        limitFlag[title][0].limitFlag[0] = false;
                    }
                }
                // A left-button press anywhere outside the box closes the list.
                // Input.GetMouseButtonDown is true only on the frame the button goes down.
                if (!subListRect.Contains(Event.current.mousePosition) && Input.GetMouseButtonDown(0))
                {
                    limitFlag[title][0].limitFlag[0] = false;
                }
            }

            // The result is always parsed from the chosen or current name, so an unchanged
            // selection returns an equal value.
            return Enum.Parse(type, name);
        }

        /// <summary>
        /// 菜单输出m_LimitFlag[0]，对应的enum类型在点击的时候获得
        /// </summary>
        object DrawDropListField(string title, Type type, object value, ref Rect rect)
        {
            // Same menu as DrawEnumField, but the names come from the DropList and the choice is
            // written to its CurItem. value must be a DropList, because the cast throws otherwise.
            DropList dropList = (DropList)value;

            #region 检查是否是第一次显示menu
            if (!limitFlag.ContainsKey(title))
            {
                FigureEdite[] temp = { new FigureEdite(string.Empty) };
                limitFlag.Add(title, (FigureEdite[])temp.Clone());
            }
            #endregion

            #region 初始化数据 
            // Items supplies the option names and CurItem the current selection shown on the
            // toggle.
            String[] names = dropList.Items;
            String name = dropList.CurItem;
            #endregion

            #region 计算rect
            // Here the menu is as wide as the value column. Width 400 gives 400 × 0.75 - 30 = 270.
            float xx = rect.width * 0.75f - myformat.rightaligned;

            Rect subListRect = new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 30, xx, myformat.widgetHeight * names.Length);
            #endregion

            #region 先绘制相应的属性
            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            // Unlike the panel's heading and separator, these styles come from the current
            // GUI.skin, which must have at least four custom styles.
            limitFlag[title][0].limitFlag[0] = GUI.Toggle(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, xx, myformat.widgetHeight), limitFlag[title][0].limitFlag[0], name, GUI.skin.customStyles[2]);
            #endregion

            #region 绘制选项菜单
            if (limitFlag[title][0].limitFlag[0])
            {
                GUI.Box(subListRect, string.Empty);
                for (int i = 0; i < names.Length; i++)
                {
                    if (GUI.Button(new Rect(subListRect.x, subListRect.y + i * 20, xx, myformat.widgetHeight), names[i], GUI.skin.customStyles[3]))
                    {
                        name = names[i];

                        limitFlag[title][0].limitFlag[0] = false;
                    }
                }
                if (!subListRect.Contains(Event.current.mousePosition) && Input.GetMouseButtonDown(0))
                {
                    limitFlag[title][0].limitFlag[0] = false;
                }
            }
            #endregion

            #region 返回修改值
            // CurItem is only assigned when the selection actually changed.
            if (dropList.CurItem != name)
            {
                dropList.CurItem = name;
            }

            // The same DropList object is returned, so the member keeps its reference.
            return dropList;
            #endregion
        }


        /// <summary>
        /// 绘制按钮，按下时调用对应方法
        /// </summary>
        public void DrawButtonField(String title, object target, MethodInfo method, ref Rect rect)
        {
            // The button is 267 wide and centred. Width 400 puts its left edge at x + 66.5.
            float xx = (rect.width - 267) * 0.5f;
            Rect npos = new Rect(rect.x + xx, rect.yMax + 5, 267, 28);
            if (GUI.Button(npos, title))
            {
                // The method must take no parameters; it is invoked on the wrapper only in the
                // frame the button is clicked.
                method.Invoke(target, null);
            }
            // 33 = the 5 gap above plus the 28 button height.
            rect.height += 33;
        }
        
    }
}

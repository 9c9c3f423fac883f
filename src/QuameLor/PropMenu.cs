/*
 * Builds an immediate-mode Unity GUI editor for an object by reflection. DrawProperty opens a
 * scroll view. DrawContent asks PropWarper for a wrapper object, collects the wrapper's public
 * members tagged with PropAttribute, sorts them by Priority and hands each to DrawUIField, which
 * picks a drawer by the member's type; fields and properties get the returned value written back.
 * Layout runs on a Rect used as a cursor: x, y and width stay put, each drawer places its controls
 * just below rect.yMax, and the height grows by each row, so the final height is the content
 * height. Text, number, vector and Rect fields share one focus tracker, prevCtrl, which runs the
 * attribute's EditEndCallback when a field loses focus and uses its return as the field's value.
 * Typed number text and the open state of pick lists persist between draws in limitFlag, keyed by
 * title, while Enum and DropList rows are queued in enumList and drawn once more after every other
 * row of the same DrawContent call.
 */
using UnityEngine;
using Dranonor;
using System.Collections;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Text.RegularExpressions;
namespace QuameLor
{
    /// <summary>
    /// Holds the state that must survive between GUI calls: scroll position, measured content size,
    /// the edit-focus tracker and the per-title text buffers. All drawing through one instance
    /// shares this state.
    /// </summary>
    public class PropMenu
    {
        /// <summary>
        /// DrawProperty and DrawContent take their own target parameter, which hides this field
        /// inside them.
        /// </summary>
        public object target;
        /// <summary>
        /// Used only as the right margin when myformat is built below; control heights come from
        /// Format.widgetHeight (20), not from this constant.
        /// </summary>
        const float widgetHeight = 30.0f;
        /// <summary>
        /// Used only as the left margin when myformat is built below.
        /// </summary>
        const float vectorx = 10f;
        /// <summary>
        /// Enum and DropList rows queued by DrawUIField during a DrawContent call. The list is a
        /// field, so a nested DrawContent for a struct or class member also redraws and clears rows
        /// its caller queued before it.
        /// </summary>
        protected List<EnumObj> enumList = new List<EnumObj>();
        /// <summary>
        /// Everything needed to draw a queued row again. rect is a copy taken before DrawUIField
        /// adds the row's height, so its yMax is the top of the row where the first draw happened.
        /// </summary>
        protected class EnumObj
        {
            public string title;
            public System.Type type;
            public object value;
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
        /// Left margin 10, right margin 30, row step 25 and control height 20, in the order of the
        /// constructor's parameters.
        /// </summary>
        public Format myformat = new Format(vectorx, widgetHeight, 25f, 20f);
        /// <summary>
        /// Margins and sizes shared by the drawers: leftaligned indents labels, rightaligned is
        /// kept clear at the right edge, addHeight is how far the layout cursor grows for a
        /// one-line row, and widgetHeight is the height of most labels, fields and buttons.
        /// </summary>
        public class Format
        {
            public float leftaligned;
            public float rightaligned;
            public float addHeight;
            public float widgetHeight;
            public Format(float l, float r, float a, float w)
            {
                this.leftaligned = l;
                this.rightaligned = r;
                this.addHeight = a;
                this.widgetHeight = w;
            }
        }

        /// <summary>
        /// Kept between calls so GUI.BeginScrollView keeps the scroll offset from one call to the
        /// next.
        /// </summary>
        public Vector2 scrollPos = Vector2.zero;
        /// <summary>
        /// Negative width and height mark it as not yet sized; DrawProperty copies them from the
        /// visible area once. After that, width stays fixed and height is rebuilt on every call.
        /// </summary>
        public Rect viewRect = new Rect(0, 0, -1, -1);

        // 用于标记成员 
        private Dictionary<string, FigureEdite[]> limitFlag = new Dictionary<string, FigureEdite[]>();

        string prevCtrlName = string.Empty;
        /// <summary>
        /// A mutable struct held in a field: calls such as CallEndOnLeave, TakeEnded and Reset
        /// change this field in place, so copying it into a local before calling them would lose
        /// the change.
        /// </summary>
        PrevCtrlInfo prevCtrl = new PrevCtrlInfo();

        /// <summary>
        /// Tracks the single text-style control that has keyboard focus, and the value its callback
        /// should get when editing ends.
        /// </summary>
        struct PrevCtrlInfo
        {
            /// <summary>
            /// GUI control name of the tracked control, or empty when none is tracked; drawers
            /// compare it with GUI.GetNameOfFocusedControl.
            /// </summary>
            public string ctrlName;
            /// <summary>
            /// Public method found by the attribute's EditEndCallback name on obj's type; null when
            /// the attribute names none or no public method matches.
            /// </summary>
            public MethodInfo endDelegate;//回调委托
            public MethodInfo beginDelegate;
            /// <summary>
            /// Latest value of the tracked control, refreshed on every draw while it has focus;
            /// this is the argument passed to endDelegate.
            /// </summary>
            public object value;
            /// <summary>
            /// The wrapper object whose member the tracked control edits; endDelegate is invoked on
            /// it.
            /// </summary>
            public object obj;
            /// <summary>
            /// A control whose edit ended as focus went straight on to another one, and what its
            /// callback returned: the control takes that as its value when it is drawn next.
            /// </summary>
            public string endedName;
            /// <summary>
            /// Return of the callback kept for endedName; read back by TakeEnded.
            /// </summary>
            public object endedValue;
            /// <summary>
            /// Clears the tracked control but leaves obj, endedName and endedValue, so a result
            /// waiting for another control survives the reset.
            /// </summary>
            public void Reset()
            {
                this.ctrlName = string.Empty;
                this.endDelegate = null;
                this.beginDelegate = null;
                this.value = null;
            }

            /// <summary>
            /// Runs the callback with the latest value and returns what it returns, or returns the
            /// value unchanged when there is no callback. The callback must take one parameter of
            /// the field's type and return that type, because each drawer casts the result back,
            /// for example to float; a void method returns null here.
            /// </summary>
            public object CallEnd()
            {
                if (this.endDelegate != null)
                    return this.endDelegate.Invoke(this.obj, new object[] { this.value });
                else
                    return value;
            }

            /// <summary>
            /// Ends this control's edit as focus goes straight on to another control: the callback
            /// runs now, and its return waits for this control's next draw (TakeEnded).
            /// </summary>
            public void CallEndOnLeave()
            {
                this.endedName = this.ctrlName;
                this.endedValue = CallEnd();
            }

            /// <summary>
            /// Clearing endedName first means the stored return is applied on one draw only.
            /// </summary>
            public object TakeEnded()
            {
                this.endedName = null;
                return this.endedValue;
            }
        }

        // 绘制相关
        //==========================================================================================
        public virtual void DrawProperty(object target, Rect rect)
        {
            // With no target, the wrapper lookup is still called with null before returning, and
            // nothing is drawn.
            if (target == null)
            {
                PropWarper.GetPropWarper(null);
                return;
            }

            // First call only: the content area starts the same size as the visible area.
            if (viewRect.width < 0) viewRect.width = rect.width;
            if (viewRect.height < 0) viewRect.height = rect.height;

            // The content size passed here is the height measured by the previous call, since this
            // call's height is known only after DrawContent; content that grows shows its new size
            // one call late.
            scrollPos = GUI.BeginScrollView(rect, scrollPos, viewRect);
            // Zero height makes viewRect.yMax equal its y, so DrawContent starts its cursor at the
            // top and leaves the total content height in viewRect.height.
            viewRect.height = 0;
            DrawContent(target, ref viewRect);
            GUI.EndScrollView();

        }

        // 绘制内容
        public virtual void DrawContent(object target, ref Rect rect)
        {

            // Members are read from the wrapper that PropWarper returns, not from target itself;
            // with no wrapper nothing is drawn and the cursor does not move.
            object warper = PropWarper.GetPropWarper(target);
            if (warper == null) return;

            // GetMembers without binding flags returns public members only, so non-public members
            // tagged with PropAttribute are not shown.
            MemberInfo[] members = warper.GetType().GetMembers();



            // 绘制Warper的标题
            string className = (string)warper.GetType().GetField("Title").GetValue(warper);
            // The wrapper type must have a public field named Title holding a string; the heading
            // is localized through Language.get and drawn in custom style 1 of PropPanel's skin.
            GUI.Label(new Rect(rect.x, rect.yMax + 10, rect.width, 32), Language.get(className), PropPanel.Instance.guiSkin.customStyles[1]);
            // 52 covers the 10-pixel gap above the heading, the 32-pixel heading and 10 pixels
            // below it.
            rect.height += 52;

            // 扫描标记过的属性与方法
            List<KeyValuePair<MemberInfo, PropAttribute>> attrList = new List<KeyValuePair<MemberInfo, PropAttribute>>();

            // A member carrying several PropAttribute instances gives one row per attribute, so
            // the same value can appear more than once.
            for (int i = 0; i < members.Length; i++)
            {
                PropAttribute[] attrs = (PropAttribute[])members[i].GetCustomAttributes(typeof(PropAttribute), false);
                if (attrs != null && attrs.Length > 0)
                {
                    for (var j = 0; j < attrs.Length; j++)
                    {
                        if (!string.IsNullOrEmpty(attrs[j].ShowCheck))
                        {
                            // ShowCheck must name a public parameterless method on the wrapper
                            // returning bool, since it is invoked with no arguments and unboxed to
                            // bool; when it returns false, that attribute's row is left out for
                            // this draw.
                            MethodInfo check = warper.GetType().GetMethod(attrs[j].ShowCheck);
                            if (!(bool)check.Invoke(warper, null))
                                continue;
                        }
                        attrList.Add(new KeyValuePair<MemberInfo, PropAttribute>(members[i], attrs[j]));
                    }
                }
            }
            // Rows are drawn in ascending Priority order.
            SortPropAttr(attrList);

            for (int i = 0; i < attrList.Count; i++)
            {

                MemberInfo member = attrList[i].Key;
                PropAttribute attr = attrList[i].Value;

                // Fields and properties are written back on every draw even when the drawer
                // returned the same value, so property setters run once per draw.
                if (member is FieldInfo)
                {
                    FieldInfo info = member as FieldInfo;

                    object value;
                    value = DrawUIField(warper, attr, Language.get(attr.Title), info.FieldType, info.GetValue(warper), ref rect);
                    info.SetValue(warper, value);
                }
                else if (member is PropertyInfo)
                {
                    PropertyInfo info = member as PropertyInfo;

                    object value;
                    value = DrawUIField(warper, attr, Language.get(attr.Title), info.PropertyType, info.GetValue(warper, null), ref rect);
                    info.SetValue(warper, value, null);
                }
                else if (member is MethodInfo)
                {
                    MethodInfo info = member as MethodInfo;
                    // A method whose attribute title is the three-underscore marker becomes a
                    // separator line instead of a button, and the method is not called.
                    if (attr.Title == "___")
                    {
                        DrawSplitLine(ref rect);
                        continue;
                    }
                    DrawButtonField(Language.get(attr.Title), warper, info, ref rect);
                }

            }

            // Enum and DropList rows open their pick list below their own row, over the rows that
            // follow. IMGUI paints in call order, so drawing them once more at their saved rects
            // after every other row puts an open list on top.
            if (enumList.Count > 0)  // 延迟绘制Enum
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
                // Emptying the queue keeps each queued row to one extra draw per call.
                enumList.Clear();
            }
        }
        #region 属性排序
        /// <summary>
        /// Sorts in place by ascending Priority with a bubble sort of list.Count passes. A swap
        /// happens only when the later item is strictly lower, so equal priorities keep reflection
        /// order. Example: priorities 3, 1, 2 become 1, 3, 2 after the first pass and 1, 2, 3 after
        /// the second.
        /// </summary>
        private void SortPropAttr(List<KeyValuePair<MemberInfo, PropAttribute>> list)
        {
            KeyValuePair<MemberInfo, PropAttribute> temp;
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = list.Count - 1; j > 0; j--)
                {
                    if (list[j].Value.Priority < list[j - 1].Value.Priority)
                    {
                        temp = list[j];
                        list[j] = list[j - 1];
                        list[j - 1] = temp;
                    }
                }
            }
        }
        #endregion
        #region 获取UI界面
        /// <summary>
        /// Picks a drawer by the declared type, returns the possibly edited value and advances the
        /// cursor by the rows drawn; obj is the wrapper passed on to callbacks. Types that match no
        /// branch, such as long or a generic type that is neither a list nor a dictionary, draw
        /// nothing and return value unchanged.
        /// </summary>
        private object DrawUIField(object obj, PropAttribute attr, string title, System.Type type, object value, ref Rect rect)
        {
            object result = value;
            // The separator marker is matched on the title before the type, so a field titled with
            // it draws only a line and keeps its value.
            if (title == "___")
            {
                DrawSplitLine(ref rect);
            }
            else if (type == typeof(string))
            {
                // The string, number, bool and vector drawers take rect by value and do not move
                // the caller's cursor, so the row height is added here after each call.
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

                // The Rect drawer uses two rows (X and Y, then W and H), so two steps are added.
                rect.height += myformat.addHeight * 2;
            }
            else if (type.IsGenericType) // 泛型集合或泛型字典
            {
                Type[] elemTyps = type.GetGenericArguments();
                // GetInterface matches by simple name, so this finds the non-generic
                // System.Collections.IList, which List<T> implements; the first generic argument
                // is taken as the element type.
                if (type.GetInterface("IList") != null) // 如果是可迭代 
                {
                    result = DrawListField(obj, attr, title, type, elemTyps[0], value, ref rect);
                }
                else if (type.GetInterface("IDictionary") != null)//如果是字典型
                {
                    // Dictionaries get both generic arguments, key type first.
                    result = DrawDictField(obj, attr, title, type, elemTyps, value, ref rect);
                }
            }
            else if (type.IsEnum)
            {
                // The enum is drawn now so its row is laid out in order, and queued with a copy of
                // the cursor taken before the height step so DrawContent can draw it again on top.
                result = DrawEnumField(title, type, value, ref rect);
                enumList.Add(new EnumObj(title, type, value, rect));
                rect.height += myformat.addHeight;
                // 存入待处理的Enum
            }
            else if (type == typeof(DropList))
            {
                // A null DropList draws nothing, adds no height and stays null.
                if (value != null)
                {
                    result = DrawDropListField(title, type, value, ref rect);
                    enumList.Add(new EnumObj(title, type, value, rect));
                    rect.height += myformat.addHeight;
                }
            }
            else if (type.IsValueType) // 值类型的类：如结构体
            {
                if (type.IsEnum)
                {
                }
                else if (type.IsPrimitive)
                {
                    // 基本类型
                }
                else
                {
                    // Structs other than the types above are shown as a 50-pixel label, with their
                    // members drawn by DrawContent 25 pixels lower and indented 30 pixels; the
                    // nested cursor starts at zero height and its final height is added to this
                    // one.
                    GUI.Label(new Rect(rect.x, rect.yMax, 50, myformat.widgetHeight), title);
                    rect.height += 25;
                    Rect style = new Rect(rect.x + 30, rect.yMax, rect.width - 30, 0);
                    DrawContent(value, ref style);
                    rect.height += style.height;
                }
            }
            else if (type.IsClass) // 引用类型的类
            {
                // Classes are laid out the same way as structs: the nested DrawContent looks up a
                // wrapper for value, draws nothing but the label if there is none, and the
                // returned value is the same object.
                GUI.Label(new Rect(rect.x, rect.yMax, 50, myformat.widgetHeight), title);
                rect.height += 25;
                Rect style = new Rect(rect.x + 30, rect.yMax, rect.width - 30, 0);
                DrawContent(value, ref style);
                rect.height += style.height;
            }


            return result;
        }

        // 分割线
        public void DrawSplitLine(ref Rect rect)
        {
            // A 2-pixel line in custom style 0 of PropPanel's skin, with 5 pixels above and below,
            // so the cursor grows by 12.
            GUI.Label(new Rect(rect.x, rect.yMax + 5, rect.width, 2), string.Empty, PropPanel.Instance.guiSkin.customStyles[0]);
            rect.height += (5 + 2 + 5);
        }

        // 画string
        public string DrawStringField(object obj, PropAttribute attr, string title, object value, Rect rect)
        {
            // With x 0, width 400 and the default margins the field is 400 - 100 - 30 = 270 wide
            // and spans 110 to 380, after the 10-pixel indent and the quarter-width label.
            float widgetWidth = rect.xMax - rect.width / 4 - myformat.rightaligned;
            object result = value;
            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            // A null value is shown as an empty string, and the text field's return replaces it
            // unless a callback result does.
            if (value == null) value = string.Empty;

            string name = title;
            // The control name is the title, so fields sharing a title also share focus tracking.
            GUI.SetNextControlName(name);
            result = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, widgetWidth, myformat.widgetHeight), (string)value);
            string FocusedName = GUI.GetNameOfFocusedControl();
            // If this control lost focus straight to another control, the callback's return from
            // that moment replaces the typed text now.
            if (prevCtrl.endedName == name)
                result = prevCtrl.TakeEnded();
            // Focus has just moved onto this control. The callback of the control that had focus
            // runs first, and that control takes its return when drawn next. Then this control
            // becomes the tracked one, with its own callback looked up by name on obj.
            if (name == FocusedName && prevCtrl.ctrlName != name)
            {
                if (prevCtrl.ctrlName != string.Empty)
                    prevCtrl.CallEndOnLeave();

                prevCtrl.ctrlName = name;
                prevCtrl.obj = obj;
                prevCtrl.value = result;
                // The callback is looked up by name as a public method on obj's type each time
                // focus arrives; a name with no match leaves endDelegate null, and the typed value
                // is kept when editing ends.
                if (!string.IsNullOrEmpty(attr.EditEndCallback))
                    prevCtrl.endDelegate = obj.GetType().GetMethod(attr.EditEndCallback);
                else
                    prevCtrl.endDelegate = null;
            }
            // Keeps the tracked value current on every draw, so the callback gets the text as it
            // stands when focus leaves.
            if (name == FocusedName)
            {
                prevCtrl.value = result;
            }

            // Nothing is focused and this was the tracked control: focus was dropped, so the
            // callback runs now, its return replaces the value, and tracking ends.
            if (string.IsNullOrEmpty(FocusedName) && prevCtrl.ctrlName == name)
            {
                if (prevCtrl.ctrlName != string.Empty)
                    result = prevCtrl.CallEnd();

                prevCtrl.Reset();
            }

            return (string)result;
        }

        //没有回调安全版 画string
        public string DrawSimpleStringField(string title, System.Type type, object value, ref Rect rect)
        {
            // Plain text field with no control name, callback or focus tracking; unlike
            // DrawStringField it takes rect by reference and adds its own row height, which
            // DrawDictField relies on to stack key fields.
            float widgetWidth = rect.xMax - rect.width / 4 - myformat.rightaligned;
            object result = value;

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            if (value == null) value = string.Empty;

            result = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, widgetWidth, myformat.widgetHeight), (string)value);
            rect.height += myformat.addHeight;


            return (string)result;
        }

        // 画float
        public float DrawFloatField(object obj, PropAttribute attr, string title, object value, Rect rect)
        {
            float widgetWidth = rect.xMax - rect.width / 4 - myformat.rightaligned;
            // value must be a boxed float; a boxed double or int fails to unbox here.
            float result = (float)value;

            // The text buffer for a title is created once from the first value and kept in
            // limitFlag, so partly typed text survives between draws; LimiteStringOut gets the
            // current value before the field is drawn. Buffers are keyed only by title and not
            // removed, so fields drawn under one title share an entry.
            if (!limitFlag.ContainsKey(title)) limitFlag.Add(title, new FigureEdite[1] { new FigureEdite(result.ToString()) });
            limitFlag[title][0].LimiteStringOut(result);

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);

            string name = title;
            GUI.SetNextControlName(name);
            // The user edits the stored text, not the number; the number is read back from it
            // below.
            limitFlag[title][0].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, widgetWidth, myformat.widgetHeight), limitFlag[title][0].figureStr);

            // LimiteStringIn returns the number for the edited text, and is also given the current
            // value.
            float temp = limitFlag[title][0].LimiteStringIn(result);
            result = temp;

            string FocusedName = GUI.GetNameOfFocusedControl();
            // From here the focus and callback steps match DrawStringField, with the callback's
            // return unboxed to float.
            if (prevCtrl.endedName == name)
                result = (float)prevCtrl.TakeEnded();
            if (name == FocusedName && prevCtrl.ctrlName != name)
            {
                if (prevCtrl.ctrlName != string.Empty)
                    prevCtrl.CallEndOnLeave();

                prevCtrl.ctrlName = name;
                prevCtrl.obj = obj;
                prevCtrl.value = result;
                if (!string.IsNullOrEmpty(attr.EditEndCallback))
                    prevCtrl.endDelegate = obj.GetType().GetMethod(attr.EditEndCallback);
                else
                    prevCtrl.endDelegate = null;
            }
            if (name == FocusedName)
                prevCtrl.value = result;

            if (string.IsNullOrEmpty(FocusedName) && prevCtrl.ctrlName == name)
            {
                if (prevCtrl.ctrlName != string.Empty)
                    result = (float)prevCtrl.CallEnd();

                prevCtrl.Reset();
            }

            return result;
        }

        // 画double
        public double DrawDoubleField(object obj, PropAttribute attr, string title, object value, Rect rect)
        {
            float widgetWidth = rect.xMax - rect.width / 4 - myformat.rightaligned;
            // value must be a boxed double.
            double result = (double)value;

            if (!limitFlag.ContainsKey(title)) limitFlag.Add(title, new FigureEdite[1] { new FigureEdite(result.ToString()) });
            limitFlag[title][0].LimiteStringOut(result, typeof(double));

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);

            string name = title;
            GUI.SetNextControlName(name);
            limitFlag[title][0].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, widgetWidth, myformat.widgetHeight), limitFlag[title][0].figureStr);

            double temp = limitFlag[title][0].LimiteStringIn(result);
            result = temp;

            string FocusedName = GUI.GetNameOfFocusedControl();
            if (prevCtrl.endedName == name)
                result = (double)prevCtrl.TakeEnded();
            if (name == FocusedName && prevCtrl.ctrlName != name)
            {
                if (prevCtrl.ctrlName != string.Empty)
                    prevCtrl.CallEndOnLeave();

                prevCtrl.ctrlName = name;
                prevCtrl.obj = obj;
                prevCtrl.value = result;
                if (!string.IsNullOrEmpty(attr.EditEndCallback))
                    prevCtrl.endDelegate = obj.GetType().GetMethod(attr.EditEndCallback);
                else
                    prevCtrl.endDelegate = null;
            }
            if (name == FocusedName)
                prevCtrl.value = result;

            if (string.IsNullOrEmpty(FocusedName) && prevCtrl.ctrlName == name)
            {
                if (prevCtrl.ctrlName != string.Empty)
                    result = (double)prevCtrl.CallEnd();

                prevCtrl.Reset();
            }

            return result;
        }

        // 画int
        public int DrawIntField(object obj, PropAttribute attr, string title, object value, Rect rect)
        {
            float widgetWidth = rect.xMax - rect.width / 4 - myformat.rightaligned;
            // value must be a boxed int.
            int result = (int)value;
            if (!limitFlag.ContainsKey(title)) limitFlag.Add(title, new FigureEdite[1] { new FigureEdite(result.ToString()) });
            limitFlag[title][0].LimiteStringOut(result, typeof(int));

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);

            string name = title;
            GUI.SetNextControlName(name);
            limitFlag[title][0].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, widgetWidth, myformat.widgetHeight), limitFlag[title][0].figureStr);
            // Every character other than a digit or minus sign is dropped before conversion, so
            // typing 12a.5 leaves 125.
            limitFlag[title][0].figureStr = Regex.Replace(limitFlag[title][0].figureStr, @"[^0-9-]", string.Empty);

            double temp = limitFlag[title][0].LimiteStringIn(result);
            // The cast to int truncates any fraction toward zero.
            result = (int)temp;


            string FocusedName = GUI.GetNameOfFocusedControl();
            if (prevCtrl.endedName == name)
                result = (int)prevCtrl.TakeEnded();
            if (name == FocusedName && prevCtrl.ctrlName != name)
            {
                if (prevCtrl.ctrlName != string.Empty)
                    prevCtrl.CallEndOnLeave();

                prevCtrl.ctrlName = name;
                prevCtrl.obj = obj;
                prevCtrl.value = result;
                if (!string.IsNullOrEmpty(attr.EditEndCallback))
                    prevCtrl.endDelegate = obj.GetType().GetMethod(attr.EditEndCallback);
                else
                    prevCtrl.endDelegate = null;
            }
            if (name == FocusedName)
                prevCtrl.value = result;

            if (string.IsNullOrEmpty(FocusedName) && prevCtrl.ctrlName == name)
            {
                if (prevCtrl.ctrlName != string.Empty)
                    result = (int)prevCtrl.CallEnd();

                prevCtrl.Reset();
            }

            return result;
        }

        // 画Vector3
        public Vector3 DrawVector3Field(object obj, PropAttribute attr, string title, object value, Rect rect)
        {

            // Each of the three fields gets a third of the space right of the label, less 15 for
            // its letter: with width 400 and the default margins, (400 - 100 - 10 - 30) / 3 - 15
            // is about 71.7.
            float medianWidgetWidth = (rect.width - rect.width / 4 - myformat.leftaligned - myformat.rightaligned) / 3 - 15;
            float medianWidgetWidthForChar = 15;

            Vector3 result = (Vector3)value;

            if (!limitFlag.ContainsKey(title)) limitFlag.Add(title, new FigureEdite[3] { new FigureEdite(result.x.ToString()), new FigureEdite(result.y.ToString()), new FigureEdite(result.z.ToString()) });
            limitFlag[title][0].LimiteStringOut(result.x);
            limitFlag[title][1].LimiteStringOut(result.y);
            limitFlag[title][2].LimiteStringOut(result.z);
            // Each component gets its own control name, the title plus x, y or z, and its own
            // buffer in the title's entry.
            string[] name = new string[3] { title + "x", title + "y", title + "z" };

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);

            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, medianWidgetWidthForChar, myformat.widgetHeight), "X");
            GUI.SetNextControlName(name[0]);
            limitFlag[title][0].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + medianWidgetWidthForChar, rect.yMax + 5, medianWidgetWidth, myformat.widgetHeight), limitFlag[title][0].figureStr);

            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + medianWidgetWidth + medianWidgetWidthForChar + 5, rect.yMax + 5, medianWidgetWidthForChar, myformat.widgetHeight), "Y");
            GUI.SetNextControlName(name[1]);
            limitFlag[title][1].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + medianWidgetWidth + 2 * medianWidgetWidthForChar + 5, rect.yMax + 5, medianWidgetWidth, myformat.widgetHeight), limitFlag[title][1].figureStr);

            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + 2 * medianWidgetWidth + 2 * medianWidgetWidthForChar + 10, rect.yMax + 5, medianWidgetWidthForChar, myformat.widgetHeight), "Z");
            GUI.SetNextControlName(name[2]);
            limitFlag[title][2].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + 2 * medianWidgetWidth + 3 * medianWidgetWidthForChar + 10, rect.yMax + 5, medianWidgetWidth, myformat.widgetHeight), limitFlag[title][2].figureStr);

            object temp = new Vector3(limitFlag[title][0].LimiteStringIn(result.x), limitFlag[title][1].LimiteStringIn(result.y), limitFlag[title][2].LimiteStringIn(result.z));
            result = (Vector3)temp;


            string FocusedName = GUI.GetNameOfFocusedControl();
            // The components share prevCtrl and one callback, which gets and returns the whole
            // Vector3. Moving focus from X to Y counts as leaving X: the callback runs then, and
            // its return is applied on the next draw when the loop reaches the X name.
            for (int i = 0; i < name.Length; i++)
            {
                if (prevCtrl.endedName == name[i])
                    result = (Vector3)prevCtrl.TakeEnded();
                if (name[i] == FocusedName && prevCtrl.ctrlName != name[i])
                {
                    if (prevCtrl.ctrlName != string.Empty)
                        prevCtrl.CallEndOnLeave();

                    prevCtrl.ctrlName = name[i];
                    prevCtrl.obj = obj;
                    prevCtrl.value = result;
                    if (!string.IsNullOrEmpty(attr.EditEndCallback))
                        prevCtrl.endDelegate = obj.GetType().GetMethod(attr.EditEndCallback);
                    else
                        prevCtrl.endDelegate = null;
                }
                if (name[i] == FocusedName)
                    prevCtrl.value = result;

                if (string.IsNullOrEmpty(FocusedName) && prevCtrl.ctrlName == name[i])
                {
                    if (prevCtrl.ctrlName != string.Empty)
                        result = (Vector3)prevCtrl.CallEnd();

                    prevCtrl.Reset();
                }
            }
            return result;
        }

        // 画Vector2
        public Vector2 DrawVector2Field(object obj, PropAttribute attr, string title, object value, Rect rect)
        {

            float charWidth = 15;
            // Two fields share the space right of the label, less 12.5 each for the letters and
            // gap: with width 400 and the default margins, 260 / 2 - 12.5 = 117.5.
            float widthByMedian = (rect.width - rect.width / 4 - myformat.leftaligned - myformat.rightaligned) / 2 - 12.5f;

            Vector2 result = (Vector2)value;
            if (!limitFlag.ContainsKey(title)) limitFlag.Add(title, new FigureEdite[2] { new FigureEdite(result.x.ToString()), new FigureEdite(result.y.ToString()) });

            limitFlag[title][0].LimiteStringOut(result.x);
            limitFlag[title][1].LimiteStringOut(result.y);
            string[] name = new string[2] { title + "x", title + "y" };

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);

            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, charWidth, myformat.widgetHeight), "X");
            GUI.SetNextControlName(name[0]);
            limitFlag[title][0].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + charWidth, rect.yMax + 5, widthByMedian, myformat.widgetHeight), limitFlag[title][0].figureStr);

            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + widthByMedian + charWidth + 5, rect.yMax + 5, charWidth, myformat.widgetHeight), "Y");
            GUI.SetNextControlName(name[1]);
            limitFlag[title][1].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + widthByMedian + 2 * charWidth + 5, rect.yMax + 5, widthByMedian, myformat.widgetHeight), limitFlag[title][1].figureStr);


            object temp = new Vector2(limitFlag[title][0].LimiteStringIn(result.x), limitFlag[title][1].LimiteStringIn(result.y));
            result = (Vector2)temp;


            string FocusedName = GUI.GetNameOfFocusedControl();
            // Same per-component focus loop as DrawVector3Field, with the callback working on the
            // whole Vector2.
            for (int i = 0; i < name.Length; i++)
            {
                if (prevCtrl.endedName == name[i])
                    result = (Vector2)prevCtrl.TakeEnded();
                if (name[i] == FocusedName && prevCtrl.ctrlName != name[i])
                {
                    if (prevCtrl.ctrlName != string.Empty)
                        prevCtrl.CallEndOnLeave();

                    prevCtrl.ctrlName = name[i];
                    prevCtrl.obj = obj;
                    prevCtrl.value = result;
                    if (!string.IsNullOrEmpty(attr.EditEndCallback))
                        prevCtrl.endDelegate = obj.GetType().GetMethod(attr.EditEndCallback);
                    else
                        prevCtrl.endDelegate = null;
                }
                if (name[i] == FocusedName)
                    prevCtrl.value = result;

                if (string.IsNullOrEmpty(FocusedName) && prevCtrl.ctrlName == name[i])
                {
                    if (prevCtrl.ctrlName != string.Empty)
                        result = (Vector2)prevCtrl.CallEnd();

                    prevCtrl.Reset();
                }
            }

            return result;
        }

        // 画bool
        public bool DrawBoolField(object obj, PropAttribute attr, string title, object value, Rect rect)
        {
            // A toggle has no control name or focus tracking, so EditEndCallback has no effect on
            // bool fields.
            bool result = (bool)value;
            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            result = GUI.Toggle(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, 30, 30), result, string.Empty);
            return result;
        }

        public Rect DrawRectField(object obj, PropAttribute attr, string title, object value, Rect rect)
        {
            // Same two-column widths as DrawVector2Field, reused for both rows.
            float medianWidgetWidth = (rect.width - rect.width / 4 - myformat.leftaligned - myformat.rightaligned) / 2 - 12.5f;
            float charWidth = 15;

            Rect result = (Rect)value;
            if (!limitFlag.ContainsKey(title)) limitFlag.Add(title, new FigureEdite[4] { new FigureEdite(result.x.ToString()), new FigureEdite(result.y.ToString()), new FigureEdite(result.width.ToString()), new FigureEdite(result.height.ToString()) });
            limitFlag[title][0].LimiteStringOut(result.x);
            limitFlag[title][1].LimiteStringOut(result.y);
            limitFlag[title][2].LimiteStringOut(result.width);
            limitFlag[title][3].LimiteStringOut(result.height);

            // Four control names, the title plus x, y, w or h, all sharing one callback that works
            // on the whole Rect.
            string[] name = new string[4] { title + "x", title + "y", title + "w", title + "h" };

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);

            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, charWidth, myformat.widgetHeight), "X");
            GUI.SetNextControlName(name[0]);
            limitFlag[title][0].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + charWidth, rect.yMax + 5, medianWidgetWidth, myformat.widgetHeight), limitFlag[title][0].figureStr);

            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + medianWidgetWidth + charWidth + 5, rect.yMax + 5, charWidth, myformat.widgetHeight), "Y");
            GUI.SetNextControlName(name[1]);
            limitFlag[title][1].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + medianWidgetWidth + 2 * charWidth + 5, rect.yMax + 5, medianWidgetWidth, myformat.widgetHeight), limitFlag[title][1].figureStr);


            // rect is a copy here, so this moves only the local cursor to put W and H on a second
            // row; DrawUIField adds both rows to the caller's cursor.
            rect.height += myformat.addHeight;

            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, charWidth, myformat.widgetHeight), "W");
            GUI.SetNextControlName(name[2]);
            limitFlag[title][2].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + charWidth, rect.yMax + 5, medianWidgetWidth, myformat.widgetHeight), limitFlag[title][2].figureStr);

            GUI.Label(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + medianWidgetWidth + charWidth + 5, rect.yMax + 5, charWidth, myformat.widgetHeight), "H");
            GUI.SetNextControlName(name[3]);
            limitFlag[title][3].figureStr = GUI.TextField(new Rect(rect.x + myformat.leftaligned + rect.width / 4 + medianWidgetWidth + 2 * charWidth + 5, rect.yMax + 5, medianWidgetWidth, myformat.widgetHeight), limitFlag[title][3].figureStr);

            object temp = new Rect(limitFlag[title][0].LimiteStringIn(result.x), limitFlag[title][1].LimiteStringIn(result.y), limitFlag[title][2].LimiteStringIn(result.width), limitFlag[title][3].LimiteStringIn(result.height));
            result = (Rect)temp;

            string FocusedName = GUI.GetNameOfFocusedControl();
            for (int i = 0; i < name.Length; i++)
            {
                if (prevCtrl.endedName == name[i])
                    result = (Rect)prevCtrl.TakeEnded();
                if (name[i] == FocusedName && prevCtrl.ctrlName != name[i])
                {
                    if (prevCtrl.ctrlName != string.Empty)
                        prevCtrl.CallEndOnLeave();

                    prevCtrl.ctrlName = name[i];
                    prevCtrl.obj = obj;
                    prevCtrl.value = result;
                    if (!string.IsNullOrEmpty(attr.EditEndCallback))
                        prevCtrl.endDelegate = obj.GetType().GetMethod(attr.EditEndCallback);
                    else
                        prevCtrl.endDelegate = null;
                }
                if (name[i] == FocusedName)
                    prevCtrl.value = result;

                if (string.IsNullOrEmpty(FocusedName) && prevCtrl.ctrlName == name[i])
                {
                    if (prevCtrl.ctrlName != string.Empty)
                        result = (Rect)prevCtrl.CallEnd();

                    prevCtrl.Reset();
                }
            }
            return result;
        }

        //画列表
        private object DrawListField(object obj, PropAttribute attr, string title, System.Type type, System.Type elemType, object value, ref Rect rect)
        {
            // value must be a non-null IList; the list is edited in place and returned as the same
            // object.
            System.Collections.IList arr = (System.Collections.IList)value;
            // len is read before any add, so the size label lags one draw behind a click on the
            // plus button.
            int len = arr.Count;

            float widgetWidth = rect.xMax - rect.width / 4 - myformat.rightaligned;


            // The plus button appends a default element: an empty string, zero vectors or Rect,
            // false, or for other value types such as int, float or enums the type's default
            // value.
            if (GUI.Button(new Rect(rect.x + myformat.leftaligned + widgetWidth + 50, rect.yMax + 5, myformat.widgetHeight, myformat.widgetHeight), "+"))
            {
                if (elemType == typeof(string))
                {
                    arr.Add(string.Empty);
                }
                else if (elemType == typeof(Vector3))
                {
                    arr.Add(new Vector3(0, 0, 0));
                }
                else if (elemType == typeof(Vector2))
                {
                    arr.Add(new Vector2(0, 0));
                }
                else if (elemType == typeof(Rect))
                {
                    arr.Add(new Rect(0, 0, 0, 0));
                }
                else if (elemType == typeof(bool))
                {
                    arr.Add(false);
                }
                else
                {
                    // Any other value type gets its default value; other element types get a
                    // boxed int 0.
                    arr.Add(elemType.IsValueType ? System.Activator.CreateInstance(elemType) : 0);
                }

            }



            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);

            GUI.Label(new Rect(rect.width - myformat.rightaligned - rect.width / 4, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), "Size :  " + len);
            rect.height += myformat.addHeight;


            if (arr.Count > 0)
            {
                for (int i = 0; i < (arr.Count); i++)
                {
                    // 当值为class时，使用DrawContent绘制，rect.height应为绘制出类的属性所需要的高度
                    if (GUI.Button(new Rect(rect.x + myformat.leftaligned + 45, rect.yMax + 5, myformat.widgetHeight, myformat.widgetHeight), "×"))
                    {
                        // After a removal the loop goes on at i + 1, so the item that moved into
                        // slot i is drawn on the next call.
                        arr.RemoveAt(i);
                    }
                    else
                    {
                        // Each item is drawn by DrawUIField under its own title, two tabs plus the
                        // list title plus the index (item 2 of Pts becomes Pts2 after the tabs),
                        // which also gives it its own control name and limitFlag buffer; it moves
                        // the same cursor.
                        arr[i] = DrawUIField(obj, attr, "\t\t" + title + i, elemType, arr[i], ref rect);
                    }

                }
            }
            return arr;
        }

        // 画字典
        private object DrawDictField(object obj, PropAttribute attr, string title, System.Type type, System.Type[] elemTypes, object value, ref Rect rect)
        {
            // Index of a row whose remove button was clicked; removal waits until all rows are
            // drawn.
            int removeFlag = -1;
            float widthOftitle = 20;
            float widthOfValue = 30;

            System.Collections.IDictionary dict = (System.Collections.IDictionary)value;
            int len = dict.Count;

            if (GUI.Button(new Rect(rect.xMax - myformat.rightaligned - 10, rect.yMax + 5, myformat.widgetHeight, myformat.widgetHeight), "+"))
            {
                // Adding is handled only for string keys with int or string values; the new key is
                // the first of key0, key1 and so on not yet present.
                if (elemTypes[0] == typeof(string) && elemTypes[1] == typeof(int))
                {
                    // The loop tries len + 1 names, one more than the number of keys, so at least
                    // one is free: with keys key0 and key2 it adds key1.
                    for (int i = 0; i <= len; i++)
                    {
                        if (!dict.Contains("key" + i))
                        {

                            dict.Add("key" + i, 0);
                            break;
                        }
                    }

                }
                if (elemTypes[0] == typeof(string) && elemTypes[1] == typeof(string))
                {
                    for (int i = 0; i <= len; i++)
                    {
                        if (!dict.Contains("key" + i))
                        {
                            dict.Add("key" + i, string.Empty);
                            break;
                        }
                    }

                }

            }


            // Keys and values are copied to arrays so the rename and remove steps below can change
            // dict without disturbing this loop.
            object[] key = new object[dict.Count];
            object[] value1 = new object[dict.Count];
            dict.Keys.CopyTo(key, 0);
            dict.Values.CopyTo(value1, 0);


            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            GUI.Label(new Rect(rect.xMax - 3 * myformat.widgetHeight - myformat.rightaligned - 10, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), "Size :  " + len);

            rect.height += myformat.addHeight;
            // Separate cursors for the key column and the value column, both starting at the
            // current row with zero height; the key column starts 5 pixels left of the
            // quarter-width mark.
            Rect temp = new Rect(rect.x + rect.width / 4 - widthOftitle / 4, rect.yMax, widthOftitle, 0);
            Rect tempvalue = new Rect(temp.xMax + rect.width / 4 - myformat.rightaligned, rect.yMax, widthOfValue, 0);
            for (int i = 0; i < key.Length; i++)
            {
                if (GUI.Button(new Rect(rect.x + rect.width / 4 + myformat.leftaligned - myformat.widgetHeight - 5, temp.yMax + 5, myformat.widgetHeight, myformat.widgetHeight), "×"))
                {
                    removeFlag = i;
                }
                else
                {
                    string name = i.ToString();
                    GUI.SetNextControlName(name);
                    // Each key is edited as plain text without callbacks, and the key column
                    // cursor grows by one row per key drawn.
                    object tempkey = DrawSimpleStringField("key" + i, elemTypes[0], key[i], ref temp);
                    if (prevCtrlName != name && GUI.GetNameOfFocusedControl() == name)
                    {
                        prevCtrlName = name;
                    }

                    // Both operands are typed object, so this is a reference comparison, not a
                    // string comparison. On a change the entry is moved under the new key and
                    // keeps its value.
                    if (tempkey != key[i])
                    {
                        dict.Remove(key[i]);
                        // A key that already exists gets a trailing null character so both entries
                        // can exist while the user is still typing.
                        if (dict.Contains(tempkey)) tempkey += "\0";
                        dict.Add(tempkey, value1[i]);
                        key[i] = tempkey;

                    }
                    // Once this key field no longer has focus, any temporary key forms are
                    // settled.
                    if (GUI.GetNameOfFocusedControl() != name)
                    {
                        // An empty key, or a duplicate marked with a trailing null whose plain
                        // form is still taken, is moved to the first free key0, key1 and so on,
                        // below the count read at the start. Example: renaming b to a while a
                        // exists stores a plus a null, which becomes key0 when focus leaves if
                        // key0 is free.
                        if (tempkey.ToString() == string.Empty || ((dict.Contains(tempkey.ToString().Substring(0, tempkey.ToString().Length - 1)) && tempkey.ToString()[tempkey.ToString().Length - 1] == '\0')))
                        {
                            dict.Remove(tempkey);
                            for (int j = 0; j < len; j++)
                            {
                                if (!dict.Contains("key" + j))
                                {
                                    dict.Add("key" + j, value1[i]);
                                    key[i] = "key" + j;
                                    break;

                                }
                            }
                        }
                        else if (tempkey.ToString()[tempkey.ToString().Length - 1] == '\0')
                        {
                            // The plain form of a marked key is free again, so the marker is
                            // stripped and the entry is stored under the typed name.
                            object newkey = tempkey.ToString().Substring(0, tempkey.ToString().Length - 1);
                            dict.Remove(tempkey);
                            dict.Add(newkey, value1[i]);
                            key[i] = newkey;

                        }
                    }
                }

            }
            // Values are drawn afterwards in their own column and stored under key[i], which
            // already reflects any rename above.
            for (int i = 0; i < value1.Length; i++)
            {
                dict[key[i]] = DrawUIField(obj, attr, "\t\t\t" + title + "value" + i, elemTypes[1], value1[i], ref tempvalue);
            }
            // The clicked row is removed only after every row has been drawn and written.
            if (removeFlag >= 0)
            {
                dict.Remove(key[removeFlag]);
            }

            // Only the key column's height moves the caller's cursor.
            rect.height += temp.height;

            return dict;
        }

        /// <summary>
        /// Draws an enum as a toggle labelled with the current name that opens a list of all names
        /// below it; the open flag lives in the title's limitFlag entry. Returns the parsed choice
        /// without moving the cursor.
        /// </summary>
        private object DrawEnumField(string title, System.Type type, object value, ref Rect rect)
        {
            if (!limitFlag.ContainsKey(title)) limitFlag.Add(title, new FigureEdite[1] { new FigureEdite(string.Empty) });

            string[] items = System.Enum.GetNames(type);
            // A value with no defined name, such as an undeclared number, gives null here, and
            // Enum.Parse throws on null.
            string temp = System.Enum.GetName(type, value);
            // The list box starts 30 pixels below the row and is one control height per name:
            // three names with the default height give a 60-pixel box.
            Rect box = new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 30, 80, myformat.widgetHeight * items.Length);

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            // The toggle holds whether the list is open; clicking it opens or closes the list.
            limitFlag[title][0].limitFlag[0] = GUI.Toggle(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, 80, 30), limitFlag[title][0].limitFlag[0], temp);
            if (limitFlag[title][0].limitFlag[0])
            {
                GUI.Box(box, string.Empty);
                for (int i = 0; i < items.Length; i++)
                {
                    // Buttons are stacked 20 pixels apart, matching the default control height of
                    // 20. Picking one sets the choice and closes the list.
                    if (GUI.Button(new Rect(box.x, box.y + i * 20, 80, myformat.widgetHeight), items[i]))
                    {
                        temp = items[i];
                        limitFlag[title][0].limitFlag[0] = false;
                    }
                }
                // A mouse press outside the box closes the list; Input reads the frame's mouse
                // state, not the GUI event.
                if (!box.Contains(Event.current.mousePosition) && Input.GetMouseButtonDown(0))
                {
                    limitFlag[title][0].limitFlag[0] = false;
                }
            }

            // An unchanged choice parses back to the same value.
            return System.Enum.Parse(type, temp);
        }

        // 有Item容器的显示
        private object DrawDropListField(string title, System.Type type, object value, ref Rect rect)
        {
            // Same pick-list pattern as DrawEnumField over the DropList's item strings; the choice
            // is written into the DropList's CurItem, and the same object is returned.
            DropList drop = (DropList)value;
            if (!limitFlag.ContainsKey(title)) limitFlag.Add(title, new FigureEdite[1] { new FigureEdite(string.Empty) });

            string[] items = drop.Items;
            string temp = drop.CurItem;
            // Wider than the enum version: the toggle and list span three quarters of the width
            // less the right margin, for example 400 * 3 / 4 - 30 = 270.
            float widgetWidth = rect.width * 3 / 4 - myformat.rightaligned;
            Rect box = new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 30, widgetWidth, myformat.widgetHeight * items.Length);

            GUI.Label(new Rect(rect.x + myformat.leftaligned, rect.yMax + 5, rect.width / 4, myformat.widgetHeight), title);
            // Styles 2 and 3 come from GUI.skin, the skin active at draw time, rather than from
            // PropPanel's skin used for headings.
            limitFlag[title][0].limitFlag[0] = GUI.Toggle(new Rect(rect.x + myformat.leftaligned + rect.width / 4, rect.yMax + 5, widgetWidth, myformat.widgetHeight), limitFlag[title][0].limitFlag[0], temp, GUI.skin.customStyles[2]);
            if (limitFlag[title][0].limitFlag[0])
            {
                GUI.Box(box, string.Empty);
                for (int i = 0; i < items.Length; i++)
                {
                    if (GUI.Button(new Rect(box.x, box.y + i * 20, widgetWidth, myformat.widgetHeight), items[i], GUI.skin.customStyles[3]))
                    {
                        temp = items[i];
                        limitFlag[title][0].limitFlag[0] = false;
                    }
                }
                if (!box.Contains(Event.current.mousePosition) && Input.GetMouseButtonDown(0))
                {
                    limitFlag[title][0].limitFlag[0] = false;
                }
            }
            // CurItem is assigned only when the pick differs from it.
            if (drop.CurItem != temp)
            {
                drop.CurItem = temp;
            }

            return drop;
        }
        /// <summary>
        /// 画 绑定特性的按钮
        /// </summary>
        /// <param name="target"></param>
        /// <param name="method"></param>
        public void DrawButtonField(string title, object target, System.Reflection.MethodInfo method, ref Rect rect)
        {
            // The button is 267 by 28 and centred: with width 400 the left offset is (400 - 267) /
            // 2 = 66.5.
            float height = 30f;
            float halfWidth = (rect.width - 267) * 0.5f;
            Rect r = new Rect(rect.x + halfWidth, rect.yMax + 5, 267, 28);

            if (GUI.Button(r, title))
            {
                // The method is invoked with no arguments on the wrapper, so it must take no
                // parameters; its return is ignored.
                method.Invoke(target, null);
            }

            // The row uses 33 pixels: 30 for the button row plus 3.
            rect.height += (height + 3);
        }

        #endregion
    }
}

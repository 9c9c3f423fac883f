/*
 * Immediate-mode GUI menu that keeps an ordered list of items and draws them in fixed 48x48 cells.
 * Callers add, insert, find or remove items by name or reference. OnDraw, called during a GUI
 * pass, picks a layout, rebuilds bodyRect, draws the optional background and then each shown item
 * inside a GUI group. GetPos and IsPointOver read the bodyRect left by the most recent draw, so
 * they describe the last frame's layout.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Dranonor
{
    public class UIMenu : MonoBehaviour
    {
        public string name;
        private Texture2D bg;
        public Vector2 showPos;
        public bool visible = false;
        public delegate Vector3 ShowPosDelegate(List<BaseObject> objs);
        public Func<List<BaseObject>, bool> ShowCheck;
        public ShowPosDelegate ShowPos;

	    /// <summary>
	    /// Screen rectangle set by the last draw; it is empty until then, so IsPointOver returns
	    /// false before the first draw.
	    /// </summary>
	    private Rect bodyRect;
	    private List<UIMenuItem> items = new List<UIMenuItem>();
	    private Vector2 border = new Vector2(0, 0);
	    private Vector2 cellSize = new Vector2(48, 48);
	    /// <summary>
	    /// Chooses the draw routine: 0 is a strip starting at showPos, 1 a column, 3 a strip
	    /// centred on showPos.x; 2 or any other value draws nothing.
	    /// </summary>
	    private int layout = 3;
	    public bool show = true;

	    /// <summary>
	    /// An at of -1 appends, any other value inserts at that index, and List.Insert throws if it
	    /// is beyond Count; a null item is ignored and null returned.
	    /// </summary>
	    public UIMenuItem AddMenuItem(UIMenuItem item, int at = -1)
	    {
		    if (item != null) 
            {
			    if (at == -1) 
                {
				    items.Add (item);
			    } else {
				    items.Insert (at, item);
			    }
		    }
		
		    return item;
	    }

	    public UIMenuItem AddMenuItem(string name, Action<object> onAction, int at = -1)
	    {
		    return AddMenuItem (name, null, null, onAction, null, at);
	    }

	    public UIMenuItem AddMenuItem(string name, Texture2D icon, Texture2D icon2, Action<object> onAction, object param, int at)
	    {
		    UIMenuItem item = new UIMenuItem (name, icon, icon2, onAction, param);
		    return AddMenuItem (item, at);
	    }

	    public void RemoveMenuItem(string name)
	    {
		    // Only the first item with a matching name is removed; later duplicates stay.
		    for (int i = 0; i < items.Count; ++i) {
			    if (items[i].name == name) {
				    items.RemoveAt(i);
				    break;
			    }
		    }
	    }

	    public void RemoveMenuItem(UIMenuItem item)
	    {
		    items.Remove (item);
	    }

	    public void ClearMenuItem(){
		    items.Clear ();
	    }

	    /// <summary>
	    /// Linear search returning the first item with that name, or null.
	    /// </summary>
	    public UIMenuItem GetMenuItem(string name)
	    {
		    for (int i = 0; i < items.Count; ++i) 
		    {
			    if (items[i].name == name) 
                {
				    return items[i];
			    }
		    }
		
		    return null;
	    }

	    public void SetMenuItem(string name, Action<object> onAction, object param)
	    {

	    }


	    /// <summary>
	    /// Clears the drawn flag that OnDraw sets.
	    /// </summary>
	    public void Reset()
	    {
		    visible = false;
	    }

	    public Vector2 GetPos()
	    {
		    return bodyRect.center;
	    }

	    public bool IsPointOver(Vector2 point)
	    {
		    // A hidden menu never reports a hit, even though bodyRect still holds its last drawn
		    // area.
		    if (!show) return false;

		    return bodyRect.Contains (point);
	    }
	    public bool DefaultCheck(List<BaseObject> objs)
	    {
		    return true;
	    }


	    public void OnDraw()
	    {
		    if (!show) return;

            // Marks that the menu has been drawn; Reset clears the flag again.
            visible = true;
		
		
		    if (layout == 0) 
            {
			    DrawLayout0();
		    }
		    else if (layout == 1) 
            {
			    DrawLayout1();
		    }
		    else if (layout == 2) 
            {
		    }
		    else if (layout == 3) 
            {
			    DrawLayout3();
		    }
	    }
	
	    void DrawLayout0()
	    {
		    //total size
		    float totalWidth = border.x * 2 + cellSize.x * items.Count;
		    float totalHeight = border.y * 2 + cellSize.y;
		
		    // With zero border and three items the strip is 144 by 48, anchored with its top-left
		    // at showPos.
		    bodyRect = new Rect (showPos.x, showPos.y, totalWidth, totalHeight);
		    if (bg != null) 
                GUI.Box (bodyRect, bg);
		
		    // Item rectangles below are relative to bodyRect's corner because of this group.
		    GUI.BeginGroup (bodyRect);
		    for (int i = 0; i < items.Count; ++i) 
            {
			    // A hidden item still keeps its cell index, so it leaves a gap in the strip.
			    if (items[i].show) 
                {
				    items [i].OnDraw (new Rect (border.x + i * cellSize.x, border.y, cellSize.x, cellSize.y));
			    }
		    }
		    GUI.EndGroup ();
	    }

	    void DrawLayout1()
	    {
        
		    //total size
		    float totalWidth = border.x * 2 + cellSize.x * 1;
		    float totalHeight = border.y * 2 + cellSize.y * items.Count;
		
		    bodyRect = new Rect (showPos.x, showPos.y, totalWidth, totalHeight);
		    if (bg != null) 
                GUI.Box (bodyRect, bg);
		
		    GUI.BeginGroup (bodyRect);
		    for (int i = 0; i < items.Count; ++i) 
            {
			    if (items[i].show) 
                {
				    items [i].OnDraw (new Rect (border.x, border.y + i * items.Count, cellSize.x, cellSize.y));
			    }
		    }
		    GUI.EndGroup ();
	    }
	
	    void DrawLayout3()
	    {
		    //total size
		    float totalWidth = border.x * 2 + cellSize.x * items.Count;
		    float totalHeight = border.y * 2 + cellSize.y;
		
		    // The strip is centred horizontally on showPos.x: with showPos.x 400 and three items
		    // the width is 144 and the left edge is 328.
		    bodyRect = new Rect (showPos.x - totalWidth * 0.5f, showPos.y, totalWidth, totalHeight);
		    if (bg != null) 
                GUI.Box (bodyRect, bg);
		
		    GUI.BeginGroup (bodyRect);
		    for (int i = 0; i < items.Count; ++i) 
            {
			    if (items[i].show) 
                {
				    items [i].OnDraw (new Rect (border.x + i * cellSize.x, border.y, cellSize.x, cellSize.y));
			    }
		    }
		    GUI.EndGroup ();
	    }
    }
}

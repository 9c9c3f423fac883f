/*
 * Builds Unity UI objects (text, image, progress fill, button, key/value property list and toggle)
 * from LitJson JsonData descriptions and parents them under a given Transform. Each Create method
 * reads optional keys against hard-coded defaults, turns a top-left, y-down drawPos into a local
 * position with negated y, and sizes the object with top-left anchors and a pivot from GetPivot.
 * Text styling lives in UpdateText, which CreateText and the toggle label call, and CreatePropList
 * builds its cells through CreateText. Buttons, toggles and any object carrying pointer command
 * keys get listeners that pass JSON command lists to CommandManager, and button and toggle clicks
 * also record their host in ObjectManager's RunBuffer.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;

namespace Dranonor
{
	/// <summary>
	/// Create UGUI controls from JsonData
	/// </summary>
	public class JsonToUGUI
	{
		/// <summary>
		/// Backing field for DefaultFont; it stays null until the first read and then holds the
		/// single font object that every Text built here is given.
		/// </summary>
		private static Font ArialFont;

		/// <summary>
		/// Lazily creates the shared font on first access, so no font is created until a text,
		/// button or toggle is actually built.
		/// </summary>
		private static Font DefaultFont
		{
			get
			{
				if (ArialFont == null)
				{
					// Built once from the operating system's Arial at size 12; later reads return
					// the cached object.
					ArialFont = Font.CreateDynamicFontFromOSFont(new string[] { "Arial" }, 12);
				}

				return ArialFont;
			}
		}

		/// <summary>
		/// Get UI center offset from alignment info
		/// </summary>
		/// <param name="jsonData"></param>
		/// <param name="drawSize"></param>
		/// <returns></returns>
		public static Vector2 GetPivot(JsonData jsonData, Vector2 drawSize)
		{
			// (0,1) is the top-left corner, matching the top-left anchors the Create methods set,
			// so with no alignment keys the control's top-left corner sits at its computed
			// position.
			Vector2 pivot = new Vector2(0f, 1f);
			string align = "LEFT";
			string verticalAlign = "TOP";
			if (jsonData.ContainsKey("horizontalAlignment"))
			{
				align = jsonData["horizontalAlignment"].ToString();
			}
			if (jsonData.ContainsKey("verticalAlignment"))
			{
				verticalAlign = jsonData["verticalAlignment"].ToString();
			}

			// Comparisons are exact and case-sensitive; a horizontal value other than CENTER or
			// RIGHT, or a vertical value other than CENTER or BOTTOM, keeps the top-left default
			// on that axis.
			if (align == "CENTER")
			{
				pivot.x = 0.5f;
			}
			else if (align == "RIGHT")
			{
				pivot.x = 1f;
			}
			if (verticalAlign == "CENTER")
			{
				pivot.y = 0.5f;
			}
			else if (verticalAlign == "BOTTOM")
			{
				pivot.y = 0f;
			}

			// Offsets are read as integers in the same units as drawSize.
			int hOffset = 0;
			int vOffset = 0;
			if (jsonData.ContainsKey("horizontalAlignmentOffset"))
			{
				// If the value does not parse as an integer, TryParse writes 0 into hOffset, so a
				// malformed offset behaves like no offset.
				int.TryParse(jsonData["horizontalAlignmentOffset"].ToString(), out hOffset);
			}
			if (jsonData.ContainsKey("verticalAlignmentOffset"))
			{
				int.TryParse(jsonData["verticalAlignmentOffset"].ToString(), out vOffset);
			}
			// An offset becomes a pivot fraction of the size: hOffset 10 with drawSize.x 100 adds
			// 0.1, moving a CENTER pivot from 0.5 to 0.6. The division is in float because
			// drawSize is a Vector2.
			if (hOffset != 0)
			{
				pivot.x += hOffset / drawSize.x;
			}
			// vOffset is added to pivot y unchanged, so a positive value moves the pivot toward
			// the top of the rect, where y is 1.
			if (vOffset != 0)
			{
				pivot.y += vOffset / drawSize.y;
			}
			return pivot;
		}

		/// <summary>
		/// Create text controls
		/// </summary>
		/// <param name="name"></param>
		/// <param name="jsonData"></param>
		/// <param name="parent"></param>
		/// <returns></returns>
		public static WidgetText CreateText(string name, JsonData jsonData, Transform parent)
		{
			// Writer alignment selects which point of the drawSize box drawPos names and only
			// moves this object; the text's alignment inside its rect comes from the TextAlignment
			// keys in UpdateText.
			string hWriterAlignment = "LEFT";
			if (jsonData.ContainsKey("horizontalWriterAlignment"))
			{
				hWriterAlignment = jsonData["horizontalWriterAlignment"].ToString();
			}
			string vWriterAlignment = "TOP";
			if (jsonData.ContainsKey("verticalWriterAlignment"))
			{
				vWriterAlignment = jsonData["verticalWriterAlignment"].ToString();
			}

			// This 35x35 default only feeds the shift below; UpdateText applies its own 100x25
			// default when it sizes the rect, so without a drawSize key the two sizes differ.
			Vector2 drawSize = new Vector2(35, 35);
			if (jsonData.ContainsKey("drawSize"))
			{
				JsonData drawSizeJson = jsonData["drawSize"];
				// Both arrays are parsed with float.Parse, which throws on text that is not a
				// number, unlike the TryParse calls used for single-value keys.
				drawSize = new Vector2(float.Parse(drawSizeJson[0].ToString()), float.Parse(drawSizeJson[1].ToString()));
			}
			Vector2 pos = Vector2.zero;
			if (jsonData.ContainsKey("drawPos"))
			{
				JsonData drawPosJson = jsonData["drawPos"];
				pos = new Vector2(float.Parse(drawPosJson[0].ToString()), float.Parse(drawPosJson[1].ToString()));
			}

			// Moves drawPos by half or all of drawSize on each axis, in y-down units. Example:
			// LEFT/CENTER with drawPos (10,20) and drawSize (100,40) gives (10,40), which the flip
			// below turns into (10,-40). Any combination not listed, including lower-case values,
			// leaves drawPos as read.
			if (hWriterAlignment.Equals("LEFT") && vWriterAlignment.Equals("TOP"))
			{
				// Default alignment
			}
			else if (hWriterAlignment.Equals("LEFT") && vWriterAlignment.Equals("CENTER"))
			{
				pos = new Vector2(pos.x, drawSize.y / 2f + pos.y);
			}
			else if (hWriterAlignment.Equals("LEFT") && vWriterAlignment.Equals("BOTTOM"))
			{
				pos = new Vector2(pos.x, pos.y + drawSize.y);
			}
			else if (hWriterAlignment.Equals("CENTER") && vWriterAlignment.Equals("TOP"))
			{
				pos = new Vector2(drawSize.x / 2f + pos.x, pos.y);
			}
			else if (hWriterAlignment.Equals("CENTER") && vWriterAlignment.Equals("CENTER"))
			{
				pos = new Vector2(drawSize.x / 2f + pos.x, drawSize.y / 2f + pos.y);
			}
			else if (hWriterAlignment.Equals("CENTER") && vWriterAlignment.Equals("BOTTOM"))
			{
				pos = new Vector2(drawSize.x / 2f + pos.x, pos.y + drawSize.y);
			}
			else if (hWriterAlignment.Equals("RIGHT") && vWriterAlignment.Equals("TOP"))
			{
				pos = new Vector2(pos.x + drawSize.x, pos.y);
			}
			else if (hWriterAlignment.Equals("RIGHT") && vWriterAlignment.Equals("CENTER"))
			{
				pos = new Vector2(pos.x + drawSize.x, drawSize.y / 2f + pos.y);
			}
			else if (hWriterAlignment.Equals("RIGHT") && vWriterAlignment.Equals("BOTTOM"))
			{
				pos = new Vector2(pos.x + drawSize.x, pos.y + drawSize.y);
			}
			// JSON y grows downward while local y under a top-left anchor grows upward, so y is
			// negated after all shifts are applied.
			pos = new Vector2(pos.x, -pos.y);


			GameObject go = new GameObject(name);
			// SetParent keeps the world position by default, so localPosition and localScale are
			// assigned afterwards to place the object relative to its parent.
			go.transform.SetParent(parent);
			go.transform.localPosition = pos;
			go.transform.localScale = Vector3.one;
			// UpdateText is later handed this component as a Text, so WidgetText has to be a Text.
			WidgetText text = go.AddComponent<WidgetText>();
			AddEventTrigger(go, jsonData);
			// The three content keys are applied in turn, so when several are present presetValue
			// replaces text, which replaces originalValue.
			if (jsonData.ContainsKey("originalValue"))
			{
				text.SetText(jsonData["originalValue"].ToString());
			}
			
			if (jsonData.ContainsKey("text"))
			{
				text.SetText(jsonData["text"].ToString());
			}
			if (jsonData.ContainsKey("presetValue"))
			{
				text.SetText(jsonData["presetValue"].ToString());
			}
			if (jsonData.ContainsKey("des"))
			{
				text.ExternalDes = jsonData["des"].ToString();
			}
			// Pivot, rotation, size, font and styling all come from UpdateText; CreateText itself
			// only places the object, fills its content and sets des.
			UpdateText(text, jsonData);
			return text;
		}

		/// <summary>
		/// Update text control from Json.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="jsonData"></param>
		public static void UpdateText(Text text, JsonData jsonData)
		{
			// Outline stays off unless fontOutline parses as a boolean true; bool.TryParse ignores
			// letter case and leaves false for anything else.
			bool outline = false;
			if (jsonData.ContainsKey("fontOutline"))
			{
				bool.TryParse(jsonData["fontOutline"].ToString(), out outline);
			}

			if (outline)
			{
				Color outlineColor = new Color(0, 0, 0, 128);
				if (jsonData.ContainsKey("fontOutlineColour"))
				{
					JsonData drawSizeJson = jsonData["fontOutlineColour"];
					// A four-element colour is read as RGBA; any other count uses the first three
					// entries as RGB with Color's alpha of 1, so the array needs at least three
					// numbers.
					if (drawSizeJson.Count == 4)
					{
						outlineColor = new Color(float.Parse(drawSizeJson[0].ToString()), float.Parse(drawSizeJson[1].ToString()), 
							float.Parse(drawSizeJson[2].ToString()), float.Parse(drawSizeJson[3].ToString()));
					}
					else
					{
						outlineColor = new Color(float.Parse(drawSizeJson[0].ToString()), float.Parse(drawSizeJson[1].ToString()), float.Parse(drawSizeJson[2].ToString()));
					}
				}
				// A new Outline component is added on every call that has outline switched on,
				// offset one unit right and one down; useGraphicAlpha multiplies the effect's
				// alpha by the text's own alpha.
				Outline shadow = text.gameObject.AddComponent<Outline>();
				shadow.effectColor = outlineColor;
				shadow.effectDistance = new Vector2(1, -1);
				shadow.useGraphicAlpha = true;
			}

			bool fontShadow = false;
			if (jsonData.ContainsKey("fontShadow"))
			{
				bool.TryParse(jsonData["fontShadow"].ToString(), out fontShadow);
			}

			if (fontShadow)
			{
				Color shadowColor = new Color(0, 0, 0, 128);
				if (jsonData.ContainsKey("fontShadowColour"))
				{
					JsonData drawSizeJson = jsonData["fontShadowColour"];
					if (drawSizeJson.Count == 4)
					{
						shadowColor = new Color(float.Parse(drawSizeJson[0].ToString()), float.Parse(drawSizeJson[1].ToString()),
							float.Parse(drawSizeJson[2].ToString()), float.Parse(drawSizeJson[3].ToString()));
					}
					else
					{
						shadowColor = new Color(float.Parse(drawSizeJson[0].ToString()), float.Parse(drawSizeJson[1].ToString()), float.Parse(drawSizeJson[2].ToString()));
					}
				}

				// The shadow offset defaults to (1,-1); fontShadowOffset is used as written,
				// without the y negation applied to positions.
				Vector2 distance = new Vector2(1, -1);
				if (jsonData.ContainsKey("fontShadowOffset"))
				{
					JsonData drawSizeJson = jsonData["fontShadowOffset"];
					distance = new Vector2(float.Parse(drawSizeJson[0].ToString()), float.Parse(drawSizeJson[1].ToString()));
				}

				// Shadow and Outline can coexist on one text, and each call with fontShadow set
				// adds another Shadow component.
				Shadow shadow = text.gameObject.AddComponent<Shadow>();
				shadow.effectColor = shadowColor;
				shadow.effectDistance = distance;
				shadow.useGraphicAlpha = true;
			}

			// The same size feeds GetPivot, so alignment offsets are turned into pivot fractions
			// against the size the rect actually gets.
			Vector2 drawSize = new Vector2(100, 25);
			if (jsonData.ContainsKey("drawSize"))
			{
				JsonData drawSizeJson = jsonData["drawSize"];
				drawSize = new Vector2(float.Parse(drawSizeJson[0].ToString()), float.Parse(drawSizeJson[1].ToString()));
			}

			RectTransform rect = text.rectTransform;
			rect.pivot = GetPivot(jsonData, drawSize);
			float rotation = 0f;
			if (jsonData.ContainsKey("rotation"))
			{
				float.TryParse(jsonData["rotation"].ToString(), out rotation);
			}
			// rect.rotation is the world rotation, so the z angle in degrees is absolute rather
			// than added to the parent's rotation.
			rect.rotation = Quaternion.Euler(0, 0, rotation);
			// Putting both anchors on the parent's top-left makes localPosition a
			// top-left-relative offset and makes sizeDelta the real width and height.
			rect.anchorMin = new Vector2(0, 1);
			rect.anchorMax = new Vector2(0, 1);
			rect.sizeDelta = drawSize;

			// Each styled text uses the shared Arial font whatever font it had before.
			text.font = DefaultFont;
			Color fontColor = Color.white;
			if (jsonData.ContainsKey("fontColor"))
			{
				JsonData fontColorJson = jsonData["fontColor"];
				if (fontColorJson.Count == 4)
				{
					fontColor = new Color(float.Parse(fontColorJson[0].ToString()), float.Parse(fontColorJson[1].ToString()), float.Parse(fontColorJson[2].ToString()), float.Parse(fontColorJson[3].ToString()));
				}
				else
				{
					fontColor = new Color(float.Parse(fontColorJson[0].ToString()), float.Parse(fontColorJson[1].ToString()), float.Parse(fontColorJson[2].ToString()));
				}
			}
			text.color = fontColor;

			// Default 16; a fontSize that does not parse becomes 0 through TryParse rather than
			// keeping 16.
			int fontSize = 16;
			if (jsonData.ContainsKey("fontSize"))
			{
				int.TryParse(jsonData["fontSize"].ToString(), out fontSize);
			}
			text.fontSize = fontSize;
			string fontStyle = "Regular";
			if (jsonData.ContainsKey("fontStyle"))
			{
				fontStyle = jsonData["fontStyle"].ToString();
			}
			// Style names compare case-insensitively; a name other than the four listed leaves the
			// Text's current fontStyle.
			if (fontStyle.ToLower() == "regular")
			{
				text.fontStyle = FontStyle.Normal;
			}
			else if (fontStyle.ToLower() == "bold")
			{
				text.fontStyle = FontStyle.Bold;
			}
			else if (fontStyle.ToLower() == "italic")
			{
				text.fontStyle = FontStyle.Italic;
			}
			else if (fontStyle.ToLower() == "bolditalic")
			{
				text.fontStyle = FontStyle.BoldAndItalic;
			}


			// These two keys are upper-cased before comparison, unlike the writer and pivot
			// alignment keys, so lower-case values work here. A pair not listed below, such as
			// MIDDLE, leaves text.alignment unchanged.
			string vAlign = "TOP";
			if (jsonData.ContainsKey("verticalTextAlignment"))
			{
				vAlign = jsonData["verticalTextAlignment"].ToString().ToUpper();
			}
			string hAlign = "LEFT";
			if (jsonData.ContainsKey("horizontalTextAlignment"))
			{
				hAlign = jsonData["horizontalTextAlignment"].ToString().ToUpper();
			}

			bool hOverflow = false;
			if (jsonData.ContainsKey("horizontalOverflow"))
			{
				bool.TryParse(jsonData["horizontalOverflow"].ToString(), out hOverflow);
			}
			// Defaults wrap lines to the rect width and let extra lines run past the bottom of the
			// rect.
			bool vOverflow = true;
			if (jsonData.ContainsKey("verticalOverflow"))
			{
				bool.TryParse(jsonData["verticalOverflow"].ToString(), out vOverflow);
			}

			// Maps each of the nine horizontal/vertical pairs to the matching TextAnchor.
			if (hAlign.Equals("LEFT") && vAlign.Equals("TOP"))
			{
				text.alignment = TextAnchor.UpperLeft;
			}
			else if (hAlign.Equals("LEFT") && vAlign.Equals("CENTER"))
			{
				text.alignment = TextAnchor.MiddleLeft;
			}
			else if (hAlign.Equals("LEFT") && vAlign.Equals("BOTTOM"))
			{
				text.alignment = TextAnchor.LowerLeft;
			}
			else if (hAlign.Equals("CENTER") && vAlign.Equals("TOP"))
			{
				text.alignment = TextAnchor.UpperCenter;
			}
			else if (hAlign.Equals("CENTER") && vAlign.Equals("CENTER"))
			{
				text.alignment = TextAnchor.MiddleCenter;
			}
			else if (hAlign.Equals("CENTER") && vAlign.Equals("BOTTOM"))
			{
				text.alignment = TextAnchor.LowerCenter;
			}
			else if (hAlign.Equals("RIGHT") && vAlign.Equals("TOP"))
			{
				text.alignment = TextAnchor.UpperRight;
			}
			else if (hAlign.Equals("RIGHT") && vAlign.Equals("CENTER"))
			{
				text.alignment = TextAnchor.MiddleRight;
			}
			else if (hAlign.Equals("RIGHT") && vAlign.Equals("BOTTOM"))
			{
				text.alignment = TextAnchor.LowerRight;
			}

			// true lets lines extend beyond the rect width, false wraps them.
			if (hOverflow)
			{
				text.horizontalOverflow = HorizontalWrapMode.Overflow;
			}
			else
			{
				text.horizontalOverflow = HorizontalWrapMode.Wrap;
			}

			// true lets text extend below the rect, false cuts off lines that do not fit.
			if (vOverflow)
			{
				text.verticalOverflow = VerticalWrapMode.Overflow;
			}
			else
			{
				text.verticalOverflow = VerticalWrapMode.Truncate;
			}
		}

		/// <summary>
		/// Create Image controls from Json
		/// </summary>
		/// <param name="name"></param>
		/// <param name="jsonData"></param>
		/// <param name="parent"></param>
		/// <returns></returns>
		public static WidgetImage CreateImage(string name, Sprite sprite, JsonData jsonData, Transform parent)
		{
			Vector2 pos = Vector2.zero;
			if (jsonData.ContainsKey("drawPos"))
			{
				JsonData drawPosJson = jsonData["drawPos"];
				pos = new Vector2(float.Parse(drawPosJson[0].ToString()), float.Parse(drawPosJson[1].ToString()));
			}
			// y is negated for the same y-down to y-up reason as in CreateText; image positions
			// get no writer-alignment shift, placement within the rect comes only from the pivot.
			pos = new Vector2(pos.x, -pos.y);
			// Images default to 32x32 when no drawSize is given.
			Vector2 drawSize = new Vector2(32, 32);
			if (jsonData.ContainsKey("drawSize"))
			{
				JsonData drawSizeJson = jsonData["drawSize"];
				drawSize = new Vector2(float.Parse(drawSizeJson[0].ToString()), float.Parse(drawSizeJson[1].ToString()));
			}

			Color color = Color.white;
			if (jsonData.ContainsKey("color"))
			{
				JsonData colorJson = jsonData["color"];
				if (colorJson.Count == 4)
				{
					color = new Color(float.Parse(colorJson[0].ToString()), float.Parse(colorJson[1].ToString()), float.Parse(colorJson[2].ToString()), float.Parse(colorJson[3].ToString()));
				}
				else
				{
					// A three-element colour gets an explicit alpha of 1.
					color = new Color(float.Parse(colorJson[0].ToString()), float.Parse(colorJson[1].ToString()), float.Parse(colorJson[2].ToString()), 1);
				}
			}

			GameObject go = new GameObject(name);
			go.transform.SetParent(parent);
			go.transform.localPosition = pos;
			go.transform.localScale = Vector3.one;
			WidgetImage image = go.AddComponent<WidgetImage>();
			// A null sprite leaves overrideSprite as the new component has it.
			if (sprite != null)
			{
				image.overrideSprite = sprite;
			}
			RectTransform rect = image.GetComponent<RectTransform>();
			AddEventTrigger(go, jsonData);
			// Size and top-left anchors are set before the pivot, the same layout every Create
			// method in this class uses.
			rect.sizeDelta = drawSize;
			rect.anchorMin = new Vector2(0, 1);
			rect.anchorMax = new Vector2(0, 1);
			rect.pivot = GetPivot(jsonData, drawSize);
			float rotation = 0f;
			if (jsonData.ContainsKey("rotation"))
			{
				float.TryParse(jsonData["rotation"].ToString(), out rotation);
			}
			rect.rotation = Quaternion.Euler(0, 0, rotation);
			// The colour is handed to ExternalColor instead of Image.color, whereas CreateProgress
			// writes Image.color directly.
			image.ExternalColor = color;
			if (jsonData.ContainsKey("des"))
			{
				image.ExternalDes = jsonData["des"].ToString();
			}
			return image;
		}

		/// <summary>
		/// Create progress controls from Json
		/// </summary>
		/// <param name="name"></param>
		/// <param name="sprite"></param>
		/// <param name="jsonData"></param>
		/// <param name="parent"></param>
		/// <returns></returns>
		public static WidgetProgress CreateProgress(string name, Sprite sprite, JsonData jsonData, Transform parent)
		{
			Vector2 pos = Vector2.zero;
			if (jsonData.ContainsKey("drawPos"))
			{
				JsonData drawPosJson = jsonData["drawPos"];
				pos = new Vector2(float.Parse(drawPosJson[0].ToString()), float.Parse(drawPosJson[1].ToString()));
			}
			pos = new Vector2(pos.x, -pos.y);
			Vector2 drawSize = new Vector2(32, 32);
			if (jsonData.ContainsKey("drawSize"))
			{
				JsonData drawSizeJson = jsonData["drawSize"];
				drawSize = new Vector2(float.Parse(drawSizeJson[0].ToString()), float.Parse(drawSizeJson[1].ToString()));
			}

			Color color = Color.white;
			if (jsonData.ContainsKey("color"))
			{
				JsonData colorJson = jsonData["color"];
				if (colorJson.Count == 4)
				{
					color = new Color(float.Parse(colorJson[0].ToString()), float.Parse(colorJson[1].ToString()), float.Parse(colorJson[2].ToString()), float.Parse(colorJson[3].ToString()));
				}
				else
				{
					color = new Color(float.Parse(colorJson[0].ToString()), float.Parse(colorJson[1].ToString()), float.Parse(colorJson[2].ToString()), 1);
				}
			}

			GameObject go = new GameObject(name);
			go.transform.SetParent(parent);
			go.transform.localPosition = pos;
			go.transform.localScale = Vector3.one;
			WidgetProgress image = go.AddComponent<WidgetProgress>();
			// Unlike CreateImage, the colour is applied straight to the Image's color.
			image.color = color;
			// All fill settings are applied only when a sprite is given; without one the Image
			// keeps its default type and fill settings.
			if (sprite != null)
			{
				string fillDir = string.Empty;
				if (jsonData.ContainsKey("fillDir"))
				{
					fillDir = jsonData["fillDir"].ToString().ToLower();
				}
				bool fillDirClockwise = true;
				if (jsonData.ContainsKey("fillDirClockwise"))
				{
					bool.TryParse(jsonData["fillDirClockwise"].ToString(), out fillDirClockwise);
				}

				// type is read without a ContainsKey check, so JSON that comes with a sprite needs
				// a type key; a type other than the three handled below leaves the fill method as
				// Filled sets it.
				string type = jsonData["type"].ToString();

				image.overrideSprite = sprite;
				// The Filled type makes fillMethod, fillOrigin and fillAmount decide how much of
				// the sprite is drawn.
				image.type = Image.Type.Filled;
				#region type
				if (type == "progressBar")
				{
					// Bars fill horizontally: left gives fillOrigin 0 (left edge), right gives 1
					// (right edge). up switches to vertical fill from origin 0 (bottom), down from
					// 1 (top). An empty or other fillDir keeps horizontal fill with the Image's
					// existing origin.
					image.fillMethod = Image.FillMethod.Horizontal;
					if (fillDir == "left" || fillDir == "right")
					{
						if (fillDir == "left")
						{
							image.fillOrigin = 0;
						}
						else
						{
							image.fillOrigin = 1;
						}
					}
					else if (fillDir == "up" || fillDir == "down")
					{
						image.fillMethod = Image.FillMethod.Vertical;

						if (fillDir == "up")
						{
							image.fillOrigin = 0;
						}
						else
						{
							image.fillOrigin = 1;
						}
					}
				}
				else if (type == "progressPie" || type == "progressRing")
				{
					// Pies and rings fill radially starting from origin 2, the top for Radial360,
					// turning clockwise unless fillDirClockwise parses as false.
					image.fillMethod = Image.FillMethod.Radial360;
					image.fillOrigin = 2;
					image.fillClockwise = fillDirClockwise;

					// openAngle defaults to a full circle of 360 and is passed to the widget as an
					// integer.
					int openAngle = 360;
					if (jsonData.ContainsKey("openAngle"))
					{
						int.TryParse(jsonData["openAngle"].ToString(), out openAngle);
					}
					image.ExternalOpenAngle = openAngle;
				}
				#endregion
			}

			RectTransform rect = image.GetComponent<RectTransform>();
			AddEventTrigger(go, jsonData);
			rect.sizeDelta = drawSize;
			rect.anchorMin = new Vector2(0, 1);
			rect.anchorMax = new Vector2(0, 1);
			rect.pivot = GetPivot(jsonData, drawSize);
			float rotation = 0f;
			if (jsonData.ContainsKey("rotation"))
			{
				float.TryParse(jsonData["rotation"].ToString(), out rotation);
			}
			rect.rotation = Quaternion.Euler(0, 0, rotation);

			// originalValue must be an integer; a value such as 0.5 fails TryParse and sets 0.
			if (jsonData.ContainsKey("originalValue"))
			{
				int originalValue = 0;
				int.TryParse(jsonData["originalValue"].ToString(), out originalValue);
				image.SetValue(originalValue);
			}
			if (jsonData.ContainsKey("des"))
			{
				image.ExternalDes = jsonData["des"].ToString();
			}
			return image;
		}

		/// <summary>
		/// Create button controls from Json
		/// </summary>
		/// <param name="name"></param>
		/// <param name="jsonData"></param>
		/// <param name="parent"></param>
		/// <returns></returns>
		public static WidgetButton CreateButton(string name, JsonData jsonData, Transform parent)
		{
			// The three shorter overloads forward to the five-argument one, passing null for
			// whichever of sprites and hostObj they lack.
			return CreateButton(name, null, jsonData, parent, null);
		}

		public static WidgetButton CreateButton(string name, System.Collections.Generic.List<Sprite> sprites, JsonData jsonData, Transform parent)
		{
			return CreateButton(name, sprites, jsonData, parent, null);
		}

		public static WidgetButton CreateButton(string name, JsonData jsonData, Transform parent, Placement hostObj)
		{
			return CreateButton(name, null, jsonData, parent, hostObj);
		}

		public static WidgetButton CreateButton(string name, System.Collections.Generic.List<Sprite> sprites, JsonData jsonData, Transform parent, Placement hostObj)
		{
			// Fixed default title used when the JSON gives none.
			string text = "更多";
			if (jsonData.ContainsKey("title"))
			{
				text = jsonData["title"].ToString();
			}
			Vector2 pos = Vector2.zero;
			if (jsonData.ContainsKey("drawPos"))
			{
				JsonData drawPosJson = jsonData["drawPos"];
				pos = new Vector2(float.Parse(drawPosJson[0].ToString()), float.Parse(drawPosJson[1].ToString()));
			}
			pos = new Vector2(pos.x, -pos.y);
			Vector2 drawSize = new Vector2(35, 35);
			if (jsonData.ContainsKey("drawSize"))
			{
				JsonData drawSizeJson = jsonData["drawSize"];
				drawSize = new Vector2(float.Parse(drawSizeJson[0].ToString()), float.Parse(drawSizeJson[1].ToString()));
			}

			// fontSize and fontColor only style the child label built for image buttons further
			// down.
			int fontSize = 14;
			if (jsonData.ContainsKey("fontSize"))
			{
				int.TryParse(jsonData["fontSize"].ToString(), out fontSize);
			}
			Color fontColor = Color.white;
			if (jsonData.ContainsKey("fontColor"))
			{
				JsonData fontColorJson = jsonData["fontColor"];
				if (fontColorJson.Count == 4)
				{
					fontColor = new Color(float.Parse(fontColorJson[0].ToString()), float.Parse(fontColorJson[1].ToString()), float.Parse(fontColorJson[2].ToString()), float.Parse(fontColorJson[3].ToString()));
				}
				else
				{
					fontColor = new Color(float.Parse(fontColorJson[0].ToString()), float.Parse(fontColorJson[1].ToString()), float.Parse(fontColorJson[2].ToString()));
				}
			}

			// Any buttonType other than exactly "text" builds an Image-backed button.
			string buttonType = "image";
			if (jsonData.ContainsKey("buttonType"))
			{
				buttonType = jsonData["buttonType"].ToString();
			}

			GameObject go = new GameObject(name);
			go.transform.SetParent(parent);
			go.transform.localPosition = pos;
			go.transform.localScale = Vector3.one;
			Image image = null;
			Text buttonText = null;
			if (buttonType != "text")
			{
				// Use image button
				image = go.AddComponent<Image>();
			}
			else
			{
				// Use text button
				buttonText = go.AddComponent<Text>();
				// A text button shows its title on a Text on the button object itself and gets no
				// child label.
				buttonText.font = DefaultFont;
			}

			WidgetButton button = go.AddComponent<WidgetButton>();
			// The Image or Text added above brings a RectTransform with it, so it can be fetched
			// here.
			RectTransform rect = button.GetComponent<RectTransform>();

			AddEventTrigger(go, jsonData);

			rect.pivot = GetPivot(jsonData, drawSize);
			float rotation = 0f;
			if (jsonData.ContainsKey("rotation"))
			{
				float.TryParse(jsonData["rotation"].ToString(), out rotation);
			}
			rect.rotation = Quaternion.Euler(0, 0, rotation);
			rect.anchorMin = new Vector2(0, 1);
			rect.anchorMax = new Vector2(0, 1);
			rect.sizeDelta = drawSize;
			// Navigation mode None keeps keyboard and gamepad navigation from moving the selection
			// onto this button.
			Navigation navi = new Navigation();
			navi.mode = Navigation.Mode.None;
			button.navigation = navi;

			if (buttonType != "text")
			{
				button.ExternalImage = image;
			}

			// Set image or text
			if (sprites == null)
			{
				// Set color tint when no sprites are given
				button.transition = Selectable.Transition.ColorTint;
				// A new ColorBlock starts with every colour at zero and no fade time.
				// colorMultiplier is set to 1 so tints are not scaled down to zero, and any state
				// colour missing from the JSON stays transparent black, disabledColor included
				// since it is never set.
				ColorBlock block = new ColorBlock();
				block.colorMultiplier = 1f;
				if (jsonData.ContainsKey("normalColor"))
				{
					JsonData normalColorJson = jsonData["normalColor"];
					if (normalColorJson.Count == 4)
					{
						block.normalColor = new Color(float.Parse(normalColorJson[0].ToString()), float.Parse(normalColorJson[1].ToString()), float.Parse(normalColorJson[2].ToString()), float.Parse(normalColorJson[3].ToString()));
					}
					else
					{
						block.normalColor = new Color(float.Parse(normalColorJson[0].ToString()), float.Parse(normalColorJson[1].ToString()), float.Parse(normalColorJson[2].ToString()), 1);
					}
				}
				if (jsonData.ContainsKey("highlightedColor"))
				{
					JsonData highlightedColorJson = jsonData["highlightedColor"];
					if (highlightedColorJson.Count == 4)
					{
						block.highlightedColor = new Color(float.Parse(highlightedColorJson[0].ToString()), float.Parse(highlightedColorJson[1].ToString()), float.Parse(highlightedColorJson[2].ToString()), float.Parse(highlightedColorJson[3].ToString()));
					}
					else
					{
						block.highlightedColor = new Color(float.Parse(highlightedColorJson[0].ToString()), float.Parse(highlightedColorJson[1].ToString()), float.Parse(highlightedColorJson[2].ToString()), 1);
					}
				}
				if (jsonData.ContainsKey("pressedColor"))
				{
					JsonData pressedColorJson = jsonData["pressedColor"];
					if (pressedColorJson.Count == 4)
					{
						block.pressedColor = new Color(float.Parse(pressedColorJson[0].ToString()), float.Parse(pressedColorJson[1].ToString()), float.Parse(pressedColorJson[2].ToString()), float.Parse(pressedColorJson[3].ToString()));
					}
					else
					{
						block.pressedColor = new Color(float.Parse(pressedColorJson[0].ToString()), float.Parse(pressedColorJson[1].ToString()), float.Parse(pressedColorJson[2].ToString()), 1);
					}
				}
				button.colors = block;
			}
			else
			{
				// Set sprite swap for image button
				button.transition = Selectable.Transition.SpriteSwap;
				// Sprite swap needs an Image, so this path expects a non-text buttonType and at
				// least one sprite; sprites[0] is the normal sprite.
				image.sprite = sprites[0];
				SpriteState stateSprite = new SpriteState();
				// Index 1 sets highlighted and sets pressed to the normal sprite for now; index 2
				// replaces pressed and index 3 sets disabled; entries past 3 are ignored. Example:
				// two sprites give normal 0, highlighted 1, pressed 0.
				for (int i = 1; i < sprites.Count; i++)
				{
					if (i == 1)
					{
						stateSprite.highlightedSprite = sprites[i];
						stateSprite.pressedSprite = sprites[0];
					}
					else if (i == 2)
					{
						stateSprite.pressedSprite = sprites[i];
					}
					else if (i == 3)
					{
						stateSprite.disabledSprite = sprites[i];
					}
				}
				button.spriteState = stateSprite;
			}

			// The factory captures the JSON, the button's name and the button itself; the inner
			// action also closes over hostObj and jsonData from this method.
			System.Func<JsonData, string, WidgetButton, UnityEngine.Events.UnityAction> OnClick = (jd, ikey, wb) =>
			{
				return () =>
				{
					// The RunBuffer entry is a one-element list created on the first click that
					// finds it missing; every click then overwrites slot 0 with this button's host
					// or null.
					if (!ObjectManager.Instance.RunBuffer.ContainsKey("lastClickedButtonPlacemarkHost"))
					{
						ObjectManager.Instance.RunBuffer["lastClickedButtonPlacemarkHost"] = new System.Collections.Generic.List<BaseObject>() { null };
					}

					if (hostObj != null)
					{
						// Stores the host's UserID under the button's own name as key.
						ObjectManager.Instance.RunBuffer[ikey] = hostObj.UserID;
						((System.Collections.Generic.List<BaseObject>)ObjectManager.Instance.RunBuffer["lastClickedButtonPlacemarkHost"])[0] = hostObj;
					}
					else
					{
						((System.Collections.Generic.List<BaseObject>)ObjectManager.Instance.RunBuffer["lastClickedButtonPlacemarkHost"])[0] = null;
					}


					// cmdsImmediate defaults to true, is read again on every click and is passed
					// to RunJson with the commands.
					bool cmdsImmediate = true;
					if (jd.ContainsKey("cmdsImmediate"))
					{
						bool.TryParse(jd["cmdsImmediate"].ToString(), out cmdsImmediate);
					}
					// Commands assigned to ExternalCmds take precedence over the cmds array in the
					// JSON; with neither, the click only updates RunBuffer.
					if (wb.ExternalCmds != null)
					{
						CommandManager.Instance.RunJson(wb.ExternalCmds, cmdsImmediate);
					}
					else if (jsonData.ContainsKey("cmds"))
					{
						CommandManager.Instance.RunJson(jsonData["cmds"], cmdsImmediate);
					}
				};
			};
			// One listener per button, built from this button's JSON and name.
			button.onClick.AddListener(OnClick(jsonData, name, button));

			// Set Text for image button
			if (buttonType != "text")
			{
				// Image buttons get a centred child Text stretched over the whole button (anchors
				// 0 to 1, zero offsets), so the title sits in the middle of the image.
				GameObject textGo = new GameObject("text");
				textGo.transform.SetParent(go.transform);
				textGo.transform.localPosition = Vector3.zero;
				textGo.transform.localScale = Vector3.one;
				Text buttonTextText = textGo.AddComponent<Text>();
				buttonTextText.font = DefaultFont;
				buttonTextText.fontSize = fontSize;
				buttonTextText.alignment = TextAnchor.MiddleCenter;
				buttonTextText.color = fontColor;
				RectTransform textRect = buttonTextText.GetComponent<RectTransform>();
				textRect.anchorMin = new Vector2(0, 0);
				textRect.anchorMax = new Vector2(1, 1);
				textRect.offsetMax = Vector2.zero;
				textRect.offsetMin = Vector2.zero;
			}

			// The title is applied through the widget after any child label exists.
			button.SetText(text);
			if (jsonData.ContainsKey("des"))
			{
				button.ExternalDes = jsonData["des"].ToString();
			}
			return button;
		}

		/// <summary>
		/// Create prop list controls from Json
		/// </summary>
		/// <param name="name"></param>
		/// <param name="jsonData"></param>
		/// <param name="parent"></param>
		/// <returns></returns>
		public static WidgetPropList CreatePropList(string name, JsonData jsonData, Transform parent)
		{
			Vector2 pos = Vector2.zero;
			if (jsonData.ContainsKey("drawPos"))
			{
				JsonData drawPosJson = jsonData["drawPos"];
				pos = new Vector2(float.Parse(drawPosJson[0].ToString()), float.Parse(drawPosJson[1].ToString()));
			}
			pos = new Vector2(pos.x, -pos.y);
			Vector2 totalDrawSize = new Vector2(200, 50);
			if (jsonData.ContainsKey("drawSize"))
			{
				JsonData drawSizeJson = jsonData["drawSize"];
				totalDrawSize = new Vector2(float.Parse(drawSizeJson[0].ToString()), float.Parse(drawSizeJson[1].ToString()));
			}

			int fontSize = 14;
			if (jsonData.ContainsKey("fontSize"))
			{
				int.TryParse(jsonData["fontSize"].ToString(), out fontSize);
			}

			// The four column settings use -1 for unset; any other value, 0 included, replaces the
			// computed column position or width.
			int keyRowPos = -1;
			if (jsonData.ContainsKey("keyRowPos"))
			{
				int.TryParse(jsonData["keyRowPos"].ToString(), out keyRowPos);
			}
			int keyRowLength = -1;
			if (jsonData.ContainsKey("keyRowLength"))
			{
				int.TryParse(jsonData["keyRowLength"].ToString(), out keyRowLength);
			}
			int valueRowPos = -1;
			if (jsonData.ContainsKey("valueRowPos"))
			{
				int.TryParse(jsonData["valueRowPos"].ToString(), out valueRowPos);
			}
			int valueRowLength = -1;
			if (jsonData.ContainsKey("valueRowLength"))
			{
				int.TryParse(jsonData["valueRowLength"].ToString(), out valueRowLength);
			}

			// The list object's name gets a PropList_ prefix; its cells and lines are named from
			// the plain name.
			GameObject go = new GameObject("PropList_" + name);
			go.transform.SetParent(parent);
			go.transform.localPosition = pos;
			go.transform.localScale = Vector3.one;
			// No Graphic is added to this object, so the RectTransform is added explicitly before
			// the list component and layout use it.
			RectTransform rect = go.AddComponent<RectTransform>();
			AddEventTrigger(go, jsonData);
			WidgetPropList propList = go.AddComponent<WidgetPropList>();

			rect.pivot = GetPivot(jsonData, totalDrawSize);
			float rotation = 0f;
			if (jsonData.ContainsKey("rotation"))
			{
				float.TryParse(jsonData["rotation"].ToString(), out rotation);
			}
			rect.rotation = Quaternion.Euler(0, 0, rotation);
			rect.anchorMin = new Vector2(0, 1);
			rect.anchorMax = new Vector2(0, 1);
			rect.sizeDelta = totalDrawSize;

			// Each row has two cells, each half the total width and twice the font size high;
			// rowCount rounds how many rows fit. Example: drawSize (200,50) and fontSize 14 give
			// 100x28 cells and round(50/28) = round(1.79) = 2 rows.
			Vector2 singleRowSize = new Vector2(totalDrawSize.x / 2, fontSize * 2);
			int rowCount = Mathf.RoundToInt(totalDrawSize.y / singleRowSize.y);

			float rowY = 0f;
			Vector3 textPos = Vector3.zero;
			for (int i = 0; i < rowCount; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					// Each cell is a full CreateText from the same JSON, so every cell starts with
					// the same content, styling and pointer triggers before its position and size
					// are overwritten below.
					WidgetText text = CreateText(name + "-" + i + "-" + j, jsonData, propList.transform);
					// The column x uses singleRowSize.x from before this cell's override, and
					// overrides carry over. With keyRowLength 80 and valueRowLength 120, key cells
					// sit at x 0 with width 80 and value cells at x 80 with width 120; without
					// overrides they sit at 0 and 100, each 100 wide.
					textPos.x = j * singleRowSize.x;
					textPos.y = -rowY;
					if (j == 0)
					{
						if (keyRowPos != -1)
						{
							textPos.x = keyRowPos;
						}
						if (keyRowLength != -1)
						{
							singleRowSize.x = keyRowLength;
						}
					}
					else
					{
						if (valueRowPos != -1)
						{
							textPos.x = valueRowPos;
						}
						if (valueRowLength != -1)
						{
							singleRowSize.x = valueRowLength;
						}
					}
					// This replaces the position CreateText derived from drawPos; y is negative
					// rowY because rows run downward.
					text.transform.localPosition = textPos;
					text.GetComponent<RectTransform>().sizeDelta = singleRowSize;

					propList.AddText(text);
				}
				
				// Divider lines are built only when a WidgetManager instance and its line sprite
				// both exist; Unity's object test also treats destroyed objects as missing.
				if (WidgetManager.Instance && WidgetManager.Instance.DefaultSpriteLine)
				{
					GameObject lineGo = new GameObject("PropListLine-" + i);
					lineGo.transform.SetParent(propList.transform);
					// Placed at the bottom edge of the current row, spanning the full list width
					// at one unit high.
					lineGo.transform.localPosition = new Vector3(0f, -(rowY + singleRowSize.y));
					lineGo.transform.localScale = Vector3.one;
					WidgetImage image = lineGo.AddComponent<WidgetImage>();
					image.sprite = WidgetManager.Instance.DefaultSpriteLine;
					RectTransform imageRect = image.GetComponent<RectTransform>();
					imageRect.sizeDelta = new Vector2(totalDrawSize.x, 1);
					imageRect.anchorMin = new Vector2(0, 1);
					imageRect.anchorMax = new Vector2(0, 1);
					imageRect.pivot = GetPivot(jsonData, totalDrawSize);
					float imageRotation = 0f;
					if (jsonData.ContainsKey("rotation"))
					{
						float.TryParse(jsonData["rotation"].ToString(), out imageRotation);
					}
					imageRect.rotation = Quaternion.Euler(0, 0, imageRotation);
					// Lines start hidden and are handed to the list through AddImage.
					image.enabled = false;
					propList.AddImage(image);
				}

				// Rows advance by the fixed cell height, which the column overrides never change.
				rowY += singleRowSize.y;
			}

			if (jsonData.ContainsKey("des"))
			{
				propList.ExternalDes = jsonData["des"].ToString();
			}
			return propList;
		}

		/// <summary>
		/// Create toggle controls from Json
		/// </summary>
		/// <param name="name"></param>
		/// <param name="sprites"></param>
		/// <param name="jsonData"></param>
		/// <param name="parent"></param>
		/// <returns></returns>
		public static WidgetToggle CreateToggle(string name, System.Collections.Generic.List<Sprite> sprites, JsonData jsonData, Transform parent)
		{
			// Forwards with no host object, so toggle changes record a null host.
			return CreateToggle(name, sprites, jsonData, parent, null);
		}

		public static WidgetToggle CreateToggle(string name, System.Collections.Generic.List<Sprite> sprites, JsonData jsonData, Transform parent, Placement hostObj)
		{
			Vector2 pos = Vector2.zero;
			if (jsonData.ContainsKey("drawPos"))
			{
				JsonData drawPosJson = jsonData["drawPos"];
				pos = new Vector2(float.Parse(drawPosJson[0].ToString()), float.Parse(drawPosJson[1].ToString()));
			}
			pos = new Vector2(pos.x, -pos.y);
			// Toggles default to 200x50, the same default size as the property list.
			Vector2 drawSize = new Vector2(200, 50);
			if (jsonData.ContainsKey("drawSize"))
			{
				JsonData drawSizeJson = jsonData["drawSize"];
				drawSize = new Vector2(float.Parse(drawSizeJson[0].ToString()), float.Parse(drawSizeJson[1].ToString()));
			}

			int fontSize = 14;
			if (jsonData.ContainsKey("fontSize"))
			{
				int.TryParse(jsonData["fontSize"].ToString(), out fontSize);
			}

			GameObject go = new GameObject(name);
			go.transform.SetParent(parent);
			go.transform.localPosition = pos;
			go.transform.localScale = Vector3.one;

			WidgetToggle button = go.AddComponent<WidgetToggle>();
			RectTransform rect = button.GetComponent<RectTransform>();

			AddEventTrigger(go, jsonData);
			
			rect.pivot = GetPivot(jsonData, drawSize);
			float rotation = 0f;
			if (jsonData.ContainsKey("rotation"))
			{
				float.TryParse(jsonData["rotation"].ToString(), out rotation);
			}
			rect.rotation = Quaternion.Euler(0, 0, rotation);
			rect.anchorMin = new Vector2(0, 1);
			rect.anchorMax = new Vector2(0, 1);
			rect.sizeDelta = drawSize;
			Navigation navi = new Navigation();
			navi.mode = Navigation.Mode.None;
			button.navigation = navi;

			// Set image or text
			Sprite bgSprite = WidgetManager.Instance.DefaultSpriteLine;
			// Background and checkmark both fall back to the manager's line sprite when no sprite
			// list, or too short a list, is given.
			Sprite checkmarkSprite = WidgetManager.Instance.DefaultSpriteLine;
			if (sprites != null)
			{
				// Set sprite swap for image button
				button.transition = Selectable.Transition.SpriteSwap;
				SpriteState stateSprite = new SpriteState();
				// Index 0 is the background, index 1 the highlighted and pressed sprite, index 2
				// the checkmark; extras are ignored. The swap states act on targetGraphic, which
				// is the background set below.
				for (int i = 0; i < sprites.Count; i++)
				{
					if (i == 0)
					{
						bgSprite = sprites[i];
					}
					else if (i == 1)
					{
						stateSprite.highlightedSprite = sprites[i];
						stateSprite.pressedSprite = sprites[i];
					}
					else if (i == 2)
					{
						checkmarkSprite = sprites[i];
					}
				}
				button.spriteState = stateSprite;
			}

			// Background
			GameObject bgGo = new GameObject("Background");
			// The background is a child stretched over the toggle; the zero offsets set after
			// sizeDelta leave it exactly filling the parent.
			bgGo.transform.SetParent(go.transform);
			bgGo.transform.localPosition = Vector3.zero;
			bgGo.transform.localScale = Vector3.one;
			WidgetImage bgImage = bgGo.AddComponent<WidgetImage>();
			bgImage.sprite = bgSprite;
			// targetGraphic is the graphic that shows the hover and press transitions.
			button.targetGraphic = bgImage;
			RectTransform bgRect = bgImage.GetComponent<RectTransform>();
			bgRect.sizeDelta = drawSize;
			bgRect.anchorMin = new Vector2(0, 0);
			bgRect.anchorMax = new Vector2(1, 1);
			bgRect.offsetMax = Vector2.zero;
			bgRect.offsetMin = Vector2.zero;
			bgRect.pivot = GetPivot(jsonData, drawSize);
			bgRect.rotation = Quaternion.Euler(0, 0, rotation);

			// Checkmark
			GameObject checkmarkGo = new GameObject("Checkmark");
			// The checkmark is a child of the background, stretched over it; as the Toggle's
			// graphic it is faded in when on and out when off.
			checkmarkGo.transform.SetParent(bgGo.transform);
			checkmarkGo.transform.localPosition = Vector3.zero;
			checkmarkGo.transform.localScale = Vector3.one;
			WidgetImage checkmarkImage = checkmarkGo.AddComponent<WidgetImage>();
			checkmarkImage.sprite = checkmarkSprite;
			RectTransform checkmarkRect = checkmarkImage.GetComponent<RectTransform>();
			checkmarkRect.sizeDelta = drawSize;
			checkmarkRect.anchorMin = new Vector2(0, 0);
			checkmarkRect.anchorMax = new Vector2(1, 1);
			checkmarkRect.offsetMax = Vector2.zero;
			checkmarkRect.offsetMin = Vector2.zero;
			checkmarkRect.pivot = GetPivot(jsonData, drawSize);
			checkmarkRect.rotation = Quaternion.Euler(0, 0, rotation);
			button.graphic = checkmarkImage;

			// Label
			GameObject labelGo = new GameObject("Label");
			labelGo.transform.SetParent(go.transform);
			labelGo.transform.localPosition = Vector3.zero;
			labelGo.transform.localScale = Vector3.one;
			Text label = labelGo.AddComponent<Text>();
			label.font = DefaultFont;
			// UpdateText styles the label and sets its pivot, rotation and size; the lines below
			// then adjust anchors, colour, alignment and position for the toggle.
			UpdateText(label, jsonData);
			RectTransform labelRect = label.GetComponent<RectTransform>();
			labelRect.anchorMin = new Vector2(0, 1);
			labelRect.anchorMax = new Vector2(0, 1);
			labelRect.sizeDelta = drawSize;

			if (!jsonData.ContainsKey("fontColor"))
			{
				label.color = Color.white;
			}
			// The label is centred unless the JSON gives horizontalTextAlignment or
			// horizontalOverflow.
			if (!jsonData.ContainsKey("horizontalTextAlignment") && !jsonData.ContainsKey("horizontalOverflow"))
			{
				label.alignment = TextAnchor.MiddleCenter;
			}
			if (jsonData.ContainsKey("titleOffset"))
			{
				Vector2 titleOffset = new Vector2(0, 0);
				JsonData drawPosJson = jsonData["titleOffset"];
				// titleOffset is an x, y-down pair; y is negated and applied as anchoredPosition
				// relative to the top-left anchor.
				titleOffset = new Vector2(float.Parse(drawPosJson[0].ToString()), - float.Parse(drawPosJson[1].ToString()));
				labelRect.anchoredPosition = titleOffset;
			}
			else
			{
				labelRect.offsetMax = Vector2.zero;
				labelRect.offsetMin = Vector2.zero;
			}

			string textStr = string.Empty;
			if (jsonData.ContainsKey("title"))
			{
				textStr = jsonData["title"].ToString();
			}
			label.text = textStr;

			// Built like the button listener, but receives the new value and chooses between check
			// and uncheck commands.
			System.Func<JsonData, string, WidgetToggle, UnityEngine.Events.UnityAction<bool>> OnValueChanged = (jd, ikey, wt) =>
			{
				return (a) =>
				{
					if (!ObjectManager.Instance.RunBuffer.ContainsKey("lastClickedButtonPlacemarkHost"))
					{
						ObjectManager.Instance.RunBuffer["lastClickedButtonPlacemarkHost"] = new System.Collections.Generic.List<BaseObject>() { null };
					}

					if (hostObj != null)
					{
						ObjectManager.Instance.RunBuffer[ikey] = hostObj.UserID;
						((System.Collections.Generic.List<BaseObject>)ObjectManager.Instance.RunBuffer["lastClickedButtonPlacemarkHost"])[0] = hostObj;
					}
					else
					{
						((System.Collections.Generic.List<BaseObject>)ObjectManager.Instance.RunBuffer["lastClickedButtonPlacemarkHost"])[0] = null;
					}

					// Prevent call cmds this time.
					if (wt.ExeCommands)
					{
						// ExeCommands set to false suppresses commands for the next change only;
						// the line after this block sets it back to true.
						bool cmdsImmediate = true;
						if (jd.ContainsKey("cmdsImmediate"))
						{
							bool.TryParse(jd["cmdsImmediate"].ToString(), out cmdsImmediate);
						}
						// isOn already holds the new state here, so turning on runs checkCmds and
						// turning off runs unCheckCmds; the External values override the JSON
						// arrays.
						if (wt.isOn)
						{
							if (wt.ExternalCheckCmds != null)
							{
								CommandManager.Instance.RunJson(wt.ExternalCheckCmds, cmdsImmediate);
							}
							else if (jsonData.ContainsKey("checkCmds"))
							{
								CommandManager.Instance.RunJson(jsonData["checkCmds"], cmdsImmediate);
							}
						}
						else if (wt.ExternalUnCheckCmds != null)
						{
							CommandManager.Instance.RunJson(wt.ExternalUnCheckCmds, cmdsImmediate);
						}
						else if (jsonData.ContainsKey("unCheckCmds"))
						{
							CommandManager.Instance.RunJson(jsonData["unCheckCmds"], cmdsImmediate);
						}
					}
					// Assign true, so that next time can call cmds.
					wt.ExeCommands = true;
				};
			};
			button.onValueChanged.AddListener(OnValueChanged(jsonData, name, button));

			// checked takes precedence; checkedNotRunCommand is read only when checked is absent.
			// The value-changed listener is attached before either setter runs.
			if (jsonData.ContainsKey("checked"))
			{
				bool check = false;
				bool.TryParse(jsonData["checked"].ToString(), out check);
				button.ExternalChecked = check;
			}
			else if (jsonData.ContainsKey("checkedNotRunCommand"))
			{
				bool check = false;
				bool.TryParse(jsonData["checkedNotRunCommand"].ToString(), out check);
				button.ExternalCheckedNotRunCommand = check;
			}

			if (jsonData.ContainsKey("des"))
			{
				JsonData desJson = jsonData["des"];
				// A toggle's des must be an array; only its first two entries are copied, and a
				// non-array des is ignored.
				if (desJson.IsArray)
				{
					string[] des = new string[2] { desJson[0].ToString(), desJson[1].ToString() };
					button.ExternalDes = des;
				}
			}
			return button;
		}

		/// <summary>
		/// Adds pointer enter and exit command hooks to any control whose JSON names them.
		/// </summary>
		private static void AddEventTrigger(GameObject go, JsonData json)
		{
			// A trigger is added only when either key is present, but both enter and exit entries
			// are then registered; an entry whose key is absent does nothing when it fires.
			if (json.ContainsKey("pointerEnterCmds") || json.ContainsKey("pointerExitCmds"))
			{
				UnityEngine.EventSystems.EventTrigger eventTrigger = go.AddComponent<UnityEngine.EventSystems.EventTrigger>(); // 这个触发器是用于挂给你需要触发事件的物体上
				System.Func<int, JsonData, UnityEngine.Events.UnityAction<UnityEngine.EventSystems.BaseEventData>> callback
					= (type, jd) => {
						return (a) =>
						{
							bool cmdsImmediate = true;
							if (jd.ContainsKey("cmdsImmediate"))
							{
								bool.TryParse(jd["cmdsImmediate"].ToString(), out cmdsImmediate);
							}
							if (type == 0)
							{
								if (jd.ContainsKey("pointerEnterCmds"))
								{
									CommandManager.Instance.RunJson(jd["pointerEnterCmds"], cmdsImmediate);
								}
							}
							else if (type == 1)
							{
								if (jd.ContainsKey("pointerExitCmds"))
								{
									CommandManager.Instance.RunJson(jd["pointerExitCmds"], cmdsImmediate);
								}
							}
						};
					};
				// Each entry needs its own TriggerEvent before a listener can be added to it.
				UnityEngine.EventSystems.EventTrigger.Entry entry = new UnityEngine.EventSystems.EventTrigger.Entry();
				entry.eventID = UnityEngine.EventSystems.EventTriggerType.PointerEnter;
				entry.callback = new UnityEngine.EventSystems.EventTrigger.TriggerEvent();
				entry.callback.AddListener(callback(0, json));
				eventTrigger.triggers.Add(entry);

				entry = new UnityEngine.EventSystems.EventTrigger.Entry();
				entry.eventID = UnityEngine.EventSystems.EventTriggerType.PointerExit;
				entry.callback = new UnityEngine.EventSystems.EventTrigger.TriggerEvent();
				entry.callback.AddListener(callback(1, json));
				eventTrigger.triggers.Add(entry);
			}
		}
	}
}

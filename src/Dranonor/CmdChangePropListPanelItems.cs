/*
 * Marks prop list buttons as clicked or unclicked by matching each listed item string against
 * every button's external text, and can also run the commands mapped to a button it marks as
 * clicked. FromJson has to run first to fill items, state and exeCommands, and Execute then reads
 * the shared PropListPanel singleton and a placemark template. Buttons that use a color tint get a
 * new normal color, sprite-swap buttons get a new image sprite, and buttons with any other
 * transition are left unchanged.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

namespace Dranonor {

    /// <summary>
    /// Cmd change prop list panel items.
    /// </summary>
    internal class CmdChangePropListPanelItems : BaseCommand {

        /// <summary>
        /// JSON array of button texts to match, with each element compared by its string form.
        /// </summary>
        protected JsonData items;
        /// <summary>
        /// True marks matching buttons as clicked and false marks them as unclicked.
        /// </summary>
        protected bool state;
        /// <summary>
        /// When true, marking a button as clicked also runs that button's mapped commands.
        /// Unclicking never runs them.
        /// </summary>
        protected bool exeCommands;

        /// <summary>
        /// Execute this command.
        /// </summary>
        public override void Execute() {
            // The template's showMapping holds a command list for each button position, and it is
            // looked up once per execution.
            JsonData defaultMap = PlacemarkManager.Instance.PlacemarkTemplate["默认模版4"];
            // Colors and sprites fall back to fixed values when no PropListPanel exists, and
            // no buttons are updated in that case.
            Color ClickedColor = PropListPanel.Instance ? PropListPanel.Instance.clickedColor : new Color(0.337f, 0.666f, 0.372f, 1);
            Color UnClickedColor = PropListPanel.Instance ? PropListPanel.Instance.unclickedColor : new Color(0.415f, 0.839f, 0.462f, 1);
            Sprite null_sprite = PropListPanel.Instance ? PropListPanel.Instance.spriteDefault : Resources.Load<Sprite>("uGUI/PropListPanel/不按下");
            Sprite clicked_sprite = PropListPanel.Instance ? PropListPanel.Instance.spriteClick : Resources.Load<Sprite>("uGUI/PropListPanel/按下");
            List<WidgetButton> myList = PropListPanel.Instance ? PropListPanel.Instance.GetButtons() : new List<WidgetButton>();
            // Every button whose text matches is updated, so buttons that share a text are all
            // changed, and an item listed twice updates the same button again and may run its
            // commands again.
            for (int i = 0; i < items.Count; i++) {
                string str = items[i].ToString();
                for (int j = 0; j < myList.Count; j++) {
                    if (myList[j].ExternalText == str) {
                        if (myList[j].transition == Selectable.Transition.ColorTint) {
                            ColorBlock colors = myList[j].colors;
                            if (state) {
                                colors.normalColor = ClickedColor;
                                if (exeCommands) {
                                    // The mapping key comes from the 1-based button index, so the
                                    // third button (j = 2) uses the key that ends in 3.
                                    CommandManager.Instance.RunJson(defaultMap["showMapping"]["按钮" + (j + 1).ToString()]["cmds"]);
                                }
                            } else {
                                colors.normalColor = UnClickedColor;
                            }
                            myList[j].colors = colors;
                        } else if (myList[j].transition == Selectable.Transition.SpriteSwap) {
                            if (state) {
                                myList[j].ExternalImage.sprite = clicked_sprite;
                                if (exeCommands) {
                                    CommandManager.Instance.RunJson(defaultMap["showMapping"]["按钮" + (j + 1).ToString()]["cmds"]);
                                }
                            } else {
                                myList[j].ExternalImage.sprite = null_sprite;
                            }
                        }
                    }
                }
            }
        }

        public override void UnExecute() { }

        public override void FromJson(JsonData jsonData) {
            if (jsonData.ContainsKey("items")) {
                items = jsonData["items"];
            }
            if (jsonData.ContainsKey("state")) {
                string strState = jsonData["state"].ToString();
                // A real JSON boolean is parsed directly. A string may be clicked or unClicked,
                // and anything else is parsed as a boolean, which leaves state false when parsing
                // fails.
                if (jsonData["state"].IsBoolean) {
                    bool.TryParse(strState, out state);
                } else if (strState == "clicked") {
                    state = true;
                } else if (strState == "unClicked") {
                    state = false;
                } else {
                    bool.TryParse(strState, out state);
                }
            }
            if (jsonData.ContainsKey("exeCommands")) {
                // Unlike state, this uses bool.Parse, so any value other than true or false
                // throws.
                exeCommands = bool.Parse(jsonData["exeCommands"].ToString());
            }
        }
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dranonor
{
    /// <summary>
    /// The viewer's property list of the prefab "PropListPanel": a title, rows of key and value
    /// (TitledRowsPanel) and a column of buttons that the commands fill (CmdShowPropListPanel,
    /// CmdSetPropListPanelKeyValue, CmdChangePropListPanelItems). The buttons are the
    /// WidgetButtons under "Buttons"; those the prefab lacks are made.
    /// </summary>
    public class PropListPanel : TitledRowsPanel
    {
        public static PropListPanel Instance { get; private set; }

        /// <summary>
        /// Tint of a pressed and of a released button, for buttons with a colour transition.
        /// </summary>
        public Color clickedColor = new Color(0.337f, 0.666f, 0.372f, 1);
        public Color unclickedColor = new Color(0.415f, 0.839f, 0.462f, 1);

        /// <summary>
        /// Sprites of a released and of a pressed button, for buttons with a sprite swap.
        /// </summary>
        public Sprite spriteDefault;
        public Sprite spriteClick;

        /// <summary>
        /// How many buttons are made when the prefab has none.
        /// </summary>
        public int defaultButtonCount = 8;

        List<WidgetButton> buttons = new List<WidgetButton>();

        void Awake()
        {
            Instance = this;

            if (spriteDefault == null)
                spriteDefault = Resources.Load<Sprite>("uGUI/PropListPanel/不按下");
            if (spriteClick == null)
                spriteClick = Resources.Load<Sprite>("uGUI/PropListPanel/按下");

            MakeRows();

            Transform btns = GUIPanel.FindOrMake(transform, "Buttons");
            buttons.AddRange(btns.GetComponentsInChildren<WidgetButton>(true));
            if (buttons.Count == 0)
            {
                for (int i = 0; i < defaultButtonCount; i++)
                {
                    Transform b = GUIPanel.FindOrMake(btns, "Button" + (i + 1));
                    Image img = b.gameObject.AddComponent<Image>();
                    img.sprite = spriteDefault;
                    Transform label = GUIPanel.FindOrMake(b, "Text");
                    label.gameObject.AddComponent<Text>();
                    WidgetButton wb = b.gameObject.AddComponent<WidgetButton>();
                    wb.ExternalImage = img;
                    wb.transition = Selectable.Transition.SpriteSwap;
                    buttons.Add(wb);
                }
            }

            DefaultValues();
        }

        /// <summary>
        /// Puts the panel at the given screen position (x and y).
        /// </summary>
        public void SetPresetPos(Vector3 pos)
        {
            RectTransform rt = transform as RectTransform;
            if (rt != null)
                rt.anchoredPosition = new Vector2(pos.x, pos.y);
            else
                transform.position = pos;
        }

        public List<WidgetButton> GetButtons()
        {
            return buttons;
        }

        /// <summary>
        /// Shows the first count buttons and hides the others.
        /// </summary>
        public void SetButtonCount(int count)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].gameObject.SetActive(i < count);
            }
        }
    }
}

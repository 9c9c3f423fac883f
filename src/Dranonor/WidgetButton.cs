/*
 * A uGUI Button whose text, description, colours, command data and state images can be set from
 * outside through External properties. Text access goes through FindText, which caches the Text on
 * the first child or on the button itself. ExternalImages starts a coroutine that turns a list of
 * image strings into sprites, downloading and caching textures as needed. It then assigns the
 * normal sprite and the highlighted, pressed and disabled sprites.
 */
using UnityEngine;
using LitJson;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Dranonor
{
    public class WidgetButton : Button
    {
        Text textObj;
        string des = string.Empty;
        /// <summary>
        /// Only stored and returned by this class.
        /// </summary>
        JsonData cmds;

        public string ExternalDes
        {
            get { return des; }
            set { des = value; }
        }


        public Image ExternalImage
        {
            get { return image; }
            set { image = value; }
        }

        /// <summary>
        /// ExternalTitle and ExternalText read and write the same label.
        /// </summary>
        public string ExternalTitle
        {
            get
            {
                FindText();
                return textObj.text;
            }
            set
            {
                FindText();
                textObj.text = value;
            }

        }

        public string ExternalText
        {
            get
            {
                FindText();
                return textObj.text;
            }
            set
            {
                FindText();
                textObj.text = value;
            }

        }

        public ColorBlock ExternalColor
        {
            set { colors = value; }
            get { return colors; }
        }

        public JsonData ExternalCmds
        {
            get { return cmds; }
            set { cmds = value; }
        }

        /// <summary>
        /// Looks up the label once and caches it; the first child is used whenever any child
        /// exists.
        /// </summary>
        void FindText()
        {
            if (null == textObj)
            {
                if (0 != transform.childCount)
                {
                    textObj = transform.GetChild(0).GetComponent<Text>();
                }
                else
                {
                    textObj = transform.GetComponent<Text>();
                }
            }
        }

        public void SetText(string val)
        {
            FindText();
            textObj.text = val;
        }

        public void SetColor(ColorBlock c)
        {
            colors = c;
        }

        public List<string> ExternalImages
        {
            set
            {
                if (null != value)
                {
                    // Null lists are ignored, and each assignment starts a separate coroutine.
                    StartCoroutine(IECreateImage(value));
                }
            }
        }

        /// <summary>
        /// Images load one after another; each download yields before the next one starts.
        /// </summary>
        IEnumerator IECreateImage(List<string> images)
        {
            List<Sprite> sprites = new List<Sprite>();

            int btnIdx = 0;
            while (btnIdx < images.Count)
            {
                Sprite PublicImageSprite = null;
                string imageString = images[btnIdx];
                // Handles the "url@path" form, with the prefix compared case-insensitively and
                // only the first two '@' parts read. Any other prefix leaves the sprite null, so
                // that entry is skipped and later images move up one state.
                if (0 <= imageString.IndexOf("@"))
                {
                    string[] stringSplit = imageString.Split('@');

                    if ("url" == stringSplit[0].ToLower())
                    {
                        Texture2D tex = null;
                        string imgUrl = stringSplit[1];
                        if (0 > imgUrl.IndexOf("http://") && 0 > imgUrl.IndexOf("https://"))
                        {
                            imgUrl = BaseApp.Instance.hostUrl + "/" + imgUrl;
                        }
                        if (PlacemarkManager.Instance.TextureBufferEnable)
                        {
                            tex = PlacemarkManager.Instance.GetBufferTexture(imgUrl);
                        }

                        if (null == tex)
                        {
                            WWW www = new WWW(imgUrl);
                            yield return www;

                            tex = www.texture;

                            // Downloaded textures are stored in the buffer even when reading from
                            // the buffer is switched off.
                            PlacemarkManager.Instance.SetBufferTexture(imgUrl, tex);
                        }

                        PublicImageSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    }
                }
                else if (string.Empty != imageString)
                {
                    Texture2D tex = null;
                    if (PlacemarkManager.Instance.TextureBufferEnable)
                    {
                        tex = PlacemarkManager.Instance.GetBufferTexture(imageString);
                    }
                    if (null == tex)
                    {
                        WWW www = new WWW(imageString);
                        yield return www;

                        tex = www.texture;

                        PlacemarkManager.Instance.SetBufferTexture(imageString, tex);
                    }

                    PublicImageSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
                else
                {
                    // An empty string gives an empty placeholder sprite, which keeps later images
                    // in their intended states.
                    PublicImageSprite = new Sprite();
                }

                if (null != PublicImageSprite)
                {
                    sprites.Add(PublicImageSprite);
                }

                btnIdx++;
            }
            if (0 != sprites.Count)
            {
                // Order is index 0 normal, 1 highlighted, 2 pressed, 3 disabled, and extra images
                // are ignored. With only two images, pressed falls back to the normal sprite.
                // These states only show when the button's transition uses sprite swapping.
                ExternalImage.sprite = sprites[0];

                SpriteState newSpriteState = new SpriteState();
                for (int i = 1; i < sprites.Count; ++i)
                {
                    if (1 == i)
                    {
                        newSpriteState.highlightedSprite = sprites[i];
                        newSpriteState.pressedSprite = sprites[0];
                    }
                    else if (2 == i)
                    {
                        newSpriteState.pressedSprite = sprites[i];
                    }
                    else if (3 == i)
                    {
                        newSpriteState.disabledSprite = sprites[i];
                    }
                }
                spriteState = newSpriteState;
            }
        }
    }
}

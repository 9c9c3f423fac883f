/*
 * A uGUI Image whose picture and colour come from a single string. Setting ExternalImage or image
 * stores the string and starts a coroutine. The coroutine builds a sprite from a download, the
 * texture buffer, a Resources asset or an empty placeholder, or reads a colour. It then applies
 * the result as overrideSprite together with a colour.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Dranonor
{
    public class WidgetImage : Image
    {
        string url = string.Empty;
        string des = string.Empty;
        public string ExternalDes
        {
            get { return des; }
            set { des = value; }
        }

        public Color ExternalColor
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// Starts the coroutine for any value, whereas the image property below skips null.
        /// </summary>
        public string ExternalImage
        {
            get { return url; }
            set
            {
                url = value;
                StartCoroutine(IECreateImage(url));
            }
        }

        public string image
        {
            get { return url; }
            set
            {
                url = value;
                if (null != url)
                {
                    StartCoroutine(IECreateImage(url));
                }
            }
        }
        IEnumerator IECreateImage(string imgUrl)
        {
            Sprite sprite;
            Color imageColor = Color.white;

            // The part before '@' selects the source and is compared case-insensitively.
            if (-1 != imgUrl.IndexOf("@"))
            {
                string[] stringSplit = imgUrl.Split('@');

                if ("url" == stringSplit[0].ToLower())
                {
                    Texture2D tex = null;
                    imgUrl = stringSplit[1];
                    if (-1 == imgUrl.IndexOf("http://") && -1 == imgUrl.IndexOf("https://"))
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

                        // Only downloads that finished without an error are cached.
                        if (string.IsNullOrEmpty(www.error))
                        {
                            PlacemarkManager.Instance.SetBufferTexture(imgUrl, tex);
                        }
                    }

                    sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),new Vector2(0.5f, 0.5f));
                }
                else if ("color" == stringSplit[0].ToLower())
                {
                    sprite = new Sprite();
                    // Expects "color@r,g,b[,a]" with float components; with three values, alpha is
                    // 1. Example: "color@1,0,0" gives opaque red on an empty sprite.
                    string[] colos = stringSplit[1].Split(',');
                    if (4 == colos.Length)
                    {
                        imageColor = new Color(float.Parse(colos[0].ToString()), float.Parse(colos[1].ToString()),
                            float.Parse(colos[2].ToString()), float.Parse(colos[3].ToString()));
                    }
                    else
                    {
                        imageColor = new Color(float.Parse(colos[0].ToString()),
                            float.Parse(colos[1].ToString()),
                            float.Parse(colos[2].ToString()),
                            1.0f);
                    }
                }
                else if ("res" == stringSplit[0].ToLower())
                {
                    // Loads a sprite from a Resources folder by path.
                    sprite = Resources.Load<Sprite>(stringSplit[1]);
                }
                else
                {
                    sprite = new Sprite();
                    // An unknown prefix gives Color(), which is transparent black.
                    imageColor = new Color();
                }
            }
            else if (string.Empty != imgUrl)
            {
                Texture2D tex = null;
                if (PlacemarkManager.Instance.TextureBufferEnable)
                {
                    tex = PlacemarkManager.Instance.GetBufferTexture(imgUrl);
                }
                if (null == tex)
                {
                    WWW www = new WWW(imgUrl);
                    yield return www;

                    tex = www.texture;

                    if (string.IsNullOrEmpty(www.error))
                    {
                        PlacemarkManager.Instance.SetBufferTexture(imgUrl, tex);
                    }
                }

                sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            else
            {
                sprite = new Sprite();
            }

            // overrideSprite is displayed in place of the assigned sprite without replacing it.
            // The colour is applied last, so every source except "color" resets it to white.
            overrideSprite =sprite;
            ExternalColor = imageColor;
        }

        
    }
}

/*
 * Captures the main camera's view as an image, uploads it, and stores the server's reply. The
 * first Update renders the camera into an offscreen texture at the configured width and height,
 * encodes it as JPG and starts a multipart upload to the host's file-save endpoint for the current
 * scene. Later Updates poll that request. The command finishes when the request errors or when the
 * reply is parsed and its "content" string goes to the buffer.
 */
using LitJson;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    public class CmdPrintScreenToBuffer : ObjectCommand
    {
        protected Texture2D printScreenTexture;
        /// <summary>
        /// Guards the capture and upload so they run only on the first Update.
        /// </summary>
        protected bool initTex = false;
        protected WWW w;
        /// <summary>
        /// Defaults to the screen size when the command is built; FromJson can override width and
        /// height.
        /// </summary>
        protected float width = Screen.width;
        protected float height = Screen.height;
        public CmdPrintScreenToBuffer()
        {
            oneShot = false;
            initTex = false;
        }

        public override void Execute()
        {
            
        }

        public override bool Update()
        {
            if (initTex == false)
            {
                var rt = new RenderTexture(Mathf.FloorToInt(width), Mathf.FloorToInt(height), 24);
                Camera.main.targetTexture = rt;
                printScreenTexture = new Texture2D(Mathf.FloorToInt(width),
                    Mathf.FloorToInt(height),TextureFormat.ARGB32 , false);
                // Render must run while the camera targets rt, and rt must be active before
                // ReadPixels, which copies from the active render texture.
                Camera.main.Render();
                RenderTexture.active = rt;
                printScreenTexture.ReadPixels(new Rect(0,0,Mathf.FloorToInt(width),Mathf.FloorToInt(height)), 0, 0);
                printScreenTexture.Apply();
                Camera.main.targetTexture = null;
                RenderTexture.active = null;
                Object.Destroy(rt);

                WWWForm form = new WWWForm();
                form.AddBinaryData("file", printScreenTexture.EncodeToJPG(), "screenShot.jpg", "image/jpg");
                w = new WWW(BaseApp.Instance.hostUrl + "/rest/web/file/save/" + UserInfo.sceneID, form);
                //回收
                Object.Destroy(printScreenTexture);

                initTex = true;
            }
            if (w != null)
            {
                // An error is checked before isDone and also ends the command by returning true,
                // so the buffer is not written.
                if (w.error != null)
                {
                    Debug.LogError(w.error);
                    return true;
                }
                else if (w.isDone)
                {
                    var responseObject = JsonMapper.ToObject(w.text);
                    var imageBase64String = responseObject["content"].ToString();

                    // The reply is stored only when a buffer key is set.
                    if (toBuffer.Key != string.Empty)
                    {
                        SaveToBuffer(toBuffer, imageBase64String);
                    }

                    return true;
                }
            }

            return false;
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("width"))
            {
                // If parsing fails, TryParse leaves width at 0.
                float.TryParse(jsonData["width"].ToString(), out width);
            }
            if (jsonData.ContainsKey("height"))
            {
                float.TryParse(jsonData["height"].ToString(), out height);
            }
        }
    }
}

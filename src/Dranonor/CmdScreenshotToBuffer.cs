/*
 * Command that renders the main camera into an offscreen texture, encodes the image as JPEG and
 * stores it as Base64 text in the buffer named by toBuffer. Update returns false on its first call
 * and true once the capture is done, so the capture spans frames. The size comes from width and
 * height, falls back to the screen size, and is overridden by the type presets. Optional cmds run
 * after the image is saved.
 */
using LitJson;
using System;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// 命令类：截图，以Base64保存到缓冲区
    /// </summary>
	public class CmdScreenshotToBuffer : ObjectCommand
    {
        // 截图格式（0--根据当前游戏分辨率自动截图，1--3072x1728，2--4096x2304）
        protected int screenshotType;
        // 截图宽度
        protected float width;
        // 截图高度
        protected float height;

        protected Texture2D screenshotTexture;
        protected bool initTex;
        // 初始化隐藏UI
        protected bool initUI;
        /// <summary>
        /// 等待帧数
        /// </summary>
        protected int frameCount;
        // 其他命令
        protected JsonData cmds;
        public CmdScreenshotToBuffer()
        {
			// oneShot is cleared here, and Update below first returns false and returns true after
			// the capture.
			oneShot = false;
            initTex = false;
            screenshotType = 0;
            width = 0;
            height = 0;
		}
        public override void Execute()
        {
        }

        public override void UnExecute()
        {
        }

		public override bool Update()
        {
            if (!initUI)
            {
                WebWork.Instance.HideUI();
                initUI = false;
            }
            // The first call only counts a frame and returns false, so rendering happens on the
            // next call, after HideUI.
            if (frameCount<1)
            {
                frameCount++;
                return false;
            }

            // A width or height of zero falls back to the current screen size.
            if (width == 0)
            {
                width = Screen.width;
                
            }
            if (height == 0)
            {
                height = Screen.height;
            }
            // The type presets replace any given size: type 1 gives 1920×1.6 by 1080×1.6, i.e.
            // 3072×1728, and type 2 gives 4096×2304.
            if (screenshotType == 1)
            {
                width = 1920 * 1.6f;
                height = 1080 * 1.6f;
            }
            if (screenshotType == 2)
            {
                width = 4096f;
                height = 2304f;
            }
            // Sizes are floored to whole pixels, and the third argument is the depth buffer bit
            // count.
            RenderTexture image = new RenderTexture(Mathf.FloorToInt(width), Mathf.FloorToInt(height), 24);
            Camera.main.targetTexture = image;
            Camera.main.targetTexture = image;

            screenshotTexture = new Texture2D(Mathf.FloorToInt(width), Mathf.FloorToInt(height), TextureFormat.ARGB32, false);

            Camera.main.Render();

            // ReadPixels reads from the active render texture, so that texture must be set before
            // the read.
            RenderTexture.active = image;
            screenshotTexture.ReadPixels(new Rect(0, 0, Mathf.FloorToInt(width), Mathf.FloorToInt(height)), 0, 0);
            screenshotTexture.Apply();
            WebWork.Instance.ShowUI();
            // The UI is shown again once the pixels are read, and the JPEG bytes are stored as one
            // Base64 string.
            string byteArray=Convert.ToBase64String(screenshotTexture.EncodeToJPG());
            SaveToBuffer(toBuffer, byteArray);
            if (cmds!=null)
            {
                // Follow-up commands run after SaveToBuffer, so they can read the screenshot from
                // the buffer.
                CommandManager.Instance.RunJson(cmds,true);
            }
            // The camera target and the active render texture are reset before both textures are
            // destroyed, so normal rendering resumes.
            Camera.main.targetTexture = null;
            RenderTexture.active = null; 
            GameObject.Destroy(image);
            GameObject.Destroy(screenshotTexture);
            initTex = true;
            return true;
        }
        /// <summary>
        /// 重载FromJson自定义命令数据的初始化
        /// </summary>
        /// <param name="jsonData"></param>
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("type"))
            {
                // A non-numeric type parses to 0, and values are clamped to 0..2, e.g. 5 becomes 2
                // and -1 becomes 0.
                int.TryParse(jsonData["type"].ToString(), out screenshotType);
                if (screenshotType > 2)
                {
                    screenshotType = 2;
                }
                else if (screenshotType < 0)
                {
                    screenshotType = 0;
                }
            }

            if (jsonData.ContainsKey("width"))
            {
                // A width or height that cannot be parsed becomes 0, which later means the screen
                // size.
                float.TryParse(jsonData["width"].ToString(),out width);
            }
            if (jsonData.ContainsKey("height"))
            {
                float.TryParse(jsonData["height"].ToString(), out height);
            }
            if (jsonData.ContainsKey("cmds"))
            {
                cmds= jsonData["cmds"];
            }
        }
    }
}

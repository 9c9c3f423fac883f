/*
 * Records the main camera's view to a GIF through GifMaker for a limited time and reports when
 * saving finishes. Start points GifMaker's upload address at the host's file-save path for the
 * current scene and subscribes to its completion. A coroutine records, waits, stops and encodes.
 * On completion the manager raises its own RecordOK event and shows a notice.
 */
using System.Collections;
using Dranonor;
using UnityEngine;


namespace QuameLor
{
    /// <summary>
    /// 截图成gif动画的管理器
    /// </summary>
    public class GIFManager : MonoBehaviour
    {
        public static GIFManager Instance { get; private set; }

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            // UserInfo.sceneID is read once here, so the upload URL keeps the scene that was
            // current at Start.
            GifMaker.Instance.UploadUrl = BaseApp.Instance.hostUrl + "/rest/web/file/save/" + UserInfo.sceneID;
            GifMaker.Instance.RecordOK += OnSaveComplete;
        }

        /// <summary>
        /// 开始录制，时间为6s
        /// </summary>
        public void RecordGIF()
        {
            RecordGIF(6);
        }

        /// <summary>
        /// 开始录制
        /// </summary>
        /// <param name="time">录制时间 [0--6] 最多为6s,因为只能分配200帧的内存</param>
        public void RecordGIF(float time)
        {
            // Times above 6 are clamped to 6; smaller values, including zero or negative ones,
            // pass through unchanged.
            if (time > 6)
            {
                time = 6;
            }
            StartCoroutine(iERecordGIF(time));
        }


        IEnumerator iERecordGIF(float time)
        {
            //开始录制
            //相机，两帧间隔的时间（10 fps），录制区域，导出的gif的图片的宽高，开始录制某帧的回调，结束录制某帧的回调
            GifMaker.GifRecordOptions recordOptions = new GifMaker.GifRecordOptions(Camera.main, 0.1f, new Rect(0, 0, Screen.width, Screen.height), 480, 300, OnStartFrameCapture, OnEndFrameCapture);
            GifMaker.StartRecord(recordOptions);

            yield return new WaitForSeconds(time);

            GifMaker.StopRecord();

            //保存gif
            GifMaker.GifEncodeOptions encodeOptions = new GifMaker.GifEncodeOptions(string.Empty, 0, 1f, 0.1f, OnSaveComplete);

            GifMaker.SaveGif(encodeOptions);

            yield break;
        }

        private void OnSaveComplete()
        {
            // The null check skips the call when nothing has subscribed to RecordOK.
            if (RecordOK != null)
            {
                RecordOK();
            }
            InfoPushPanel.Instance.ShowInfo("GIF动画录制完成,请到我的截图中查看", 2.0f);
        }

        void OnEndFrameCapture()
        {
        }

        void OnStartFrameCapture()
        {
        }

        public delegate void RecordOKDelegate();
        /// <summary>
        /// Raised from OnSaveComplete each time a save finishes.
        /// </summary>
        public event RecordOKDelegate RecordOK;

    }
}

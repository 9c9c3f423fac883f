/*
 * A preview button bound to either a ViewPoint or a ViewPointAnim, never both, since each setter
 * clears the other. Hovering shows the item's screenshot and name in ViewPointPreviewPanel's info
 * box. A click stops any running snapshot animation, then applies a viewpoint at once or plays an
 * animation once its keys are loaded, loading them first if needed. Playback also starts a GIF
 * recording when the panel's GIF toggle is on.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LitJson;

namespace Dranonor
{
    public class ViewPreviewBtn : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        ViewPoint vpPoint;
        ViewPointAnim vpAnim;

        #region IPointerEnterHandler
        public void OnPointerEnter(PointerEventData eventData)
        {
            // The animation is checked first when both fields could be set.
            if(vpAnim!= null)
            {
                ViewPointPreviewPanel.Instance.ShowInfo(transform.position, vpAnim.screenShot, vpAnim.name);
            }
            else if (vpPoint != null)
            {
                ViewPointPreviewPanel.Instance.ShowInfo(transform.position, vpPoint.screenShot, vpPoint.name);
            }
        }
        #endregion

        #region IPointerExitHandler
        public void OnPointerExit(PointerEventData eventData)
        {
            ViewPointPreviewPanel.Instance.HideInfo();
        }
        #endregion

        #region IPointerClickHandler
        public void OnPointerClick(PointerEventData eventData)
        {
            // Stops whatever SnapshotAnimTools is playing before the clicked item takes over.
            SnapshotAnimTools.Instance.Stop();

            if (vpAnim != null)
            {
                // loadState 0 means the keys are ready; -1 starts loading them and 1 waits for the
                // load under way, and in both cases OnPlayAnim plays the animation when its keys
                // arrive.
                if (vpAnim.loadState == 0)
                {
                    PlayAnim();
                }
                else if(vpAnim.loadState == -1)
                {
                    ViewPointAnimManager.Instance.OnAnimKeyComplete += OnPlayAnim;
                    ViewPointAnimManager.Instance.LoadAnimKey(vpAnim, true);
                }
                else if(vpAnim.loadState == 1)
                {
                    ViewPointAnimManager.Instance.OnAnimKeyComplete += OnPlayAnim;
                }
            }
            else if (vpPoint != null)
            {
                vpPoint.Apply();
                ViewPointAnimPlayMenu.Instance.ShowPlayMenu(false);
            }
        }
        #endregion

        public void SetViewPoint(ViewPoint vp)
        {
            vpPoint = vp;
            vpAnim = null;
        }

        public void SetViewPointAnim(ViewPointAnim va)
        {
            vpAnim = va;
            vpPoint = null;
        }

        void PlayAnim()
        {
            // With no keys, nothing plays and no GIF is recorded.
            if (vpAnim.keys.Count <= 0)
                return;

            // Keys are serialized, in order, into one JSON array for SnapshotAnimTools.Play.
            JsonData jsonData = new JsonData();
            for (int j = 0; j < vpAnim.keys.Count; j++)
            {
                JsonData jd = vpAnim.keys[j].ToJson();
                jsonData.Add(jd);
            }
            string animJson = jsonData.ToJson();
            SnapshotAnimTools.Instance.Play(animJson);

            ViewPointAnimPlayMenu.Instance.ShowPlayMenu(true);

            #region 录制 GIF
            // The recording lasts for the animation's time; RecordOK then clears the toggle, so
            // each GIF needs the toggle set again.
            if (ViewPointPreviewPanel.Instance.GIFToggle)
            {
                // 开始录制
                QuameLor.GIFManager.Instance.RecordGIF(vpAnim.GetAnimTime());

                // 监听事件
                QuameLor.GIFManager.Instance.RecordOK += RecordOK;
            }
            #endregion
        }

        void OnPlayAnim(ViewPointAnim vpa)
        {
            // The event fires for any animation whose keys finish loading, so only this button's
            // animation plays, and only then is the handler removed.
            if(vpa == vpAnim)
            {
                PlayAnim();
                // 移除监听
                ViewPointAnimManager.Instance.OnAnimKeyComplete -= OnPlayAnim;
            }
        }

        void RecordOK()
        {
            ViewPointPreviewPanel.Instance.GIFToggle = false;

            // 移除监听
            QuameLor.GIFManager.Instance.RecordOK -= RecordOK;
        }
    }
}

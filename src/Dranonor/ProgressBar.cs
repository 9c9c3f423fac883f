/*
 * Animates a slider and a percent label toward a target value, then fades the whole bar out on
 * request. SetProgressBar sets the target, initialising the slider and text on first use, and
 * restarts a half-second interpolation from the slider's current value. Update only ever moves the
 * slider forward. After the half-second delay that Hide starts, Update fades every CanvasRenderer,
 * deactivates the object and invokes FadeOutCallback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dranonor
{
    public class ProgressBar : MonoBehaviour
    {
        public Slider Progress;
        public Text Text;

        private float wantProg;
        private float curProg;

        /// <summary>
        /// lerpFac grows by deltaTime * speed, so each move to a new target takes 1 / 2 = 0.5
        /// seconds.
        /// </summary>
        private float speed = 2f;
        private float lerpFac;
        private string info;

        private float fadeValue = 1;
        private CanvasRenderer[] canvasRenderers;
        private bool fadeOut;

        public static ProgressBar Instance { get; private set; }

        public delegate void DelegateFadeOutCallback();

        public DelegateFadeOutCallback FadeOutCallback;

        private void Awake()
        {
            Instance = this;
        }

        private void Init()
        {
            // A blank prefab (one the project lacks) gets the slider and text the bar looks for.
            if (transform.childCount == 0)
            {
                GameObject panel = new GameObject("Panel");
                panel.transform.SetParent(transform, false);
                new GameObject("Slider").AddComponent<Slider>().transform.SetParent(panel.transform, false);
                new GameObject("Text").AddComponent<Text>().transform.SetParent(panel.transform, false);
            }
            Transform progBar = transform.GetChild(0).FindChild("Slider");
            Progress = progBar.GetComponent<Slider>();
            Transform tmp = transform.GetChild(0).Find("Text");
            Text = tmp.GetComponent<Text>();
            Progress.value = 0;

            // Cached here so the fade in Update can set the alpha on every renderer under the bar.
            canvasRenderers = GetComponentsInChildren<CanvasRenderer>();
        }

        public void SetProgressBar(float prog, string inf)
        {
            if (Progress == null)
            {
                Init();
            }
            wantProg = prog;
            // Interpolation restarts from wherever the slider is now, so a new target set
            // mid-animation continues from there.
            curProg = Progress.value;
            lerpFac = 0;
            info = inf;
        }

        public void Hide()
        {
            if (canvasRenderers == null)
            {
                canvasRenderers = GetComponentsInChildren<CanvasRenderer>();
            }
            StartCoroutine(DelayHide());
        }

        private System.Collections.IEnumerator DelayHide()
        {
            yield return new WaitForSeconds(0.5f);

            fadeOut = true;
        }

        private void Update()
        {
            if (lerpFac < 1)
            {
                lerpFac += Time.deltaTime * speed;
                float val = Mathf.Lerp(curProg, wantProg, lerpFac);
                // The slider never moves backwards: a target below the current value is ignored.
                if (val >= Progress.value)
                {
                    Progress.value = val;
                    float calVal = Mathf.Clamp(val, 0, 100);
                    // The label shows the value clamped to 0..100 without decimals, e.g. 42.6
                    // becomes "43% " followed by info.
                    Text.text = calVal.ToString("F0") + "% " + info;
                }
            }
            else if (wantProg >= Progress.value)
            {
                Progress.value = wantProg;
                float curVal = Mathf.Clamp(wantProg, 0, 100);
                Text.text = curVal.ToString("F0") + "% " + info;
            }

            // Fading waits for the current interpolation to finish. Alpha drops by 2.5 per second,
            // so from 1 it reaches 0 after 0.4 seconds.
            if (fadeOut && lerpFac >= 1)
            {
                fadeValue -= Time.deltaTime * 2.5f;
                for (int i = 0; i < canvasRenderers.Length; i++)
                {
                    CanvasRenderer cv = canvasRenderers[i];
                    cv.SetAlpha(fadeValue);
                }

                if (fadeValue <= 0)
                {
                    gameObject.SetActive(false);
                    fadeOut = false;
                    if (FadeOutCallback != null)
                    {
                        FadeOutCallback();
                    }
                }
            }
        }
    }
}

/*
 * Counts app starts in PlayerPrefs and counts a timer down each frame. Once the timer drops below
 * zero, it sets the user action to "view" and switches to the welcome screen. OnGUI shows the
 * start count and the remaining whole seconds.
 */
using UnityEngine;

namespace Dranonor
{
    public class AutoRestartApp : MonoBehaviour
    {

        public float timeInterval = 5 * 60.0f;//时间间隔

        private float curTime;
        public int count = 0;

        void Awake()
        {

        }

        void Start()
        {
            curTime = this.timeInterval;

            if (PlayerPrefs.HasKey("RestartCount"))
            {
                count = PlayerPrefs.GetInt("RestartCount");
            }
            count++;
            PlayerPrefs.SetInt("RestartCount", count); 

        }

        // Update is called once per frame
        void Update()
        {
            curTime -= Time.deltaTime;
            if (curTime < 0)
            {
                UserInfo.action = "view";
                BaseApp.Instance.ChangeToWelcome();
            }
        }

        void OnGUI()
        {
            GUI.Button( new Rect(200, 50, 200, 20), "启动次数："+ count  );
            GUI.Button(new Rect(200, 80, 200, 20), "倒计时："+ (int)curTime);
        }

        void OnApplicationQuit()
        {
            // Removing the key on quit resets the count, so it only tallies Start calls made
            // within one run of the app.
            PlayerPrefs.DeleteKey("RestartCount");
        }
    }
}

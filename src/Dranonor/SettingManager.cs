/*
 * Lazily created singleton holding the wall-room generation settings. OnlyGenerateNewWallRooms is
 * read from PlayerPrefs when the instance is built and written back only when Save is called, and
 * each assignment to it raises OnSwitchChange.
 */
using UnityEngine;

namespace Dranonor
{
    public class SettingManager
    {
        public delegate void AutoGenerateRoomSwitchChange(bool b);
        private static SettingManager _instance = null;
        public static SettingManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SettingManager();
                }
                return _instance;
            }
        }

        public event AutoGenerateRoomSwitchChange OnSwitchChange;

        /// <summary>
        /// Not stored in PlayerPrefs, so it starts as false in each new run.
        /// </summary>
        public bool GenerateSelectedWallRooms;

        private bool onlyGenerateNewWallRooms = true;
        private string autoGenerateInPlayerPrefsKey = "Setting.OnlyGenerateNewWallRooms";
        public bool OnlyGenerateNewWallRooms
        {
            get
            {
                return onlyGenerateNewWallRooms;
            }
            // The event is raised on every assignment, even when the value does not change.
            set
            {
                onlyGenerateNewWallRooms = value;
                if (OnSwitchChange != null)
                    OnSwitchChange(value);
            }
        }

        

        /// <summary>
        /// Runs on the first Instance access, before any handler can subscribe, so the
        /// OnSwitchChange raised here has no listeners; a missing key keeps the default of true.
        /// </summary>
        public SettingManager()
        {
            if (PlayerPrefs.HasKey(autoGenerateInPlayerPrefsKey))
            {
                OnlyGenerateNewWallRooms = PlayerPrefs.GetInt(autoGenerateInPlayerPrefsKey) == 1 ? true : false;
            }
        }

        /// <summary>
        /// Stores 1 for true and 0 for false; the constructor reads any other stored value as
        /// false.
        /// </summary>
        public void Save()
        {
            PlayerPrefs.SetInt(autoGenerateInPlayerPrefsKey, OnlyGenerateNewWallRooms ? 1 : 0);
        }

    }
}

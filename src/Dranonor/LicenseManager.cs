using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Counts the video probes and data receivers in the scene and holds them to what the licence
    /// server allows. The viewer creates it disabled and enables it once the server has answered.
    /// An answer is only taken as a grant when it can be verified against the request key, and the
    /// cipher for that is not part of this build, so every answer counts as a refusal: nothing is
    /// allowed, and the scene's probes and receivers are switched off by CheckScene.
    /// </summary>
    public class LicenseManager : MonoBehaviour
    {
        public static LicenseManager Instance { get; private set; }

        /// <summary>
        /// Raised by loaders and placements as they are created with data reception on, lowered
        /// when such a placement is cleared. CheckScene recounts both from the scene.
        /// </summary>
        public int VideoProbeCount = 0;
        public int ReceiveDataCount = 0;

        private int allowedVideoProbes = 0;
        private int allowedReceiveData = 0;
        private bool answered = false;

        /// <summary>
        /// Seconds between checks while enabled and over the allowance.
        /// </summary>
        private const float CheckInterval = 5f;
        private float nextCheckTime = 0f;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Encodes the request key sent to the licence server. This build has no licence cipher;
        /// the key is sent as a one-way digest, which identifies the request but cannot be turned
        /// back into the key.
        /// </summary>
        public string SimpleEncString(string key)
        {
            if (key == null)
            {
                key = string.Empty;
            }
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Reads the licence server's answer. A grant can't be verified in this build, so every answer,
        /// and no answer, leaves no allowance.
        /// </summary>
        public void FromJson(string licenseString, string key)
        {
            answered = true;
            allowedVideoProbes = 0;
            allowedReceiveData = 0;
            Debug.LogWarning(string.IsNullOrEmpty(licenseString)
                ? "License: no answer from the licence server"
                : "License: the licence answer cannot be verified in this build and is treated as a refusal");
        }

        /// <summary>
        /// Recounts the probes (class 25) and data receivers (probes and placements with data
        /// reception on) and switches off whatever exceeds the allowance: probes beyond it stop
        /// updating, and receivers beyond it stop receiving data.
        /// </summary>
        public void CheckScene()
        {
            if (ObjectManager.Instance == null)
            {
                return;
            }

            List<VideoProbe> probes = new List<VideoProbe>();
            List<Placement> receivers = new List<Placement>();
            List<BaseObject> objs = ObjectManager.Instance.objectList;
            for (int i = 0; i < objs.Count; i++)
            {
                BaseObject obj = objs[i];
                if (obj == null)
                {
                    continue;
                }
                if (obj.ClsID == 25)
                {
                    VideoProbe probe = obj as VideoProbe;
                    if (probe != null)
                    {
                        probes.Add(probe);
                        if (probe.ReceiveDataEnabled)
                        {
                            receivers.Add(probe);
                        }
                    }
                }
                else if (obj.ClsID == 3)
                {
                    Placement placement = obj as Placement;
                    if (placement != null && placement.ReceiveDataEnabled)
                    {
                        receivers.Add(placement);
                    }
                }
            }

            int activeProbes = 0;
            for (int i = 0; i < probes.Count; i++)
            {
                if (activeProbes < allowedVideoProbes)
                {
                    activeProbes++;
                }
                else if (probes[i].enabled)
                {
                    probes[i].enabled = false;
                }
            }

            int activeReceivers = 0;
            for (int i = 0; i < receivers.Count; i++)
            {
                if (activeReceivers < allowedReceiveData)
                {
                    activeReceivers++;
                }
                else
                {
                    receivers[i].ReceiveDataEnabled = false;
                }
            }

            if (probes.Count > allowedVideoProbes || receivers.Count > allowedReceiveData)
            {
                Debug.LogWarning("License: " + probes.Count + " video probes and " + receivers.Count
                    + " data receivers in the scene; the licence allows " + allowedVideoProbes + " and "
                    + allowedReceiveData + (answered ? string.Empty : " (no answer yet)"));
            }

            VideoProbeCount = activeProbes;
            ReceiveDataCount = activeReceivers;
        }

        /// <summary>
        /// Objects created after the check raise the counts again; they are held to the allowance
        /// at the next check.
        /// </summary>
        void Update()
        {
            if (Time.time < nextCheckTime)
            {
                return;
            }
            nextCheckTime = Time.time + CheckInterval;
            if (VideoProbeCount > allowedVideoProbes || ReceiveDataCount > allowedReceiveData)
            {
                CheckScene();
            }
        }
    }
}

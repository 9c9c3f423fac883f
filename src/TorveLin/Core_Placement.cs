/*
 * Base for placed objects that come from an asset bundle. It stores a bundle id, a local position,
 * rotation and scale, animation and particle flags, and material settings. Build fetches the
 * bundle's prefab from BundleLibrary into Body. Every BuildParam overload sets the bundle id and
 * transform and then calls the virtual Build. LoadMatConfig records render options per entry of
 * MatLoadInfo and turns them into a string key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Dranonor;
using static Dranonor.MatManager;

namespace TorveLin
{
    public class Core_Placement : Core_BaseObject
    {
        public MatSetting MatSetInfo;
        bool haveParticle = false;
        bool haveAnim = false;
        Material matSettingMat;
        protected string bundleId;
        protected Vector3 pos = Vector3.zero;
        protected Quaternion rot = Quaternion.identity;
        protected Vector3 scl = Vector3.one;
        protected GameObject bodyObj;
        protected GameObject realObject;
        protected GameObject dumpObject;
        protected Material dumpMaterial;
        protected bool regBundleCallback = false;
        private string customTexBundleId = string.Empty;

        public Dictionary<string, LoadMatConfig> MatLoadInfo = new Dictionary<string, LoadMatConfig>();

        /// <summary>
        /// The shadow and reflection options are stored as ints.
        /// </summary>
        public struct LoadMatConfig
        {
            public string matHash;
            public int castShadow;
            public int recieveShadow;
            public int reflection;

            public LoadMatConfig(string matHash , int castShadow,int recieveShadow,int reflection)
            {
                this.matHash = matHash;
                this.castShadow = castShadow;
                this.recieveShadow = recieveShadow;
                this.reflection = reflection;
            }

            /// <summary>
            /// The key depends only on reflection: 0 maps to Off, 1 to Simple, and any other value
            /// to BlendProbes. The rest of the key is fixed, e.g. reflection 0 gives
            /// "0_True_True_1".
            /// </summary>
            public string GetRenderHashId()
            {
                ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes ;
                if (reflection == 0)
                {
                    reflectionProbeUsage = ReflectionProbeUsage.Off;
                }
                else if (reflection == 1)
                {
                    reflectionProbeUsage = ReflectionProbeUsage.Simple;
                }
                return ((int)reflectionProbeUsage).ToString() + '_' + true.ToString() + '_' + true.ToString() + '_' + ((int)ShadowCastingMode.On).ToString();
            }
        }


        void Awake()
        {
        }



        /// <summary>
        /// Overrides the base local position with the pos field; LocalRotation and LocalScale below
        /// hold rot and scl the same way.
        /// </summary>
        public override Vector3 LocalPosition
        {
            get
            {
                return pos;
            }
            set
            {
                pos = value;
            }
        }

        public Quaternion LocalRotation
        {
            get
            {
                 return rot;
            }
            set
            {
                rot = value;
            }
           
        }

        public Vector3 LocalScale
        {
            get
            {
                return scl;
            }
            set
            {
                scl = value;
            }
        }

        public virtual string BundleId
        {
            get
            {
                return bundleId;
            }
            set
            {
                bundleId = value;
            }
        }
        public string CostomTexBundleId
        {
            get { return customTexBundleId; }
            set { customTexBundleId = value; }
        }

        public Material MatSettingMaterial
        {
            get
            {
                return matSettingMat;
            }
            set
            {
                matSettingMat = value;
            }
        }
        public bool HaveAnimation
        {
            get
            {
                return haveAnim;
            }
            set
            {
                haveAnim = value;
            }
        }
        public bool HaveParticle
        {
            get
            {
                return haveParticle;
            }
            set
            {
                haveParticle = value;
            }
        }


               
        public GameObject Body
        {
            get
            {
                return bodyObj;
            }
        }


        public void BuildParam(string _name, string _bundleId)
        {
            BuildParam(_name, _bundleId, Vector3.zero, Quaternion.identity, Vector3.one) ;
        }

        /// <summary>
        /// This overload resets the scale to one before calling Build.
        /// </summary>
        public void BuildParam(string _name, string _bundleId, Vector3 p, Quaternion r)
        {
            bundleId = _bundleId;
            pos = p;
            rot = r;
            scl = Vector3.one;
            Build ();
        }

        public void BuildParam(string _name, string _bundleId, Vector3 p, Quaternion r , Vector3 s)
        {
            bundleId = _bundleId;
            pos = p;
            rot = r;
            scl = s;
            Build ();
        }

           

        /// <summary>
        /// Sets Body to the prefab BundleLibrary returns for the current bundle id; the transform
        /// fields are not applied to it here.
        /// </summary>
        public override void Build()
        {
            bodyObj = BundleLibrary.Instance.GetBundlePrefab(bundleId);
        }
    }
}

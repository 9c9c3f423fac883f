/*
 * Places a door or window on a wall. CalTransInfo derives a world position along the wall from
 * OffSet and a facing rotation perpendicular to the wall. For a manual straight wall with a top
 * offset, it also derives a tilt angle and an incline direction. Build then turns this into local
 * position, rotation and scale relative to ParentPosition. Size and Scale are two views of one
 * value tied to the bundle's native size, which the BundleId setter loads. Suspension is stored as
 * a fraction of wall height, so AttachWall must be set before Suspend, CalTransInfo or Build is
 * used.
 */
using UnityEngine;
using Dranonor;

namespace TorveLin
{
    public class Core_DoorOrWindow : Core_Placement
    {
        public static bool DefaultIsWindow = false;
        public static bool DefaultIsClosed = true;
        public static float DefaultWindowSuspendPercent = 0.2f;
        public static float DefaultSuspendPercent = 0f;
        /// <summary>
        /// Marks that IsWindow has been assigned once, so the window default suspension can only be
        /// applied on that first assignment.
        /// </summary>
        bool initedIsWindow = false;

        Core_Wall attachWall;
        public Vector3 ParentPosition = Vector3.zero;
        string mBundleID;
        Vector3 mPosition;
        Vector3 mBundleSize;
        Vector3 mSize = Vector3.one;
        Vector3 mScale = Vector3.one;
        float mOffSet;
        /// <summary>
        /// Fraction of the attached wall's height at which the item sits; doors start at 0.
        /// </summary>
        float mSuspendPercent = DefaultSuspendPercent;
        float rotateWallAxisAngle;
        Vector3 inclineMoveOffSet;
        Vector3 inclineDir;
        bool mIsWindow = DefaultIsWindow;
        Quaternion mRot;

        public float SuspendPercent
        {
            get
            {
                return mSuspendPercent;
            }
            set
            {
                mSuspendPercent = value;
            }
        }

        /// <summary>
        /// Absolute suspension height derived from the stored fraction. For example, a wall height
        /// of 3 and a percent of 0.2 give 0.6, and setting 0.6 on a 3-high wall stores 0.2. A
        /// zero-height wall stores 0 instead of dividing.
        /// </summary>
        public float Suspend
        {
            get
            {
                return AttachWall.Height * SuspendPercent;
            }
            set
            {
                if (AttachWall.Height == 0)
                {
                    mSuspendPercent = 0;
                }
                else
                {
                    mSuspendPercent = value / AttachWall.Height;
                }
                
            }
        }

        public Vector3 Scale
        {
            get
            {
                return mScale;
            }
            set
            {
                mScale = value;
            }
        }

        /// <summary>
        /// Size is recomputed on each read as bundle size times scale per axis, e.g. bundle
        /// (1,2,0.1) with scale (1,1.1,1) gives (1,2.2,0.1). Setting Size derives the scale back
        /// from the bundle size, and an all-zero bundle size makes the scale zero.
        /// </summary>
        public Vector3 Size
        {
            get
            {
                mSize.x = mBundleSize.x * mScale.x;
                mSize.y = mBundleSize.y * mScale.y;
                mSize.z = mBundleSize.z * mScale.z;

                return mSize;
            }
            set
            {
                mSize = value;

                if (mBundleSize == Vector3.zero)
                    mScale = Vector3.zero;
                else
                {
                    mScale.x = mSize.x / mBundleSize.x;
                    mScale.y = mSize.y / mBundleSize.y;
                    mScale.z = mSize.z / mBundleSize.z;
                }
            }

        }
        public float OffSet
        {
            get
            {
                return mOffSet;
            }
            set
            {
                mOffSet = value;
            }
        }

        public Quaternion Rotation
        {
            get
            {
                return mRot;
            }
        }

        /// <summary>
        /// Only the first assignment, true or false, can apply DefaultWindowSuspendPercent, and
        /// only when that value is true; it overwrites any suspension set before it. Later
        /// assignments only change the flag.
        /// </summary>
        public bool IsWindow
        {
            get
            {
                return mIsWindow;
            }
            set
            {
                mIsWindow = value;

                if (false == initedIsWindow)
                {
                    if (mIsWindow)
                    {
                        mSuspendPercent = DefaultWindowSuspendPercent;
                    }
                    initedIsWindow = true;
                }
            }
        }

        public override string BundleId
        {
            get
            {
                return mBundleID;
            }
            // Setting the id also reloads the native bundle size, which changes what Size returns
            // for the current Scale.
            set
            {
                mBundleID = value;

                mBundleSize = BundleLibrary.Instance.GetBundleSize(mBundleID);
            }
        }

        public Vector3 BundleSize
        {
            get
            {
                return mBundleSize;
            }
            set
            {
                mBundleSize = value;
            }
        }

        public Core_Wall AttachWall
        {
            get
            {
                return attachWall;
            }
            set
            {
                attachWall = value;
            }
        }

        public float RotateWallAxisAngle
        {
            get
            {
                return rotateWallAxisAngle;
            }
        }

        public Vector3 InclineOffSet
        {
            get
            {
                return inclineMoveOffSet;
            }
        }

        public Vector3 InclineDir
        {
            get
            {
                return inclineDir;
            }
        }


        /// <summary>
        /// CalTransInfo yields a world position, which is then made relative to ParentPosition;
        /// e.g. world (5,0,2) under parent (4,0,0) gives local (1,0,2).
        /// </summary>
        public override void Build()
        {
            CalTransInfo();

            Vector3 pos = Position - ParentPosition;
            LocalPosition = pos;
            LocalRotation = mRot;
            LocalScale = Scale;
        }


        /// <summary>
        /// The item is anchored at the wall's start corner plus OffSet times the wall direction
        /// vector.
        /// </summary>
        public void CalTransInfo()
        {
            Vector3 dir = AttachWall.GetDirection();
            Vector3 pos = AttachWall.StartCorner.Position;

            Position = pos + dir * OffSet;

            // Crossing the wall direction with up gives the horizontal perpendicular the item
            // faces. In Unity's left-handed cross product, direction (1,0,0) gives (0,0,1).
            Vector3 invDir = Vector3.Cross(dir, Vector3.up);
            Quaternion rot = Quaternion.identity;

            // These are reset on each call so that values from an earlier inclined wall don't
            // persist when the wall is vertical or is not a manual straight wall.
            inclineMoveOffSet = Vector3.zero;
            rotateWallAxisAngle = 0f;
            inclineDir = Vector3.zero;

            if (AttachWall is Core_StraightManualWall)
            {
                Core_StraightManualWall straightManualWall = AttachWall as Core_StraightManualWall;

                if (straightManualWall.TopOffSet != Vector3.zero)
                {
                    Vector3 inclineOffSet = straightManualWall.GetInclineOffSet();

                    float height = inclineOffSet.magnitude;

                    // n is normal to the plane spanned by the wall run and its incline. Crossing n
                    // back with the run gives the in-plane axis perpendicular to the run, which is
                    // the wall's slanted up direction.
                    Vector3 n = Vector3.Cross(straightManualWall.GetDirection(), inclineOffSet);
                    Vector3 axisDir = Vector3.Cross(n, straightManualWall.GetDirection());

                    // Vector3.Angle returns 0 to 180 degrees. The sign is made negative when the
                    // axis leans away from the facing direction, that is, more than 90 degrees
                    // from invDir.
                    rotateWallAxisAngle = Vector3.Angle(axisDir, Vector3.up);

                    if (Vector3.Angle(invDir, axisDir) > 90)
                    {
                        rotateWallAxisAngle = -rotateWallAxisAngle;
                    }

                    // The offset is taken before normalizing, so its length is the axis length
                    // times the suspension fraction.
                    inclineMoveOffSet = axisDir * SuspendPercent;

                    inclineDir = axisDir;
                    inclineDir.Normalize();
                }
            }

            // A zero facing vector, which comes from a vertical or zero wall direction, leaves the
            // identity rotation instead of calling LookRotation.
            if (false == invDir.Equals(Vector3.zero))
                rot = Quaternion.LookRotation(invDir);
           

            // Reassigning through Suspend recomputes the fraction from the current wall height; a
            // zero-height wall resets SuspendPercent to 0 here.
            Suspend = AttachWall.Height * SuspendPercent;

            mRot = rot;
        }


    }
}

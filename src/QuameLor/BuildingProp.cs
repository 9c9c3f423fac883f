/*
 * Exposes a Building's editable fields to the property editor as attributed properties that read
 * and write the building directly, except the custom ID. The ID is typed into tempID and only
 * committed through EditEndUseID, which trims it, checks for clashes via UserObjectManager and
 * applies changes as a CmdChangeUserID command. SetTarget must run with a non-null building before
 * any property is read. Reset clears the target so the next SetTarget reloads the ID text.
 */
using System;
using UnityEngine;
using Dranonor;

namespace QuameLor
{
    [Beebyte.Obfuscator.Skip]
    public class BuildingProp : ObjectProp
    {
        public string Title = "建筑属性设置";
        /// <summary>
        /// Building being edited; null after Reset or when constructed with null.
        /// </summary>
        Building target;

        /// <summary>
        /// Unsaved text of the custom ID field, seeded from target.UserID in SetTarget, so typing
        /// does not touch the building until EditEndUseID commits it.
        /// </summary>
        string tempID;

        public BuildingProp(Building bd)
        {
            SetTarget(bd);
        }

        public void SetTarget(Building bd)
        {
            // Passing the same building again keeps tempID, so an edit in progress survives
            // repeated calls while the selection is unchanged.
            if (bd != null && target != bd)
            {
                target = bd;
                tempID = target.UserID;
            }
        }

        public override void Reset()
        {
            target = null;
            tempID = string.Empty;
        }

        [Prop("自定义ID", "EditEndUseID")]
        public string UserID
        {
            get
            {
                return tempID;
            }
            set
            {
                tempID = value;
            }
        }
        /// <summary>
        /// Returns the text the field should show. For input "  A1 " that no other object holds,
        /// the trimmed "A1" is applied and the untrimmed input comes back. On a clash, or when
        /// nothing changes, the building's current UserID comes back instead.
        /// </summary>
        public object EditEndUseID(object uid)
        {
            string value = ((string)uid).Trim();
            // Blank or whitespace input clears the ID, and the command is issued only if the
            // building still has one.
            if (string.IsNullOrEmpty(value))
            {
                if (target.UserID != value)
                {
                    Dranonor.CommandManager.Instance.Execute(new CmdChangeUserID(target, string.Empty));
                }

                return uid;
            }

            Dranonor.BaseObject cur = Dranonor.UserObjectManager.Instance.FindObject(value);
            if (cur == null)
            {
                if (target.UserID != value)
                {
                    Dranonor.CommandManager.Instance.Execute(new CmdChangeUserID(target, value));
                    return uid;
                }
            }
            else if (cur != target)
            {
                // Another object already holds this ID. The building keeps its old ID, and the
                // holder gets a ColorFlash component tagged with its own ID.
                Dranonor.InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + value, 3.0f);
            
                Dranonor.ColorFlash cf = cur.gameObject.AddComponent<Dranonor.ColorFlash>();
                cf.id = cur.ID;
            }

            return target.UserID;

        }

        [Prop("名称")]
        public string Name
        {
            get
            {
                return target.Name;
            }
            set
            {
                target.Name = value;
            }
        }

        [Prop("宽度")]
        public float Width
        {
            get
            {
                // Width is stored in the volume's z component and length (Lenth) in x.
                return target.Volume.z;
            }
            set
            {
                Vector3 size = target.Volume;
                size.z = value;

                target.Volume = size;
            }
        }

        [Prop("长度")]
        public float Lenth
        {
            get
            {
                return target.Volume.x;
            }
            set
            {
                Vector3 size = target.Volume;
                size.x = value;

                target.Volume = size;
            }
        }

        [Prop("下沉")]
        public float Snik
        {
            get
            {
                // Sinking is stored as the negative y of the building's position. A y of -2.5
                // reads as 2.5, and any y at or above 0 reads as 0.
                float height = target.transform.position.y;

                if (height >= 0)
                    height = 0;
                else
                    height = Mathf.Abs(height);

                return height;
            }
            set
            {
                // Input is clamped to 0..50 before being negated into y, so 60 gives y = -50 and
                // -3 gives y = 0.
                float height = Mathf.Clamp(value, 0, 50);

                Vector3 position = target.transform.position;

                position.y = -height;

                target.transform.position = position;
            }
        }

    }
}

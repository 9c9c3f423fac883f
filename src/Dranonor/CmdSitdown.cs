/*
 * Drops an object to the height of the floor plan it belongs to, setting its Y to the parent
 * FloorPlan's Offset and keeping X and Z. For example, (3,5,2) with Offset 1.5 becomes (3,1.5,2).
 * The object is found by id, or by userId when id is empty. Objects whose parent is not a
 * FloorPlan stay put, and UnExecute changes nothing.
 */
using LitJson;
using UnityEngine;

namespace Dranonor {
    public class CmdSitdown : BaseCommand {
            string id;
            /// <summary>
            /// Filled only by FromJson from the uid key and used only when id is empty.
            /// </summary>
            string userId;

            public CmdSitdown() {
            }

            public CmdSitdown( BaseObject bo ) {
                id = bo.ID;
            }

            public override void Execute() {
                BaseObject obj = null;
                if ( !string.IsNullOrEmpty( id ) ) {
                    obj = ObjectManager.Instance.FindObject( id );
                } else {
                    obj = UserObjectManager.Instance.FindObject( userId );
                }

                if ( obj == null ) {
                    return;
                }

                Vector3 p = obj.transform.position;
                FloorPlan fp = obj.ParentObject as FloorPlan;
                // Unity's object-to-bool check is false both for a null parent and for one that is
                // not a FloorPlan, since the as cast yields null then.
                if ( fp ) {
                    p.y = fp.Offset;
                    obj.transform.position = p;
                }
            }

            public override void UnExecute() {
            }

            /// <summary>
            /// Only id is written, and userId is not included.
            /// </summary>
            public override string ToJson() {
                JsonWriter jw = new JsonWriter();
                jw.WriteObjectStart();

                jw.WritePropertyName( "id" );
                jw.Write( id );

                jw.WriteObjectEnd();

                return jw.ToString();
            }

            public override void FromJson( JsonData jsonData ) {
                base.FromJson( jsonData );
                if ( jsonData.ContainsKey( "id" ) ) {
                    id = jsonData["id"].ToString();
                }
                if ( jsonData.ContainsKey( "uid" ) ) {
                    userId = jsonData["uid"].ToString();
                }
            }
    }
}

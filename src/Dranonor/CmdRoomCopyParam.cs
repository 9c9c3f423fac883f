/*
 * Reads a room's name and its four surfaces into a RoomParam snapshot, writes that snapshot onto a
 * target room, and keeps a snapshot of the target taken just before, for undo. Execute reads the
 * source only while no snapshot is held and then reuses it. ToJson stores it under "param" and
 * FromJson restores it, so a replay can run without the source room. Surfaces use the slots 0
 * floor, 1 ceiling, 2 hung ceiling and 3 roof in From, ApplyTo, Write and Read alike; a missing
 * surface stays null in its slot.
 */
using System.Globalization;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Copies the settings of one room onto another: its name and, for floor, ceiling, hung
    /// ceiling and roof, the texture, tile size, tile offset, height, tile angle and shown state.
    /// Used when rooms are generated again, so a new room keeps what the user set on the room it
    /// replaces. The target's own settings are kept for undo.
    /// </summary>
    public class CmdRoomCopyParam : BaseCommand
    {
        public static string CmdName = "RoomCopyParam";

        /// <summary>
        /// Settings of one surface of a room.
        /// </summary>
        private class SurfaceParam
        {
            /// <summary>
            /// Read maps a JSON null here back to null instead of calling ToString on it.
            /// </summary>
            public string texId;
            public Vector2 size;
            public Vector2 offset;
            public float height;
            public float angle;
            public bool show;

            /// <summary>
            /// A room without this surface gives null, so its slot is skipped by ApplyTo and
            /// written as JSON null.
            /// </summary>
            public static SurfaceParam From(Floor f)
            {
                if (f == null)
                {
                    return null;
                }
                SurfaceParam p = new SurfaceParam();
                p.texId = f.TextureBundleID;
                p.size = f.BlockSize;
                p.offset = f.BlockOffset;
                p.height = f.Height;
                p.angle = f.BlockAngle;
                p.show = f.StateShow;
                return p;
            }

            public void ApplyTo(Floor f)
            {
                if (f == null)
                {
                    return;
                }
                f.TextureBundleID = texId;
                // The texture id is set directly; the other five values go through
                // CmdFloorParam.ApplyTiles together.
                CmdFloorParam.ApplyTiles(f, size, offset, height, angle, show);
            }

            public void Write(JsonWriter writer)
            {
                writer.WriteObjectStart();
                writer.WritePropertyName("tex");
                writer.Write(texId);
                writer.WritePropertyName("size");
                writer.Write(StringConverter.ToString(size));
                writer.WritePropertyName("off");
                writer.Write(StringConverter.ToString(offset));
                writer.WritePropertyName("h");
                // Invariant culture keeps the decimal point, e.g. 2.5 is written as "2.5" on any
                // system locale; Read turns it back with CommandJson.ParseFloat.
                writer.Write(height.ToString(CultureInfo.InvariantCulture));
                writer.WritePropertyName("ang");
                writer.Write(angle.ToString(CultureInfo.InvariantCulture));
                writer.WritePropertyName("show");
                writer.Write(show);
                writer.WriteObjectEnd();
            }

            public static SurfaceParam Read(JsonData jd)
            {
                // A null slot in "parts" is not an object, so that surface reads back as null and
                // is skipped when applied.
                if (jd == null || !jd.IsObject)
                {
                    return null;
                }
                SurfaceParam p = new SurfaceParam();
                p.texId = jd["tex"] == null ? null : jd["tex"].ToString();
                p.size = StringConverter.ParseVector2(jd["size"].ToString());
                p.offset = StringConverter.ParseVector2(jd["off"].ToString());
                p.height = CommandJson.ParseFloat(jd["h"]);
                p.angle = CommandJson.ParseFloat(jd["ang"]);
                // The show flag is written as a JSON bool and read back by parsing its text.
                p.show = bool.Parse(jd["show"].ToString());
                return p;
            }
        }

        /// <summary>
        /// Name and the four surfaces of a room.
        /// </summary>
        private class RoomParam
        {
            public string name;
            /// <summary>
            /// Fixed slot order floor, ceiling, hung ceiling, roof; ApplyTo and Read count on it.
            /// </summary>
            public SurfaceParam[] surfaces = new SurfaceParam[4];

            public static RoomParam From(Room r)
            {
                RoomParam p = new RoomParam();
                p.name = r.name;
                p.surfaces[0] = SurfaceParam.From(r.GetFloor());
                p.surfaces[1] = SurfaceParam.From(r.GetCeiling());
                p.surfaces[2] = SurfaceParam.From(r.GetHungCeiling());
                p.surfaces[3] = SurfaceParam.From(r.GetRoof());
                return p;
            }

            public void ApplyTo(Room r)
            {
                r.name = name;
                // Built in the same order as From fills the slots, so slot i lands on the same
                // surface.
                Floor[] targets = { r.GetFloor(), r.GetCeiling(), r.GetHungCeiling(), r.GetRoof() };
                for (int i = 0; i < targets.Length; i++)
                {
                    if (surfaces[i] != null)
                    {
                        surfaces[i].ApplyTo(targets[i]);
                    }
                }
                // Rebuilt after the name and all four surfaces are set, so the room shows the new
                // values.
                r.Build();
            }

            public void Write(JsonWriter writer)
            {
                writer.WriteObjectStart();
                writer.WritePropertyName("name");
                writer.Write(name);
                writer.WritePropertyName("parts");
                writer.WriteArrayStart();
                for (int i = 0; i < surfaces.Length; i++)
                {
                    if (surfaces[i] == null)
                    {
                        // A null keeps the place of a missing surface, so the later surfaces keep
                        // their index on Read.
                        writer.Write((string)null);
                    }
                    else
                    {
                        surfaces[i].Write(writer);
                    }
                }
                writer.WriteArrayEnd();
                writer.WriteObjectEnd();
            }

            public static RoomParam Read(JsonData jd)
            {
                RoomParam p = new RoomParam();
                p.name = jd["name"].ToString();
                JsonData parts = jd["parts"];
                // Entries beyond four are ignored; if there are fewer, the remaining slots stay
                // null.
                for (int i = 0; i < parts.Count && i < p.surfaces.Length; i++)
                {
                    p.surfaces[i] = SurfaceParam.Read(parts[i]);
                }
                return p;
            }
        }

        private string srcId;
        private string dstId;
        /// <summary>
        /// Snapshot of the source; after the first successful read it is never read from the source
        /// again.
        /// </summary>
        private RoomParam copied;
        /// <summary>
        /// Snapshot of the target taken by the latest Execute; it is not serialized.
        /// </summary>
        private RoomParam dstOld;

        public CmdRoomCopyParam()
        {
        }

        public CmdRoomCopyParam(string srcRoomId, string dstRoomId)
        {
            srcId = srcRoomId;
            dstId = dstRoomId;
        }

        public override void Execute()
        {
            // The source is read once; when it is gone later (it is usually the room being
            // replaced) the settings read then are used.
            if (copied == null)
            {
                Room src = ObjectManager.Instance.FindObject<Room>(srcId);
                if (src == null)
                {
                    return;
                }
                copied = RoomParam.From(src);
            }
            Room dst = ObjectManager.Instance.FindObject<Room>(dstId);
            if (dst == null)
            {
                return;
            }
            // Taken on every Execute just before applying, so undo returns the target to what it
            // held at that moment.
            dstOld = RoomParam.From(dst);
            copied.ApplyTo(dst);
        }

        public override void UnExecute()
        {
            // Null when Execute returned early or has not run, e.g. after FromJson, so there is
            // nothing to put back.
            if (dstOld == null)
            {
                return;
            }
            Room dst = ObjectManager.Instance.FindObject<Room>(dstId);
            if (dst != null)
            {
                dstOld.ApplyTo(dst);
            }
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WritePropertyName("sID");
            writer.Write(srcId);
            writer.WritePropertyName("dID");
            writer.Write(dstId);
            // Written only once Execute has read the source; without "param", FromJson leaves
            // copied null and Execute reads the source room again.
            if (copied != null)
            {
                writer.WritePropertyName("param");
                copied.Write(writer);
            }
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            srcId = jsonData["sID"].ToString();
            dstId = jsonData["dID"].ToString();
            // Both snapshots are reset so a reused instance keeps nothing from its earlier state.
            copied = null;
            dstOld = null;
            if (jsonData.ContainsKey("param"))
            {
                copied = RoomParam.Read(jsonData["param"]);
            }
        }
    }
}

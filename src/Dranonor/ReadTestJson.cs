/*
 * Turns JSON wall records into Core_StraightManualWall objects. Their start and end corners are
 * shared Core_WallCorner instances. ParseWalls reads each record's "start" and "end" entries.
 * ParseCorner scales the two numbers, flips the sign of the second, and reuses any corner already
 * at that spot through FindCorner, so walls meeting at one point share one corner object. The
 * corners and walls lists are never cleared here, so they keep growing across parses.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using TorveLin;

namespace Dranonor
{
    /// <summary>
    /// 读HOMEAPP数据并转化成UModel数据
    /// </summary>
    public class ReadTestJson : MonoBehaviour
    {
        List<Core_WallCorner> corners = new List<Core_WallCorner>();
        List<Core_Wall> walls = new List<Core_Wall>();
        
        private string wallStartCornerKeyString = "start";
        private string wallEndCornerKeyString = "end";
        
        private float numberScale = 0.01f;
        private void OnGUI()
        {
            if (GUI.Button(new Rect(100, 200, 100, 30), "TestScriptJson"))
            {
                
            }
        }

        /// <summary>
        /// Linear search by exact float equality on x and z. y is ignored, and null means no corner
        /// sits at that spot.
        /// </summary>
        Core_WallCorner FindCorner(float x, float z)
        {
            for (int i = 0 ; i<corners.Count; i++)
            {
                Core_WallCorner corner = corners[i];
            if (corner.LocalPosition.x == x)
                {
                    if (corner.LocalPosition.z == z)
                    {
                        return corner;
                    }
                   
                }
            }
            return null;
        }

        float ToFloat(JsonData data)
        {
            // Parses the value's text and scales it, so 250 becomes 2.5.
            return float.Parse(data.ToString()) * numberScale;
        }
        
        /// <summary>
        /// 解析角点
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        Core_WallCorner ParseCorner(JsonData data)
        {
            float x = ToFloat(data[0]);
            float z = ToFloat(data[1]);
            Vector3 floorPlanPos = FloorPlan.current.transform.position;
            // For data [250, 100], x is 2.5 and z is 1.0, and the lookup is at (2.5, -1.0). The
            // negated z is used both here and in the stored position, so lookups and stored
            // corners agree.
            Core_WallCorner corner = FindCorner(x, -z);
            if (corner == null)
            {
                corner = new Core_WallCorner(null);
                Vector3 pos = new Vector3(x, 0, -z);
                corner.LocalPosition = pos;
                // LocalPosition keeps the plan-relative point, and Position adds the floor plan's
                // world position. This requires FloorPlan.current to be set.
                corner.Position = pos + floorPlanPos;
                corners.Add(corner);
            }
            return corner;
        }
        
        private void ParseWalls(JsonData jsonData)
        {
            
            for (int i = 0; i < jsonData.Count; i++)
            {
                Core_StraightManualWall wall = new Core_StraightManualWall();
                JsonData wallJson = jsonData[i];
                wall.StartCorner = ParseCorner(wallJson[wallStartCornerKeyString]);
                wall.EndCorner = ParseCorner(wallJson[wallEndCornerKeyString]);
                walls.Add(wall);
            }
        }

        private void ParseRooms(JsonData jsonData)
        {
            
        }
    }
}

/*
 * Draws selection outlines in Unity: green edge lines around a box-shaped object, and two wire
 * squares on either face of a wall. All state is static. cubeLines keeps the last box outline so
 * the next SelectCube call can destroy it. The wall squares are created on first use and then only
 * moved, rotated and rescaled on later calls.
 */
using UnityEngine;

namespace Dranonor {
    class SelectByLine {

        private static Perfab_Line lineA;
        private static Perfab_Line lineB;
        private static Vector3[] path;
        private static GameObject wireObjA;
        private static GameObject wireObjB;
        /// <summary>
        /// Holds the six line components of the most recent SelectCube outline; each call destroys
        /// them and replaces the array.
        /// </summary>
        private static Perfab_Line[] cubeLines;
        public static SelectByLine Instance { get; private set; }

        /// <summary>
        /// 计算获取cube的八个顶点，并画边
        /// </summary>
        public static void SelectCube(GameObject cube)
        {
            // Corners are the world position plus or minus half of localScale, with rotation and
            // parent scale not applied, so the box is axis-aligned. For example, position (0,0,0)
            // and scale (2,1,4) give corner 0 at (1,0.5,2).
            var scale = cube.transform.localScale;
            var position = cube.transform.position;
            Vector3[] vertexes = new Vector3[8];
            // Indices 0-3 go around the top face (+y) and 4-7 around the bottom in the same order,
            // so corner i sits directly above corner i+4.
            vertexes[0] = new Vector3(position.x + scale.x / 2, position.y + scale.y / 2, position.z + scale.z / 2);
            vertexes[1] = new Vector3(position.x + scale.x / 2, position.y + scale.y / 2, position.z - scale.z / 2);
            vertexes[2] = new Vector3(position.x - scale.x / 2, position.y + scale.y / 2, position.z - scale.z / 2);
            vertexes[3] = new Vector3(position.x - scale.x / 2, position.y + scale.y / 2, position.z + scale.z / 2);
            vertexes[4] = new Vector3(position.x + scale.x / 2, position.y - scale.y / 2, position.z + scale.z / 2);
            vertexes[5] = new Vector3(position.x + scale.x / 2, position.y - scale.y / 2, position.z - scale.z / 2);
            vertexes[6] = new Vector3(position.x - scale.x / 2, position.y - scale.y / 2, position.z - scale.z / 2);
            vertexes[7] = new Vector3(position.x - scale.x / 2, position.y - scale.y / 2, position.z + scale.z / 2);


            // Null entries are skipped, since an earlier outline object may already have been
            // destroyed elsewhere.
            if (cubeLines != null)
            {
                foreach (var old in cubeLines)
                {
                    if (old != null) GameObject.Destroy(old.gameObject);
                }
            }
            Perfab_Line[] lines = new Perfab_Line[6];
            cubeLines = lines;
            for (int i = 0; i < lines.Length; i++)
            {
                // Every call creates six new GameObjects; those from the previous call are destroyed above.
                GameObject squareObj = new GameObject();
                lines[i] = squareObj.AddComponent<Perfab_Line>();
                lines[i].SetColor(Color.green);
            }
            lines[0].Path = new Vector3[] { vertexes[0], vertexes[1], vertexes[2], vertexes[3], vertexes[0] };
            lines[1].Path = new Vector3[] { vertexes[4], vertexes[5], vertexes[6], vertexes[7], vertexes[4] };
            lines[2].Path = new Vector3[] { vertexes[0], vertexes[4] };
            lines[3].Path = new Vector3[] { vertexes[1], vertexes[5] };
            lines[4].Path = new Vector3[] { vertexes[2], vertexes[6] };
            lines[5].Path = new Vector3[] { vertexes[3], vertexes[7] };
            for (int i = 0; i < lines.Length; i++)
            {
                // Build runs only after every Path has been assigned.
                lines[i].Build();
            }
        }

        /// <summary>
        /// 对墙面进行描绘
        /// </summary>
        public static void SelectWallByWireSquare(Wall wall)
        {
            // Each square is instantiated once and then reused on every later call.
            if (wireObjA == null){
                wireObjA = GameObject.Instantiate(DefaultResources.WireSquareObj);
            }
            if (wireObjB == null){
                wireObjB = GameObject.Instantiate(DefaultResources.WireSquareObj);
            }
            Vector3 start = wall.StartCorner.Position;
            Vector3 end = wall.EndCorner.Position;
            float offset = wall.Thick / 2;
            // Crossing up with the wall direction gives the horizontal normal of the wall face.
            Vector3 dir = Vector3.Cross(Vector3.up, wall.GetDirection());
            dir.Normalize();
            Vector3 oppoDir = -dir;
            wireObjA.transform.rotation = Quaternion.LookRotation(wall.GetDirection());
            wireObjB.transform.rotation = Quaternion.LookRotation(wall.GetDirection());
            // The squares sit half the wall's thickness to either side of its centre and are
            // raised by half its height.
            wireObjA.transform.position = wall.transform.position + oppoDir * offset + new Vector3(0,wall.Height / 2,0);
            wireObjB.transform.position = wall.transform.position + dir * offset + new Vector3(0, wall.Height / 2, 0);
            // LookRotation points local z along the wall, so z scales to the wall's length and y
            // to its height.
            wireObjA.transform.localScale = new Vector3(1, wall.Height, wall.Length);
            wireObjB.transform.localScale = new Vector3(1, wall.Height, wall.Length);
        }
    }
}

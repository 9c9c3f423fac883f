using System.Collections.Generic;

namespace Dranonor
{
    /// <summary>
    /// Keeps the walls that room generation works from: the walls drawn while a drawing state has
    /// RecordWhenDrawing on, and the walls a multi-select state has picked (SelectedWalls, which
    /// that state fills in place). Created on first use; Init hooks it to ObjectManager.
    /// </summary>
    public class GenerateRoomManager
    {
        private static GenerateRoomManager instance;

        public static GenerateRoomManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GenerateRoomManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// While true, every wall created is recorded in DrawnWalls.
        /// </summary>
        public bool RecordWhenDrawing = false;

        public List<Wall> SelectedWalls = new List<Wall>();

        public List<Wall> DrawnWalls = new List<Wall>();

        private ObjectManager hookedManager;

        /// <summary>
        /// Needs ObjectManager to exist. Calling it again after a new ObjectManager was made moves
        /// the hooks to the new one.
        /// </summary>
        public void Init()
        {
            ObjectManager om = ObjectManager.Instance;
            if (om == null || om == hookedManager)
            {
                return;
            }
            if (hookedManager != null)
            {
                hookedManager.OnCreateObject -= OnCreateObject;
                hookedManager.OnDestroyObject -= OnDestroyObject;
            }
            om.OnCreateObject += OnCreateObject;
            om.OnDestroyObject += OnDestroyObject;
            hookedManager = om;
            Clear();
        }

        public void Clear()
        {
            SelectedWalls.Clear();
            DrawnWalls.Clear();
        }

        private void OnCreateObject(BaseObject obj)
        {
            Wall wall = obj as Wall;
            if (RecordWhenDrawing && wall != null && !DrawnWalls.Contains(wall))
            {
                DrawnWalls.Add(wall);
            }
        }

        private void OnDestroyObject(BaseObject obj)
        {
            Wall wall = obj as Wall;
            if (wall != null)
            {
                DrawnWalls.Remove(wall);
                SelectedWalls.Remove(wall);
            }
        }
    }
}

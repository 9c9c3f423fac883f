using System.Collections.Generic;

namespace Dranonor
{
    /// <summary>
    /// Keeps the walls that a multi-select state has picked for room generation (SelectedWalls,
    /// which that state fills in place); a destroyed wall leaves the list. Created on first use;
    /// Init hooks it to ObjectManager.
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
        /// Set by the wall drawing states while they are active.
        /// </summary>
        public bool RecordWhenDrawing = false;

        public List<Wall> SelectedWalls = new List<Wall>();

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
                hookedManager.OnDestroyObject -= OnDestroyObject;
            }
            om.OnDestroyObject += OnDestroyObject;
            hookedManager = om;
            Clear();
        }

        public void Clear()
        {
            SelectedWalls.Clear();
        }

        private void OnDestroyObject(BaseObject obj)
        {
            Wall wall = obj as Wall;
            if (wall != null)
            {
                SelectedWalls.Remove(wall);
            }
        }
    }
}

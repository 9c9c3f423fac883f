/*
 * Plain base object with a string ID, a shown flag and world and local positions, each kept as a
 * stored field. Build and Clear are empty virtual methods that subclasses override.
 */
using UnityEngine;

namespace TorveLin
{
    public class Core_BaseObject
    {

        protected Vector3 localPostion;
        protected Vector3 position;
        protected bool isShown = true; 
        public  string ID { get; set; }

        public bool IsShown
        {
            get
            {
                return isShown;
            }
            set
            {
                isShown = value;
            }
        }

        public virtual Vector3 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        public virtual Vector3 LocalPosition
        {
            get
            {
                return localPostion;
            }
            set
            {
                localPostion = value;
            }
        }

        public virtual void Build()
        {

        }
        public virtual void Clear()
        {

        }

    }
}

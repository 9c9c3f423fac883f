using UnityEngine;

namespace GallaTo
{
    public class HotKey : MonoBehaviour
    {


        // Use this for initialization
        void Start()
        {

        }
    }
}

/*
 * Static holder for one scene's id, JSON text and parsed JsonData.
 */
using LitJson;

namespace Dranonor
{
    public class SceneData
    {
        public static string jsonString;
        public static string sceneId;
        public static JsonData jsonData;
    }
}

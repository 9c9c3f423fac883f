// Stand-in for the Unity engine: the UnityEngine.Networking namespace, which the project imports but whose
// requests it does not make (it uses WWW).
namespace UnityEngine.Networking
{
    public sealed class UnityWebRequest
    {
        public string url { get; set; }
    }
}

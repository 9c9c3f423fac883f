// Stand-in for the Unity engine: Application. ExternalCall (the web page's side) writes one line to standard
// output: the function's name and its arguments, as a call: Name("text", 12).
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        OSXDashboardPlayer = 4,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public class Application
    {
        static readonly object s_OutLock = new object();
        static string s_DataPath;
        static string s_StreamingAssetsPath;
        static string s_PersistentDataPath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

        // Where ExternalCall lines go; standard output unless the start sets another writer.
        public static TextWriter ExternalOutput { get; set; }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback h = logMessageReceived;
            if (h != null) h(condition, stackTrace, type);
            h = logMessageReceivedThreaded;
            if (h != null) h(condition, stackTrace, type);
        }

        static string Base { get { return AppContext.BaseDirectory.TrimEnd('/', '\\').Replace('\\', '/'); } }

        // Local folders; each can be set by the start program.
        public static string dataPath
        {
            get { return s_DataPath ?? Base + "/Data"; }
            set { s_DataPath = value == null ? null : value.TrimEnd('/'); }
        }

        public static string streamingAssetsPath
        {
            get { return s_StreamingAssetsPath ?? dataPath + "/StreamingAssets"; }
            set { s_StreamingAssetsPath = value == null ? null : value.TrimEnd('/'); }
        }

        public static string persistentDataPath
        {
            get { return s_PersistentDataPath ?? Base + "/PersistentData"; }
            set { s_PersistentDataPath = value == null ? null : value.TrimEnd('/'); }
        }

        // The page's address; empty, as for a player not in a page, unless the start sets it.
        public static string absoluteURL { get; set; } = string.Empty;
        [Obsolete("Application.srcValue is obsolete.")]
        public static string srcValue { get { return ""; } }

        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get { return true; } }
        public static bool isWebPlayer { get { return platform == RuntimePlatform.WebGLPlayer; } }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WebGLPlayer;

        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.DefaultCompany.Player";

        public static void Quit() { Quit(0); }

        public static void Quit(int exitCode)
        {
            Func<bool> ask = wantsToQuit;
            if (ask != null)
                foreach (Func<bool> f in ask.GetInvocationList())
                    if (!f()) return;
            if (EngineLoop.QuitRequested) return;
            EngineLoop.QuitRequested = true;
            EngineLoop.ExitCode = exitCode;
            SceneRegistry.CallOnAll("OnApplicationQuit", null, false);
            Action q = quitting;
            if (q != null) q();
        }

        public static void OpenURL(string url)
        {
            WriteExternal("OpenURL(" + Quote(url) + ")");
        }

        public static void ExternalCall(string functionName, params object[] args)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(functionName).Append('(');
            if (args != null)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (i > 0) sb.Append(", ");
                    sb.Append(Argument(args[i]));
                }
            }
            sb.Append(')');
            WriteExternal(sb.ToString());
        }

        static void WriteExternal(string line)
        {
            lock (s_OutLock)
            {
                TextWriter w = ExternalOutput ?? Console.Out;
                w.WriteLine(line);
                w.Flush();
            }
        }

        static string Argument(object a)
        {
            if (a == null) return "null";
            if (a is bool) return (bool)a ? "true" : "false";
            if (a is string) return Quote((string)a);
            if (a is char) return Quote(a.ToString());
            if (a is float) return ((float)a).ToString("R", CultureInfo.InvariantCulture);
            if (a is double) return ((double)a).ToString("R", CultureInfo.InvariantCulture);
            if (a is IFormattable && a.GetType().IsPrimitive) return ((IFormattable)a).ToString(null, CultureInfo.InvariantCulture);
            if (a is decimal) return ((decimal)a).ToString(CultureInfo.InvariantCulture);
            return Quote(a.ToString());
        }

        static string Quote(string s)
        {
            if (s == null) return "null";
            StringBuilder sb = new StringBuilder(s.Length + 2);
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
            return sb.ToString();
        }

        [Obsolete("Application.RegisterLogCallback is deprecated. Use Application.logMessageReceived instead.")]
        public static void RegisterLogCallback(LogCallback handler)
        {
            logMessageReceived += handler;
        }
    }
}

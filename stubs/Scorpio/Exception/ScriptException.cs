// Stand-in for the Scorpio script engine's error (Scorpio.Exception.ScriptException).
namespace Scorpio.Exception
{
    public class ScriptException : System.Exception
    {
        public ScriptException(string message) : base(message)
        {
        }
    }
}

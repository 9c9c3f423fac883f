// Adapter beside the Jurassic package (3.2): the project was written against a Jurassic that gave a
// script error's JavaScript stack as JavaScriptException.JavaScriptStackTrace. This supplies that
// property over the package's own exception: the "stack" of the thrown Error object, or, when the
// script threw something else, the one frame the exception records.
using System.Runtime.CompilerServices;
using Jurassic;
using Jurassic.Library;

/// <summary>
/// In the global namespace, so that the property is found wherever JavaScriptException is, as a
/// member would be.
/// </summary>
public static class JurassicExceptionAdapter
{
    [UnsafeAccessor(UnsafeAccessorKind.Method, Name = "get_ErrorObject")]
    private static extern object ErrorObject(JavaScriptException exception);

    extension(JavaScriptException exception)
    {
        /// <summary>The JavaScript stack at the point the error was thrown.</summary>
        public string JavaScriptStackTrace
        {
            get
            {
                ErrorInstance error = ErrorObject(exception) as ErrorInstance;
                if (error != null && !string.IsNullOrEmpty(error.Stack))
                    return error.Stack;
                string where = exception.SourcePath ?? "unknown";
                if (exception.LineNumber > 0)
                    where += ":" + exception.LineNumber;
                return string.IsNullOrEmpty(exception.FunctionName)
                    ? "    at " + where
                    : "    at " + exception.FunctionName + " (" + where + ")";
            }
        }
    }
}

namespace Dranonor
{
    /// <summary>
    /// State of a CommandTask. A new task is Ready, Run makes it Running and it is Completed once
    /// its queue is empty.
    /// </summary>
    internal enum CommandTaskState
    {
        Ready,
        Running,
        Completed
    }
}

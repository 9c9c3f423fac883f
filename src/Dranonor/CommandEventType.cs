namespace Dranonor
{
    /// <summary>
    /// Events that CommandEventManager.FireEvent raises.
    /// </summary>
    public enum CommandEventType
    {
        PLACEMENT_CREATED,
        PLACEMENT_DELETE
    }
}

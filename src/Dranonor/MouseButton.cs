namespace Dranonor
{
    /// <summary>
    /// The button numbers that Input.GetMouseButton* take.
    /// </summary>
    public enum MouseButton
    {
        LeftMouse = 0,
        RightMouse = 1,
        MiddleMouse = 2,
    }
}

namespace Dranonor
{
    /// <summary>
    /// Pictures the prompt panel can show, each a texture under GUI/PromptPanel/ named after it.
    /// </summary>
    public enum PromptImageType
    {
        /// <summary>How to work the camera with the mouse.</summary>
        Mouse,
    }
}

namespace Dranonor
{
    /// <summary>
    /// A stage (button) of the editor's tool box, as a number: ToolBoxPanel lists what each
    /// stage does. It converts to and from the int that the tool box's stage properties take.
    /// </summary>
    public struct ToolStage
    {
        readonly int stage;

        public ToolStage(int stage)
        {
            this.stage = stage;
        }

        public static implicit operator int(ToolStage toolStage)
        {
            return toolStage.stage;
        }

        public static explicit operator ToolStage(int stage)
        {
            return new ToolStage(stage);
        }

        public override string ToString()
        {
            return stage.ToString();
        }
    }
}

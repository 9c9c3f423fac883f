namespace Dranonor
{
    /// <summary>
    /// The viewer's key-value panel of the prefab "KeyValuePanel": an object's title over rows of
    /// key and value (TitledRowsPanel), which CmdShowKeyValuePanel fills and shows and
    /// CmdHideKeyValuePanel hides. It starts hidden.
    /// </summary>
    public class KeyValuePanel : TitledRowsPanel
    {
        public static KeyValuePanel Instance { get; private set; }

        void Awake()
        {
            Instance = this;
            MakeRows();
            DefaultValues();
            Show(false);
        }
    }
}

/*
 * Lazily created single instance that lets script code subscribe callbacks to events owned by the
 * command manager, the 3D panel switcher and the selector. Each Add method attaches the callback
 * with +=, so calling it twice runs the handler twice per event, and nothing here removes a
 * handler.
 */
namespace Dranonor
{
    public class ScriptEventManager
    {
        private static ScriptEventManager instance;

        public static ScriptEventManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new ScriptEventManager();

                return instance;
            }
        }

        public void AddOnPlacementCreatedEvent(CommandEventManager.PlacementCreatedDelegate callback)
        {
            CommandEventManager.Instance.OnPlacementCreated += callback;
        }

        public void AddOnPlacementDeletedEvent(CommandEventManager.PlacementDeletedDelegate callback)
        {
            // The deleted-placement callback is attached to the OnPlacementDelegate event.
            CommandEventManager.Instance.OnPlacementDelegate += callback;
        }

        public void AddOnFocusEvent(Switch3DPanel.FocusObjectDelegate callback)
        {
            Switch3DPanel.Instance.OnFocus += callback;
        }

        public void AddSelectionChangeEvent(Selector.ChangeSelectionDelegate callback)
        {
            Selector.Instance.OnSelectedComplete += callback;
        }

        public void AddSingleClickObjectEvent(Selector.SingleClickObjectDelegate callback)
        {
            Selector.Instance.OnObjectSingleClick += callback;
        }
    }
}

using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Modifiers shared by the whole scene, made once at start-up after the ModifierManager.
    /// SelectModifier tints the objects that mark themselves selected through it (PosPoint).
    /// </summary>
    public static class DefaultModifier
    {
        public const string SelectModifierName = "_default_select_modifier_";

        public static MaterialModifier SelectModifier { get; private set; }

        public static void InitModifiers()
        {
            SelectModifier = ModifierManager.Instance.CreateModifier<MaterialModifier>(SelectModifierName);
            SelectModifier.SetColor(SelectModifier.focusColor);
        }
    }
}

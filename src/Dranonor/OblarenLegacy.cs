using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// What the older editor app (GallaTo.OblarenApp) set up for itself and the apps of now still
    /// rely on. BaseApp calls SetupCustomBundle once every entry of the bundle library's data has
    /// been added.
    /// </summary>
    public static class OblarenLegacy
    {
        /// <summary>
        /// Id of the user-texture entry that starts an upload instead of placing anything; the
        /// editor's catalog click handler looks for it.
        /// </summary>
        public const string CustomAddID = "CustomAdd";

        /// <summary>
        /// Adds the library's own custom entry, the "add a texture" entry of the user's textures,
        /// unless the library data already brought one.
        /// </summary>
        public static void SetupCustomBundle()
        {
            BundleLibrary library = BundleLibrary.Instance;
            if (library == null || library.FindBundleObj(CustomAddID) != null)
            {
                return;
            }
            BundleObj customAdd = new BundleObj();
            customAdd.id = CustomAddID;
            customAdd.title = Language.get("添加");
            customAdd.icon = Resources.Load<Texture2D>("GUI/CatalogCustom/" + CustomAddID);
            customAdd.type = BundleType.Custom;
            library.AddBundleObj(customAdd);
        }
    }
}

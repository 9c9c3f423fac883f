namespace Dranonor
{
    /// <summary>
    /// 选中效果管理器. Every object asks Instance for its effect by class id. Instance hands the
    /// request to the effect manager set in _setting (for example HighlightSelectEffectManager);
    /// without one it makes a plain SelectEffect.
    /// </summary>
    public class SelectEffectManager
    {
        private static SelectEffectManager instance;

        public static SelectEffectManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SelectEffectManager();
                }
                return instance;
            }
            set { instance = value; }
        }

        public static Setting _setting = new Setting();

        /// <summary>
        /// Which effect manager makes the effects.
        /// </summary>
        public class Setting
        {
            private SelectEffectManager defaultManager;

            public void SetDefualtEffectManager(SelectEffectManager manager)
            {
                defaultManager = manager;
            }

            internal SelectEffectManager GetEffectManager(int clsId)
            {
                return defaultManager;
            }
        }

        public SelectEffect CreateEffect(int clsId)
        {
            SelectEffectManager manager = _setting.GetEffectManager(clsId);
            if (manager != null && manager != this)
            {
                return manager.CreateEffect();
            }
            return CreateEffect();
        }

        protected virtual SelectEffect CreateEffect()
        {
            return new SelectEffect();
        }
    }
}

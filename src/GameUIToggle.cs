using FMODUnity;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// A button that stands for an on/off choice and has a sound for each direction.
    /// </summary>
    public class GameUIToggle : GameUIButton
    {
        [SerializeField]
        private EventReference toggleOnSfx;
        [SerializeField]
        private EventReference toggleOffSfx;

        public EventReference GetToggleOnSfx()
        {
            return toggleOnSfx;
        }

        public EventReference GetToggleOffSfx()
        {
            return toggleOffSfx;
        }
    }
}

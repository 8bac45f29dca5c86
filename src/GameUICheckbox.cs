/*
 * Button variant that keeps a checked flag and mirrors it onto a check-mark image. Setting
 * IsChecked updates the mark, and Toggle flips the flag and plays the on or off sound when an
 * application binding exists. The serialized _isChecked is shown on the image only once IsChecked
 * is set or RefreshChecked is called.
 */
using LansaLix.EcsEventSystem;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;

namespace LansaLix
{
    public class GameUICheckbox : GameUIButton
    {
        [SerializeField]
        bool _isChecked;
        [SerializeField]
        Image _checkMark;

        [SerializeField]
        private EventReference _toggleOnSFXCue;
        [SerializeField]
        private EventReference _toggleOffSFXCue;

        protected override System.Type GetDriverType()
        {
            return typeof(GameUIDriverCheckbox);
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                RefreshChecked();
            }
        }

        /// <summary>
        /// Sound is chosen after the flip, so the on cue plays when the box becomes checked. The
        /// new state is returned.
        /// </summary>
        public bool Toggle()
        {
            IsChecked = !IsChecked;
            if (_appBinding != null)
            {
                if (_isChecked)
                {
                    _appBinding.SendEvent(EventPlaySound.Create(_toggleOnSFXCue));
                }
                else
                {
                    _appBinding.SendEvent(EventPlaySound.Create(_toggleOffSFXCue));
                }
            }
            return _isChecked;
        }

        public void RefreshChecked()
        {
            // Requires _checkMark to be assigned.
            _checkMark.gameObject.SetActive(_isChecked);
        }
    }
}

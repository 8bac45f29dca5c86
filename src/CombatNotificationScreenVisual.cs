/*
 * Places pooled floating notification widgets on screen each frame and hands them out in turn.
 * Each active widget carries a world transform and a local text offset. After gameplay updates,
 * LateUpdate turns these two into a screen-space position that faces the main camera.
 * CombatNotificationScreen draws widgets from this pool through GetNextCombatNotificationUI.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    public sealed class CombatNotificationScreenVisual : BaseScreenVisual
    {
        [SerializeField] private List<CombatNotificationUI> combatNotificationUIs = new List<CombatNotificationUI>();

        public const string ResourceName = "CombatNotificationScreenVisual";
        public override string GetResourceName() => ResourceName;
        /// <summary>
        /// Starts at -1 so the first call to GetNextCombatNotificationUI returns index 0.
        /// </summary>
        private int lastCombatNotificationIndex = -1;
        
        
        /// <summary>
        /// Runs after the frame's Update calls, so positions reflect where the widgets were moved
        /// during that frame.
        /// </summary>
        void LateUpdate()
        {
            LateUpdateCombatNotifications();
        }

        private void LateUpdateCombatNotifications()
        {
            // With no main camera, widgets keep their last screen position until a camera is
            // available again.
            if (Camera.main == null)
                return;
            
            // Every widget is given the same rotation, facing along the camera's forward
            // direction.
            Quaternion rotation = Quaternion.LookRotation(Camera.main.transform.forward);

            for (int i = 0; i < this.combatNotificationUIs.Count; i++)
            {
                var combatNotificationUI = this.combatNotificationUIs[i];
                if (combatNotificationUI.gameObject.activeSelf == false)
                    continue;
                
                combatNotificationUI.WorldTransform.rotation = rotation;
                // Chains the widget's world transform with the text's local offset, so the offset
                // is rotated and scaled along with the widget.
                var textWorldMatrix = combatNotificationUI.WorldTransform.ToMatrix() * combatNotificationUI.TextLocalTransform.ToMatrix();
                Vector3 textWorldPos = textWorldMatrix.GetPosition();
                // The widget is positioned in screen space at the projected text point, and its
                // scale is copied from the world transform.
                combatNotificationUI.transform.position = Camera.main.WorldToScreenPoint(textWorldPos);
                combatNotificationUI.transform.localScale = combatNotificationUI.WorldTransform.scale;
            }
        }

        public void ToggleDebugVisibility(WorldScreen.VisualToggleType setToggleType, bool setIsEnabled)
        {
            // Only the PlayerHUD toggle affects these widgets; other toggle types are ignored.
            if (setToggleType == WorldScreen.VisualToggleType.PlayerHUD)
            {
                foreach (var combatNotificationUI in this.combatNotificationUIs)
                {
                    combatNotificationUI.ToggleDebugVisibility(setIsEnabled);
                }
            }
        }

        public CombatNotificationUI GetNextCombatNotificationUI()
        {
            // Cycles through the pool. With 3 widgets, calls return 0, 1, 2, then 0 again, so a
            // widget is handed out again after as many calls as there are widgets. The list needs
            // at least one entry, because an empty list makes the modulo throw
            // DivideByZeroException.
            lastCombatNotificationIndex = (lastCombatNotificationIndex + 1) % combatNotificationUIs.Count;
            return combatNotificationUIs[lastCombatNotificationIndex];
        }
    }
}

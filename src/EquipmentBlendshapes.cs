using UnityEngine;

namespace LansaLix {
    /// <summary>
    /// Placed on an equipment prefab: the body parts it covers. EquipmentVisualController sets the
    /// matching blend shapes of the body mesh so covered parts don't poke through.
    /// </summary>
    public class EquipmentBlendshapes : MonoBehaviour {
        public bool leftArmCovered;
        public bool rightArmCovered;
        public bool leftHandCovered;
        public bool rightHandCovered;
        public bool leftLegCovered;
        public bool rightLegCovered;
        public bool leftFootCovered;
        public bool rightFootCovered;
    }
}

/*
 * UI marker for an entity that is off screen. Set stores the tracked entity handle and shows the
 * object, and Clear puts back the invalid handle and hides it. While it is shown, callers fade it
 * through the canvas group alpha and turn the arrow image toward a direction vector.
 */
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix {
    public class OffscreenQuestIndicator : MonoBehaviour {
        [SerializeField]
        private Image arrowImage;

        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private Sprite standardArrowSprite;

        [SerializeField]
        private Sprite seasonalArrowSprite;

        public EntityHandle EntityHandle { get; private set; } = EntityHandle.InvalidEntity;


        public void Set(EntityHandle entityHandle) {
            EntityHandle = entityHandle;
            gameObject.SetActive(value: true);
        }

        public void Clear() {
            EntityHandle = EntityHandle.InvalidEntity;
            gameObject.SetActive(value: false);
        }

        public void SetAlpha(float alpha) {
            canvasGroup.alpha = alpha;
        }

        public void SetArrowType(bool seasonalQuest) {
            CoreUtilShared.NoOp(seasonalArrowSprite);
            // The standard sprite is assigned whatever value seasonalQuest has.
            arrowImage.sprite = standardArrowSprite;
        }

        public void SetArrowDirection(Vector3 direction) {
            // A zero-length direction has no defined angle, so the last rotation is kept.
            if (!Mathf.Approximately(direction.magnitude, 0f)) {
                float f = Mathf.Atan2(direction.y, direction.x);
                // Atan2 measures from +X. Subtracting 90 degrees gives rotation 0 for (0,1), -90
                // for (1,0) and 90 for (-1,0).
                float z = Mathf.Rad2Deg * f - 90f;
                arrowImage.transform.rotation = Quaternion.Euler(0f, 0f, z);
            }
        }
    }
}

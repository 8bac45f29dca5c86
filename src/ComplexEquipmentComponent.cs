/*
 * Gives every listed attachment joint a position, rotation and scale constraint when the object
 * wakes. Each constraint starts active but has no sources. SetConstraintTarget later adds one
 * full-weight source to every constraint on a given transform, so that transform follows the
 * target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;

namespace LansaLix
{
    public class ComplexEquipmentComponent : MonoBehaviour
    {
        [SerializeField]
        private List<Transform> equipmentAttachmentJoints = null;
        private void Awake()
        {
            // Joints are processed only here in Awake, so a joint added to the list afterwards
            // gets no constraints.
            foreach (Transform attachmentPoint in equipmentAttachmentJoints)
            {
                var constraintHost = attachmentPoint.gameObject;
                PositionConstraint posConstraint = constraintHost.AddComponent<PositionConstraint>();
                posConstraint.constraintActive = true;
                RotationConstraint rotConstraint = constraintHost.AddComponent<RotationConstraint>();
                rotConstraint.constraintActive = true;
                ScaleConstraint scaleConstraint = constraintHost.AddComponent<ScaleConstraint>();
                scaleConstraint.constraintActive = true;

            }
        }

        public List<Transform> EquipmentAttachmentJoints => equipmentAttachmentJoints;

        public void SetConstraintTarget(Transform target, Transform constranedObject)
        {
            ConstraintSource source = new ConstraintSource
            {
                sourceTransform = target,
                weight = 1.0f
            };
            // Every constraint on the object is reached through IConstraint, so the three added in
            // Awake all get the same source. Calling this again adds another source instead of
            // replacing the first one.
            IConstraint[] constraints = constranedObject.GetComponents<IConstraint>();
            foreach (IConstraint constraint in constraints)
            {
                constraint.AddSource(source);
            }
        }
    }
}

/*
 * Tags its GameObject with an FxConstraintLocationOption and holds no logic of its own.
 */
using UnityEngine;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxConstraintHelper Source Locator")]
    public class FxConstraintHelperSourceLocator : MonoBehaviour
    {
        public FxConstraintLocationOption attachmentOption;
    }
}

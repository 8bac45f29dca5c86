/*
 * Keeps one of several rig root objects active. Each public switch method turns off the object at
 * the current index, turns on the object at its fixed index (0 to 3), and records the new index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    [RequireComponent(typeof(Animator))]
    public class MimicVisualsController : MonoBehaviour
    {
        private Animator transitionAnimator;

        [SerializeField]
        private List<GameObject> RigRootObjects;

        /// <summary>
        /// Serialized so the inspector sets the starting rig. Switching assumes the object at this
        /// index is the one currently active.
        /// </summary>
        [SerializeField]
        private int currentActiveRigIndex;
        public int CurrentActiveRigIndex
        {
            get
            {
                return currentActiveRigIndex;
            }
            // Ignores a null list or an index outside 0 to Count - 1, keeping the old value
            // without logging anything.
            set
            {
                if(RigRootObjects == null)
                {
                    return;
                }

                if(value > RigRootObjects.Count - 1 || value < 0)
                {
                    return;
                }

                this.currentActiveRigIndex = value;
            }
        }

        public void SwitchRigsBase()
        {
            SwitchRigs(0);
        }

        public void SwitchRigsMM()
        {
            SwitchRigs(1);
        }
        public void SwitchRigsMC()
        {
            SwitchRigs(2);
        }

        public void SwitchRigsWV()
        {
            SwitchRigs(3);
        }

        private void SwitchRigs(int index)
        {
            RigRootObjects[currentActiveRigIndex].SetActive(false);
            RigRootObjects[index].SetActive(true);
            CurrentActiveRigIndex = index;
        }

        private void Start()
        {
            transitionAnimator = GetComponent<Animator>();
        }
    }
}

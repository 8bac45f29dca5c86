/*
 * Switches a boss between visual stages, where each stage is a group of game objects held in a
 * serializable wrapper. SwitchRigs checks the index, turns every object in the current group off
 * and every object in the chosen group on, then stores the index through the setter.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{

    [RequireComponent(typeof(Animator))]
    public class MultiStageBossVisualsController : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;

        [SerializeField]
        private List<GameObjectListWrapper> RigRootObjects;

        [SerializeField]
        private int currentActiveRigIndex;
        public int CurrentActiveRigIndex
        {
            get
            {
                return currentActiveRigIndex;
            }
            // Besides the range check, which logs an error, the setter needs an assigned animator.
            // Without one it returns silently and the stored index stays unchanged.
            set
            {
                if(RigRootObjects == null || this.animator == null)
                {
                    return;
                }

                if(value > RigRootObjects.Count - 1 || value < 0)
                {
                    Log.Error(LogGroups.Animation, $"{nameof(MultiStageBossVisualsController)} on {gameObject} has an been given an invalid index of {value} - visuals remain unchanged");
                    return;
                }
                currentActiveRigIndex = value;
            }
        }

        public void SwitchRigs(int index)
        {
            if (RigRootObjects == null)
            {
                return;
            }
            if(index > RigRootObjects.Count - 1 || index < 0)
            {
                Log.Error(LogGroups.Animation, $"{nameof(MultiStageBossVisualsController)} on {gameObject} has an been given an invalid index of {index} - visuals remain unchanged");
                return;
            }

            // Deactivation comes before activation, so passing the current index leaves that group
            // active.
            foreach(var go in RigRootObjects[currentActiveRigIndex].wrappedList)
            {
                go.SetActive(false);
            }

            foreach(var go in RigRootObjects[index].wrappedList)
            {
                go.SetActive(true);
            }

            CurrentActiveRigIndex = index;
        }
    }

    /// <summary>
    /// A wrapper class, because Unity's serializer cannot show a list of lists directly; each
    /// element holds one stage's objects.
    /// </summary>
    [System.Serializable]
    public class GameObjectListWrapper
    {
        public List<GameObject> wrappedList = new List<GameObject>();
    }
}

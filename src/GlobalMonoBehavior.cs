/*
 * Supplies one lazily created MonoBehaviour on a persistent GameObject, so code without a
 * component of its own still has a MonoBehaviour to use.
 */
using UnityEngine;

namespace LansaLix
{
    public static class GlobalMonoBehavior
    {
        //========================================================================
        // Members
        //========================================================================
        
        public class GlobalMonoBehaviorInst : MonoBehaviour
        {
        }
        
        //========================================================================

        static GameObject _gameObject;
        static GlobalMonoBehaviorInst _monoBehavior;
        
        //========================================================================
        // Properties
        //========================================================================
        
        public static MonoBehaviour Inst
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed component as null, so a
                // fresh GameObject and component are built on the next access after destruction.
                if (_monoBehavior == null)
                {
                    _gameObject = new GameObject("GlobalMonoBehaviorInst");
                    _monoBehavior = _gameObject.AddComponent<GlobalMonoBehaviorInst>();
                    // Without DontDestroyOnLoad the object would be removed on the next scene
                    // load.
                    GameObject.DontDestroyOnLoad(_gameObject);
                }

                return _monoBehavior;
            }
        }
    }
}

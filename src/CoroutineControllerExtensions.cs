using System.Collections;
using UnityEngine;

namespace LansaLix
{
    // Extending the functionality so we can get a CoroutineController object when starting a coroutine
    public static class CoroutineControllerExtensions
    {
        /// <summary>
        /// The caller keeps a handle to this single run of the routine on monoBehaviour.
        /// </summary>
        public static CoroutineController StartCoroutineController(this MonoBehaviour monoBehaviour, IEnumerator routine)
        {
            CoroutineController coroutineController = new CoroutineController();
            coroutineController.StartCoroutine(monoBehaviour, routine);
            return coroutineController;
        }
    }
}

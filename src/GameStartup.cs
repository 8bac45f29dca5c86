/*
 * Shows the loading screen image, waits one frame, then activates the app manager's object, so the
 * loading screen is already on before the app manager starts.
 */
using System.Collections;
using UnityEngine;

namespace LansaLix
{
    public class GameStartup : MonoBehaviour
    {
        [SerializeField]
        [AssertNotNull]
        private Transform loadingScreenImage;

        [SerializeField]
        [AssertNotNull]
        private AppManager appManager;

        private void Start()
        {
            StartCoroutine(Startup());
        }

        private IEnumerator Startup()
        {
            loadingScreenImage.gameObject.SetActive(true); 
            yield return null;
            appManager.gameObject.SetActive(true);
        }
    }
}

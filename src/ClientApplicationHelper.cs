/*
 * Exposes Unity's Application.Quit as a static call; the Unity editor ignores it.
 */
using UnityEngine;

namespace LansaLix
{
    public static class ClientApplicationHelper
    {
        public static void QuitGame()
        {
            Application.Quit();
        }
    }
}

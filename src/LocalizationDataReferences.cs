/*
 * Registers the serialized replacement-strings asset as an application resource under the
 * AllReplacementStringsData type name once the app is bound. OnDestroy unregisters that name, but
 * only when Start found a binding.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace LansaLix
{
   public class LocalizationDataReferences : MonoBehaviour
   {
      [SerializeField]
      [AssertNotNull]
      private AllReplacementStringsData allReplacementStrings;

      private ApplicationBinding appBinding;

      private void Start()
      {
         appBinding = gameObject.FindApplicationBinding(true);
         // With no binding found, nothing is registered and OnDestroy does nothing either.
         if (appBinding != null)
         {
            appBinding.NotifyWhenAppBound(delegate
            {
               appBinding.RegisterResource(nameof(AllReplacementStringsData), allReplacementStrings);
            });
         }
      }

      private void OnDestroy()
      {
         if (appBinding != null)
         {
            appBinding.UnRegisterResource(nameof(AllReplacementStringsData), this);
         }
      }
   }
}

/*
 * Adds a tooltip area to a caller's list through an extension-method call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
   public static class TooltipAreaHelper
   {
      public static void AppendToList(this ITooltipArea tooltip, List<ITooltipArea> areas)
      {
         areas.Add(tooltip);
      }
   }
}

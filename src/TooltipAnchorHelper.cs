/*
 * Converts a TooltipAnchor into a normalized point: x is 0 left, 0.5 middle, 1 right, and y is 0
 * bottom, 0.5 centre, 1 top.
 */
using UnityEngine;

namespace LansaLix
{
   public static class TooltipAnchorHelper
   {
      public static Vector2 ToVector2(this TooltipAnchor tooltipAnchor)
      {
         // Unknown values fall back to the centre. For example, RightBottom gives (1, 0).
         return tooltipAnchor switch
         {
            TooltipAnchor.RightTop => new Vector2(1, 1),
            TooltipAnchor.RightCenter => new Vector2(1, 0.5f),
            TooltipAnchor.RightBottom => new Vector2(1, 0),

            TooltipAnchor.LeftTop => new Vector2(0, 1),
            TooltipAnchor.LeftCenter => new Vector2(0, 0.5f),
            TooltipAnchor.LeftBottom => new Vector2(0, 0),

            TooltipAnchor.MiddleTop => new Vector2(0.5f, 1),
            TooltipAnchor.MiddleCenter => new Vector2(0.5f, 0.5f),
            TooltipAnchor.MiddleBottom => new Vector2(0.5f, 0),
            _ => new Vector2(0.5f, 0.5f)
         };
      }
   }
}

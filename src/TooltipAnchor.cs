/*
 * Tooltip anchor points with explicit values, three per side: right 0 to 2, left 3 to 5, middle 6
 * to 8.
 */
namespace LansaLix
{
    public enum TooltipAnchor
    {
        RightTop = 0,
        RightCenter = 1,
        RightBottom = 2,
        LeftTop = 3,
        LeftCenter = 4,
        LeftBottom = 5,
        MiddleTop = 6,
        MiddleCenter = 7,
        MiddleBottom = 8,
    }
}

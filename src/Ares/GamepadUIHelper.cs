/*
 * Maps directional input onto a 3x3 grid of layer locations, and for each starting cell and
 * direction gives an ordered list of cells to try. GetRegionDirection turns a stick vector into
 * one of eight compass sectors, named with the same location values. TryGetNextLocation takes that
 * value and the current cell and looks up the list in a two-level table. Each of the nine per-cell
 * tables holds all nine keys, with null where the direction points off the grid, at the cell
 * itself or at Center. Returned lists are the shared stored instances, so editing one changes
 * every later lookup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
  public static class GamepadUIHelper
  {
    /// <summary>
    /// Moving right from TopLeft takes rows from the current one downward, with the nearer cell of
    /// each row first: Top/TopRight, then Center/Right, then Bottom/BottomRight. Every corner's
    /// straight move along an edge (topLeftToBottom, topRightToLeft, bottomLeftToRight and the
    /// rest) uses this same pairing, rotated or mirrored.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> topLeftToRight = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.TopRight,
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.Right,
      GamepadUILayerLocation.Bottom,
      GamepadUILayerLocation.BottomRight
    };
    /// <summary>
    /// Diagonal move from a corner: Center first, then the opposite corner, then the two cells left
    /// between them. The other three corner diagonals have the same shape.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> topLeftToBottomRight = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.BottomRight,
      GamepadUILayerLocation.Right,
      GamepadUILayerLocation.Bottom
    };
    /// <summary>
    /// Same pairing as topLeftToRight turned on its side: columns go from the left edge rightward,
    /// with the nearer cell first in each, so Left comes before BottomLeft and Center before
    /// Bottom.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> topLeftToBottom = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Left,
      GamepadUILayerLocation.BottomLeft,
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.Bottom,
      GamepadUILayerLocation.Right,
      GamepadUILayerLocation.BottomRight
    };
    /// <summary>
    /// From TopLeft only Right, Bottom and BottomRight have lists. The other six keys are null,
    /// because they point up or left off the grid, at Center, or at TopLeft itself.
    /// </summary>
    private static readonly Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>> topLeftLayoutLocations = new Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>>()
    {
      {
        GamepadUILayerLocation.TopLeft,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Top,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.TopRight,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Left,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Center,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Right,
        GamepadUIHelper.topLeftToRight
      },
      {
        GamepadUILayerLocation.BottomLeft,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Bottom,
        GamepadUIHelper.topLeftToBottom
      },
      {
        GamepadUILayerLocation.BottomRight,
        GamepadUIHelper.topLeftToBottomRight
      }
    };
    /// <summary>
    /// Sideways move along an edge: the whole neighbouring column, starting on the current row and
    /// moving away from it (TopLeft, Left, BottomLeft).
    /// </summary>
    private static readonly List<GamepadUILayerLocation> topToLeft = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.TopLeft,
      GamepadUILayerLocation.Left,
      GamepadUILayerLocation.BottomLeft
    };
    /// <summary>
    /// Mirror of topToLeft for the right-hand column, again starting on the top row.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> topToRight = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.TopRight,
      GamepadUILayerLocation.Right,
      GamepadUILayerLocation.BottomRight
    };
    /// <summary>
    /// Diagonal move from an edge middle gives two cells: the diagonal neighbour, then the corner
    /// that lies in that direction. All eight such lists (topToBottomRight, leftToTopRight,
    /// rightToBottomLeft and so on) follow this shape.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> topToBottomLeft = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Left,
      GamepadUILayerLocation.BottomLeft
    };
    /// <summary>
    /// Straight move from an edge middle across the grid: the cell's own column first (Center, then
    /// Bottom), then the middle row's side cells (Left, Right), then the far row's side cells.
    /// leftToRight, rightToLeft and bottomToTop are built the same way, rotated.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> topToBottom = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.Bottom,
      GamepadUILayerLocation.Left,
      GamepadUILayerLocation.Right,
      GamepadUILayerLocation.BottomLeft,
      GamepadUILayerLocation.BottomRight
    };
    /// <summary>
    /// Mirror of topToBottomLeft: the diagonal neighbour Right, then the corner BottomRight.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> topToBottomRight = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Right,
      GamepadUILayerLocation.BottomRight
    };
    /// <summary>
    /// From Top the three upward keys and Center are null; every sideways or downward key has a
    /// list.
    /// </summary>
    private static readonly Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>> topLayoutLocations = new Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>>()
    {
      {
        GamepadUILayerLocation.TopLeft,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Top,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.TopRight,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Left,
        GamepadUIHelper.topToLeft
      },
      {
        GamepadUILayerLocation.Center,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Right,
        GamepadUIHelper.topToRight
      },
      {
        GamepadUILayerLocation.BottomLeft,
        GamepadUIHelper.topToBottomLeft
      },
      {
        GamepadUILayerLocation.Bottom,
        GamepadUIHelper.topToBottom
      },
      {
        GamepadUILayerLocation.BottomRight,
        GamepadUIHelper.topToBottomRight
      }
    };
    /// <summary>
    /// Mirror of topLeftToRight: Top/TopLeft, Center/Left, Bottom/BottomLeft, with the nearer cell
    /// of each row first.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> topRightToLeft = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.TopLeft,
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.Left,
      GamepadUILayerLocation.Bottom,
      GamepadUILayerLocation.BottomLeft
    };
    /// <summary>
    /// Center, then the opposite corner BottomLeft, then Left and Bottom.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> topRightToBottomLeft = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.BottomLeft,
      GamepadUILayerLocation.Left,
      GamepadUILayerLocation.Bottom
    };
    /// <summary>
    /// Columns from the right edge inward, nearer cell first: Right/BottomRight, Center/Bottom,
    /// Left/BottomLeft.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> topRightToBottom = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Right,
      GamepadUILayerLocation.BottomRight,
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.Bottom,
      GamepadUILayerLocation.Left,
      GamepadUILayerLocation.BottomLeft
    };
    /// <summary>
    /// Mirror of the TopLeft table: only Left, BottomLeft and Bottom lead anywhere from TopRight.
    /// </summary>
    private static readonly Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>> topRightLayoutLocations = new Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>>()
    {
      {
        GamepadUILayerLocation.TopLeft,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Top,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.TopRight,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Left,
        GamepadUIHelper.topRightToLeft
      },
      {
        GamepadUILayerLocation.Center,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Right,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.BottomLeft,
        GamepadUIHelper.topRightToBottomLeft
      },
      {
        GamepadUILayerLocation.Bottom,
        GamepadUIHelper.topRightToBottom
      },
      {
        GamepadUILayerLocation.BottomRight,
        (List<GamepadUILayerLocation>) null
      }
    };
    /// <summary>
    /// Going up from Left scans the top row from Left's own column outward, so TopLeft comes first
    /// and TopRight last. rightToTop scans it from the other end, while centerToTop starts straight
    /// above.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> leftToTop = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.TopLeft,
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.TopRight
    };
    /// <summary>
    /// Diagonal neighbour Top, then the corner TopRight.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> leftToTopRight = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.TopRight
    };
    /// <summary>
    /// Own row first (Center, Right), then the middle column (Top, Bottom), then the far column
    /// (TopRight, BottomRight).
    /// </summary>
    private static readonly List<GamepadUILayerLocation> leftToRight = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.Right,
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.Bottom,
      GamepadUILayerLocation.TopRight,
      GamepadUILayerLocation.BottomRight
    };
    /// <summary>
    /// Diagonal neighbour Bottom, then the corner BottomRight.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> leftToBottomRight = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Bottom,
      GamepadUILayerLocation.BottomRight
    };
    /// <summary>
    /// Bottom row scanned from Left's column outward: BottomLeft, Bottom, BottomRight.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> leftToBottom = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.BottomLeft,
      GamepadUILayerLocation.Bottom,
      GamepadUILayerLocation.BottomRight
    };
    /// <summary>
    /// From Left the three leftward keys and Center are null.
    /// </summary>
    private static readonly Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>> leftLayoutLocations = new Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>>()
    {
      {
        GamepadUILayerLocation.TopLeft,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Top,
        GamepadUIHelper.leftToTop
      },
      {
        GamepadUILayerLocation.TopRight,
        GamepadUIHelper.leftToTopRight
      },
      {
        GamepadUILayerLocation.Left,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Center,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Right,
        GamepadUIHelper.leftToRight
      },
      {
        GamepadUILayerLocation.BottomLeft,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Bottom,
        GamepadUIHelper.leftToBottom
      },
      {
        GamepadUILayerLocation.BottomRight,
        GamepadUIHelper.leftToBottomRight
      }
    };
    /// <summary>
    /// From Center a diagonal key yields only that corner. A straight key yields the adjacent cell
    /// followed by the two cells on either side of it (see centerToTop).
    /// </summary>
    private static readonly List<GamepadUILayerLocation> centerToTopLeft = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.TopLeft
    };
    /// <summary>
    /// Straight up from Center: Top, then the corners on either side of it, TopLeft before
    /// TopRight.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> centerToTop = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.TopLeft,
      GamepadUILayerLocation.TopRight
    };
    private static readonly List<GamepadUILayerLocation> centerToTopRight = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.TopRight
    };
    private static readonly List<GamepadUILayerLocation> centerToLeft = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Left,
      GamepadUILayerLocation.TopLeft,
      GamepadUILayerLocation.BottomLeft
    };
    /// <summary>
    /// Right, then the corners above and below it.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> centerToRight = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Right,
      GamepadUILayerLocation.TopRight,
      GamepadUILayerLocation.BottomRight
    };
    private static readonly List<GamepadUILayerLocation> centerToBottomLeft = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.BottomLeft
    };
    /// <summary>
    /// Bottom, then the corners on either side of it.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> centerToBottom = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Bottom,
      GamepadUILayerLocation.BottomLeft,
      GamepadUILayerLocation.BottomRight
    };
    private static readonly List<GamepadUILayerLocation> centerToBottomRight = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.BottomRight
    };
    /// <summary>
    /// The only per-cell table where eight keys have lists; Center to Center is its single null
    /// entry.
    /// </summary>
    private static readonly Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>> centerLocations = new Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>>()
    {
      {
        GamepadUILayerLocation.TopLeft,
        GamepadUIHelper.centerToTopLeft
      },
      {
        GamepadUILayerLocation.Top,
        GamepadUIHelper.centerToTop
      },
      {
        GamepadUILayerLocation.TopRight,
        GamepadUIHelper.centerToTopRight
      },
      {
        GamepadUILayerLocation.Left,
        GamepadUIHelper.centerToLeft
      },
      {
        GamepadUILayerLocation.Center,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Right,
        GamepadUIHelper.centerToRight
      },
      {
        GamepadUILayerLocation.BottomLeft,
        GamepadUIHelper.centerToBottomLeft
      },
      {
        GamepadUILayerLocation.Bottom,
        GamepadUIHelper.centerToBottom
      },
      {
        GamepadUILayerLocation.BottomRight,
        GamepadUIHelper.centerToBottomRight
      }
    };
    /// <summary>
    /// Top row read from right to left, starting directly above Right.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> rightToTop = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.TopRight,
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.TopLeft
    };
    /// <summary>
    /// Diagonal neighbour Top, then the corner TopLeft.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> rightToTopLeft = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.TopLeft
    };
    /// <summary>
    /// Mirror of leftToRight: Center and Left, then Top and Bottom, then TopLeft and BottomLeft.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> rightToLeft = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.Left,
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.Bottom,
      GamepadUILayerLocation.TopLeft,
      GamepadUILayerLocation.BottomLeft
    };
    private static readonly List<GamepadUILayerLocation> rightToBottomLeft = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Bottom,
      GamepadUILayerLocation.BottomLeft
    };
    /// <summary>
    /// Bottom row read from right to left, starting directly below Right.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> rightToBottom = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.BottomRight,
      GamepadUILayerLocation.Bottom,
      GamepadUILayerLocation.BottomLeft
    };
    /// <summary>
    /// From Right the three rightward keys and Center are null.
    /// </summary>
    private static readonly Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>> rightLocations = new Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>>()
    {
      {
        GamepadUILayerLocation.TopLeft,
        GamepadUIHelper.rightToTopLeft
      },
      {
        GamepadUILayerLocation.Top,
        GamepadUIHelper.rightToTop
      },
      {
        GamepadUILayerLocation.TopRight,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Left,
        GamepadUIHelper.rightToLeft
      },
      {
        GamepadUILayerLocation.Center,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Right,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.BottomLeft,
        GamepadUIHelper.rightToBottomLeft
      },
      {
        GamepadUILayerLocation.Bottom,
        GamepadUIHelper.rightToBottom
      },
      {
        GamepadUILayerLocation.BottomRight,
        (List<GamepadUILayerLocation>) null
      }
    };
    /// <summary>
    /// Columns from the left edge rightward, nearer cell first: Left/TopLeft, Center/Top,
    /// Right/TopRight.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> bottomLeftToTop = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Left,
      GamepadUILayerLocation.TopLeft,
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.Right,
      GamepadUILayerLocation.TopRight
    };
    /// <summary>
    /// Center, then the opposite corner TopRight, then Top and Right.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> bottomLeftToTopRight = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.TopRight,
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.Right
    };
    /// <summary>
    /// Rows from the bottom upward, nearer cell first: Bottom/BottomRight, Center/Right,
    /// Top/TopRight.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> bottomLeftToRight = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Bottom,
      GamepadUILayerLocation.BottomRight,
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.Right,
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.TopRight
    };
    /// <summary>
    /// Only Top, TopRight and Right have lists from BottomLeft; this is the TopLeft table mirrored
    /// vertically.
    /// </summary>
    private static readonly Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>> bottomLeftLocations = new Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>>()
    {
      {
        GamepadUILayerLocation.TopLeft,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Top,
        GamepadUIHelper.bottomLeftToTop
      },
      {
        GamepadUILayerLocation.TopRight,
        GamepadUIHelper.bottomLeftToTopRight
      },
      {
        GamepadUILayerLocation.Left,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Center,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Right,
        GamepadUIHelper.bottomLeftToRight
      },
      {
        GamepadUILayerLocation.BottomLeft,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Bottom,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.BottomRight,
        (List<GamepadUILayerLocation>) null
      }
    };
    private static readonly List<GamepadUILayerLocation> bottomToTopLeft = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Left,
      GamepadUILayerLocation.TopLeft
    };
    /// <summary>
    /// Mirror of topToBottom: Center and Top, then Left and Right, then TopLeft and TopRight.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> bottomToTop = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.Left,
      GamepadUILayerLocation.Right,
      GamepadUILayerLocation.TopLeft,
      GamepadUILayerLocation.TopRight
    };
    private static readonly List<GamepadUILayerLocation> bottomToTopRight = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Right,
      GamepadUILayerLocation.TopRight
    };
    /// <summary>
    /// Left column read upward, starting from BottomLeft on Bottom's own row.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> bottomToLeft = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.BottomLeft,
      GamepadUILayerLocation.Left,
      GamepadUILayerLocation.TopLeft
    };
    /// <summary>
    /// Right column read upward, starting from BottomRight on Bottom's own row.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> bottomToRight = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.BottomRight,
      GamepadUILayerLocation.Right,
      GamepadUILayerLocation.TopRight
    };
    /// <summary>
    /// From Bottom, the diagonal moves start with the sideways neighbour, for example Left before
    /// TopLeft. This ordering matches the Top table, where the sideways neighbour also comes
    /// first.
    /// </summary>
    private static readonly Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>> bottomLocations = new Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>>()
    {
      {
        GamepadUILayerLocation.TopLeft,
        GamepadUIHelper.bottomToTopLeft
      },
      {
        GamepadUILayerLocation.Top,
        GamepadUIHelper.bottomToTop
      },
      {
        GamepadUILayerLocation.TopRight,
        GamepadUIHelper.bottomToTopRight
      },
      {
        GamepadUILayerLocation.Left,
        GamepadUIHelper.bottomToLeft
      },
      {
        GamepadUILayerLocation.Center,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Right,
        GamepadUIHelper.bottomToRight
      },
      {
        GamepadUILayerLocation.BottomLeft,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Bottom,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.BottomRight,
        (List<GamepadUILayerLocation>) null
      }
    };
    /// <summary>
    /// Columns from the right edge leftward, nearer cell first: Right/TopRight, Center/Top,
    /// Left/TopLeft.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> bottomRightToTop = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Right,
      GamepadUILayerLocation.TopRight,
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.Left,
      GamepadUILayerLocation.TopLeft
    };
    /// <summary>
    /// Center, then the opposite corner TopLeft, then Top and Left.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> bottomRightToTopLeft = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.TopLeft,
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.Left
    };
    /// <summary>
    /// Rows from the bottom upward, nearer cell first: Bottom/BottomLeft, Center/Left, Top/TopLeft.
    /// </summary>
    private static readonly List<GamepadUILayerLocation> bottomRightToLeft = new List<GamepadUILayerLocation>()
    {
      GamepadUILayerLocation.Bottom,
      GamepadUILayerLocation.BottomLeft,
      GamepadUILayerLocation.Center,
      GamepadUILayerLocation.Left,
      GamepadUILayerLocation.Top,
      GamepadUILayerLocation.TopLeft
    };
    /// <summary>
    /// Only TopLeft, Top and Left lead anywhere from BottomRight.
    /// </summary>
    private static readonly Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>> bottomRightLocations = new Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>>()
    {
      {
        GamepadUILayerLocation.TopLeft,
        GamepadUIHelper.bottomRightToTopLeft
      },
      {
        GamepadUILayerLocation.Top,
        GamepadUIHelper.bottomRightToTop
      },
      {
        GamepadUILayerLocation.TopRight,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Left,
        GamepadUIHelper.bottomRightToLeft
      },
      {
        GamepadUILayerLocation.Center,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Right,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.BottomLeft,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.Bottom,
        (List<GamepadUILayerLocation>) null
      },
      {
        GamepadUILayerLocation.BottomRight,
        (List<GamepadUILayerLocation>) null
      }
    };
    /// <summary>
    /// Outer key is the current cell and inner key is the direction. Every non-null list starts
    /// with a cell next to the current one. Static initializers run in textual order, so this table
    /// must stay below the nine per-cell tables, and each of those below its lists. Declared
    /// earlier, a table would capture null. A null inner table makes TryGetNextLocation throw, and
    /// a null list comes back as a successful lookup with no cells.
    /// </summary>
    private static readonly Dictionary<GamepadUILayerLocation, Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>>> locationMappings = new Dictionary<GamepadUILayerLocation, Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>>>()
    {
      {
        GamepadUILayerLocation.TopLeft,
        GamepadUIHelper.topLeftLayoutLocations
      },
      {
        GamepadUILayerLocation.Top,
        GamepadUIHelper.topLayoutLocations
      },
      {
        GamepadUILayerLocation.TopRight,
        GamepadUIHelper.topRightLayoutLocations
      },
      {
        GamepadUILayerLocation.Left,
        GamepadUIHelper.leftLayoutLocations
      },
      {
        GamepadUILayerLocation.Center,
        GamepadUIHelper.centerLocations
      },
      {
        GamepadUILayerLocation.Right,
        GamepadUIHelper.rightLocations
      },
      {
        GamepadUILayerLocation.BottomLeft,
        GamepadUIHelper.bottomLeftLocations
      },
      {
        GamepadUILayerLocation.Bottom,
        GamepadUIHelper.bottomLocations
      },
      {
        GamepadUILayerLocation.BottomRight,
        GamepadUIHelper.bottomRightLocations
      }
    };

    /// <summary>
    /// Looks up the current cell's table, then the direction's list. It returns false only when a
    /// key is absent. For the nine values used here both keys exist, so a null entry (Top from
    /// TopLeft, say) returns true with nextLocation null. Callers must check the list as well as
    /// the result.
    /// </summary>
    public static bool TryGetNextLocation(
      GamepadUILayerLocation currentLocation,
      GamepadUILayerLocation direction,
      out List<GamepadUILayerLocation> nextLocation)
    {
      // Needed because && skips the inner TryGetValue when the outer lookup fails, and an out
      // parameter must be assigned on every path.
      nextLocation = (List<GamepadUILayerLocation>) null;
      Dictionary<GamepadUILayerLocation, List<GamepadUILayerLocation>> directionMappings;
      return GamepadUIHelper.locationMappings.TryGetValue(currentLocation, out directionMappings) && directionMappings.TryGetValue(direction, out nextLocation);
    }

    /// <summary>
    /// Splits the plane into eight 45-degree sectors centred on the compass directions and returns
    /// the matching location value.
    /// </summary>
    public static GamepadUILayerLocation GetRegionDirection(Vector2 input)
    {
      // SignedAngle is positive counter-clockwise, so negating it gives a clockwise bearing from
      // straight up: (1,0) gives -(-90) = 90, which lands in Right.
      float bearing = -Vector2.SignedAngle(Vector2.up, input);
      // Folds negative bearings into 180..360: (-1,0) gives -90, which becomes 270 (Left), and
      // (-1,1) gives -45, which becomes 315 (TopLeft).
      if ((double) bearing < 0.0)
        bearing = 360f + bearing;
      // Top is the only sector that wraps through 0, hence the || test covering 337.5 and up
      // together with below 22.5. Lower bounds are inclusive, so exactly 22.5 is TopRight, not
      // Top. Any finite bearing hits a sector; only NaN fails every test and falls through to
      // Center.
      return (double) bearing >= 292.5 && (double) bearing < 337.5 ? GamepadUILayerLocation.TopLeft : ((double) bearing >= 337.5 || (double) bearing < 22.5 ? GamepadUILayerLocation.Top : ((double) bearing >= 22.5 && (double) bearing < 67.5 ? GamepadUILayerLocation.TopRight : ((double) bearing >= 67.5 && (double) bearing < 112.5 ? GamepadUILayerLocation.Right : ((double) bearing >= 112.5 && (double) bearing < 157.5 ? GamepadUILayerLocation.BottomRight : ((double) bearing >= 157.5 && (double) bearing < 202.5 ? GamepadUILayerLocation.Bottom : ((double) bearing >= 202.5 && (double) bearing < 247.5 ? GamepadUILayerLocation.BottomLeft : ((double) bearing >= 247.5 && (double) bearing < 292.5 ? GamepadUILayerLocation.Left : GamepadUILayerLocation.Center)))))));
    }
  }
}

/*
 * Wires explicit Unity UI navigation between GameUIButtons laid out as lines and grids, and wraps
 * reading and setting the EventSystem selection. The grid helpers slice the flat button list into
 * rows and columns and pass each slice to SetButtonNavigation. The first pass runs along one axis
 * with links cleared, and the second runs along the other axis with existing links kept, so the
 * two passes combine. The helpers finish by pointing buttons next to a shorter remainder row or
 * column at that remainder's last button. A static gamepad flag, set from outside, gates
 * SetNavigationSelectable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LansaLix
{
    public static class NavigationHelper
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        private enum NavigationDirection
        {
            Up,
            Down,
            Left,
            Right,
        }

        /// <summary>
        /// Written only through SetIsUsingGamepad. While it is false, SetNavigationSelectable
        /// leaves the selection alone.
        /// </summary>
        public static bool IsUsingGamepad { get; private set; }

        public static void SetIsUsingGamepad(bool setIsUsingGamepad)
        {
            IsUsingGamepad = setIsUsingGamepad;
        }

        /// <summary>
        /// Extension that compares the selectable's GameObject with the EventSystem's current
        /// selection. It returns false for a null selectable or when no EventSystem exists.
        /// </summary>
        public static bool IsCurrentlySelectedInNavigation(this Selectable selectable)
        {
            if (selectable == null)
            {
                return false;
            }

            EventSystem eventSystem = EventSystem.current;
            return eventSystem != null && eventSystem.currentSelectedGameObject == selectable.gameObject;
        }

        /// <summary>
        /// Returns the event system's currently selected object. Null when there is no current
        /// EventSystem.
        /// </summary>
        public static GameObject GetCurrentSelectedObject()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null)
            {
                return eventSystem.currentSelectedGameObject;
            }

            return null;
        }

        /// <summary>
        /// Returns null when nothing is selected or when the selected object has no Selectable
        /// component.
        /// </summary>
        public static Selectable GetCurrentSelectedSelectable()
        {
            GameObject currentlySelectedObject = GetCurrentSelectedObject();
            if (currentlySelectedObject != null && currentlySelectedObject.TryGetComponent(out Selectable selectable))
            {
                return selectable;
            }

            return null;
        }

        /// <summary>
        /// Never changes the selection unless a gamepad is in use. Sets first-selected as well as
        /// the current selection.
        /// </summary>
        public static void SetNavigationSelectable(Selectable selectable)
        {
            if (!IsUsingGamepad)
            {
                return;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null && selectable != null)
            {
                eventSystem.firstSelectedGameObject = selectable.gameObject;
                eventSystem.SetSelectedGameObject(selectable.gameObject);
            }
        }

        /// <summary>
        /// Unlike SetNavigationSelectable, clearing is not gated on gamepad use, so it also runs
        /// with mouse input.
        /// </summary>
        public static void ClearNavigationSelectable()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null)
            {
                eventSystem.firstSelectedGameObject = null;
                eventSystem.SetSelectedGameObject(null);
            }
        }
        
        /// <summary>
        /// Expects buttons ordered column by column, each column being Count / numColumns long.
        /// E.g. with 6 buttons in 2 columns, [0,1,2] and [3,4,5] are linked up and down with old
        /// links cleared. Then the rows [0,3], [1,4] and [2,5] are linked left and right, keeping
        /// the vertical links.
        /// </summary>
        public static void SetGridButtonNavigationColumnFirst(IReadOnlyList<GameUIButton> buttons, int numColumns, bool reverseColumn = false)
        {
            var columnRowLength = buttons.Count / numColumns;
            for (var i = 0; i < numColumns; ++i)
            {
                var range = buttons.Skip(i * columnRowLength).Take(columnRowLength);
                // Reversing changes only the vertical chain, so up and down swap within each
                // column; the row pass still uses list order.
                if (reverseColumn)
                {
                    range = range.Reverse();
                }
            
                SetButtonNavigation(Axis.Vertical, range.ToList(), true);
            }
    
            for (var i = 0; i < columnRowLength; ++i)
            {
                var range = buttons.Skip(i).Take(1);
                for (var j = 1; j < numColumns; ++j)
                {
                    range = range.Append(buttons[i + j * columnRowLength]);
                }

                SetButtonNavigation(Axis.Horizontal, range.ToList(), false);
            }

            // handling unevenly sized columns
            var lastCountOffset = buttons.Count;
            // Walks backwards from the last full-length group, looking for the first pair where
            // the next group is shorter but not empty; the loop is skipped when all buttons fit in
            // one column. E.g. with 7 buttons in 2 columns, i starts at 1 and compares [3,4,5]
            // with [6], so 3, 4 and 5 get a right link to 6 where they have none yet.
            for (var i = lastCountOffset / columnRowLength - 1; i >= 0 && lastCountOffset != columnRowLength; --i)
            {
                var firstButtonSubset = buttons.Skip(i * columnRowLength).Take(columnRowLength);
                var secondButtonSubset = buttons.Skip((i + 1) * columnRowLength).Take(columnRowLength);
                if (firstButtonSubset.Count() == secondButtonSubset.Count() || secondButtonSubset.Count() == 0)
                {
                    continue;
                }

                var secondButtonCandidate = secondButtonSubset.Last();
                if (secondButtonCandidate == null)
                {
                    break;
                }
                
                foreach (var gameUIButton in firstButtonSubset)
                {
                    if (gameUIButton == null)
                    {
                        continue;
                    }

                    var gameUINav = gameUIButton.Button.navigation;
                    if (gameUINav.selectOnRight == null)
                    {
                        gameUINav.selectOnRight = secondButtonCandidate.GetSelectable();
                        gameUIButton.Button.navigation = gameUINav;
                    }
                }

                // Only the first uneven pair found gets patched.
                break;
            }
        }

        /// <summary>
        /// Same scheme as the column-first version, with rows in place of columns. Buttons are
        /// ordered row by row, each row being Count / numRows long. Rows are linked left and right
        /// first, then columns up and down. The buttons of the last full row above a shorter
        /// remainder get a down link to that remainder's last button.
        /// </summary>
        public static void SetGridButtonNavigationRowFirst(IReadOnlyList<GameUIButton> buttons, int numRows, bool reverseRow = false)
        {
            var rowLength = buttons.Count / numRows;
            for (var i = 0; i < numRows; ++i)
            {
                var range = buttons.Skip(i * rowLength).Take(rowLength);
                if (reverseRow)
                {
                    range = range.Reverse();
                }

                SetButtonNavigation(Axis.Horizontal, range.ToList(), true);
            }
    
            for (var i = 0; i < rowLength; ++i)
            {
                var range = buttons.Skip(i).Take(1);
                for (var j = 1; j < numRows; ++j)
                {
                    range = range.Append(buttons[i + j * rowLength]);
                }

                SetButtonNavigation(Axis.Vertical, range.ToList(), false);
            }

            // handling unevenly sized columns
            var lastCountOffset = buttons.Count;
            for (var i = lastCountOffset / rowLength - 1; i >= 0 && lastCountOffset != rowLength; --i)
            {
                var firstButtonSubset = buttons.Skip(i * rowLength).Take(rowLength);
                var secondButtonSubset = buttons.Skip((i + 1) * rowLength).Take(rowLength);
                var secondButtonSubsetCount = secondButtonSubset.Count();
                if (firstButtonSubset.Count() == secondButtonSubsetCount || secondButtonSubsetCount == 0)
                {
                    continue;
                }

                GameUIButton secondButtonCandidate = secondButtonSubset.Last();
                foreach (var gameUIButton in firstButtonSubset)
                {
                    if (gameUIButton == null)
                    {
                        continue;
                    }

                    var gameUINav = gameUIButton.Button.navigation;
                    // Only empty down links are filled, so the links from the column pass are
                    // kept.
                    if (gameUINav.selectOnDown == null && secondButtonCandidate != null)
                    {
                        gameUINav.selectOnDown = secondButtonCandidate.GetSelectable();
                        gameUIButton.Button.navigation = gameUINav;
                    }
                }

                break;
            }
        }

        public static void SetButtonNavigation(Axis axis, params GameUIButton[] buttons)
        {
            SetButtonNavigation(axis, true, buttons);
        }
        
        /// <summary>
        /// Null entries are dropped before linking, so the buttons on either side of a null become
        /// neighbours. The list overload below instead treats a null as a gap.
        /// </summary>
        public static void SetButtonNavigation(Axis axis, bool overrideNavigation = true, params GameUIButton[] buttons)
        {
            var bList = new List<GameUIButton>();
            foreach (var gameUIButton in buttons)
            {
                if (gameUIButton != null)
                {
                    bList.Add(gameUIButton);
                }
            }

            SetButtonNavigation(axis, bList, overrideNavigation);
        }

        /// <summary>
        /// Each non-null button is switched to explicit navigation. With overrideNavigation set,
        /// all four links are cleared first; without it, links along the other axis from an earlier
        /// call survive. A direction is written only when a neighbour is found, so the ends of a
        /// line get no wraparound link and, without override, keep their old target.
        /// </summary>
        public static void SetButtonNavigation(Axis axis, IReadOnlyList<GameUIButton> buttons, bool overrideNavigation = true)
        {
            var numButtons = buttons.Count;
            for (var i = 0; i < numButtons; ++i)
            {
                var button = buttons[i];
                if (button == null)
                {
                    continue;
                }

                var nav = button.Button.navigation;
                nav.mode = Navigation.Mode.Explicit;

                if (overrideNavigation)
                {
                    Selectable down = null, up = null, left = null, right = null;
                    nav.selectOnRight = null;
                    nav.selectOnLeft = left;
                    nav.selectOnDown = down;
                    nav.selectOnUp = up;
                }

                if (button != null)
                {
                    if (axis == Axis.Vertical)
                    {
                        InnerSetButtonNavigation(button, ref nav, NavigationDirection.Up, buttons);
                        InnerSetButtonNavigation(button, ref nav, NavigationDirection.Down, buttons);
                    }

                    if (axis == Axis.Horizontal)
                    {
                        InnerSetButtonNavigation(button, ref nav, NavigationDirection.Left, buttons);
                        InnerSetButtonNavigation(button, ref nav, NavigationDirection.Right, buttons);
                    }

                    button.Button.navigation = nav;
                }
            }
        }

        /// <summary>
        /// Finds the button's position with IEnumerableUtility.IndexOf and looks one step up or
        /// left (-1), or down or right (+1). A null, the button itself or a linked neighbour all
        /// end the loop, so only the adjacent slot is ever linked. E.g. in [A, null, B], A gets no
        /// right link and B gets no left link. Nothing is linked past either end of the list.
        /// </summary>
        private static void InnerSetButtonNavigation(GameUIButton selfButton, ref Navigation navigation, NavigationDirection navDir, IReadOnlyList<GameUIButton> buttons)
        {
            var buttonIndex = IEnumerableUtility.IndexOf(buttons, selfButton);
            var offset = navDir is NavigationDirection.Up or NavigationDirection.Left ? -1 : 1;
            var numButtons = buttons.Count;
            for (buttonIndex += offset; buttonIndex >= 0 && buttonIndex < numButtons; buttonIndex += offset)
            {
                var candidate = buttons[buttonIndex];
                if (candidate == null)
                {
                    break;
                }

                if (candidate == selfButton)
                {
                    break;
                }
                
                if (candidate != null)
                {
                    switch (navDir)
                    {
                        case NavigationDirection.Up: navigation.selectOnUp = candidate.GetSelectable(); break;
                        case NavigationDirection.Down: navigation.selectOnDown = candidate.GetSelectable(); break;
                        case NavigationDirection.Left: navigation.selectOnLeft = candidate.GetSelectable(); break;
                        case NavigationDirection.Right: navigation.selectOnRight = candidate.GetSelectable(); break;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Alternating rows of differing length. Ex:
        /// *****
        /// ****
        /// *****
        /// ****
        /// </summary>
        public static void SetGridButtonAlternatingRows(List<GameUIButton> buttons, int firstRowLength, int secondRowLength)
        {
            // For the example above (firstRowLength 5, secondRowLength 4), the first short row
            // ends at 5 + 4 = 9, so a null is inserted at 9. Another is inserted every 2 × 5 = 10
            // slots, at 19, 29 and so on, which makes every row rowLength slots wide. If the first
            // row is the shorter one, padding starts right after it at firstRowLength.
            var firstRowPlusSecondRowLength = firstRowLength > secondRowLength ? firstRowLength + secondRowLength : firstRowLength;
            var nullCount = Math.Abs(firstRowLength - secondRowLength);
            var rowLength = Math.Max(firstRowLength, secondRowLength);
            
            // The nulls are inserted into the caller's list, which therefore grows. The Count test
            // is rechecked after each round of insertions.
            for (int i = firstRowPlusSecondRowLength; i < buttons.Count; i += rowLength * 2)
            {
                for (var j = 0; j < nullCount; ++j)
                {
                    buttons.Insert(i + j, null);
                }
            }
            
            SetGridButtonNavigationWithNullElements(buttons, rowLength);
        }

        /// <summary>
        /// Lays out buttons row by row, rowLength per row, treating null entries as empty cells.
        /// Nulls are appended to the caller's list to fill the last row; e.g. 7 buttons with
        /// rowLength 3 get 2 nulls, giving the rows [0,1,2], [3,4,5] and [6,null,null]. Rows are
        /// linked left and right with links cleared, then columns up and down with links kept.
        /// Nulls block links, so cells beside a gap get no link in that direction.
        /// </summary>
        public static void SetGridButtonNavigationWithNullElements(List<GameUIButton> buttons, int rowLength)
        {
            // The pooled list holds each row as a lazy Skip/Take view over buttons. These views
            // stay consistent because the list is not changed after padding. The using scope is
            // disposed when the method exits.
            using var listScope = GenericPools.GetList<IEnumerable<GameUIButton>>(out var rowList);
            
            // fill in any missing buttons for uneven number of buttons
            var numMissingButtons = buttons.Count % rowLength;
            for (var i = 0; i < rowLength - numMissingButtons; ++i)
            {
                buttons.Add(null);
            }

            var rowCount = buttons.Count / rowLength;
            for (var i = 0; i < rowCount; ++i)
            {
                var range = buttons.Skip(i * rowLength).Take(rowLength);
                rowList.Add(range);
                
                SetButtonNavigation(Axis.Horizontal, range.ToList(), true);
            }
    
            for (var i = 0; i < rowLength; ++i)
            {
                var range = buttons.Skip(i).Take(1);
                for (var j = 1; j < rowCount; ++j)
                {
                    var index = i + j * rowLength;
                    if (index >= buttons.Count)
                    {
                        continue;
                    }
                    
                    range = range.Append(buttons[index]);
                }

                SetButtonNavigation(Axis.Vertical, range.ToList(), false);
            }
            
            // A final pass fills the gaps left by null cells. Each button in a row with no down
            // link is pointed at the last real button of the next row. The last real button of
            // each later row, if it has no up link, is pointed at the last real button of the row
            // above. E.g. with [3,4,5] over [6,null,null], 4 and 5 get a down link to 6, and 6
            // keeps its up link to 3 from the column pass.
            for (var i = 0; i < rowList.Count; i++)
            {
                if (i < rowList.Count - 1)
                {
                    if (i + 1 >= rowList.Count)
                    {
                        break;
                    }
                
                    // If the following row holds only nulls, the whole method ends here, so no
                    // later row is patched.
                    if (rowList[i + 1].All(b => b == null))
                    {
                        return;
                    }

                    var testButton = rowList[i + 1].Last(b => b != null);
                    if (testButton != null)
                    {
                        foreach (var gameUIButton in rowList[i])
                        {
                            if (gameUIButton == null)
                            {
                                continue;
                            }

                            var gameUINav = gameUIButton.Button.navigation;
                            if (gameUINav.selectOnDown == null)
                            {
                                gameUINav.selectOnDown = testButton.GetSelectable();
                                gameUIButton.Button.navigation = gameUINav;
                            }
                        }
                    }
                }
                
                if (i != 0)
                {
                    var testButton = rowList[i].Last(b => b != null);
                    if (testButton == null)
                    {
                        continue;
                    }

                    var uiButton = testButton.Button;
                    if (uiButton == null)
                    {
                        continue;
                    }

                    if (uiButton.navigation.selectOnUp == null)
                    {
                        var topButton = rowList[i - 1].Last(b => b != null);
                        if (topButton == null)
                        {
                            continue;
                        }

                        var gameUINav = uiButton.navigation;
                        gameUINav.selectOnUp = topButton.GetSelectable();
                        uiButton.navigation = gameUINav;
                    }
                }
            }
        }

        /// <summary>
        /// Passes the same four targets to SetOverrideNavigation on every non-null button. The
        /// params overload below does the same for buttons listed inline.
        /// </summary>
        public static void SetNavigationOverrideForList(IReadOnlyList<GameUIButton> buttons, Selectable up = null, Selectable down = null, Selectable left = null, Selectable right = null)
        {
            foreach (var button in buttons)
            {
                if (button != null)
                {
                    button.SetOverrideNavigation(up, down, left, right);
                }
            }
        }

        public static void SetNavigationOverrideForList(Selectable up = null, Selectable down = null, Selectable left = null, Selectable right = null, params GameUIButton[] buttons)
        {
            foreach (var button in buttons)
            {
                if (button != null)
                {
                    button.SetOverrideNavigation(up, down, left, right);
                }
            }
        }
    }
}

/*
 * Tracks which page of a list is shown and keeps a localized page label and the step buttons, plus
 * optional first and last buttons, in line with it. Initialize must run before any paging: it
 * computes the page count, and on the first call only it shows page 0. SetPage is the only method
 * that writes CurrentPage, the label variables and the button states, and the Paginate methods are
 * wrappers over it. Every SetPage that changes anything sets RefreshNextTick so the owner can
 * redraw.
 */
using UnityEngine;
using UnityEngine.Localization.Components;

namespace LansaLix {
    public sealed class PaginationHelper
    {
        /// <summary>
        /// Only ever set to true within this class; nothing here clears it.
        /// </summary>
        public bool RefreshNextTick { get; set; } = false;
        public bool IsInitialized { get; private set; } = false;

        public int ItemsPerPage { get; private set; } = 0;
        public int NumItems { get; private set; } = 0;
        public int NumPages { get; private set; } = 0;
        /// <summary>
        /// Starts at -1 so the first SetPage(0) is not skipped as a repeat of the current page.
        /// </summary>
        public int CurrentPage { get; private set; } = -1;

        private readonly GameUIButton leftAllButton = null;
        private readonly GameUIButton leftButton;
        private readonly GameUIButton rightButton;
        private readonly GameUIButton rightAllButton = null;

        private readonly LocalizeStringEvent paginationLocEvent;

        public PaginationHelper(GameUIButton setLeftButton, GameUIButton setRightButton, LocalizeStringEvent setPaginationLocEvent)
        {
            leftButton = setLeftButton;
            rightButton = setRightButton;
            paginationLocEvent = setPaginationLocEvent;
        }

        public PaginationHelper(GameUIButton setLeftAllButton, GameUIButton setLeftButton, GameUIButton setRightButton, GameUIButton setRightAllButton, LocalizeStringEvent setPaginationLocEvent) :
            this(setLeftButton, setRightButton, setPaginationLocEvent)
        {
            leftAllButton = setLeftAllButton;
            rightAllButton = setRightAllButton;
        }

        public void Initialize(int setItemsPerPage, int setNumItems)
        {
            ItemsPerPage = setItemsPerPage;
            NumItems = setNumItems;
            // This is ceiling division: 23 items at 10 per page gives 2.3, which rounds up to 3
            // pages.
            NumPages = Mathf.CeilToInt((float)NumItems / (float)ItemsPerPage);

            // Later calls only refresh the three counts. CurrentPage, the label and the buttons
            // stay as they were until the next SetPage.
            if (!IsInitialized)
            {
                IsInitialized = true;
                SetPage(0);
            }
        }

        public void PaginateLeftAll()
        {
            SetPage(0, false);
        }

        public void PaginateLeft()
        {
            SetPage(CurrentPage - 1, false);
        }

        public void PaginateRight()
        {
            SetPage(CurrentPage + 1, false);
        }

        public void PaginateRightAll()
        {
            SetPage(NumPages - 1, false);
        }

        public void SetPage(int nextPage, bool forceRender = false)
        {
            if (!IsInitialized)
            {
                Log.Warning(LogGroups.UI, "Cannot set the page of the PaginationHelper because it is not initialized.");
                return;
            }

            // An empty list shows 0 of 0 and disables every button. CurrentPage becomes 0, not -1.
            if (NumItems <= 0)
            {
                CurrentPage = 0;

                LocalizationHelper.SetIntVariable(paginationLocEvent, "currentPage", 0);
                LocalizationHelper.SetIntVariable(paginationLocEvent, "numPages", 0);

                leftButton.SetState(GameUIButton.StateType.Disabled);
                leftButton.Button.interactable = false;

                rightButton.SetState(GameUIButton.StateType.Disabled);
                rightButton.Button.interactable = false;

                if (leftAllButton != null)
                {
                    leftAllButton.SetState(GameUIButton.StateType.Disabled);
                    leftAllButton.Button.interactable = false;
                }

                if (rightAllButton != null)
                {
                    rightAllButton.SetState(GameUIButton.StateType.Disabled);
                    rightAllButton.Button.interactable = false;
                }

                RefreshNextTick = true;
                return;
            }

            // Out-of-range requests are ignored, such as PaginateLeft on page 0 or PaginateRight
            // on the last page. With forceRender, the page resets to 0 and a redraw is flagged,
            // but the label and buttons are not touched on this path.
            if (nextPage < 0 || nextPage >= NumPages)
            {
                if (forceRender)
                {
                    CurrentPage = 0;
                    RefreshNextTick = true;
                }

                return;
            }

            // Skips work when moving to the page already shown, for example PaginateLeftAll while
            // on page 0.
            if (!forceRender && nextPage == CurrentPage)
            {
                return;
            }

            CurrentPage = nextPage;

            // The label is one-based, so CurrentPage 2 with 3 pages displays as page 3 of 3.
            LocalizationHelper.SetIntVariable(paginationLocEvent, "currentPage", CurrentPage + 1);
            LocalizationHelper.SetIntVariable(paginationLocEvent, "numPages", NumPages);

            leftButton.SetState(CurrentPage > 0 ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled);
            leftButton.Button.interactable = leftButton.State == GameUIButton.StateType.Enabled;

            // Right stays enabled while a later page exists. With 3 pages, index 1 gives 2 < 3 and
            // is enabled, while index 2 gives 3 < 3 and is disabled.
            rightButton.SetState(CurrentPage + 1 < NumPages ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled);
            rightButton.Button.interactable = rightButton.State == GameUIButton.StateType.Enabled;

            // The first and last buttons copy their single-step neighbours, because both lead
            // nowhere from the first or last page.
            if (leftAllButton != null)
            {
                leftAllButton.SetState(leftButton.State);
                leftAllButton.Button.interactable = leftButton.Button.interactable;
            }

            if (rightAllButton != null)
            {
                rightAllButton.SetState(rightButton.State);
                rightAllButton.Button.interactable = rightButton.Button.interactable;
            }

            RefreshNextTick = true;
        }
    }
}

/*
 * Arranges child navigation elements in a row or column and wires Unity's explicit Navigation
 * between neighbours, optionally wrapping from last to first. Children are found once, from
 * overrideNavChildren or by searching the transform tree, then cached in navChildren and filtered
 * to navigable ones on each use; ResetNavChildren forces a new search. RefreshNavigation, or a
 * parent's SetNavigation, passes a Navigation down, and each child's SetNavigation repeats the
 * process. Nested groups thus resolve through GetNavigationTarget until a Selectable is reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public class NavigationGroup : MonoBehaviour, IExplicitNavElement
    {
        public enum Direction
        {
            Up,
            Down,
            Left,
            Right
        }

        [SerializeField]
        private RectTransform.Axis axis;

        [SerializeField]
        private bool wrap;

        [SerializeField]
        private List<GameObject> overrideNavChildren;

        [SerializeField]
        private GameObject overridePriorityTarget;

        /// <summary>
        /// Cached child list, unfiltered; null until first built and again after ResetNavChildren.
        /// </summary>
        private List<IExplicitNavElement> navChildren;

        /// <summary>
        /// Navigation handed to this group; it supplies the links that leave the group, since each
        /// child starts from a copy of it.
        /// </summary>
        private Navigation navigation;

        public bool CanBeNavigated()
        {
            // A group with no navigable children counts as not navigable, so a parent group
            // filters it out.
            return base.isActiveAndEnabled && !GetNavigatableChildren().IsNullOrEmpty();
        }

        public virtual void RefreshNavigation()
        {
            SetNavigation(new Navigation
            {
                mode = Navigation.Mode.Explicit
            });
        }

        public void SetNavigation(Navigation nav)
        {
            navigation = nav;
            SetNavigationOfChildren();
        }

        /// <summary>
        /// Chooses where focus lands when moving into this group. An active override target comes
        /// first, then a subclass priority target. Otherwise it picks the last child when moving
        /// Left in a row or Up in a column, and the first child for every other direction. The
        /// chosen element resolves the same direction itself, so entering a nested row while moving
        /// Left lands on its last child.
        /// </summary>
        public Selectable GetNavigationTarget(Direction moveDirection)
        {
            IExplicitNavElement explicitNavElement = null;
            // Only the target's own active flag is checked, not whether its parents are active.
            if ((bool)overridePriorityTarget && overridePriorityTarget.gameObject.activeSelf)
            {
                explicitNavElement = overridePriorityTarget.GetComponent<IExplicitNavElement>();
            }
            if (explicitNavElement == null)
            {
                explicitNavElement = GetPriorityNavigationTarget();
            }
            if (explicitNavElement == null)
            {
                if ((axis == RectTransform.Axis.Horizontal && moveDirection == Direction.Left) || (axis == RectTransform.Axis.Vertical && moveDirection == Direction.Up))
                {
                    IEnumerable<IExplicitNavElement> navigatableChildren = GetNavigatableChildren();
                    explicitNavElement = ((navigatableChildren != null) ? navigatableChildren.LastOrDefault() : null);
                }
                else
                {
                    IEnumerable<IExplicitNavElement> navigatableChildren = GetNavigatableChildren();
                    explicitNavElement = ((navigatableChildren != null) ? navigatableChildren.FirstOrDefault() : null);
                }
            }
            if (explicitNavElement == null)
            {
                return null;
            }
            return explicitNavElement.GetNavigationTarget(moveDirection);
        }

        public void ResetNavChildren()
        {
            navChildren = null;
        }

        protected virtual IExplicitNavElement GetPriorityNavigationTarget()
        {
            return null;
        }

        /// <summary>
        /// Entries in overrideNavChildren without an IExplicitNavElement become null and are
        /// dropped by the filter, as are children that currently cannot be navigated.
        /// </summary>
        protected virtual IEnumerable<IExplicitNavElement> GetNavigatableChildren()
        {
            if (navChildren == null)
            {
                if (!overrideNavChildren.IsNullOrEmpty())
                {
                    navChildren = overrideNavChildren.Select((GameObject c) => c.GetComponent<IExplicitNavElement>()).ToList();
                }
                else
                {
                    navChildren = new List<IExplicitNavElement>();
                    FindNavChildren(base.transform, navChildren);
                }
            }
            return navChildren.Where((IExplicitNavElement e) => e != null && e.CanBeNavigated());
        }

        protected virtual void SetNavigationOfChildren()
        {
            List<IExplicitNavElement> navigatableChildren = GetNavigatableChildren().ToList();
            for (int i = 0; i < navigatableChildren.Count; i++)
            {
                // Navigation is a struct, so each child gets its own copy; without wrap, the first
                // and last children keep the group's outer links on their open ends. For children
                // A, B and C in a row, B gets left from A.GetNavigationTarget(Left) and right from
                // C.GetNavigationTarget(Right); with wrap, A's left comes from C.
                Navigation nav = navigation;
                if (i > 0)
                {
                    SetPrevElement(ref nav, navigatableChildren[i - 1]);
                }
                else if (wrap)
                {
                    SetPrevElement(ref nav, navigatableChildren.Last());
                }
                if (i < navigatableChildren.Count - 1)
                {
                    SetNextElement(ref nav, navigatableChildren[i + 1]);
                }
                else if (wrap)
                {
                    SetNextElement(ref nav, navigatableChildren.First());
                }
                navigatableChildren[i].SetNavigation(nav);
            }
        }

        /// <summary>
        /// The movement direction is passed to the neighbour, so a nested group picks its entry end
        /// by the rule in GetNavigationTarget.
        /// </summary>
        private void SetPrevElement(ref Navigation nav, IExplicitNavElement element)
        {
            if (axis == RectTransform.Axis.Horizontal)
            {
                nav.selectOnLeft = element.GetNavigationTarget(Direction.Left);
            }
            else
            {
                nav.selectOnUp = element.GetNavigationTarget(Direction.Up);
            }
        }

        private void SetNextElement(ref Navigation nav, IExplicitNavElement element)
        {
            if (axis == RectTransform.Axis.Horizontal)
            {
                nav.selectOnRight = element.GetNavigationTarget(Direction.Right);
            }
            else
            {
                nav.selectOnDown = element.GetNavigationTarget(Direction.Down);
            }
        }

        /// <summary>
        /// Depth-first search that stops descending at each element it finds, so elements inside a
        /// nested group belong to that group and not to this one.
        /// </summary>
        private void FindNavChildren(Transform root, List<IExplicitNavElement> foundElements)
        {
            foreach (Transform child in root)
            {
                IExplicitNavElement component = child.GetComponent<IExplicitNavElement>();
                if (component != null)
                {
                    foundElements.Add(component);
                }
                else
                {
                    FindNavChildren(child, foundElements);
                }
            }
        }

        private string PrintNav(Navigation nav)
        {
            return $"{nav.mode}: ^{nav.selectOnUp} >{nav.selectOnRight} v{nav.selectOnDown} <{nav.selectOnLeft}";
        }

        /// <summary>
        /// Finds the child that is or contains ui and returns the entry target of the following
        /// child. Returns null when ui is in the last child, is not found, or is not a navigation
        /// element. The next child is entered with the cross-axis direction, which under
        /// GetNavigationTarget picks its first element when no priority target is set.
        /// </summary>
        public IGameUIComponent GetNextUI(IGameUIComponent ui)
        {
            if (ui is IExplicitNavElement element)
            {
                IEnumerable<IExplicitNavElement> navigatableChildren = GetNavigatableChildren();
                for (int i = 0; i < navigatableChildren.Count() - 1; i++)
                {
                    if (ElementContainsTarget(navigatableChildren.ElementAt(i), element))
                    {
                        return navigatableChildren.ElementAt(i + 1).GetNavigationTarget(GetNextDirection()) as IGameUIComponent;
                    }
                }
            }
            return null;
        }

        private static bool ElementContainsTarget(IExplicitNavElement element, IExplicitNavElement target)
        {
            if (element == target)
            {
                return true;
            }
            // Looks only into nested groups whose child cache has already been built, and uses
            // their unfiltered list.
            if (element is NavigationGroup navigationGroup && navigationGroup.navChildren != null)
            {
                foreach (IExplicitNavElement navChild in navigationGroup.navChildren)
                {
                    if (ElementContainsTarget(navChild, target))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gives the i-th child, and every selectable inside it if it is a group, the i-th target
        /// from each list, fetched with GetValueOrDefault.
        /// </summary>
        public void ApplyExternalNavTargets(List<Selectable> upNavTargets, List<Selectable> downNavTargets, List<Selectable> leftNavTargets, List<Selectable> rightNavTargets)
        {
            List<IExplicitNavElement> navigatableChildren = GetNavigatableChildren().ToList();
            for (int i = 0; i < navigatableChildren.Count; i++)
            {
                Navigation externalNav = new Navigation
                {
                    selectOnUp = upNavTargets.GetValueOrDefault(i),
                    selectOnDown = downNavTargets.GetValueOrDefault(i),
                    selectOnLeft = leftNavTargets.GetValueOrDefault(i),
                    selectOnRight = rightNavTargets.GetValueOrDefault(i)
                };
                ApplyExternalNavTargets(navigatableChildren[i], externalNav);
            }
        }

        private static void ApplyExternalNavTargets(IExplicitNavElement element, Navigation externalNav)
        {
            if (element is NavigationGroup navigationGroup)
            {
                foreach (IExplicitNavElement navigatableChild in navigationGroup.GetNavigatableChildren())
                {
                    ApplyExternalNavTargets(navigatableChild, externalNav);
                }
                return;
            }
            if (element is Selectable selectable)
            {
                Navigation navigation = selectable.navigation;
                // A direction is filled only where the selectable's current reference is null, so
                // links already set, such as those from SetNavigationOfChildren, are kept.
                navigation.selectOnUp = navigation.selectOnUp ?? externalNav.selectOnUp;
                navigation.selectOnDown = navigation.selectOnDown ?? externalNav.selectOnDown;
                navigation.selectOnLeft = navigation.selectOnLeft ?? externalNav.selectOnLeft;
                navigation.selectOnRight = navigation.selectOnRight ?? externalNav.selectOnRight;
                selectable.navigation = navigation;
            }
        }

        /// <summary>
        /// Returns the direction across the group's axis: Down for a row, Right for a column.
        /// </summary>
        private Direction GetNextDirection()
        {
            if (axis != RectTransform.Axis.Horizontal)
            {
                return Direction.Right;
            }
            return Direction.Down;
        }
    }
}

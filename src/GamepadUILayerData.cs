/*
 * Describes, for gamepad navigation, which screens occupy each of nine screen regions (four
 * corners, four edges and the center) and which regions are defaults. GamepadUILayerData is an
 * asset wrapping one GamepadUILayerRegions. That object holds a layer type, a list of default
 * locations and one GamepadUILayerElement per location, which GetElementAtLocation looks up. Each
 * element keeps candidate screen names stored as symbol hashes, and GetActiveScreenName picks the
 * one that is currently found and interactable in the ScreenSystem state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    [CreateAssetMenu(menuName = "Artemis/UI/GamepadUILayer")]
    public sealed class GamepadUILayerData : ScriptableObject
    {
        public const string ResourceName = "GamepadUILayerData";

        /// <summary>
        /// By default, Center is the only default location and every element has no screens.
        /// </summary>
        [SerializeField]
        private GamepadUILayerRegions regions = new GamepadUILayerRegions(GamepadUILayerLocation.Center);

        public GamepadUILayerData()
        {

        }

        public GamepadUILayerData(GamepadUILayerRegions setRegions)
        {
            regions = setRegions;
        }

        public GamepadUILayerRegions Regions
        {
            get { return regions; }
        }
    }

    [System.Serializable]
    public sealed class GamepadUILayerRegions
    {
        [SerializeField]
        private GamepadUILayerType gamepadUILayerType;

        [SerializeField]
        private List<GamepadUILayerLocation> defaultElementLocations = new List<GamepadUILayerLocation>();
        
        [SerializeField]
        private GamepadUILayerElement topLeftElement = new GamepadUILayerElement(GamepadUILayerLocation.TopLeft);
        [SerializeField]
        private GamepadUILayerElement topElement = new GamepadUILayerElement(GamepadUILayerLocation.Top);
        [SerializeField]
        private GamepadUILayerElement topRightElement = new GamepadUILayerElement(GamepadUILayerLocation.TopRight);
        [SerializeField]
        private GamepadUILayerElement leftElement = new GamepadUILayerElement(GamepadUILayerLocation.Left);
        [SerializeField]
        private GamepadUILayerElement centerElement = new GamepadUILayerElement(GamepadUILayerLocation.Center);
        [SerializeField]
        private GamepadUILayerElement rightElement = new GamepadUILayerElement(GamepadUILayerLocation.Right);
        [SerializeField]
        private GamepadUILayerElement bottomLeftElement = new GamepadUILayerElement(GamepadUILayerLocation.BottomLeft);
        [SerializeField]
        private GamepadUILayerElement bottomElement = new GamepadUILayerElement(GamepadUILayerLocation.Bottom);
        [SerializeField]
        private GamepadUILayerElement bottomRightElement = new GamepadUILayerElement(GamepadUILayerLocation.BottomRight);

        /// <summary>
        /// Leaves the default locations empty and every element without screens.
        /// </summary>
        public GamepadUILayerRegions()
        {
        }

        /// <summary>
        /// The given location becomes the only default. Elements keep their field initialisers with
        /// no screens.
        /// </summary>
        public GamepadUILayerRegions(GamepadUILayerLocation setDefaultLocation)
        {
            defaultElementLocations = new List<GamepadUILayerLocation>() { setDefaultLocation };
        }

        /// <summary>
        /// Makes Center the default and places the given screen there. The other eight elements
        /// stay empty.
        /// </summary>
        public GamepadUILayerRegions(ScreenName screenName)
        {
            defaultElementLocations = new List<GamepadUILayerLocation>() { GamepadUILayerLocation.Center };
            centerElement = new GamepadUILayerElement(GamepadUILayerLocation.Center, screenName);
        }

        public GamepadUILayerType GamepadUILayerType
        {
            get { return gamepadUILayerType; }
        }
        public IReadOnlyList<GamepadUILayerLocation> DefaultElementLocations
        {
            get { return defaultElementLocations; }
        }

        /// <summary>
        /// Each of the nine named locations maps to its own element. Any other value throws
        /// NotImplementedException.
        /// </summary>
        public GamepadUILayerElement GetElementAtLocation(GamepadUILayerLocation location)
        {
            switch (location)
            {
                case GamepadUILayerLocation.TopLeft: return topLeftElement;
                case GamepadUILayerLocation.Center: return centerElement;
                case GamepadUILayerLocation.Top: return topElement;
                case GamepadUILayerLocation.TopRight: return topRightElement;
                case GamepadUILayerLocation.Right: return rightElement;
                case GamepadUILayerLocation.BottomRight: return bottomRightElement;
                case GamepadUILayerLocation.Bottom: return bottomElement;
                case GamepadUILayerLocation.BottomLeft: return bottomLeftElement;
                case GamepadUILayerLocation.Left: return leftElement;
            }
            throw new System.NotImplementedException();
        }
    }

    [System.Serializable]
    public sealed class GamepadUILayerElement
    {
        /// <summary>
        /// Hidden because the location is fixed by the constructor that made the element.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private GamepadUILayerLocation gamepadUILayerLocation;

        public GamepadUILayerLocation GamepadUILayerLocation
        {
            get { return gamepadUILayerLocation; }
        }

        /// <summary>
        /// Wraps a screen name serialized as a symbol hash int. Reading it back yields None for an
        /// unknown hash.
        /// </summary>
        [System.Serializable]
        private class LayerScreenName
        {
            [SerializeField, CoreSymbolEnum(typeof(ScreenName), typeof(ScreenNameExtensions))]
            private int screenName;

            public LayerScreenName()
            {
                this.screenName = ScreenName.None.GetSymbolHashInt();
            }

            public LayerScreenName(ScreenName setScreenName)
            {
                this.screenName = setScreenName.GetSymbolHashInt();
            }
            
            public ScreenName ScreenName
            {
                get { return this.screenName.SymbolHashToScreenName(ScreenName.None); }
            }
            public void SetScreenName(ScreenName setScreenName)
            {
                this.screenName = setScreenName.GetSymbolHashInt();
            }
        }

        /// <summary>
        /// Candidate screens for this location, in priority order.
        /// </summary>
        [SerializeField]
        private List<LayerScreenName> layerScreenNames = new List<LayerScreenName>();

        /// <summary>
        /// Leaves the location at its enum default and the candidate list empty.
        /// </summary>
        public GamepadUILayerElement()
        {

        }
        
        public GamepadUILayerElement(GamepadUILayerLocation setGamepadUILayerLocation)
        {
            this.gamepadUILayerLocation = setGamepadUILayerLocation;
        }

        public GamepadUILayerElement(GamepadUILayerLocation setGamepadUILayerLocation, ScreenName setScreenName)
        {
            this.gamepadUILayerLocation = setGamepadUILayerLocation;
            this.layerScreenNames.Add(new LayerScreenName(setScreenName));
        }

        public void AddScreenName(ScreenName screenName)
        {
            layerScreenNames.Add(new LayerScreenName(screenName));
        }

        public ScreenName GetActiveScreenName(ScreenSystem.State screenState)
        {
            // A single candidate is returned without consulting screenState, even if that screen
            // is not open.
            if (layerScreenNames.Count == 1)
            {
                return layerScreenNames[0].ScreenName;
            }            
            // The first candidate whose screen exists and has an interactable visual wins, so list
            // order sets priority.
            foreach (var layerScreenName in layerScreenNames)
            {
                var screen = screenState.FindScreen(layerScreenName.ScreenName);
                if (screen != null)
                {
                    var visual = screen.GetVisualRo();
                    if (visual != null && visual.IsInteractable())
                    {
                        return layerScreenName.ScreenName;
                    }
                }
            }
            // Also the result for an empty list or when no candidate is interactable.
            return ScreenName.None;
        }
    }
}

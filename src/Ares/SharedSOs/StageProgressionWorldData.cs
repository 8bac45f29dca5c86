/*
 * Describes a world in stage progression: its ID, a localization key for its name, and a list of
 * 2D positions for its points of interest.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class StageProgressionWorldData : INameable
    {
        [SerializeField] private string worldId = string.Empty;
        [Localize(false)]
        [SerializeField] private string worldName = string.Empty;
        [SerializeField] private List<Vector2> poiPositions = new List<Vector2>();

        public string WorldId => this.worldId;
        public string NameKey => this.worldName;
        public IReadOnlyList<Vector2> PoiPositions => this.poiPositions;
    }
}

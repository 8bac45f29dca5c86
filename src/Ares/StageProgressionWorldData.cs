/*
 * Describes one world in stage progression: its ID, a localizable name key returned as NameKey,
 * and a list of Vector2 positions exposed read-only.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public sealed class StageProgressionWorldData : INameable
{
    public string WorldId => worldId;
    public string NameKey => worldName;
    public IReadOnlyList<Vector2> PoiPositions => poiPositions;

    [SerializeField]
    private string worldId = string.Empty;
    
    [Localize]
    [SerializeField]
    private string worldName = string.Empty;

    [SerializeField]
    private List<Vector2> poiPositions = new();
}

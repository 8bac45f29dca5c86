/*
 * Asset that holds the colors and timings used to show objective progress. It has a color for
 * complete and one for incomplete. It has durations for fade-in, normal hold, completed hold,
 * fade-out and the gap between fades, each limited to 0–6 in the Inspector. Read-only properties
 * expose the serialized fields.
 */
using UnityEngine;

namespace LansaLix {

[CreateAssetMenu(fileName = "ObjectiveProgressVisualData", menuName = "Artemis/AllGameData/ObjectiveProgressVisualData")]
public sealed class ObjectiveProgressVisualData : ScriptableObject {
    public Color CompleteColor => completeColor;
    public Color IncompleteColor => incompleteColor;
    public float FadeInDuration => fadeInDuration;
    public float NormalHoldDuration => normalHoldDuration;
    /// <summary>
    /// Completed objectives have their own hold time, separate from NormalHoldDuration.
    /// </summary>
    public float CompletedHoldDuration => completedHoldDuration;
    public float FadeOutDuration => fadeOutDuration;
    public float BetweenFadeDuration => betweenFadeDuration;

    [SerializeField] Color completeColor = Color.green;
    [SerializeField] Color incompleteColor = Color.red;
    [SerializeField, Range(0f, 6f)] float fadeInDuration;
    [SerializeField, Range(0f, 6f)] float normalHoldDuration;
    [SerializeField, Range(0f, 6f)] float completedHoldDuration;
    [SerializeField, Range(0f, 6f)] float fadeOutDuration;
    [SerializeField, Range(0f, 6f)] float betweenFadeDuration;
}

} // namespace LansaLix

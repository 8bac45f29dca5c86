/*
 * Shows one objective row in a list and animates it in and out. Set stores the quest references,
 * writes the text, places the row at a vertical offset and clamps its height. It returns the
 * offset just below the row, so a caller can stack rows by feeding each result into the next call.
 * AnimateIn grows the row vertically with DOTween, and AnimateOut slides it to the right and then
 * deactivates it. Deactivation runs OnDisable, which kills the transform's tweens and resets
 * position, scale, animation flags and quest references.
 */
using System;
using DG.Tweening;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SharedSOs = LansaLix.Ares.SharedSOs;

namespace LansaLix {

public sealed class ObjectiveItemUI : MonoBehaviour {
    public SharedSOs.QuestData QuestData { get; private set; }
    public SharedSOs.QuestObjectiveData QuestObjectiveData { get; private set; }
    public EntityHandle ItemDraftContextHandle { get; private set; }
    public bool IsAnimatingOut { get; private set; }
    public bool IsAnimatingIn { get; private set; }
    public bool IsInCombat { get; private set; }

    [SerializeField] RectTransform rt;
    [SerializeField] Image completionDot;
    [SerializeField] TextMeshProUGUI label;

    [SerializeField, Range(0, 50)] float topOffset;
    [SerializeField, Range(0, 50)] float defaultFontSize = 18;
    [SerializeField, Range(0, 100)] float minHeight;
    [SerializeField, Range(0, 100)] float maxHeight;

    const float introScaleTime = 0.5f;
    const float introDelayTime = 0.1f;
    const float outroTranslationDistance = 1000;
    const float outroTranslationTime = 1f;
    const float outroDelayTime = 0.1f;

    /// <summary>
    /// The text-only overloads pass null quest data, an invalid handle and isComplete false, so the
    /// row carries no quest and hides its completion dot.
    /// </summary>
    public float Set(string text) {
        return Set(null, null, EntityHandle.InvalidEntity, text, false, false, 0f);
    }

    public float Set(string text, float yPos) {
        return Set(null, null, EntityHandle.InvalidEntity, text, false, false, yPos);
    }

    public float Set(SharedSOs.QuestData questData, SharedSOs.QuestObjectiveData questObjectiveData, string text, bool isComplete, float yPos) {
        return Set(questData, questObjectiveData, EntityHandle.InvalidEntity, text, isComplete, false, yPos);
    }

    /// <summary>
    /// Returns yPos plus topOffset plus the clamped height. For example, yPos 40, topOffset 10, a
    /// preferred height of 30, minHeight 20 and maxHeight 60 place the row at y = -50 with height
    /// 30 and return 80.
    /// </summary>
    public float Set(SharedSOs.QuestData questData, SharedSOs.QuestObjectiveData questObjectiveData, EntityHandle itemDraftContextHandle, string text, bool isComplete, bool isInCombat, float yPos) {
        QuestData = questData;
        QuestObjectiveData = questObjectiveData;
        ItemDraftContextHandle = itemDraftContextHandle;
        IsInCombat = isInCombat;

        // Clamp the height
        label.enableAutoSizing = false;
        // The font size is reset before measuring, so preferredHeight reflects the default size
        // and not a size left over from earlier auto-sizing.
        label.fontSize = defaultFontSize;
        label.SetText(text);
        // Auto-sizing is turned on only for text taller than maxHeight at the default size, so
        // TextMeshPro can shrink it into the clamped height.
        if (label.preferredHeight > maxHeight) {
            label.enableAutoSizing = true;
        }
        yPos += topOffset;
        // The anchored y is negated, so rows move down the panel as yPos grows.
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -yPos);
        float height = Mathf.Clamp(label.preferredHeight, minHeight, maxHeight);
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);

        completionDot.gameObject.SetActive(isComplete);
        gameObject.SetActive(true);
        return height + yPos;
    }

    /// <summary>
    /// IsInCombat is not reset here and keeps its last value until the next Set.
    /// </summary>
    void Clear() {
        rt.anchoredPosition = Vector2.zero;

        rt.localScale = Vector3.one;

        IsAnimatingIn = false;
        IsAnimatingOut = false;

        QuestData = null;
        QuestObjectiveData = null;
        ItemDraftContextHandle = EntityHandle.InvalidEntity;
    }

    public void AnimateOut() {
        IsAnimatingOut = true;

        // The dot is shown on the way out even if Set passed isComplete false.
        completionDot.gameObject.SetActive(true);
        // Moves 1000 local units right over 1 s after a 0.1 s delay. IsAnimatingOut stays true
        // until deactivation triggers OnDisable, whose Clear resets it.
        transform.DOLocalMove(transform.localPosition + Vector3.right * outroTranslationDistance, outroTranslationTime).SetDelay(outroDelayTime).OnComplete(() => {
            gameObject.SetActive(false);
        });
    }

    public void AnimateIn() {
        IsAnimatingIn = true;

        // Y scale starts at 0 so the tween grows the row from a collapsed line to full height.
        transform.localScale = new Vector3(1, 0, 1);
        transform.DOScaleY(1, introScaleTime).SetDelay(introDelayTime).OnComplete(() => {
            IsAnimatingIn = false;
        });
    }

    void OnDestroy() {
        // Stops any tweens still targeting this transform so their callbacks do not run on a
        // destroyed object.
        DOTween.Kill(transform);
    }

    void OnDisable() {
        // Tweens are killed before Clear, so a running move or scale cannot overwrite the reset
        // position and scale afterwards.
        DOTween.Kill(transform);

        Clear();
    }
}

} // namespace LansaLix

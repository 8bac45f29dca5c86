using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// The map choices (a book or a chunk choice interactable) that lead towards an objective.
    /// </summary>
    [Serializable]
    public sealed class QuestSubObjectiveMapChoiceTowardsObjectiveData
    {
        [SerializeField] private InteractableData bookChoiceInteractable = null;
        [SerializeField] private InteractableData chunkChoiceInteractable = null;

        public QuestSubObjectiveMapChoiceTowardsObjectiveData()
        {
        }

        public InteractableData BookChoiceInteractable => bookChoiceInteractable;
        public InteractableData ChunkChoiceInteractable => chunkChoiceInteractable;
    }
}

/*
 * Switches one mana pip image between its filled and empty sprites.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class PartyManaChunkUI : MonoBehaviour
    {
        [SerializeField] private Image image;
        [SerializeField] private Sprite emptyChunk;
        [SerializeField] private Sprite filledChunk;
        
        public void Set(bool isFilled)
        {
            image.sprite = isFilled ? filledChunk : emptyChunk;
        }
    }
}

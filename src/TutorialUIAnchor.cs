/*
 * Tags a scene object with an anchor type and an optional id, which the tutorial visual searches
 * for to place its arrows.
 */
using UnityEngine;

namespace LansaLix
{
    public class TutorialUIAnchor : MonoBehaviour
    {
        [SerializeField] private TutorialUIAnchorType anchorType;
        [SerializeField] private int anchorId = -1;
        
        public TutorialUIAnchorType AnchorType => anchorType;
        public int AnchorId => anchorId;
    }
}

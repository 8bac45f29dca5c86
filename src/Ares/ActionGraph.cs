/*
 * Defines an xNode graph asset, creatable from the editor's asset menu, that carries a serialized
 * comment.
 */
using LansaLix.SharedDataJson;
using UnityEngine;
using XNode;

namespace LansaLix.Ares
{
    [CreateAssetMenu(fileName = "NewActionGraph", menuName = "Artemis/ActionGraph")]
    public class ActionGraph : NodeGraph
    {
        [SerializeField] private DataComment comment = new();
    }
}

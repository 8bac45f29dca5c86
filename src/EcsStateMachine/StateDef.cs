/*
 * Represents one node of a state tree: an id, its depth (0 for a root), its parent (null for a
 * root) and its child nodes. The machine definition builds the tree by creating each node with its
 * parent and depth, then registering it with AddChild on that parent.
 */
using System.Collections.Generic;

namespace LansaLix.EcsStateMachine
{
    public sealed class StateDef
    {
        private readonly string _stateId;
        private readonly int _depth;
        private readonly StateDef _parent;
        
        private readonly List<StateDef> _children = new List<StateDef>();
        
        public StateDef(string stateId, int depth, StateDef parent) {
            _stateId = stateId;
            _depth = depth;
            _parent = parent;
        }

        public string GetId() {
            return _stateId;
        }

        public int GetDepth() {
            return _depth;
        }

        public StateDef GetParent() {
            return _parent;
        }

        public bool IsRoot() {
            return _parent == null;
        }

        public bool HasChild(StateDef child) {
            return _children.Contains(child);
        }

        public IReadOnlyList<StateDef> GetChildren() {
            return _children;
        }

        public void AddChild(StateDef child) {
            // Asserts the same node object is not added twice; the check compares node objects,
            // not ids.
            Log.Assert(LogGroups.Engine, !HasChild(child));
            _children.Add(child);
        }
        
        public override string ToString() {
            return _stateId;
        }
    }
}

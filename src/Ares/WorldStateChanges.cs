/*
 * Collects world state changes in insertion order, with optional debug logging on Add and a
 * read-only view through IReadonly. Callers can clear the collection, copy it into another
 * instance, append another collection, find the newest change of a given type, or look up a
 * predicted change by id.
 */
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public sealed class WorldStateChanges : WorldStateChanges.IReadonly
    {
        /// <summary>
        /// Read-only contract that offers the list view and the prediction lookup, but neither Add
        /// nor Clear.
        /// </summary>
        public interface IReadonly
        {
            IReadOnlyList<WorldStateChange> WorldStateChangesListRo { get; }
            bool HasPredictedWorldStateChange(WorldStateChangeSupportsPrediction wscToFind, out bool isExactlySame);
        }

        public bool IsLoggingEnabled;
        
        /// <summary>
        /// Returns the live list itself, so edits made through it change this collection and bypass
        /// the logging in Add.
        /// </summary>
        public List<WorldStateChange> WorldStateChangesList => worldStateChanges;
        public IReadOnlyList<WorldStateChange> WorldStateChangesListRo => worldStateChanges;
        
        
        List<WorldStateChange> worldStateChanges = new();

        public void Clear()
        {
            worldStateChanges.Clear();
        }

        /// <summary>
        /// Clears the target first and then copies the references, so both collections share the
        /// same change objects; copying an instance onto itself leaves it empty.
        /// </summary>
        public void CopyTo(WorldStateChanges copyTo)
        {
            copyTo.worldStateChanges.Clear();
            copyTo.worldStateChanges.AddRange(worldStateChanges);
        }
        
        public void Add(WorldStateChange worldStateChange, bool skipLogging = false)
        {
            if (IsLoggingEnabled && !skipLogging)
            {
                Log.Debug(LogGroups.Gameplay, $"Adding world state change: {worldStateChange}");
            }
            worldStateChanges.Add(worldStateChange);
        }

        /// <summary>
        /// Appends the source changes in their order without logging, even when IsLoggingEnabled is
        /// set.
        /// </summary>
        public void AddRange(WorldStateChanges worldStateChangesSrc)
        {
            worldStateChanges.AddRange(worldStateChangesSrc.WorldStateChangesListRo);
        }
        
        /// <summary>
        /// Simple non allocating scan of changes. Return true if the desired type was found, and places it in wscResult.
        /// </summary>
        /// <param name="wscResult">Null if not found</param>
        /// <typeparam name="T"></typeparam>
        /// <returns>True if the wscResult is valid</returns>
        public bool TryGetMostRecentWorldStateChangeOfType<T>(out T wscResult) where T : WorldStateChange
        {
            wscResult = null;
            // Walks from the end so the last-added match wins: if x1, then y, then x2 were added,
            // asking for the type of x returns x2.
            for (int index = worldStateChanges.Count - 1; index >= 0; index--)
            {
                var thisChange = worldStateChanges[index];
                if (thisChange is T changeOfType)
                {
                    wscResult = changeOfType;
                    break;
                }
            }
            return wscResult != null;
        }

        public bool HasPredictedWorldStateChange(WorldStateChangeSupportsPrediction wscToFind, out bool isExactlySame)
        {
            foreach (var worldStateChange in worldStateChanges)
            {
                // Matches on GetWorldStateChangeId and stops at the first match in list order;
                // isExactlySame then reports IsSameAsPredicted against the change being searched
                // for.
                if (worldStateChange is WorldStateChangeSupportsPrediction wscPrediction && wscPrediction.GetWorldStateChangeId() == wscToFind.GetWorldStateChangeId())
                {
                    isExactlySame = wscPrediction.IsSameAsPredicted(wscToFind);
                    return true;
                }
            }

            isExactlySame = false;
            return false;
        }
    }
    
}

/*
 * Edit-mode component that holds a socket content's settings on a scene object: the content,
 * referenced by a GUID string rather than an object, the player-record conditions it requires, and
 * a minimum-size connection descriptor string.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares.WorldEditor
{
    [ExecuteInEditMode]
    public class SocketContentView : MonoBehaviour
    {
        [ScriptableObjectToGuid("Socket Content", typeof(LansaLix.Ares.SharedSOs.WorldGen.SocketContent))]
        [FormerlySerializedAs("pointOfInterestGuid")]
        public string socketContentGuid;

        [SerializeField]
        private List<PlayerRecordCondition> requiredPlayerRecordConditions = new List<PlayerRecordCondition>();
        /// <summary>
        /// Returns the serialized list itself, so adding or removing through it changes the
        /// component's data.
        /// </summary>
        public List<PlayerRecordCondition> RequiredPlayerRecordConditions
        {
            get
            {
                return requiredPlayerRecordConditions;
            }
        }

        [ConnectionDescriptorReference(ConnectionDescriptorType.Standard)]
        public string minSizeConnectionDescriptor;
    }
}

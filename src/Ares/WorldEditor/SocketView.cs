/*
 * Edit-mode component whose private serialized fields hold a socket's settings: the
 * no-valid-content and unique-content flags, its connection descriptor strings and a
 * floor-visualization toggle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.WorldEditor
{
    [ExecuteInEditMode]
    public class SocketView :MonoBehaviour
    {
        [SerializeField]
        bool _allowNoValidContent;

        [SerializeField]
        bool _requireUniqueContentInChunk;

        [ConnectionDescriptorList(ConnectionDescriptorType.Standard)]
        [SerializeField]
        List<string> _connectionDescriptors = new List<string>();

        [SerializeField]
        bool _visualizeFloor = true;
    }
}

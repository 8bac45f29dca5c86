/*
 * Asset grouping socket contents under one connection descriptor string. SocketContents hands back
 * the serialized list itself, so changes through it alter the asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.WorldGen
{
    [CreateAssetMenu(menuName = "Artemis/WorldEd/Socket Content Set")]
    public class SocketContentSet : BaseData
    {
        public List<SocketContent> SocketContents => _socketContents;
        public string ConnectionDescriptor => _connectionDescriptor;

        [SerializeField]
        private List<SocketContent> _socketContents;

        [ConnectionDescriptorReference(ConnectionDescriptorType.Standard)]
        [SerializeField]
        private string _connectionDescriptor;
    }
}

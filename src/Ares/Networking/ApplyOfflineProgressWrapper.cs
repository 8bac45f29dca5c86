/*
 * Serializable carrier of one string, characterIdentityJson, which defaults to empty.
 */
using Newtonsoft.Json;
using System;

namespace LansaLix.Ares.Networking
{
    [Serializable]
    public class ApplyOfflineProgressWrapper
    {
        public string characterIdentityJson = "";
    }
}

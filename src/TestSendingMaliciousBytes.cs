/*
 * Defines Start, Stop and Update methods whose bodies are empty, so calling them changes no state.
 */
using FixedPointy;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    public sealed class TestSendingMaliciousBytes
    {
        public void Start(NetworkSystem.State network, WorldClient.IReadonly worldClientRo, AssetLibrary assetLibrary)
        { }

        public void Stop()
        { }
        
        public void Update()
        { }
    }
}

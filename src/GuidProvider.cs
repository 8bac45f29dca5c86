using System;

namespace LansaLix {
    ///////////////////////////////////////////////////
    public sealed class GuidProvider {
        public GuidProvider(Func<int> seedProvider) 
        {
            // Each instance owns its own ShortId, so the three static providers below draw from
            // separately seeded generators.
            shortId = new shortid.ShortId(seedProvider);
        }
        public string CreateGuid(bool isDoingStaticInit = false) 
        {
            return shortId.Generate(_options, isDoingStaticInit);
        }

        // same as CreateGuid (as string) but has formatting of Guid: '260a5e36-6e38-1b65-3def-a55cc7b1c239', always 36 chars (8 + '-' + 4 + '-' + 4 + '-' + 4 + '-' + 12)
        public string CreateLongGuid(bool isDoingStaticInit = false) {
            // Overwriting positions 8, 13, 18 and 23 keeps the length at 36, but those four random
            // characters are replaced by dashes.
            char[] charGuid = shortId.Generate(_optionsLong, isDoingStaticInit).ToCharArray();
            charGuid[8] = '-';
            charGuid[13] = '-';
            charGuid[18] = '-';
            charGuid[23] = '-';
            return new string(charGuid);
        }

        /// <summary>
        /// Asset and Runtime are seeded through RandomSeedProvider, so their seeds go through replay
        /// recording before use. RuntimeNoReplay takes its seed from outside replay recording.
        /// </summary>
        public static GuidProvider Asset { get; } = new GuidProvider(RandomSeedProvider.CreateSeed);
        public static GuidProvider Runtime { get; } = new GuidProvider(RandomSeedProvider.CreateSeed);
        public static GuidProvider RuntimeNoReplay { get; } = new GuidProvider(() => Guid.NewGuid().GetHashCode());

        private readonly shortid.ShortId shortId;
        private static readonly shortid.Configuration.GenerationOptions _options = new shortid.Configuration.GenerationOptions {
            UseNumbers = true,
            UseSpecialCharacters = false,
            Length = 8,
        };
        private static readonly shortid.Configuration.GenerationOptions _optionsLong = new shortid.Configuration.GenerationOptions {
            UseNumbers = true,
            UseSpecialCharacters = false,
            UseLowerCaseOnly = true,
            Length = 36,
        };
    }
}

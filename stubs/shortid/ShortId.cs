// Stand-in for the shortid package: random short ids drawn from a seeded generator, so that replays, which
// record the seed, repeat them. The seed is asked of the seed provider on the first id asked for outside static
// initialisation; ids made during static initialisation (field initialisers of loaded data, whose ids the loaded
// values replace) come from a generator of their own with a fixed seed, so that they draw no recorded seed.
using System;
using System.Text;
using shortid.Configuration;

namespace shortid
{
    public class ShortId
    {
        private const string Lowers = "abcdefghijklmnopqrstuvwxyz";
        private const string Uppers = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string Numbers = "0123456789";
        private const string Specials = "_-";
        private const int StaticInitSeed = 0x5eed;

        private readonly Func<int> seedProvider;
        private readonly object sync = new object();
        private Random random;
        private Random staticInitRandom;

        public ShortId(Func<int> seedProvider)
        {
            this.seedProvider = seedProvider;
        }

        public string Generate(GenerationOptions options, bool isDoingStaticInit = false)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            if (options.Length < 1)
                throw new ArgumentException("The specified length must be at least 1.", nameof(options));

            string pool = Lowers;
            if (!options.UseLowerCaseOnly)
                pool += Uppers;
            if (options.UseNumbers)
                pool += Numbers;
            if (options.UseSpecialCharacters)
                pool += Specials;

            lock (sync)
            {
                Random generator;
                if (isDoingStaticInit)
                {
                    generator = staticInitRandom ??= new Random(StaticInitSeed);
                }
                else
                {
                    generator = random ??= new Random(seedProvider());
                }
                StringBuilder id = new StringBuilder(options.Length);
                for (int i = 0; i < options.Length; i++)
                    id.Append(pool[generator.Next(pool.Length)]);
                return id.ToString();
            }
        }
    }
}

namespace shortid.Configuration
{
    public class GenerationOptions
    {
        public bool UseNumbers { get; set; } = true;
        public bool UseSpecialCharacters { get; set; } = true;
        public bool UseLowerCaseOnly { get; set; }
        public int Length { get; set; } = 8;
    }
}

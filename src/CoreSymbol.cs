namespace LansaLix
{
    /// <summary>
    /// A name kept as a 32-bit hash (FNV-1a over the UTF-16 code units), so it can be stored in
    /// an int field and compared cheaply. Set may be called again to reuse the instance.
    /// </summary>
    public sealed class CoreSymbol
    {
        private const uint OffsetBasis = 2166136261u;
        private const uint Prime = 16777619u;

        public uint value { get; private set; }

        public CoreSymbol()
        {
        }

        public CoreSymbol(string name)
        {
            Set(name);
        }

        public void Set(string name)
        {
            value = Hash(name);
        }

        public static uint Hash(string name)
        {
            uint hash = OffsetBasis;
            if (name != null)
            {
                foreach (char c in name)
                {
                    hash ^= c;
                    hash *= Prime;
                }
            }
            return hash;
        }
    }
}

namespace LansaLix.Ares.Networking
{
    public static class NetworkModeExt
    {
        public static readonly EnumValuesCache<NetworkMode> Values = new EnumValuesCache<NetworkMode>();

        /// <summary>
        /// The mode's position among Values, for arrays that hold one entry per mode.
        /// </summary>
        public static int GetIndex(this NetworkMode networkMode)
        {
            return (int)networkMode;
        }
    }
}

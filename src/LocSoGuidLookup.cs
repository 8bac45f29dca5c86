using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    /// <summary>
    /// This lookup enables the format [soGuid:XXXXXXXX] to be printed out as a translation for the SO name in for example tooltips.
    /// </summary>
    public sealed class LocSoGuidLookup : ILocSoGuidLookup
    {
        public void Init(AssetLibrary setAssetLibrary)
        {
            assetLibrary = setAssetLibrary;
        }

        /// <summary>
        /// Only 8-character ids are looked up; any failure, including a lookup before Init, leaves
        /// nameKey empty and returns false.
        /// </summary>
        public bool TryGetBaseDataNameKey(string dataId, out string nameKey)
        {
            nameKey = string.Empty;

            if (assetLibrary == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(dataId) || dataId.Length != 8)
            {
                return false;
            }

            if (!assetLibrary.TryGetData(dataId, out INameable baseData, false))
            {
                return false;
            }

            nameKey = baseData.NameKey;

            return true;
        }

        private AssetLibrary assetLibrary;
    }
}

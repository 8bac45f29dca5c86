/*
 * Maps ScreenName values to uint symbol hashes by hashing the enum's name text through one shared
 * CoreSymbol, and maps hashes back to ScreenName values through a shared symbol table.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Logging;

namespace LansaLix
{
    public static class ScreenNameExtensions
    {
        public static EnumValuesCache<ScreenName> valuesCache = new();
        public static CoreSymbolTable<ScreenName> symbolTable = new();
        static readonly CoreSymbol _symbolTemp = new();

        public static ScreenName SymbolHashToScreenName(this int screenNameHash, ScreenName failureValue)
        {
            // The int is reinterpreted as uint, so a negative value from GetSymbolHashInt maps
            // back to the same hash; failureValue is handed to the lookup for the case of a miss.
            symbolTable.TryGetValue((uint) screenNameHash, out var event_ , failureValue);
            return event_;
        }

        public static uint GetSymbolHash(this ScreenName screenName)
        {
            // The hash depends only on the text that ToString gives for the enum value.
            _symbolTemp.Set(screenName.ToString());
            return _symbolTemp.value;
        }

        public static int GetSymbolHashInt(this ScreenName screenName)
        {
            // Hashes above int.MaxValue become negative ints here, and SymbolHashToScreenName
            // casts them back.
            return (int)screenName.GetSymbolHash();
        }

        public static uint[] GetSymbolHashCodes(this ScreenName a) => symbolTable.GetSymbolHashCodes();
    }
}

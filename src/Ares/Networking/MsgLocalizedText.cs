/*
 * Serializable localized message made of a text key plus named arguments, stored in JSON under the
 * short names txk and txa. Every Create overload ends in the string-key overload. The enum
 * overloads wrap a single string or int argument, and CreateRaw puts literal text under the
 * RawText key.
 */
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
    [System.Serializable]
    public sealed class MsgLocalizedText
    {
        [JsonProperty( "txa" )] public MsgLocalizedTextArg[] textArgs;

        public static MsgLocalizedText Create(MsgLocKey locKey, MsgLocArg argName, string argValue)
        {
            return Create(locKey, new MsgLocalizedTextArg[] {MsgLocalizedTextArg.CreateArg(argName, argValue)});
        }

        public static MsgLocalizedText Create(MsgLocKey locKey, MsgLocArg argName, int argValue)
        {
            return Create(locKey, new MsgLocalizedTextArg[] {MsgLocalizedTextArg.CreateArg(argName, argValue)});
        }

        public static MsgLocalizedText Create(MsgLocKey locKey, params MsgLocalizedTextArg[] textArgs)
        {
            // The assert reports a NONE key but the message is still built from it.
            Log.Assert(LogGroups.Localization, locKey != MsgLocKey.NONE);
            
            return Create(locKey.GetKey(), textArgs);
        }
        
        public static MsgLocalizedText Create(string locKey, params MsgLocalizedTextArg[] textArgs)
        {
            return new MsgLocalizedText
            {
                textKey = locKey,
                textArgs = textArgs
            };
        }

        /// <summary>
        /// One shared instance whose fields are public and writable, so a change to it reaches
        /// every user.
        /// </summary>
        public static readonly MsgLocalizedText emptyText = CreateRaw(string.Empty);
        
        
        public static MsgLocalizedText CreateRaw(string text)
        {
            return Create(MsgLocKey.RawText, new MsgLocalizedTextArg[] {MsgLocalizedTextArg.CreateArg(MsgLocArg.Text, text)});
        }

        public override string ToString()
        {
            // E.g. a key with two arguments prints as that key followed by "-2"; null arguments
            // print as 0.
            return $"{textKey}-{textArgs?.Length ?? 0}";
        }

        [JsonProperty( "txk" )] public string textKey = "";
    }
}

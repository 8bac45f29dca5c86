/*
 * Holds one of two load results, YAML text with its CRC or a binary data stream; each constructor
 * sets one and leaves the other null.
 */
using System.IO;
using LansaLix.Ares;
using LansaLix.Logging;
using LansaLix.SharedDataLoader.YamlDotNet.Core;
using LansaLix.SharedDataLoader.YamlDotNet.Core.Events;
using LansaLix.SharedDataLoader.YamlDotNet.Serialization;
using FlatBuffers;

namespace LansaLix.SharedDataLoader
{
    public struct YamlTextResult
    {
        public string yamlText;
        public uint yamlCrc;
        public Stream binaryData;

        public YamlTextResult(string setYamlText, uint setYamlCrc)
        {
            yamlText = setYamlText;
            yamlCrc = setYamlCrc;
            binaryData = null;
        }

        public YamlTextResult(Stream setBinaryData)
        {
            yamlText = null;
            yamlCrc = 0;
            binaryData = setBinaryData;
        }

        public bool HasBinaryData() => binaryData != null;
        public bool HasYamlText() => yamlText != null;
        /// <summary>
        /// A CRC of zero is treated as absent, so binary results and any text whose CRC happens to
        /// be zero both read as invalid.
        /// </summary>
        public bool IsYamlCrcValid() => yamlCrc != 0;
    }

    
}

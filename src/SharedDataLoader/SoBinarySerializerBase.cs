/*
 * Shared state and token set for the binary writer and reader. Both sides keep the open flag, the
 * error flag, and the version and YAML CRC header. Each failed check passes through Assert, which
 * logs, sets hadError and then calls the subclass's OnAssert hook. State pairs a token with the
 * stream position of a placeholder that is patched later.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace LansaLix.SharedDataLoader
{
public abstract class SoBinarySerializerBase
{
    public bool IsOpen()
    {
        return open;
    }
    
    public bool HadError()
    {
        return hadError;
    }
    
    public struct State
    {
        public Token token;
        public long streamPos;
        public State(Token token, long streamPos = 0)
        {
            this.token     = token;
            this.streamPos = streamPos;
        }
    }
    
    [System.Serializable()]
    public class SoBinaryException : System.Exception
    {
        public SoBinaryException(string msg) : base(msg) { }
        protected SoBinaryException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }
    }

    // Fields
    //
    protected bool open;
    protected bool hadError;
    protected int version;
    protected uint yamlCrc;
    /// <summary>
    /// Both this and VersionInitial are 0, the version the writer puts in every header.
    /// </summary>
    public const int CurrentVersion = VersionInitial;
    
    /// <summary>
    /// Each token is written as one byte whose value is its position here, from None at 0 to Field
    /// at 10. The writer only uses Field to tag state-stack entries and writes no Field byte.
    /// </summary>
    public enum Token : byte
    {
        None,
        Primitive,
        Enum,
        Object,
        Array,
        List,
        End,
        Null,
        Guid, // Primitive string guid
        ExpectedTypeHint,
        Field, // Field name and skip offset (in that order)
    }
    
    public int GetVersion()
    {
        return version;
    }

    public uint GetYamlCrc()
    {
        return yamlCrc;
    }
    
    protected void Assert(bool expr, string msg = "", 
        [CallerMemberName] string methodName = "???",
        [CallerFilePath] string sourceFile = "???",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (!expr)
        {
            Log.Assert(LogGroups.AssetLoading, expr, msg, LogOptions.None, methodName, sourceFile, lineNumber);
            // hadError is set before OnAssert runs, so it stays set even when OnAssert throws.
            hadError = true;
            
            OnAssert(msg);
        }
    }
    
    public abstract void Close();
    
    protected abstract void OnAssert(string msg);

    //! Implement your own version dependent changes to the serializer / deserializer here
    public const int VersionInitial = 0;
} // class SoBinarySerializerBase
} // namespace LansaLix.SharedDataLoader

using System;
using System.Collections.Generic;
using LansaLix.Logging;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using LansaLix.ReplaySystem;
using static System.IO.Compression.CompressionMode;
using System.IO.Compression;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections;

namespace LansaLix {

public static class CoreUtilShared
{
    public const string WaitForDebuggerCmdLineArg = "-waitForDebugger";

    public static bool INRANGE(float val, float lo, float hi)
    {
        return val >= lo && val <= hi;
    }
    
    public static bool INRANGE(int val, int lo, int hi)
    {
        return val >= lo && val <= hi;
    }

    public static int Clamp(int value, int min, int max)
    {
        if (value < min)
        {
            return min;
        }
        if (value > max)
        {
            return max;
        }
        return value;
    }

    public static float Clamp(float value, float min, float max)
    {
        if (value < min)
        {
            return min;
        }
        if (value > max)
        {
            return max;
        }
        return value;
    }

    public static string GetRelativePath(string relativeTo, string path) {
     relativeTo = relativeTo.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
     path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
     if (!path.StartsWith(relativeTo))
     {
         return null;
     }
     return path.Substring(relativeTo.Length).TrimStart(Path.DirectorySeparatorChar);
 }
    
    public static string NormalizePath( string path )
    {
        if ( string.IsNullOrEmpty( path ) )
        {
            return string.Empty;
        }
        
        return Path.GetFullPath( Environment.ExpandEnvironmentVariables( path ) )
            .Replace( Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar )
            .TrimEnd( Path.DirectorySeparatorChar );
    }
    
    public static string NormalizePathForWSL( string path )
    {
        var isRunningInWsl = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

        if (isRunningInWsl
            && path.Contains("%"))
        {
            // if we are on WSL we need to expand windows environment variables using powershell, because they would have failed on normalize 
            path = ExpandWindowsEnvironmentVariablesFromInsideWsl(path);
        }

        if (!isRunningInWsl)
        {
            // NormalizePath will get full path expand env vars, etc.
            path = NormalizePath( path );
            
            // we can't check file path based on env vars that are local to WSL
        }

        path = path.Replace("\\", "/" );

        var pathWindowsResult = Regex.Match( path, @"^([a-zA-Z]):" );
        
        if ( pathWindowsResult.Success )
        {
            // if we have a windows path, we need to rewrite it so wsl can read it from outside
            path = "/mnt/" + pathWindowsResult.Groups[1].Value.ToLower() + path[(pathWindowsResult.Index+pathWindowsResult.Length)..];
        }
        
        if (isRunningInWsl)
        {
            // NormalizePath will get full path expand env vars, etc.
            path = NormalizePath( path );
        }
        
        return path;
    }
    
    private static readonly HashSet<char> invalidFileNameChars = new ( Path.GetInvalidFileNameChars() );
    public static bool IsInvalidFileNameChar( this char ch ) => invalidFileNameChars.Contains( ch );
    
    public static string MakeFileNameValid( string fileName )
    {
        using ( GenericPools.GetStringBuilder( out StringBuilder stringBuilder ) )
        {
            bool hasChanged = false;
            stringBuilder.Append( fileName );
            for ( int i = 0; i < stringBuilder.Length; i++ )
            {
                if (IsInvalidFileNameChar( stringBuilder[ i ] ))
                {
                    stringBuilder[ i ] = '_';
                    hasChanged = true;
                }
            }
        
            return hasChanged ? stringBuilder.ToString() : fileName;
        }
    }

        
    public static string GetDurationSecsDesc(long durationSecs)
    {
        TimeSpan t = TimeSpan.FromSeconds(durationSecs);
        return string.Format("{0}h {1}m {2}s", (int)t.TotalHours, t.Minutes, t.Seconds);
    }

    public static void ShallowCopyTo<T, U>( this Dictionary<T, U> dictSrc, Dictionary<T, U> dictDest ) {
        dictDest.Clear();
        foreach ( var keyValue in dictSrc ) {
            dictDest.Add( keyValue.Key, keyValue.Value );
        }
    }

    public static void DeepCopyTo<T, U>( this Dictionary<T, U> dictSrc, Dictionary<T, U> dictDest, Func<T,T> copyKeyFn, Func<U,U> copyValueFn ) {
        dictDest.Clear();
        foreach ( var keyValue in dictSrc ) {
            var key = (copyKeyFn != null) ? copyKeyFn( keyValue.Key ) : keyValue.Key;
            var value = (copyValueFn != null) ? copyValueFn( keyValue.Value ) : keyValue.Value;
            dictDest.Add( key, value );
        }
    }
    
    public static void ShallowCopyTo<T>( this Stack<T> stackSrc, Stack<T> stackDest ) {
        stackDest.Clear();
        foreach ( var value in stackSrc.Reverse() ) {
            stackDest.Push( value );
        }
    }
    
    public static List<T> ShallowCopyTo<T>( this IEnumerable<T> listSrc, List<T> listDest ) {
        listDest.Clear();
        listDest.AddRange( listSrc );
        return listDest;
    }

    public static TCollection ShallowCopyTo<T, TCollection>( this IEnumerable<T> listSrc, TCollection collectionDest ) where TCollection : ICollection<T> {
        collectionDest.Clear();
        foreach ( var value in listSrc ) {
            collectionDest.Add( value );
        }
        return collectionDest;
    }
    
    public static IEnumerable<T> GetEnumerableOrEmpty<T>(this IEnumerable<T> list)
    {
        return list ?? Array.Empty<T>();
    }

    public static List<T> CopyTo<T>( this IReadOnlyList<T> listSrc, List<T> listDest ) where T : ICopyTo<T>, new() {
        int count = Math.Min( listSrc.Count, listDest.Count );
        for ( int i = 0; i < count; i++ ) {
            listSrc[i].CopyTo( listDest[i] );
        }
        int newCount = Math.Max( 0, listSrc.Count - listDest.Count );
        for ( int i = 0; i < newCount; i++ ) {
            listDest.Add( listSrc[listDest.Count].CopyTo( new T() ) );
        }
        int excess = listDest.Count - listSrc.Count;
        if ( excess > 0 ) {
            listDest.RemoveRange( listSrc.Count, excess );
        }
        Log.Assert( LogGroups.Engine, listSrc.Count == listDest.Count );
        return listDest;
    }
    
    public static List<T> CopyToAbstract<T>( this IReadOnlyList<T> listSrc, List<T> listDest ) where T : class, ICopyToAbstract<T> {
        int count = Math.Min( listSrc.Count, listDest.Count );
        for ( int i = 0; i < count; i++ ) {
            listDest[i] = listSrc[i].CopyToAbstract( listDest[i] );
        }
        int newCount = Math.Max( 0, listSrc.Count - listDest.Count );
        for ( int i = 0; i < newCount; i++ ) {
            listDest.Add( listSrc[listDest.Count].CopyToAbstract( null ) );
        }
        int excess = listDest.Count - listSrc.Count;
        if ( excess > 0 ) {
            listDest.RemoveRange( listSrc.Count, excess );
        }
        Log.Assert( LogGroups.Engine, listSrc.Count == listDest.Count );
        return listDest;
    }

    public static List<T> EnsureCount<T>( this List<T> list, int targetCount ) where T : new() {
        while ( list.Count < targetCount ) {
            list.Add( new T() );
        }
        if ( list.Count > targetCount ) {
            list.RemoveRange( targetCount, list.Count - targetCount );
        }
        return list;
    }

    public static void EnsureCapacity<T>( this List<T> list, int min ) {
        int oldCapacity = list.Capacity;
        if ( oldCapacity < min ) {
            int newCapacity = ( oldCapacity == 0 ) ? _listDefaultCapacity : oldCapacity * 2;
            if ( (uint)newCapacity > _MaxArrayLength ) newCapacity = _MaxArrayLength;
            if ( newCapacity < min ) newCapacity = min;
            list.Capacity = newCapacity;
        }
    }

    private const int _listDefaultCapacity = 4;
    private const int _MaxArrayLength = 0x7FEFFFFF;

    public static Dictionary<TKey, TValue> CopyTo<TKey, TValue>( this Dictionary<TKey, TValue> dictSrc, Dictionary<TKey, TValue> dictDest )
        where TValue : ICopyTo<TValue>, new() {
        using ( GenericPools.GetList( out List<TValue> cachedValues, dictDest.Values ) ) {
            dictDest.Clear();
            int i = 0;
            foreach ( var pair in dictSrc ) {
                TValue v = ( i < cachedValues.Count ) ? cachedValues[i] : new TValue();
                dictDest.Add( pair.Key, pair.Value.CopyTo( v ) );
                ++i;
            }

            return dictDest;
        }
    }
    
    public static Dictionary<TKey, List<TValue>> CopyTo<TKey, TValue>( this Dictionary<TKey, List<TValue>> dictSrc, Dictionary<TKey, List<TValue>> dictDest )
        where TValue : ICopyTo<TValue>, new() {
        using ( GenericPools.GetList( out List<List<TValue>> cachedValues, dictDest.Values ) ) {
            dictDest.Clear();
            int i = 0;
            foreach ( var pair in dictSrc ) {
                List<TValue> v = ( i < cachedValues.Count ) ? cachedValues[i] : new List<TValue>();
                
                pair.Value.CopyTo( v );
                dictDest.Add( pair.Key, v );
                ++i;
            }

            return dictDest;
        }
    }

    public static T SafeCopyTo<T>( this T src, T dest ) where T : class, ICopyTo<T>, new() {
        if ( src == null ) {
            return null;
        }

        dest = dest ?? new T();
        return src.CopyTo( dest );
    }
    
    public static async Task<bool> WaitUntil( Func<bool> cond, int pollFreqMs, int timeoutMs = -1 ) {
        LansaLix.ReplaySystem.SystemTime.Stopwatch stopWatch = new LansaLix.ReplaySystem.SystemTime.Stopwatch();
        stopWatch.Start();
        while ( !cond.Invoke() ) {
            await Task.Delay( pollFreqMs ).RecPlayAwait();
            if ( timeoutMs >= 0 && stopWatch.ElapsedMilliseconds > timeoutMs ) {
                return false;
            }
        }

        return true;
    }

    public static bool IsOverride( this System.Reflection.MethodInfo m ) {
        return m.GetBaseDefinition().DeclaringType != m.DeclaringType;
    }
    
    public static void Swap<T>( ref T valueA, ref T valueB)
    {
        var temp = valueA;
        valueA = valueB;
        valueB = temp;
    }

    public static void DebugWaitForKey() {
        Log.Error(LogGroups.Engine, "DebugWaitForKey called from non-desktop-server build.  " +
                                    "We expect that DebugWaitForKey is only used for debugging desktop server builds." );
    }

    public static void WaitForDebuggerToAttach() {
        if ( !System.Diagnostics.Debugger.IsAttached ) {
            Log.Info( LogGroups.Engine, "Waiting for debugger to attach..." );
            while ( !System.Diagnostics.Debugger.IsAttached ) {
                System.Threading.Thread.Sleep( 100 );
            }
        }
    }
    
    [System.Diagnostics.Conditional("LANSALIX_DEVELOPMENT")]
    private static void VerifyIteration<T>( List<T> listCopy, IList<T> listCur, int index, [System.Runtime.CompilerServices.CallerMemberName] string   methodName   = "???", 
                                                                                           [System.Runtime.CompilerServices.CallerFilePath] string     sourceFile   = "???", 
                                                                                           [System.Runtime.CompilerServices.CallerLineNumber] int      lineNumber   = 0 ) where T : class {
        if ( index >= listCur.Count ) {
            Log.Assert( LogGroups.Engine, false, $"List changed during iteration: index {index}, listCur.Count {listCur.Count}", methodName: methodName,
                sourceFile: sourceFile, lineNumber: lineNumber);
        }
        if ( listCopy[index] != listCur[index] ) {
            Log.Assert( LogGroups.Engine, false, $"List changed during iteration: index {index}, listCopy[index] {listCopy[index]}, listCur[index] {listCur[index]}", methodName: methodName,
                sourceFile: sourceFile, lineNumber: lineNumber);
        }
    }
    
    public static IEnumerable<U> IterateInReverseOrder<T,U>( IList<T> list, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "???", [System.Runtime.CompilerServices.CallerFilePath] string sourceFile = "???", [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0 ) where T : class,U where U : class {
        int preCount = list.Count;
        for ( int i = preCount-1; i >= 0; i-- ) {
            yield return (U)list[i];
        }
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("LansaLix.Analyzers.LocLocValidator", "LOCID1010:Hardcoded Localized String in Arguments", Justification = "NoOp")]
    public static void NoOp( object obj ) {}

    public static void SetSafe( this System.Collections.BitArray bitArray, int index, bool value) {
        if ( bitArray != null) {
            if ( index >= bitArray.Length ) {
                bitArray.Length = index+1;
            }
            bitArray.Set( index, value );
        }
    }

    public static bool GetSafe(this System.Collections.BitArray bitArray, int index, bool failureValue = false )
    {
        if ( bitArray == null )
        {
            return failureValue;
        }
        if ( index < 0 || index >= bitArray.Length) {
            return failureValue;
        }
        return bitArray.Get( index );
    }
    
    public class FilteredEnumable<T> : IEnumerable<T> {
        private readonly IEnumerable<T> _list;
        private readonly Func<T, bool> _filterFn;
        
        public FilteredEnumable( IEnumerable<T> list, Func<T,bool> filterFn) {
            _list = list;
            _filterFn = filterFn;
        }

        public IEnumerator<T> GetEnumerator() {
            foreach ( var value in _list ) {
                if ( _filterFn( value ) ) {
                    yield return value;
                }
            }  
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }        
    }
    
    public static void LogLines( LogType logType, LogGroups logGroup, string lines ) {
        using (StringReader reader = new StringReader( lines )) {
            string line = reader.ReadLine();
            while ( line != null ) {
                Log.LogAType(logType, logGroup, line);
                line = reader.ReadLine();
            }
        }
    }
    

    public static bool GetClosureValue<T>(Delegate lambda, string fieldName, out T value)
    {
        var lambdaFields = lambda?.Method.DeclaringType?.GetFields( System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance );
        var field = lambdaFields != null ? System.Array.Find( lambdaFields, fi => fi.Name == fieldName ) : null;
        if ( field != null ) {
            value = (T)field.GetValue( lambda.Target );
            return true;
        }
        value = default;
        return false;
    }

    public static T GetClosureValue<T>(Delegate lambda, string fieldName) where T : class
    {
        T value;
        if (!GetClosureValue( lambda, fieldName, out value ))
        {
            return null;
        }
        return value;
    }
    
    public static string GetFileSizeDescription(string filePath) {
        long numBytes = 0;
        try {
            numBytes = new System.IO.FileInfo( filePath ).Length;
        } catch ( Exception ) {}
        return GetNumBytesDescription(numBytes);
    }

    public static string GetNumBytesDescription(long numBytes)
    {
        long numBytesPerUnit = 1024 * 1024 * 1024;
        string[] units = {"GB","MB","KB","B"};
        for ( int i = 0; i < units.Length; i++ ) {
            if ( numBytes > numBytesPerUnit ) {
                return NormalizeDecimal( (decimal)( (float)numBytes / (float)numBytesPerUnit ) ).ToString( "f2" ) + " " + units[i];
            }
            numBytesPerUnit /= 1024;
        }
        return "";
    }
        
    public static string GetFileDateDescription(string filePath)
    {
        string fileTime = string.Empty;
        try {
            fileTime = new System.IO.FileInfo( filePath ).LastWriteTime.ToString( "g" );
        } catch ( Exception ) { }
        return fileTime;
    }
    
    public static decimal NormalizeDecimal(decimal value)
    {
        return value/1.0000000000000000000000000000000m;
    }
    
        
    public static bool IsRunningInWsl() {
        if ( !RuntimeInformation.IsOSPlatform( OSPlatform.Linux ) ) {
            return false;
        }

        var grepResult = RunShellCmd.RunCommand("grep", "-Eio \"(Microsoft|WSL)\" /proc/version /proc/sys/kernel/osrelease");
        if ( grepResult.HasError() ) {
            return false;
        }

        return !string.IsNullOrEmpty( grepResult.output );

    }

    public static string ExpandWindowsEnvironmentVariablesFromInsideWsl( string path )
    {
        // this will run a windows command to expand variables in path
        // e.g. expand path "%HOMEPATH%/AppData" to "C:/Users/name/AppData/" 
        var escapedPath = Regex.Replace( path, "['\u2018\u2019\u201A\u201B]", "$0$0" );
        var expandEnvVarsResult = RunShellCmd.RunCommand( "powershell.exe", $"[System.Environment]::ExpandEnvironmentVariables('{escapedPath}')" );
        if ( expandEnvVarsResult.HasError() ) {
            Log.Warning(LogGroups.Engine, "Failed to expand environment variables from inside WSL: " + path);
            return path;
        }
        
        return expandEnvVarsResult.output.TrimEnd();
    }
        
    public static bool IsClient() {
        #if LANSALIX_CLIENT
        return true;
        #else
        return false;
        #endif
    }

    public static bool IsDevelopmentBuild() {
        #if LANSALIX_DEVELOPMENT
        return true;
        #else
        return false;
        #endif
    }

    public static bool IsStagingBuild() {
        #if LANSALIX_STAGING
        return true;
        #else
        return false;
        #endif
    }

    public static bool AreCheatsEnabled() {
        #if LANSALIX_CHEATSENABLED
        return true;
        #else
        return false;
        #endif
    }
    public static bool IsEditor() {
        #if UNITY_EDITOR
        return true;
        #else
        return false;
        #endif
    }

    public static bool IsWaitForDebugger() {
        #if LANSALIX_WAITFORDEBUGGER
        return true;
        #else
        return false;
        #endif
    }

    public static bool IsHeadlessClient() {
        #if LANSALIX_HEADLESS_CLIENT
        return true;
        #else
        return false;
        #endif
    }
    
    public static byte ToFbBoolNullable(bool? value)
    {
        return value.HasValue ? (value.Value ? (byte)1 : (byte)0) : (byte)2;
    }
    
    public static bool? FromFbBoolNullable(byte valueFb)
    {
        switch (valueFb)
        {
            case 1:
                return true;
            case 0:
                return false;
            default:
                return null;
        }
    }

    public static byte[] CompressBytes( byte[] uncompressedBytes ) {
        using ( MemoryStream uncompressStream = new MemoryStream( uncompressedBytes ) ) {
            using ( MemoryStream compressStream = new MemoryStream() ) {
                using ( DeflateStream deflateStream = new DeflateStream( compressStream, CompressionLevel.Fastest, true ) ) {
                    uncompressStream.CopyTo( deflateStream );
                }
                return compressStream.ToArray();
            }
        }
    }

    public static byte[] DecompressBytes( byte[] compressedBytes ) {
        using ( DeflateStream compressStream = new DeflateStream( new MemoryStream( compressedBytes ), Decompress ) ) {
            using ( MemoryStream uncompressStream = new MemoryStream() ) {
                compressStream.CopyTo( uncompressStream );
                return uncompressStream.ToArray();
            }
        }
    }

    public static byte[] ZipBytes( string zipEntryName, byte[] bytesSrc, CompressionLevel compressionLevel ) {
        using ( MemoryStream zipStream = new MemoryStream() ) {
            using ( ZipArchive archive = new ZipArchive( zipStream, ZipArchiveMode.Create, true ) ) {
                using ( Stream entryStream = archive.CreateEntry( zipEntryName, compressionLevel ).Open() ) {
                    entryStream.Write( bytesSrc );
                }
            }
            return zipStream.ToArray();
        }
    }
    
    public static Task<byte[]> ZipBytesInThread( string zipEntryName, byte[] bytesSrc, CompressionLevel compressionLevel ) {
        return Task.Run( () => {
            return ZipBytes( zipEntryName, bytesSrc, compressionLevel );
        });
    }

    public static int CopyStreamToByteArray(Stream stream, ref byte[] bytes)
    {
        var prevPos = stream.Position;
        stream.Position = 0;
        var length = stream.Length;
        if (bytes.Length < length)
        {
            bytes = new byte[length];
        }
        var read = stream.Read(bytes);
        stream.Position = prevPos;
        return read;
    }
    
    public static byte[] CopyStreamToByteArray(Stream stream)
    {
        byte[] bytes = Array.Empty<byte>();
        CopyStreamToByteArray(stream, ref bytes);
        return bytes;
    }

    public static void CopyStream( Stream input, Stream output, long numBytes ) {
        byte[] buffer = new byte[32*1024];
        int read;
        while ( numBytes > 0 && (read = input.Read( buffer, 0, (int)Math.Min(buffer.Length,numBytes) )) > 0 ) {
            output.Write( buffer, 0, read );
            numBytes -= read;
        }
    }
    
    public static void ObfuscateBytes( byte key, byte[] bytes, int numBytes ) {
        Log.Assert(LogGroups.Engine,  numBytes >= 0 && numBytes <= bytes.Length );
        int prevByte = Convert.ToInt32(key);
        for ( int i = 0; i < bytes.Length; i++ ) {
            int curByte = Convert.ToInt32(bytes[i]);
            bytes[i] = Convert.ToByte( (curByte+prevByte)%256 );
            prevByte = curByte;
        }
    }

    public static void UnObfuscateBytes( byte key, byte[] bytes, int numBytes ) {
        Log.Assert(LogGroups.Engine,  numBytes >= 0 && numBytes <= bytes.Length );
        int prevByte = Convert.ToInt32(key);
        for ( int i = 0; i < bytes.Length; i++ ) {
            int curByte = ((Convert.ToInt32(bytes[i]) - prevByte + 256) % 256);
            bytes[i] = Convert.ToByte(curByte);
            prevByte = curByte;
        }
    }
    
        public static System.Reflection.FieldInfo FindField(System.Type type, string fieldName) {
        var bindingFlags = ( System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public );
        while ( type != null ) {
            var fieldInfo = type.GetField( fieldName, bindingFlags );
            if ( fieldInfo != null ) {
                return fieldInfo;
            }
            type = type.BaseType;
        }
        return null;
    }
    
    public static List<System.Reflection.FieldInfo> GetAllFieldsInHierarchy(Type type, System.Reflection.BindingFlags bindingFlags, List<System.Reflection.FieldInfo> fieldInfosResult = null) {
        // don't walk the chain of static inheritance--there isn't any anyhow
        bindingFlags = bindingFlags & ~System.Reflection.BindingFlags.FlattenHierarchy;
        fieldInfosResult = fieldInfosResult ?? new List<System.Reflection.FieldInfo>();
        fieldInfosResult.Clear();
        while ( type != null ) {
            fieldInfosResult.AddRange(type.GetFields(bindingFlags));
            type = type.BaseType;
        }
        return fieldInfosResult;
    }

    public static List<System.Reflection.PropertyInfo> GetAllPropertiesInHierarchy(Type type, System.Reflection.BindingFlags bindingFlags, List<System.Reflection.PropertyInfo> propInfosResult = null) {
        // don't walk the chain of static inheritance--there isn't any anyhow
        bindingFlags = bindingFlags & ~System.Reflection.BindingFlags.FlattenHierarchy;
        propInfosResult = propInfosResult ?? new List<System.Reflection.PropertyInfo>();
        propInfosResult.Clear();
        while ( type != null ) {
            propInfosResult.AddRange(type.GetProperties(bindingFlags));
            type = type.BaseType;
        }
        return propInfosResult;
    }
    
    private static StringBuilder stringBuilderForGetDebugTypeName = new StringBuilder();
    public static string GetDebugName(this Type type) {
        var typeName = type.Name;
        if ( type.IsGenericType ) {
            var typeGenericArgs = type.GetGenericArguments();
            // Append all argument names to typeName
            var sb = stringBuilderForGetDebugTypeName;
            sb.Clear();
            sb.Append(typeName);
            sb.Append("<");
            for (int i = 0; i < typeGenericArgs.Length; i++) {
                if ( i != 0 ) {
                    sb.Append(", ");
                }
                sb.Append( GetDebugName(typeGenericArgs[i]) );
            }
            sb.Append(">");
            typeName = sb.ToString();
        }
        return typeName;
    }
    
    public class CollectedAssembly 
    {
	    // The full assembly name like "System.Private.CoreLib, Version=7.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e"
        public string AssemblyName { get; private set; }
	    // Just the portion of the assembly name like "System.Private.CoreLib"
        public string AssemblyNameShort { get; private set; }
	    // Name of an assembly that references this assembly like "Assembly-CSharp" 
	    public string ParentAssemblyNameShort { get; set; } 

        public Assembly Assembly { get; set; }
	    
        public CollectedAssembly( string assemblyName, Assembly assembly ) {
            this.AssemblyName = assemblyName;
            this.AssemblyNameShort = assemblyName.Split(',')[0];
            this.ParentAssemblyNameShort = "";
            this.Assembly = assembly;
        }
    }
    
    public static void CollectAssemblies(List<CollectedAssembly> collectedAssemblies) {
        collectedAssemblies.Clear();
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        foreach (Assembly assembly in assemblies) {
            if (!string.IsNullOrEmpty(assembly.FullName)) {
                var assemblyCollected = new CollectedAssembly(assembly.FullName, assembly);

                var existingEntry = collectedAssemblies.FirstOrDefault( x => x.AssemblyNameShort == assemblyCollected.AssemblyNameShort );
                if ( existingEntry != null ) {
                    assemblyCollected = existingEntry;
                    if ( assemblyCollected.Assembly == null ) {
                        assemblyCollected.Assembly = assembly;
                    }
                } else {
                    collectedAssemblies.Add(assemblyCollected);
                }
                
                var refAssemblies = assembly.GetReferencedAssemblies();
                foreach ( var refAssembly in refAssemblies.OrderByDescending(x => x.Version) ) {
                    if (!string.IsNullOrEmpty(refAssembly.FullName)) {
                        var assemblyCollectedReferenced = new CollectedAssembly( refAssembly.FullName, null );
                        var existingReferencedEntry = collectedAssemblies.FirstOrDefault( x => x.AssemblyNameShort == assemblyCollectedReferenced.AssemblyNameShort );
                        if ( existingReferencedEntry != null ) {
                            assemblyCollectedReferenced = existingReferencedEntry;
                            if ( string.IsNullOrEmpty( assemblyCollectedReferenced.ParentAssemblyNameShort ) ) {
                                assemblyCollectedReferenced.ParentAssemblyNameShort = assemblyCollected.AssemblyNameShort;
                            }
                        } else {
                            collectedAssemblies.Add(assemblyCollectedReferenced);
                            assemblyCollectedReferenced.ParentAssemblyNameShort = assemblyCollected.AssemblyNameShort;
                        }
                    }
                }
            }
        }
    }
    
    public static string GetAssembliesReport(bool rdFormat = false) {
        var collectedAssemblies = new List<CollectedAssembly>();
        CollectAssemblies(collectedAssemblies);

        var loadedAssembliesNonSystem = collectedAssemblies.Where(x => x.Assembly != null && !x.AssemblyNameShort.StartsWith("System")).OrderBy(x => x.AssemblyNameShort).ToList();
        var loadedAssembliesSystem = collectedAssemblies.Where(x => x.Assembly != null && x.AssemblyNameShort.StartsWith("System")).OrderBy(x => x.AssemblyNameShort).ToList();
        var refAssembliesNonSystem = collectedAssemblies.Where(x => x.Assembly == null && !x.AssemblyNameShort.StartsWith("System")).OrderBy(x => x.AssemblyNameShort).ToList();
        var refAssembliesSystem = collectedAssemblies.Where(x => x.Assembly == null && x.AssemblyNameShort.StartsWith("System")).OrderBy(x => x.AssemblyNameShort).ToList();

        StringBuilder sb = new StringBuilder();
        StringBuilder sbRD = new StringBuilder();
        sb.AppendLine("Loaded assemblies:");
        foreach (var cur in loadedAssembliesNonSystem.Concat(loadedAssembliesSystem)) {
            if ( rdFormat ) {
                sbRD.AppendLine($"  <Assembly Name=\"{cur.AssemblyNameShort}\" Dynamic=\"Required All\" />");
            }
            else {
                sb.AppendLine("  " + cur.AssemblyNameShort);
            }
        }
        sb.AppendLine("Referenced assemblies:");
        foreach (var cur in refAssembliesNonSystem.Concat(refAssembliesSystem)) {
            if ( rdFormat ) {
                sbRD.AppendLine($"  <Assembly Name=\"{cur.AssemblyNameShort}\" Dynamic=\"Required All\" />");
            }
            else {
                sb.AppendLine("  " + cur.AssemblyNameShort);
            }
        }
        return rdFormat ? sbRD.ToString() : sb.ToString();
    }
    
    public static void DeleteExcessFilesInDir(string dirPath, string fileTypes, int maxNumFiles)
    {
        if (string.IsNullOrEmpty(dirPath) || !Directory.Exists(dirPath))
        {
            return;
        }
        try {
            foreach ( FileInfo file in new DirectoryInfo( dirPath ).GetFiles(fileTypes).OrderByDescending( fi=>fi.LastWriteTime ).Skip(maxNumFiles) ) {
                Log.Info(LogGroups.Engine, "Deleting old files: " + file.FullName );
                file.Delete();
            }
        }
        catch ( IOException ex ) // There was an issue accessing the directory for some reason
        {
            Log.Warning(LogGroups.Engine, $"DeleteExcessFilesInDir: {dirPath} {ex}" );  
        }
    }

    public static void DeleteExcessFiles(string filePath, string fileTypes, int maxNumFiles)
    {
        if (!string.IsNullOrEmpty(filePath))
        {
            DeleteExcessFilesInDir(Path.GetDirectoryName(filePath), fileTypes, maxNumFiles);
        }
    }
    
    public static void DeleteExcessFilesInDirBySize(string dirPath, string fileTypes, int maxNumBytes)
    {
        if (string.IsNullOrEmpty(dirPath) || !Directory.Exists(dirPath))
        {
            return;
        }
        try {
            var files = new DirectoryInfo( dirPath ).GetFiles(fileTypes).OrderByDescending( fi=>fi.LastWriteTime ).ToList();
            long curNumBytes = 0;
            for (int i = 0; i < files.Count; i++) {
                var curFileSize = files[i].Length;
                if ( curNumBytes > maxNumBytes ) {
                    Log.Info( LogGroups.Engine, "Deleting old files: " + files[i].FullName );
                    files[i].Delete();
                }
                curNumBytes += curFileSize;
            }
        }
        catch ( IOException ex ) // There was an issue accessing the directory for some reason
        {
            Log.Warning(LogGroups.Engine, $"DeleteExcessFilesInDir: {dirPath} {ex}" );  
        }
    } 
}

}

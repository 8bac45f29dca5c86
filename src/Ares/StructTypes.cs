using LansaLix;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace LansaLix.Ares
{
    #region CONCRETE TYPES

    /// <summary>
    /// Keeps track of the fx as it moves through the system, not a unique id,
    /// but can act as a way to look up some data associated with that id
    /// without being extremely memory hungry.
    ///
    /// Because of the guid type this is unstable across domain reloads
    /// </summary>
    public struct FxHandle
    {
        public static readonly FxHandle Invalid = new FxHandle();

        #region VARIABLE
        public int spawnId;
        public FxAssetCategory fxAssetType;

        public Guid128Handle assetGuidHandle;
        #endregion VARIABLE

        #region INTERFACE
        public bool IsValid()
        {
            return (spawnId != 0) && assetGuidHandle.IsValid;
        }

        public FxHandle(int spawnId, FxAssetCategory type, Guid128Handle assetGuidHandle)
        {
            this.spawnId = spawnId;
            this.fxAssetType = type;
            this.assetGuidHandle = assetGuidHandle;
        }

        public void Invalidate()
        {
            spawnId = 0;
            assetGuidHandle.Invalidate();
        }

        public override string ToString()
        {
            return !IsValid() ? "Invalid" : "Valid";
        }
        #endregion INTERFACE
    }
    #endregion CONCRETE TYPES


    #region IMARKER ENUM
#if UNITY_EDITOR
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
#endif
    public struct FxGlobalMarker
    {
        public IMarker      marker;
        public double       time;

        public static FxGlobalMarker Empty;
    }

    public class FxMarker : IMarker
    {
        public static readonly FxMarker Empty = new FxMarker();
        
        public double               time { get { return 0; } set { } }

        public TrackAsset           parent { get { return null; } }

        public void                 Initialize(TrackAsset parent){}
    }

    #endregion IMARKER ENUM
}

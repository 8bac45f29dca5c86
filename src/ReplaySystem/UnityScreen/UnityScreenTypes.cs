/*
 * Shadows Unity's Screen, QualitySettings and Application members so that every read passes
 * through the replay helper and every write can be suppressed. Each getter reads the live Unity
 * value and passes it by ref to a RecPlay method along with a static prev field that survives
 * between calls, then returns what the helper leaves. Setters and SetResolution skip Unity
 * whenever IsPlayingFull is true. The wrapper classes turn display info and resolutions into
 * IReplayEntry objects that write and read their fields in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LansaLix.ReplaySystem.UnityScreen
{
	public static class Screen
	{
		/// <summary>
		/// Starts from a default DisplayInfo and is the state that each mainWindowDisplayInfo read
		/// shares with the replay helper.
		/// </summary>
		static DisplayInfoWrapper mainWindowDisplayInfoPrev = new DisplayInfoWrapper(default);
		public static DisplayInfo mainWindowDisplayInfo
		{
			get
			{
				// Unlike the Steam wrappers, these reads call Unity directly, with no
				// external-call helper.
				var retValue = new DisplayInfoWrapper(UnityEngine.Screen.mainWindowDisplayInfo);
				ReplayHelper.Replay.RecPlayScreenMainWindowDisplayInfo(ref retValue, ref mainWindowDisplayInfoPrev);
				return retValue.displayInfo;
			}
		}

		static ResolutionArrayWrapper resolutionsPrev = new ResolutionArrayWrapper(new Resolution[]{});
		public static Resolution[] resolutions
		{
			get
			{
				var retValue = new ResolutionArrayWrapper(UnityEngine.Screen.resolutions);
				ReplayHelper.Replay.RecPlayScreenResolutions(ref retValue, ref resolutionsPrev);
				// Returns a clone, so a caller editing the array cannot change
				// retValue.resolutions.
				return (Resolution[])retValue.resolutions.Clone();
			}
		}

		static bool fullScreenPrev = false;
		public static bool fullScreen
		{
			get
			{
				bool retValue = UnityEngine.Screen.fullScreen;
				ReplayHelper.Replay.RecPlayScreenFullScreen(ref retValue, ref fullScreenPrev);
				return retValue;
			}
			// While IsPlayingFull is true the assignment is dropped and the Unity setting stays
			// unchanged.
			set
			{
				if (!ReplayHelper.Replay.IsPlayingFull())
				{
					UnityEngine.Screen.fullScreen = value;
				}
			}
		}

		static int heightPrev = 0;
		public static int height
		{
			get
			{
				int retValue = UnityEngine.Screen.height;
				ReplayHelper.Replay.RecPlayScreenHeight(ref retValue, ref heightPrev);
				return retValue;
			}
		}

		static int widthPrev = 0;
		public static int width
		{
			get
			{
				int retValue = UnityEngine.Screen.width;
				ReplayHelper.Replay.RecPlayScreenWidth(ref retValue, ref widthPrev);
				return retValue;
			}
		}

		/// <summary>
		/// Kept as a byte even though the property is a FullScreenMode; the replay helper receives
		/// both by ref.
		/// </summary>
		static byte fullScreenModePrev = 0;
		public static FullScreenMode fullScreenMode
		{
			get
			{
				FullScreenMode retValue = UnityEngine.Screen.fullScreenMode;
				ReplayHelper.Replay.RecPlayScreenFullScreenMode(ref retValue, ref fullScreenModePrev);
				return retValue;
			}
			set
			{
				if (!ReplayHelper.Replay.IsPlayingFull())
				{
					UnityEngine.Screen.fullScreenMode = value;
				}
			}
		}

		/// <summary>
		/// Only suppressed during full playback; the call itself is never passed to the replay
		/// helper.
		/// </summary>
		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
		{
			if (!ReplayHelper.Replay.IsPlayingFull())
			{
				UnityEngine.Screen.SetResolution(width,height,fullscreenMode);
			}
		}

		static DisplayInfoListWrapper displayLayoutPrev = new DisplayInfoListWrapper(new List<DisplayInfo>(0));
		/// <summary>
		/// Fills the caller's list from Unity and lets the replay helper swap in a wrapper, then
		/// clears the list and refills it from that wrapper. The clear does not empty the wrapper's
		/// data because the wrapper constructor made its own copy.
		/// </summary>
		public static void GetDisplayLayout(List<DisplayInfo> displayLayout)
		{
			UnityEngine.Screen.GetDisplayLayout(displayLayout);
			var retValue = new DisplayInfoListWrapper(displayLayout);
			ReplayHelper.Replay.RecPlayScreenDisplayLayout(ref retValue, ref displayLayoutPrev);
			displayLayout.Clear();
			displayLayout.AddRange(retValue.displayInfoList);
		}
	}

	public static class QualitySettings
	{
		static int vSyncCountPrev = 0;
		public static int vSyncCount
		{
			get
			{
				int retValue = UnityEngine.QualitySettings.vSyncCount;
				ReplayHelper.Replay.RecPlayQualitySettingsVSyncCount(ref retValue, ref vSyncCountPrev);
				return retValue;
			}
			set
			{
				if (!ReplayHelper.Replay.IsPlayingFull())
				{
					UnityEngine.QualitySettings.vSyncCount = value;
				}
			}
		}
	}

	public static class Application
	{
		static int targetFrameRatePrev = 0;
		public static int targetFrameRate
		{
			get
			{
				int retValue = UnityEngine.Application.targetFrameRate;
				ReplayHelper.Replay.RecPlayApplicationTargetFrameRate(ref retValue, ref targetFrameRatePrev);
				return retValue;
			}
			set
			{
				if (!ReplayHelper.Replay.IsPlayingFull())
				{
					UnityEngine.Application.targetFrameRate = value;
				}
			}
		}
	}

	public sealed class DisplayInfoWrapper : IReplayEntry
	{
		public DisplayInfo displayInfo;

		public DisplayInfoWrapper( DisplayInfo displayInfo )
		{
			this.displayInfo = displayInfo;
		}

		public void WriteToReplay(BinaryWriter writer)
		{
			writer.Write(displayInfo.width);
			writer.Write(displayInfo.height);
			writer.Write(displayInfo.refreshRate.numerator);
			writer.Write(displayInfo.refreshRate.denominator);
			writer.Write(displayInfo.workArea.xMin);
			writer.Write(displayInfo.workArea.yMin);
			writer.Write(displayInfo.workArea.width);
			writer.Write(displayInfo.workArea.height);
			// The name goes last, written with a length prefix by BinaryWriter.Write(string).
			// ReadFromReplay reads the same nine values in the same order.
			writer.Write(displayInfo.name);
		}

		public void ReadFromReplay(BinaryReader reader)
		{
			displayInfo = new DisplayInfo();
			displayInfo.width = reader.ReadInt32();
			displayInfo.height = reader.ReadInt32();
			// The numerator and denominator are unsigned, so ReadUInt32 matches how they were
			// written.
			displayInfo.refreshRate.numerator = reader.ReadUInt32();
			displayInfo.refreshRate.denominator = reader.ReadUInt32();
			var xMin = reader.ReadInt32();
			var yMin = reader.ReadInt32();
			var width = reader.ReadInt32();
			var height = reader.ReadInt32();
			// The work area is written as xMin, yMin, width, height and rebuilt with RectInt's
			// position-and-size constructor from those four values.
			displayInfo.workArea = new RectInt(xMin, yMin, width, height);
			displayInfo.name = reader.ReadString();
		}

		public override bool Equals(object obj)
		{
			return obj is DisplayInfoWrapper other && displayInfo.Equals(other.displayInfo);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(displayInfo);
		}
	}

	public sealed class ResolutionWrapper : IReplayEntry
	{
		public Resolution resolution;

		public ResolutionWrapper( Resolution resolution )
		{
			this.resolution = resolution;
		}

		public void WriteToReplay(BinaryWriter writer)
		{
			writer.Write(resolution.width);
			writer.Write(resolution.height);
			// Each resolution takes 12 bytes: three Int32 values for width, height and
			// refreshRate.
			writer.Write(resolution.refreshRate);
		}

		public void ReadFromReplay(BinaryReader reader)
		{
			resolution = new Resolution();
			resolution.width = reader.ReadInt32();
			resolution.height = reader.ReadInt32();
			resolution.refreshRate = reader.ReadInt32();
		}

		public override bool Equals(object obj)
		{
			return obj is ResolutionWrapper other && resolution.Equals(other.resolution);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(resolution);
		}
	}

	public sealed class ResolutionArrayWrapper : IReplayEntry
	{
		public Resolution[] resolutions;

		public ResolutionArrayWrapper( Resolution[] resolutions )
		{
			this.resolutions = resolutions;
		}

		public void WriteToReplay(BinaryWriter writer)
		{
			// Writes a length prefix, then each element; for example, two resolutions produce 4 +
			// 2 * 12 = 28 bytes.
			writer.Write(resolutions.Length);
			// Reused for every element; only its resolution field changes between writes.
			var resWrapper = new ResolutionWrapper(new Resolution());
			for (int idx = 0; idx < resolutions.Length; ++idx)
			{
				resWrapper.resolution = resolutions[idx];
				resWrapper.WriteToReplay(writer);
			}
		}

		public void ReadFromReplay(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			// The array is sized from the stored count before reading, so a count of 0 gives an
			// empty array.
			resolutions = new Resolution[count];
			var resWrapper = new ResolutionWrapper(new Resolution());
			for (int idx = 0; idx < resolutions.Length; ++idx)
			{
				resWrapper.ReadFromReplay(reader);
				resolutions[idx] = resWrapper.resolution;
			}
		}

		public override bool Equals(object obj)
		{
			return obj is ResolutionArrayWrapper other && resolutions == other.resolutions;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(resolutions);
		}
	}

	public sealed class DisplayInfoListWrapper : IReplayEntry
	{
		public List<DisplayInfo> displayInfoList;

		public DisplayInfoListWrapper( List<DisplayInfo> displayInfoList )
		{
			// Copies the incoming list, so later changes to the caller's list do not reach this
			// wrapper.
			this.displayInfoList = new List<DisplayInfo>(displayInfoList);
		}

		public void WriteToReplay(BinaryWriter writer)
		{
			writer.Write(displayInfoList.Count);
			var dispInfoWrapper = new DisplayInfoWrapper(default);
			for (int idx = 0; idx < displayInfoList.Count; ++idx)
			{
				dispInfoWrapper.displayInfo = displayInfoList[idx];
				dispInfoWrapper.WriteToReplay(writer);
			}
		}

		public void ReadFromReplay(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			// Clears and refills the existing list rather than replacing it, reading exactly the
			// stored count of entries.
			displayInfoList.Clear();
			var dispInfoWrapper = new DisplayInfoWrapper(default);
			for (int idx = 0; idx < count; ++idx)
			{
				dispInfoWrapper.ReadFromReplay(reader);
				displayInfoList.Add(dispInfoWrapper.displayInfo);
			}
		}

		public override bool Equals(object obj)
		{
			return obj is DisplayInfoListWrapper other && displayInfoList == other.displayInfoList;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(displayInfoList);
		}
	}
}

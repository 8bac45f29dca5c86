/*
 * Value type for a screen width, height and full-screen flag, with factory overloads, a scaled
 * integer aspect ratio, text forms and equality over all three fields.
 */
using UnityEngine;

namespace LansaLix
{
    [System.Serializable]
    public struct ResolutionSetting
	{
		public int width;
		public int height;
		public bool fullScreen;

		public static ResolutionSetting Create(int width, int height, bool fullScreen)
		{
			return new ResolutionSetting
			{
				width = width,
				height = height,
				fullScreen = fullScreen
			};
		}

		public static ResolutionSetting Create(Resolution resolution, bool fullScreen)
		{
			return Create(resolution.width, resolution.height, fullScreen);
		}

		/// <summary>
		/// Only the size is copied; the given flag replaces the source's own fullScreen.
		/// </summary>
		public static ResolutionSetting Create(ResolutionSetting resolution, bool fullScreen)
		{
			return Create(resolution.width, resolution.height, fullScreen);
		}

		public int GetAspectRatio()
		{
			// Scaled by 1000 and truncated so ratios compare as integers, e.g. 1920x1080 gives
			// 1777.
			return (int)(((float)width / (float)height) * 1000.0f);
		}

		public override string ToString()
		{
			// Omits fullScreen, so settings differing only in mode print alike.
			return $"{width}x{height}";
		}

		public string GetDebugDesc()
		{
			return $"{width} x {height} {(fullScreen ? "Full Screen" : "Windowed")}";
		}

		public static bool operator ==(ResolutionSetting lhs, ResolutionSetting rhs)
		{
			return lhs.width == rhs.width && lhs.height == rhs.height && lhs.fullScreen == rhs.fullScreen;
		}

		public static bool operator !=(ResolutionSetting lhs, ResolutionSetting rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object obj)
		{
			if (obj is ResolutionSetting)
			{
				var rhs = (ResolutionSetting)obj;
				return this == rhs;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Hashes the same three fields that == compares.
			return (width, height, fullScreen ? 1 : 0).GetHashCode();
		}
	}
}

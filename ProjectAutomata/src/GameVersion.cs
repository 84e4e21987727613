/*
 * Holds build and version settings in an asset that Get loads from Resources, and formats them
 * into one display string. ToString joins an optional store name, a release label,
 * major.minor.revision, build and suffix, and appends modIndicatorText when ModLoader reports
 * enabled mods.
 */
using System;
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{
	public class GameVersion : ScriptableObject
	{
		[Flags]
		public enum UpdateOptions
		{
			COMMIT_HASH = 1 << 0,
			BUILD_DATE = 1 << 1,
			/// <summary>
			/// Equals 3, the union of both flags above.
			/// </summary>
			ALL = (1 << 2) - 1
		}

		public enum BuildType
		{
			VANILLA,
			GOG,
			STEAM
		}

		public enum ReleaseType
		{
			PRIVATE,
			PUBLIC,
			PRESS,
			EXPERIMENTAL,
			DEV1
		}

		private const string DEFAULT_ASSET_NAME = "Version";
		
		public BuildType buildType;
		public ReleaseType releaseType;
		public int major;
		public int minor;
		public int revision;
		public string suffix;
		public string modIndicatorText = "*";

		[HideInInspector]
		public string build;

		[HideInInspector]
		public string commitHash;

		public int savegameVersion;
		public bool bugreporterEnabled;

		/// <summary>
		/// The same build-plus-suffix text that ends ToString's output.
		/// </summary>
		public string buildWithAppendedText => build + suffix;

		[SerializeField]
		private bool _demo;
		public bool demo
		{
			get
			{
				// Always false, so ToString never writes the demo prefix.
				return false;
			}
		}

		public int GetSavegameVersion()
		{
			return savegameVersion;
		}

		public void UpdateVersionInfo(UpdateOptions options = UpdateOptions.ALL)
		{
		}
		
		/// <summary>
		/// One buffer per instance, shared by every ToString call and cleared at the start of each
		/// call.
		/// </summary>
		StringBuilder _stringBuilder = new StringBuilder();
		
		public override string ToString()
		{
			UpdateVersionInfo(UpdateOptions.BUILD_DATE);

			_stringBuilder.Clear();

			if (demo)
			{
				_stringBuilder.Append("DEMO - ");
			}

			// VANILLA yields an empty string, so neither a store name nor its separator is
			// written. Example: STEAM, PUBLIC, 1.2.3 gives "Steam - Public - 1.2.3 : " followed by
			// build and suffix.
			string buildTypeString = GetBuildTypeString();
			if (!string.IsNullOrEmpty(buildTypeString))
			{
				_stringBuilder.Append(buildTypeString).Append(" - ");
			}

			_stringBuilder.Append(GetReleaseTypeString(releaseType));
			_stringBuilder.Append(" - ");
			_stringBuilder.Append(major);
			_stringBuilder.Append(".");
			_stringBuilder.Append(minor);
			_stringBuilder.Append(".");
			_stringBuilder.Append(revision);
			_stringBuilder.Append(" : ");
			_stringBuilder.Append(build);
			_stringBuilder.Append(suffix);
			// ModLoader.instance is null-checked so formatting still works when no mod loader
			// exists.
			if(ModLoader.instance != null && ModLoader.instance.hasEnabledMods)
			{
					_stringBuilder.Append(modIndicatorText);
			}

			return _stringBuilder.ToString();
		}

		private string GetBuildTypeString()
		{
			switch (buildType)
			{
				case BuildType.GOG:
					return "GOG";
				case BuildType.STEAM:
					return "Steam";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// DEV1 and any unlisted value map to an empty label, so only the following " - " separator
		/// appears for that part.
		/// </summary>
		public static string GetReleaseTypeString(ReleaseType releaseType)
		{
			switch (releaseType)
			{
				case ReleaseType.PRIVATE:
					return "Internal";
				case ReleaseType.PUBLIC:
					return "Public";
				case ReleaseType.PRESS:
					return "Press";
				case ReleaseType.EXPERIMENTAL:
					return "Experimental";
				default:
					return string.Empty;
			}
		}
		
		private static GameVersion _defaultAsset;

		public static GameVersion Get()
		{
			// Unity's overloaded bool test loads the asset again if it was never loaded or has
			// since been destroyed.
			if (!_defaultAsset)
			{
				_defaultAsset = Resources.Load<GameVersion>(DEFAULT_ASSET_NAME);
			}

			return _defaultAsset;
		}
	}
}

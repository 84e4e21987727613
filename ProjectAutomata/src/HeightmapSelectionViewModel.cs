/*
 * Backs the heightmap choice in new-game setup. It rescans the heightmaps folder on a timer and
 * lets the user step through the names. Index 0 is a null entry meaning none, which maps to
 * one-pixel default textures. A real choice loads the image, and an optional "_Resources"
 * companion, through a task chain: file reads run off the main thread, and texture steps run on
 * the synchronization context captured when loading starts. A new choice cancels the previous
 * chain's token. The two preview textures are created in Awake and destroyed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace ProjectAutomata
{
	public class HeightmapSelectionViewModel : NewGameOptionExpandableViewModel<HeightmapOptionData>
	{
		public GeneralLocalizations localizations;

		public WorldOptionInt mapSizeOption;

		public List<string> heightmaps = new List<string>();

		public int selectedHeightmap;

		public string idealMapSize;

		private TextureMapImporter _textureMapImporter = new TextureMapImporter();

		private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

		private TaskAwaiter? heightmapDataLoadingTask;

		public float updateHeightmapsInterval = 0.1f;

		private float _updateHeightmapsCooldown;

		/// <summary>
		/// Index 0 reads the localized none text. Other indices are clamped into the list, so a
		/// stale index of 5 with 3 entries reads entry 2 instead of throwing.
		/// </summary>
		public string selectedHeightmapName => (selectedHeightmap == 0) ? localizations.ui.none : heightmaps[Mathf.Clamp(selectedHeightmap, 0, heightmaps.Count - 1)];

		public Texture2D selectedHeightmapTexture { get; protected set; }

		public Texture2D selectedResourcesTexture { get; protected set; }

		/// <summary>
		/// False when no chain has been started yet, true while the latest chain is unfinished.
		/// </summary>
		public bool isLoadingHeightmap => !(heightmapDataLoadingTask?.IsCompleted ?? true);

		public double waterLevel { get; set; }

		public int regionCount { get; set; }

		public string heightmap
		{
			get
			{
				return optionValue.heightmap;
			}
			set
			{
				optionValue.heightmap = value;
			}
		}

		public void NextHeightmap()
		{
			// Stepping past the last entry wraps to 0, which stores a null name rather than the
			// none text.
			selectedHeightmap++;
			if (selectedHeightmap >= heightmaps.Count)
			{
				selectedHeightmap = 0;
			}
			heightmap = ((selectedHeightmap == 0) ? null : selectedHeightmapName);
			LoadHeightmap();
		}

		public void PrevHeightmap()
		{
			// Going below 0 wraps to the last entry; with only the null entry that is 0 again.
			selectedHeightmap--;
			if (selectedHeightmap < 0)
			{
				selectedHeightmap = heightmaps.Count - 1;
			}
			heightmap = ((selectedHeightmap == 0) ? null : selectedHeightmapName);
			LoadHeightmap();
		}

		public void SetWaterLevel(double level)
		{
			waterLevel = level;
			// Both values are set as shader globals, and the base level is reset to 12 on every
			// call.
			Shader.SetGlobalFloat("_WaterLevel", (float)waterLevel);
			Shader.SetGlobalFloat("_WorldBaseLevel", 12f);
		}

		private void Awake()
		{
			// The textures must exist before the default loaders run, because those loaders resize
			// and write these same instances; only the heightmap texture is linear.
			SetWaterLevel(64.0);
			selectedHeightmapTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false, linear: true);
			selectedResourcesTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			LoadDefaultHeightmapTexture();
			LoadDefaultResourcesTexture();
		}

		private void Update()
		{
			// Unscaled time keeps the folder rescan running even when the time scale is zero.
			_updateHeightmapsCooldown -= Time.unscaledDeltaTime;
			if (_updateHeightmapsCooldown <= 0f)
			{
				UpdateHeightmaps();
			}
			// Copies the level into the option value every frame, truncating toward zero, so 64.9
			// becomes 64.
			optionValue.waterLevel = (int)waterLevel;
		}

		private void UpdateHeightmaps()
		{
			try
			{
				// Selection is looked up by name only when the file count changes; a rename that
				// keeps the count keeps the index.
				int count = heightmaps.Count;
				heightmaps.Clear();
				// Slot 0 is always the null none entry, so file names start at index 1.
				heightmaps.Add(null);
				string heightmapsPath = TextureMapImporter.heightmapsPath;
				if (Directory.Exists(heightmapsPath))
				{
					// Keeps .jpg and .png files, drops any path containing "Resources" so
					// companion maps are not offered, and strips extensions. Distinct collapses a
					// name present in both formats into one entry, and the result is sorted by
					// name.
					heightmaps.AddRange((from f in Directory.GetFiles(heightmapsPath).Where((string f) => f.EndsWith(".jpg") || f.EndsWith(".png")).Where((string f) => !f.Contains("Resources"))
						select System.IO.Path.GetFileNameWithoutExtension(f) into h
						select h).Distinct().OrderBy((string h) => h));
				}
				if (count != heightmaps.Count)
				{
					// The stored name is looked up again: a null name matches slot 0, and a name
					// that has vanished gives -1, which Max turns into 0.
					selectedHeightmap = Mathf.Max(0, heightmaps.IndexOf(heightmap));
					heightmap = ((selectedHeightmap == 0) ? null : selectedHeightmapName);
					LoadHeightmap();
				}
			}
			finally
			{
				// Resetting the cooldown in finally means a scan that throws is retried after the
				// interval rather than on every frame.
				_updateHeightmapsCooldown = updateHeightmapsInterval;
			}
		}

		private void OnDestroy()
		{
			// Runtime-created textures stay in memory until destroyed, so this component destroys
			// the two it owns.
			if (selectedHeightmapTexture)
			{
				UnityEngine.Object.Destroy(selectedHeightmapTexture);
				selectedHeightmapTexture = null;
			}
			if (selectedResourcesTexture)
			{
				UnityEngine.Object.Destroy(selectedResourcesTexture);
				selectedResourcesTexture = null;
			}
			_cancellationTokenSource?.Dispose();
			_cancellationTokenSource = null;
		}

		private void LoadHeightmap()
		{
			if (selectedHeightmap != 0)
			{
				// Cancelling the earlier token lets continuations of the old chain that have not
				// started yet be skipped, so they do not overwrite the previews for the new
				// choice.
				_cancellationTokenSource?.Cancel();
				_cancellationTokenSource = new CancellationTokenSource();
				// Captured on the calling thread so that the steps touching Unity textures run
				// back on it.
				TaskScheduler fromCurrentSynchronizationContext = TaskScheduler.FromCurrentSynchronizationContext();
				System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() => _textureMapImporter.LoadTextureData(selectedHeightmapName), _cancellationTokenSource.Token).ContinueWith(LoadHeightmapTexture, _cancellationTokenSource.Token, TaskContinuationOptions.NotOnCanceled, fromCurrentSynchronizationContext);
				// With a companion, the chain goes on to read its bytes off the context, fill and
				// clean the resources texture, and extract region data on the context. The last
				// step counts regions without the captured scheduler, and that final task is the
				// one awaited.
				if (_textureMapImporter.TextureFileExists(selectedHeightmapName + "_Resources"))
				{
					heightmapDataLoadingTask = task.ContinueWith((System.Threading.Tasks.Task t) => _textureMapImporter.LoadTextureData(selectedHeightmapName + "_Resources"), _cancellationTokenSource.Token).ContinueWith(LoadResourceMap, _cancellationTokenSource.Token, TaskContinuationOptions.NotOnCanceled, fromCurrentSynchronizationContext).ContinueWith(GetRegionsTextureData, _cancellationTokenSource.Token, TaskContinuationOptions.NotOnCanceled, fromCurrentSynchronizationContext)
						.ContinueWith(CalculateRegionCount, _cancellationTokenSource.Token, TaskContinuationOptions.NotOnCanceled)
						.GetAwaiter();
				}
				else
				{
					// Without a companion, resources reset at once to a blank pixel with region
					// count 0, and the heightmap task alone marks loading.
					LoadDefaultResourcesTexture();
					heightmapDataLoadingTask = task.GetAwaiter();
				}
			}
			else
			{
				// Choosing none cancels pending work and resets both previews synchronously.
				_cancellationTokenSource?.Cancel();
				LoadDefaultHeightmapTexture();
				LoadDefaultResourcesTexture();
			}
		}

		private void LoadHeightmapTexture(Task<byte[][]> obj)
		{
			// Uses the first non-null byte array; if there is none, the texture and idealMapSize
			// keep their old values.
			byte[] imageBytes = obj.Result.FirstOrDefault((byte[] d) => d != null);
			if (imageBytes != null)
			{
				selectedHeightmapTexture.LoadImage(imageBytes);
				idealMapSize = null;
				// The first size no larger than the image width wins. For example, values {1024,
				// 512, 256} and a 600-pixel image give 512; if every value exceeds the width, the
				// last name is used.
				for (int i = 0; i < mapSizeOption.values.Length; i++)
				{
					if (mapSizeOption.values[i] <= selectedHeightmapTexture.width)
					{
						idealMapSize = mapSizeOption.valueNames[i];
						break;
					}
				}
				if (idealMapSize == null)
				{
					idealMapSize = mapSizeOption.valueNames[mapSizeOption.valueNames.Length - 1];
				}
			}
		}

		private (int resourcesTextureSize, bool[] regionsMap) GetRegionsTextureData(Task<Texture2D> parent)
		{
			// Runs on the captured context because it reads the texture that LoadResourceMap just
			// filled.
			return (resourcesTextureSize: parent.Result.width, regionsMap: RegionsWGOperation.GetTextureData(parent.Result.width, parent.Result));
		}

		private void CalculateRegionCount(Task<(int resourcesTexture, bool[] regionsMap)> parent, object context)
		{
			// Runs without the captured scheduler and sets regionCount from the previous step's
			// width and region data.
			regionCount = RegionsWGOperation.GetRegionCount(parent.Result.resourcesTexture, parent.Result.regionsMap);
		}

		private Texture2D LoadResourceMap(Task<byte[][]> obj)
		{
			// Decodes the companion bytes and then normalizes each pixel.
			byte[] imageBytes = obj.Result.FirstOrDefault((byte[] d) => d != null);
			if (imageBytes != null)
			{
				selectedResourcesTexture.LoadImage(imageBytes);
				selectedResourcesTexture.Apply();
				for (int i = 0; i < selectedResourcesTexture.width; i++)
				{
					for (int j = 0; j < selectedResourcesTexture.height; j++)
					{
						Color pixel = selectedResourcesTexture.GetPixel(i, j);
						// A pixel with every color channel at 0.5 or more becomes transparent, and
						// each channel is then rounded. For example, (0.6, 0.7, 0.8) becomes (1,
						// 1, 1) with alpha 0, while (0.6, 0.3, 0.8) becomes (1, 0, 1) and keeps
						// its alpha.
						if (pixel.r >= 0.5f && pixel.g >= 0.5f && pixel.b >= 0.5f)
						{
							pixel.a = 0f;
						}
						pixel.r = Mathf.Round(pixel.r);
						pixel.g = Mathf.Round(pixel.g);
						pixel.b = Mathf.Round(pixel.b);
						selectedResourcesTexture.SetPixel(i, j, pixel);
					}
				}
				selectedResourcesTexture.Apply();
			}
			// The texture is returned even when no bytes were found, so the region step still runs
			// on whatever it holds.
			return selectedResourcesTexture;
		}

		private void LoadDefaultHeightmapTexture()
		{
			// Shrinks the preview to one black pixel and resets idealMapSize to the size option's
			// initial entry.
			selectedHeightmapTexture.Resize(1, 1, TextureFormat.ARGB32, false);
			selectedHeightmapTexture.SetPixel(0, 0, Color.black);
			selectedHeightmapTexture.Apply();
			idealMapSize = mapSizeOption.valueNames[mapSizeOption.initialValueIndex];
		}

		private void LoadDefaultResourcesTexture()
		{
			// One fully transparent pixel, and no regions.
			selectedResourcesTexture.Resize(1, 1, TextureFormat.ARGB32, false);
			selectedResourcesTexture.SetPixel(0, 0, new Color(0f, 0f, 0f, 0f));
			selectedResourcesTexture.Apply();
			regionCount = 0;
		}

		protected override void Initialize()
		{
		}
	}
}

/*
 * Discovers, registers, orders and loads mods from folders under the user mods path and a DevMods
 * folder in streaming assets. LoadMods runs the pipeline lazily: it reads each folder's desc.json
 * into a ModInstance and sorts the enabled mods. DoLoadMods then loads each mod's code, assets and
 * content before calling OnAllModsLoaded on every Mod component. Disabled mod names are kept in
 * PlayerPrefs as one comma-joined string, and the manual load order as one integer key per mod
 * name. Failures go through OnModError, which sets loadingModsFailed and raises modError.
 */
namespace ProjectAutomata {
	using Harmony;
	using Newtonsoft.Json;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Serialization;

	/// <summary>
	/// One entry per registered mod folder. OrderMods fills dependencies from the names in
	/// description, and mods holds the Mod components created from the mod's DLLs.
	/// </summary>
	[Serializable]
	public class ModInstance {
		public List<ModInstance> dependencies = new List<ModInstance>();
		public List<Mod> mods = new List<Mod>();
		
		public string modPath;
		public bool isEnabled;
		public ModDesc description;
	}

	/// <summary>
	/// Used to load and unload mods.
	/// </summary>
	public class ModLoader : PersistentManagerBehaviour<ModLoader> {
        private enum ModPreLoadingResult
        {
            SUCCEEDED,
            DESCRIPTION_JSON_NOT_FOUND,
            DESCRIPTION_PARSING_ERROR,
            SKIP
        }
		
		private const string HARMONY_ID = "com.riseofindustry.alralinstudios";
		private const string DISABLED_MODS_PPKEY = "ProjectAutomata.ModLoader.DISABLED_MODS_PPKEY";
		private const char DISABLED_MODS_STRING_SEPARATOR = ',';
		private static readonly string DEV_MODS_PATH = Application.streamingAssetsPath + "/DevMods";
		
		private const string MOD_ORDER_KEY_PREFIX = "ModOrder_";
		private static readonly Comparison<ModInstance> _loadOrderComparison = CompareModLoadOrder;
		
		[FormerlySerializedAs("modsPath")]
		public string userModsPath = "Mods";
		public Transform prefabsFolder;
		
		[Header("DEBUG")]
		public List<ModInstance> allMods = new List<ModInstance>();
		public List<ModInstance> loadedMods = new List<ModInstance>();
		public List<ModInstance> disabledMods = new List<ModInstance>();
		
		public bool debugSkipLocalModsLoading;
		public bool debugSkipSteamModsLoading;

		private LazyComponentRef<CodeLoader> _code;
		private LazyComponentRef<AssetLoader> _assets;
		private LazyComponentRef<ContentLoader> _content;
		private Dictionary<string, ModInstance> _allModsByName = new Dictionary<string, ModInstance>(StringComparer.Ordinal);
		/// <summary>
		/// Snapshot of the stored disabled list, taken when LoadMods starts. EnableMod and
		/// DisableMod change PlayerPrefs and isEnabled but not this list or loadedMods, so a change
		/// only affects which mods load on the next LoadMods.
		/// </summary>
		private List<string> _disabledModNames = new List<string>();
		
		public HarmonyInstance harmony { get; private set; }
		public CodeLoader
			code => _code.Get(this);
		public AssetLoader
			assets => _assets.Get(this);
		public ContentLoader
			content => _content.Get(this);
		public bool hasEnabledMods => loadedMods.Count > 0;
		public bool loadingModsFailed { get; private set; }


		/// <summary>
		/// Compares saved order indices. A mod with no saved index gets -1 and sorts ahead of any
		/// saved one. Example: A saved at 2 and B never saved gives B before A.
		/// </summary>
		static int CompareModLoadOrder(ModInstance x, ModInstance y)
		{
			return instance.GetModOrder(x).CompareTo(instance.GetModOrder(y));
		}

		public void DisableMod(ModInstance mod)
		{
			DisableMod(mod.description.name);
		}

		/// <summary>
		/// Appends the name to the stored comma-separated list and clears isEnabled on the
		/// registered mod, if there is one; the mod stays in loadedMods until the next load.
		/// </summary>
		public void DisableMod(string modName)
		{
			var disabled = PlayerPrefs.GetString(DISABLED_MODS_PPKEY).Split(DISABLED_MODS_STRING_SEPARATOR)
				.Concat(new[] {modName});
			PlayerPrefs.SetString(DISABLED_MODS_PPKEY, string.Join(DISABLED_MODS_STRING_SEPARATOR + "", disabled));
			
			if (TryGetMod(modName, out var mod))
			{
				mod.isEnabled = false;
			}
		}

		public void EnableMod(ModInstance mod)
		{
			EnableMod(mod.description.name);
		}

		public void EnableMod(string modName)
		{
			var disabled = PlayerPrefs.GetString(DISABLED_MODS_PPKEY).Split(DISABLED_MODS_STRING_SEPARATOR)
				.Where(x => x != modName);
			PlayerPrefs.SetString(DISABLED_MODS_PPKEY, string.Join(DISABLED_MODS_STRING_SEPARATOR + "", disabled));
			
			if (TryGetMod(modName, out var mod))
			{
				mod.isEnabled = true;
			}
		}

		public bool TryGetMod(string modName, out ModInstance mod) => _allModsByName.TryGetValue(modName, out mod);
		
		/// <summary>
		/// When ordered, the result comes from OrderMods, which also resolves dependencies;
		/// otherwise allMods is copied in discovery order. Results are appended to preAlloc, or to
		/// a list from ListPool when preAlloc is null.
		/// </summary>
		public List<ModInstance> GetAllMods(bool ordered = true, List<ModInstance> preAlloc = null)
		{
			if (ordered)
			{
				return OrderMods(allMods, preAlloc);
			}

			ListPool<ModInstance>.GetIfNull(ref preAlloc);

			foreach (ModInstance mod in allMods)
			{
				preAlloc.Add(mod);
			}

			return preAlloc;
		}

		public List<ModInstance> GetEnabledMods(List<ModInstance> preAlloc = null)
		{
			ListPool<ModInstance>.GetIfNull(ref preAlloc);

			foreach (ModInstance mod in loadedMods)
			{
				preAlloc.Add(mod);
			}

			return preAlloc;
		}

		/// <summary>
		/// Each mod without dependencies saves its index in the given list as its order key.
		/// Dependent mods are skipped because OrderMods places them by dependency sorting. Example:
		/// [A, B with dependencies, C] saves A as 0 and C as 2.
		/// </summary>
		public void SetModOrder(List<ModInstance> orderedMods)
		{
			for (var i = 0; i < orderedMods.Count; i++)
			{
				var mod = orderedMods[i];
				if (mod.dependencies.Count != 0)
				{
					continue;
				}

				PlayerPrefs.SetInt(MOD_ORDER_KEY_PREFIX + mod.description.name, i);
			}
		}

		public int GetModOrder(ModInstance mod)
		{
			return PlayerPrefs.GetInt(MOD_ORDER_KEY_PREFIX + mod.description.name, -1);
		}

		public void InitializeModdingApi() {
			harmony = HarmonyInstance.Create(HARMONY_ID);
		}
		
		public void LoadAssets() {
			assets.LoadAssets();
		}
		
		public IEnumerable LoadMods(Action<string, float> statusUpdateCallback = null) {
			loadingModsFailed = false;
			
			List<string> modPaths = new List<string>();
			FindMods(modPaths);
			InitializeDisabledModNames();

			// A parse error in any folder stops all loading; folders without desc.json and mods
			// rejected by validateMod are skipped.
			if(!PreLoadMods(modPaths))
				yield break;

			OrderModsInPlace(loadedMods);
			
			if(loadedMods.Count > 0)
				foreach (var loadStep in DoLoadMods(statusUpdateCallback)) {
					yield return loadStep;
				}
		}

		/// <summary>
		/// Independent mods are sorted by saved order. Dependency names of the other mods are
		/// resolved against loadedMods only, so a disabled or missing dependency is just logged and
		/// left out; those mods are then sorted by TSort over the resolved links. The result is
		/// appended to preAlloc, which belongs to the caller.
		/// </summary>
		public List<ModInstance> OrderMods(List<ModInstance> mods, List<ModInstance> preAlloc = null)
		{
			ListPool<ModInstance>.GetIfNull(ref preAlloc);

			List<ModInstance> independentMods = ListPool<ModInstance>.Get();
			List<ModInstance> dependentMods = ListPool<ModInstance>.Get();
            
			try {
				foreach(var mod in mods) {
					if((mod.description.dependencies?.Length ?? 0) == 0) {
						independentMods.Add(mod);
						continue;
					}

					// Resolution runs only while the mod's dependency list is empty, so ordering
					// again doesn't add the same dependency twice.
					if (mod.dependencies.Count == 0)
					foreach (var dependencyName in mod.description.dependencies) {
						ModInstance dependency = null;
						foreach(var m in loadedMods) {
							if(!m.description.name.Equals(dependencyName)) {
								continue;
							}

							dependency = m;
							break;
						}

						if (dependency == null) {
							Debug.LogError($"Couldn't resolve dependency {dependencyName} of {mod.description.name}.");
							continue;
						}
						
						mod.dependencies.Add(dependency);
					}

					dependentMods.Add(mod);
				}

				// The Where keeps any independent mod that TSort returns from being added a second
				// time after the independent group.
				dependentMods = dependentMods.TSort(mod => mod.dependencies, true).Where(mod => !independentMods.Contains(mod)).ToList();
				independentMods.Sort(_loadOrderComparison);
				
				foreach (ModInstance m in independentMods) {
					preAlloc.Add(m);
				}

				foreach (ModInstance mod in dependentMods) {
					preAlloc.Add(mod);
				}

				return preAlloc;
			}
			finally
			{
				ListPool<ModInstance>.Return(independentMods);
				ListPool<ModInstance>.Return(dependentMods);
			}
		}

		/// <summary>
		/// OrderMods reads mods while it builds its result, so the result goes into a separate
		/// pooled list. That list is copied back into mods and then returned to the pool.
		/// </summary>
		public void OrderModsInPlace(List<ModInstance> mods)
		{
			List<ModInstance> orderedMods = OrderMods(mods);
			mods.Clear();

			foreach (var m in orderedMods)
			{
				mods.Add(m);
			}
            
			ListPool<ModInstance>.Return(orderedMods);
		}
		
		void FindLocalMods(List<string> mods, string path) {
			if(!Directory.Exists(path))
				return;
			
			mods.AddRange(Directory.GetDirectories(path));
		}

		void FindMods(List<string> mods) {
			FindLocalMods(mods, userModsPath);
			FindLocalMods(mods, DEV_MODS_PATH);
		}

		void InitializeDisabledModNames()
		{
			_disabledModNames.Clear();
			
			if (!string.IsNullOrEmpty(PlayerPrefs.GetString(DISABLED_MODS_PPKEY, string.Empty)))
			{
				_disabledModNames.AddRange(PlayerPrefs.GetString(DISABLED_MODS_PPKEY).Split(DISABLED_MODS_STRING_SEPARATOR));
			}
		}
		
		/// <summary>
		/// Returns false at the first folder whose desc.json fails to parse, repeats a registered
		/// name, or throws during validation; mods registered before that point stay registered.
		/// </summary>
		bool PreLoadMods(List<string> modPaths) {
            foreach(var modPath in modPaths)
            {
                if (!PreLoadMod(modPath, out var result))
                {
                    if (result != ModPreLoadingResult.SKIP && result != ModPreLoadingResult.DESCRIPTION_JSON_NOT_FOUND)
                    {
                        return false;
                    }
                }
            }

            return true;
		}

        /// <summary>
        /// Registers a parsed mod in allMods, _allModsByName and either loadedMods or disabledMods.
        /// A second folder with the same description name is a mod error, like a broken desc.json.
        /// </summary>
        bool PreLoadMod(string path, out ModPreLoadingResult result) {
			var descriptionPath = System.IO.Path.Combine(path, "desc.json");

			if (!File.Exists(descriptionPath))
			{
				Debug.Log($"PreLoadMod: Is not a mod, or mod without desc.json at '{path}'");

				result = ModPreLoadingResult.DESCRIPTION_JSON_NOT_FOUND;
				return false;
			}

			ModDesc description;
			try
			{
				description = JsonConvert.DeserializeObject<ModDesc>(File.ReadAllText(descriptionPath));
				// The duplicate check throws inside the try, so a name clash is reported through
				// OnModError and ends all loading, as a broken desc.json does. A desc.json holding
				// no object leaves description null, which also throws here and is caught.
				if (_allModsByName.TryGetValue(description.name, out var loaded))
					throw new ArgumentException($"A mod named '{description.name}' is already at '{loaded.modPath}'");
                // validateMod is an event that returns bool; with several subscribers, only the
                // last handler's result decides.
                if (validateMod != null && !validateMod(description))
                {
                    result = ModPreLoadingResult.SKIP;
                    return false;
                }
			}
			catch (Exception e)
			{
				OnModError(null, path, e);

				result = ModPreLoadingResult.DESCRIPTION_PARSING_ERROR;
				return false;
			}

			var modInstance = new ModInstance
			{
				modPath = path,
				description = description,
				isEnabled = !_disabledModNames.Contains(description.name),
			};
			
			allMods.Add(modInstance);
			_allModsByName.Add(modInstance.description.name, modInstance);

			if (modInstance.isEnabled)
			{
				loadedMods.Add(modInstance);
			}
			else
			{
				disabledMods.Add(modInstance);
			}

			result = ModPreLoadingResult.SUCCEEDED;
			return true;
		}
		
		/// <summary>
		/// Makes two passes over loadedMods, each covering half of the progress range: the first
		/// loads every mod, the second calls OnAllModsLoaded. Example: with 4 mods, progressPerMod
		/// is 0.125, so the first pass reports 0 to 0.375 and the second 0.5 to 0.875.
		/// </summary>
		IEnumerable DoLoadMods(Action<string, float> statusUpdateCallback) {
			float progressPerMod = 0.5f / loadedMods.Count;
			float progress = 0;
			
			foreach (var mod in loadedMods) {
				Debug.Log($"Loading mod {mod.description.name}.");
				
				statusUpdateCallback?.Invoke(
					"Loading mod " + mod.description.name, progress);
				
				// The yield sits outside the try because C# forbids yield return inside a try
				// block that has a catch.
				yield return null;

				try {
					LoadMod(mod.modPath, mod);
				} catch (Exception e) {
					OnModError(mod, mod.modPath, e);

					// The first failing mod stops loading: later mods are not loaded, and no mod
					// receives OnAllModsLoaded.
					yield break;
				}

				progress += progressPerMod;
			}

			// Call all loaded
			foreach (var mod in loadedMods) {
				statusUpdateCallback?.Invoke(
					"Finalizing mod " + mod.description.name + " initialization.", progress);
				
				yield return null;
				
				foreach (var m in mod.mods) {
					try {
						m.OnAllModsLoaded();
					} catch(Exception e) {
						OnModError(mod, mod.modPath, e);

						yield break;
					}
				}
				progress += progressPerMod;
			}
		}

		void LoadMod(string path, ModInstance modInstance) {
			var codePath = System.IO.Path.Combine(path, "code");
			if (Directory.Exists(codePath))
			{
				LoadCode(codePath, modInstance);
			}
			
			var assetsPath = System.IO.Path.Combine(path, "assets");
			if(Directory.Exists(assetsPath))
				LoadAssets(assetsPath);
			
			var contentPath = System.IO.Path.Combine(path, "content");
			if(Directory.Exists(contentPath))
				LoadContent(contentPath);
		}

		/// <summary>
		/// Only files whose extension is exactly .dll, compared case-sensitively, are loaded. Each
		/// type reported by LoadDLL is added as a component on the loader's GameObject, cast to Mod
		/// and sent OnModWasLoaded right away. The pooled list is cleared between DLLs so that no
		/// type is added twice.
		/// </summary>
		void LoadCode(string path, ModInstance modInstance) {
			List<Type> types = ListPool<Type>.Get();
			
			foreach (var dllPath in Directory.GetFiles(path)) {
				if(!System.IO.Path.GetExtension(dllPath).Equals(".dll")) {
					continue;
				}
				
				code.LoadDLL(dllPath, types);
				
				foreach(var type in types) {
					var mod = (Mod) gameObject.AddComponent(type);
					mod.OnModWasLoaded();
					modInstance.mods.Add(mod);
				}
					
				types.Clear();
			}
			
			ListPool<Type>.Return(types);
		}
		
		void LoadAssets(string path) {
			foreach (var file in Directory.GetFiles(path)) {
				assets.QueueLoad(file);
			}
			
			assets.FlushQueue();
		}
		
		/// <summary>
		/// Only .json files, compared case-sensitively, go to the content loader between
		/// StartLoadingMod and FinishLoadingMod; if one of them throws, FinishLoadingMod is not
		/// reached.
		/// </summary>
		void LoadContent(string path) {
			content.StartLoadingMod();

			foreach (var file in Directory.GetFiles(path)) {
				if(!System.IO.Path.GetExtension(file).Equals(".json")) {
					continue;
				}

				content.LoadContent(file, path);
			}
			
			content.FinishLoadingMod();
		}

		/// <summary>
		/// Handles the error to the user and logs them. May disable the mod depending on
		/// the user preferences, or may quit the game in the case of a mod throwing an error at boot.
		/// </summary>
		void OnModError(ModInstance mod, string path, Exception e) {
			Debug.LogException(e);
			
			// In non-debug builds a known faulty mod is written to the disabled list, so it stays
			// off on later launches; debug builds keep it enabled.
			if(!Debug.isDebugBuild && mod != null)
				DisableMod(mod);
			
			loadingModsFailed = true;
			modError?.Invoke(mod, path, e);
		}

        public event Func<ModDesc, bool> validateMod;
		public event ModErrorEventHandler modError;
	}
}

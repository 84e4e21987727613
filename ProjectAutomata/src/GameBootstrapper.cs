using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime;

using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.SceneManagement;

namespace ProjectAutomata {
    public class GameBootstrapper : MonoBehaviour {
        public string introSceneName = "Intro";
        public string mainMenuSceneName = "MainMenu";
        public string noIntroCommandLineArgument = "no-intro";

        public BootstrapState state { get; } = new BootstrapState();

        /// <summary>
        /// Current status message of the bootstrap process.
        /// Null if there is no status message.
        /// </summary>
        public string info {
            get => state.info;
        }

        /// <summary>
        /// Current progress of the bootstrap process.
        /// Ranges from 0.0 to 1.0 where 1.0 means that the process is complete
        /// and the game is about to be loaded.
        /// </summary>
        public float progress {
            get => state.progress;
        }

        private bool isFullGameVersion {
            get => !GameVersion.Get().demo;
        }

        private void Start() {
            DebugDump();
            Bootstrap();
        }

        /// <summary>
        /// Dump all development-relevant info to the debug log.
        /// Currently only dumps some version info but may be extended later on.
        /// </summary>
        private void DebugDump() {
            Debug.Log($"Game Version: {GameVersion.Get()}");
            Debug.Log("Git Commit Hash : " + GameVersion.Get().commitHash);
        }

        private void Bootstrap() {
            StartCoroutine(BootstrapAsync());
        }

        /// <summary>
        /// Demo builds skip every loading step and go straight to the ready state and the next
        /// scene.
        /// </summary>
        private IEnumerator BootstrapAsync() {
            var stopwatch = Stopwatch.StartNew();

            if (isFullGameVersion) {
                yield return UpdateState("Initializing Modding API", 0);
                CachedManagerBehaviour<ModLoader>.instance.InitializeModdingApi();

                yield return UpdateState("Loading Game Data", 0.1f);
                GameData.instance.EnableAllOwnedManifests();

                // loading assets
                yield return UpdateState("Loading Game Assets", 0.3f);
                CachedManagerBehaviour<ModLoader>.instance.LoadAssets();

                // cache the mod content
                yield return UpdateState("Loading Mods", 0.5f);
                // Each inner step is a coroutine yield, so progress between 0.5 and 0.9 updates
                // once per mod loader iteration.
                foreach (var state in LoadMods(0.5f, 0.9f))
                    yield return state;

                // abort if loading mods failed
                if (CachedManagerBehaviour<ModLoader>.instance.loadingModsFailed) {
                    // Stops the coroutine without reaching the ready state or loading the next
                    // scene, so the game stays on this screen.
                    yield break;
                }

                // Manifests were only needed while mods were loading; turning them off here must
                // happen after loading finishes.
                GameData.instance.DisableAllManifests();

                // purge the created mod content
                yield return UpdateState("Cleaning Up", 0.9f);
                // Forces a full, blocking, compacting collection of every generation to release
                // temporary objects created while loading mods.
                GC.Collect(int.MaxValue, GCCollectionMode.Forced, blocking: true,
                           compacting: true);
            }

            yield return UpdateState("Ready!", 1.0f);

            stopwatch.Stop();
            Debug.Log($"Game bootstrap completed in " +
                      $"{stopwatch.Elapsed.TotalSeconds:0.000} seconds.");

            LoadNextScene();
        }

        private void LoadNextScene() {
            // A plain substring search over the whole command line, ignoring case, so any argument
            // containing "no-intro" skips the intro.
            bool foundIntroCommandLineArg = Environment.CommandLine.IndexOf(noIntroCommandLineArgument,
                StringComparison.OrdinalIgnoreCase) >= 0;

            SceneManager.LoadScene(!foundIntroCommandLineArg ? introSceneName : mainMenuSceneName);
        }

        /// <summary>
        /// Calls the loading procedure of the mod loader.
        /// Has to be called in a coroutine.
        /// </summary>
        /// <param name="minProgress">Minimum progress to be reported to the bootstrapper.</param>
        /// <param name="maxProgress">Maximum progress to be reported to the bootstrapper.</param>
        /// <returns>
        /// Coroutine enumerable. Value of current iteration is the same as of current coroutine iteration.
        /// </returns>
        private IEnumerable LoadMods(float minProgress, float maxProgress) {
            var info = string.Empty;
            var progress = 0f;

            void OnProgress(string updatedInfo, float updatedProgress) {
                info = updatedInfo;
                // Maps the loader's 0 to 1 range onto the given window, for example 0.5 within 0.5
                // to 0.9 gives 0.7.
                progress = minProgress + (updatedProgress * (maxProgress - minProgress));
            }

            foreach (var _ in CachedManagerBehaviour<ModLoader>.instance.LoadMods(OnProgress)) {
                yield return UpdateState(info, progress);
            }
        }

        private object UpdateState(string info, float progress) {
            state.info = info;
            state.progress = progress;
            // Each step waits a tenth of a second in real time, so the status text gets shown even
            // when the step itself is fast.
            return new WaitForSecondsRealtime(0.1f);
        }

        public class BootstrapState {
            public string info;
            public float progress;
        }
    }
}

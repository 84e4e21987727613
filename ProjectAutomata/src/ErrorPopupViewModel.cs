/*
 * Holds the last mod error raised by a ModLoader so that an error popup can display it. It
 * subscribes in Awake, so modLoader must be assigned before then. Each error overwrites the stored
 * mod, path and message with stack trace, and makes the popup visible; Exit quits the application.
 */
namespace ProjectAutomata {
    using System;
    using UnityEngine;

    public class ErrorPopupViewModel : MonoBehaviour {
        public ModLoader modLoader;

        public bool visible { get; private set; }

        public string modPath { get; private set; }

        private ModInstance _mod;
        public bool faultyModKnown => _mod != null;
        public string modName => _mod?.description?.name;

        public string error { get; private set; }
        public bool hasError => !string.IsNullOrEmpty(error);

        public void Exit() {
            Application.Quit();
        }

        void Awake() {
            modLoader.modError += OnModError;
        }

        void OnDestroy() {
            // The Unity null check skips unsubscribing when the loader has already been destroyed.
            if(modLoader)
                modLoader.modError -= OnModError;
        }
        
        private void OnModError(ModInstance mod, string path, Exception e) {
            // mod is null for errors raised while reading desc.json, and faultyModKnown reports
            // exactly that case.
            _mod = mod;
            modPath = path;
            error = e.Message + "\n" + e.StackTrace;
            visible = true;
        }
    }
}

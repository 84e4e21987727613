/*
 * Lazily created singleton that holds the live binding of every InputButton asset and turns raw
 * Unity input into per-button state once per frame. Initialize copies each asset's default keys
 * into inputMap, indexes the buttons by asset name, then overlays saved overrides from disk.
 * Update walks the buttons in _inputButtonList order and records press and release edges and axis
 * values that the static queries later read. LateUpdate stores the pointer position for the next
 * frame's delta. Block handlers let a pressed key or moved axis claim its key code or axis type,
 * so buttons later in the walk treat it as used.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ProjectAutomata
{
    public class InputManager : MonoBehaviour, IComparer<InputButton>
    {
        /// <summary>
        /// ShouldBlock always returns true, so passing this to SetBlockHandler makes those buttons
        /// claim every key and axis they use.
        /// </summary>
        public static readonly BlockInputDefault defaultBlocker = new BlockInputDefault();

        private static InputManager _instance;
        /// <summary>
        /// Set once when the instance getter creates the object and never reset here.
        /// </summary>
        private static bool _hasInstance;

        /// <summary>
        /// Update does nothing until Initialize has set this.
        /// </summary>
        [NonSerialized] private bool _initialized;

        private InputSerializer serializer = new InputSerializer();
        private InputFormatter formatter = new InputFormatter();

        /// <summary>
        /// Each entry owns a copy of the asset's keys, so rebinding changes the copy and never the
        /// asset.
        /// </summary>
        private Dictionary<InputButton, InputEntry> inputMap;
        /// <summary>
        /// At most one handler per button; a button with none never claims keys or axes.
        /// </summary>
        private Dictionary<InputButton, IInputButtonBlockHandler> _blockHandlers;
        /// <summary>
        /// Built with this class as its comparer, which orders buttons by uiOrder.
        /// </summary>
        private SortedList<InputButton> _inputButtonList;

        /// <summary>
        /// Axis types claimed during the current frame; Update clears the set at its start.
        /// </summary>
        private HashSet<AxisType> _usedAxis;
        /// <summary>
        /// Key codes claimed by a blocking button when pressed. Unlike axes, a claim lasts across
        /// frames until a button bound to that key code is released.
        /// </summary>
        private HashSet<KeyCode> _usedKeyCodes;
        private Vector3 _lastPointerPosition;
        private Vector3 _pointerDelta;
        private bool _pointerMovedLastFrame;
        /// <summary>
        /// Built once in Initialize from asset names; SetDefaultKeys leaves it as is.
        /// </summary>
        private Dictionary<string, InputButton> buttonNameMap;

        public static InputManager instance
        {
            get
            {
                if (!_hasInstance)
                {
                    // The component type passed to the GameObject constructor is added at
                    // creation, so GetComponent finds it at once.
                    var gameObject = new GameObject("InputManager", typeof(InputManager));
                    _instance = gameObject.GetComponent<InputManager>();
                    // Initialize runs before the flag is set, so anything it calls that reads
                    // instance would create a second InputManager.
                    _instance.Initialize();
                    // Survives scene loads, so bindings, locks and handlers persist between
                    // scenes.
                    DontDestroyOnLoad(gameObject);
                    _hasInstance = true;
                }
                return _instance;
            }
        }

        private void Initialize()
        {
            _initialized = true;
            inputMap = new Dictionary<InputButton, InputEntry>();
            _blockHandlers = new Dictionary<InputButton, IInputButtonBlockHandler>();
            _inputButtonList = new SortedList<InputButton>(this);
            _usedAxis = new HashSet<AxisType>();
            _usedKeyCodes = new HashSet<KeyCode>();
            // Buttons already in inputMap are logged and skipped.
            GetButtons().ForEach(AddInputEntry);
            // Two distinct assets sharing a name make ToDictionary throw, which would end
            // Initialize before the overrides load.
            buttonNameMap = inputMap.Keys.ToDictionary(b => b.name);

            serializer.Initialize();
            try
            {
                // A failed load is logged and does not stop initialization.
                serializer.LoadFromDisk(buttonNameMap, inputMap);
            }
            catch (Exception e)
            {
                Debug.LogError("Could not load keybindings");
                Debug.LogException(e);
            }
        }

        private void Update()
        {
            if (!_initialized) return;

            // Axis claims hold for one frame only; key-code claims wait for a release.
            _usedAxis.Clear();
            // Delta is current position minus last, so moving the pointer right gives a positive
            // x.
            _pointerDelta = pointerPosition - _lastPointerPosition;
            // True on any nonzero movement since the position LateUpdate stored.
            _pointerMovedLastFrame = Vector3.Distance(_lastPointerPosition, pointerPosition) > 0;

            // Order matters: a button earlier in the list can claim a key or axis before later
            // buttons check it.
            foreach (var button in _inputButtonList)
            {
                var entry = inputMap[button];
                // Writes through this ref land directly in the entry's stored state.
                ref var state = ref entry.state;

                // Buttons with a Unity button name take the else branch and ignore their keys
                // entirely.
                if (string.IsNullOrEmpty(button.unityButtonKey))
                {
                    _blockHandlers.TryGetValue(button, out var blocker);
                    state.upThisFrame = false;
                    // Index of the first key whose key is held, together with its modifier when
                    // one is set, or -1.
                    var downIndex = KeyDownIndex(entry.keys);
                    // A press edge needs the button not already down and that first matching key
                    // not claimed. Example: two buttons on Space, the first with a blocking
                    // handler; the first claims Space, so the second gets no press edge until
                    // Space is released.
                    state.downThisFrame = !state.isDown && downIndex >= 0 && IsFree(entry.keys[downIndex]);

                    // Claims happen only on the press edge, and only when a handler exists and
                    // agrees to block.
                    if (state.downThisFrame && blocker != null && blocker.ShouldBlock(button))
                        _usedKeyCodes.Add(entry.keys[downIndex].keyCode);

                    if (state.downThisFrame)
                    {
                        // mark key as down
                        state.isDown = true;
                    }
                    else if (state.isDown && downIndex < 0)
                    {
                        // mark key as up
                        state.isDown = false;
                        state.upThisFrame = true;
                        // Frees every key code of this button, whichever button claimed it.
                        foreach (var key in entry.keys)
                        {
                            // mark key keycode as free
                            _usedKeyCodes.Remove(key.keyCode);
                        }
                    }

                    // Pooled list of the key indexes whose axes contributed this frame; it is
                    // returned after use.
                    var usedAxisIndices = ListPool<int>.Get();
                    var axisSum = GetAxisSum(button, entry, false, usedAxisIndices);
                    // Both calls append to the same list, so an index can appear twice; the set
                    // below ignores the repeat.
                    var axisSumRaw = GetAxisSum(button, entry, true, usedAxisIndices);

                    // Axes are claimed only when some axis of this button moved and its handler
                    // agrees to block.
                    if (usedAxisIndices.Count > 0 && blocker != null && blocker.ShouldBlock(button))
                    {
                        foreach (var index in usedAxisIndices)
                        {
                            _usedAxis.Add(entry.keys[index].axisType);
                        }
                    }

                    // Simulated axis derived from the held state just computed above.
                    var axis = GetButtonAxis(button, entry, false);
                    var axisRaw = GetButtonAxis(button, entry, true);
                    state.axis = axisSum;
                    state.axisRaw = axisSumRaw;
                    state.buttonAxis = axis;
                    state.buttonAxisRaw = axisRaw;
                    ListPool<int>.Return(usedAxisIndices);
                }
                else
                {
                    // Unity's named input supplies edges and axes directly; the simulated button
                    // axis is zeroed.
                    state.downThisFrame = UnityEngine.Input.GetButtonDown(button.unityButtonKey);
                    state.isDown = UnityEngine.Input.GetButton(button.unityButtonKey);
                    state.upThisFrame = UnityEngine.Input.GetButtonUp(button.unityButtonKey);
                    state.axis = UnityEngine.Input.GetAxis(button.unityButtonKey);
                    state.axisRaw = UnityEngine.Input.GetAxisRaw(button.unityButtonKey);
                    state.buttonAxis = 0f;
                }
            }

            // The cursor lock state is reapplied every frame.
            UnityEngine.Cursor.lockState = UnityCursor.GetCursorLockMode();
        }

        private void LateUpdate()
        {
            // LateUpdate runs after every Update, so the next frame's delta spans exactly one
            // frame.
            _lastPointerPosition = pointerPosition;
        }

        private bool IsFree(Key key)
        {
            return !_usedKeyCodes.Contains(key.keyCode);
        }

        private bool IsAxisFree(Key key)
        {
            return !_usedAxis.Contains(key.axisType);
        }

        private int KeyDownIndex(Key[] keys)
        {
            for (var i = 0; i < keys.Length; i++)
            {
                if (IsDown(keys[i])) return i;
            }

            return -1;
        }

        private bool IsValid(Key key)
        {
            // A key counts as bound when it has either a key code or an axis type.
            return key.keyCode != KeyCode.None || key.axisType != AxisType.None;
        }

        private bool IsValid(ModifierKey key)
        {
            return key.keyCode != KeyCode.None;
        }

        private bool HasAxis(Key key)
        {
            return key.axisType != AxisType.None;
        }

        private bool IsDown(Key key)
        {
            // A set modifier must be held as well as the main key.
            return (!IsValid(key.modifier) || IsDown(key.modifier.GetKeyCode())) && IsDown(key.GetKeyCode());
        }

        private bool IsDown(KeyCode keyCode)
        {
            if (UnityEngine.Input.GetKey(keyCode)) return true;
            // Also accepts the single equivalent key from InputEquivalent, such as RightShift for
            // LeftShift.
            return InputEquivalent.equivalent.TryGetValue(keyCode, out var o) && UnityEngine.Input.GetKey(o);
        }

        private float GetAxis(Key key, bool raw)
        {
            // A key whose modifier is set but not held yields no axis value.
            if (IsValid(key.modifier) && !IsDown(key.modifier.GetKeyCode()))
                return 0f;

            //@formatter:off

#pragma warning disable IDE0010
            var axis = 0f;
            // Axis types other than the three mouse axes leave the value at 0.
            switch (key.axisType)
            {
                case AxisType.MouseX: axis = raw ? UnityEngine.Input.GetAxisRaw("Mouse X") : UnityEngine.Input.GetAxis("Mouse X"); break;
                case AxisType.MouseY: axis = raw ? UnityEngine.Input.GetAxisRaw("Mouse Y") : UnityEngine.Input.GetAxis("Mouse Y"); break;
                case AxisType.ScrollWheel: axis = raw ? UnityEngine.Input.GetAxisRaw("Mouse ScrollWheel") : UnityEngine.Input.GetAxis("Mouse ScrollWheel"); break;
            }

#pragma warning restore IDE0010
            //@formatter:on

            if (key.modifier.keyCode != KeyCode.None && !IsDown(key.modifier.keyCode))
                return 0f;
            return axis;
        }

        /// <summary>
        /// Not raw: when held, ramps up from last frame's value by deltaTime * sensitivity, clamped
        /// to 1; at 60 fps with the default 1000 it reaches 1 in one frame, and with sensitivity 2
        /// it takes half a second. Release drops it to 0 at once. Raw: 1 while held, else 0.
        /// </summary>
        private float GetButtonAxis(InputButton button, InputEntry entry, bool raw)
        {
            //use simulated axis
            float axis = 0;
            if (!raw)
            {
                axis = Mathf.Max(axis, entry.state.isDown ? Mathf.Clamp01(entry.state.buttonAxis + Time.deltaTime * button.sensitivity) : 0);
            }
            else
            {
                axis = Mathf.Max(axis, entry.state.isDown ? 1 : 0);
            }

            // Max with 0 keeps the simulated axis non-negative, so the clamp only caps it at 1.
            return Mathf.Clamp(axis, -1, 1);
        }

        /// <summary>
        /// Adds every free axis key of this button, scaled by sensitivity, and clamps the sum.
        /// Example: mouse X reading 0.004 with sensitivity 1000 gives 4, clamped to 1. Only keys
        /// that gave a nonzero value are recorded as used.
        /// </summary>
        private float GetAxisSum(InputButton button, InputEntry entry, bool raw, List<int> usedAxisIndices)
        {
            float axis = 0;
            for (var i = 0; i < entry.keys.Length; i++)
            {
                if (HasAxis(entry.keys[i]))
                {
                    var keyAxis = GetAxis(entry.keys[i], raw) * button.sensitivity;
                    if (IsAxisFree(entry.keys[i]))
                    {
                        axis += keyAxis;
                        if (keyAxis != 0)
                        {
                            usedAxisIndices.Add(i);
                        }
                    }
                }
            }

            return Mathf.Clamp(axis, -1f, 1f);
        }

        /// <summary>
        /// Static shortcut; it creates the manager if none exists yet.
        /// </summary>
        public static bool IsInputLocked => instance.isInputLocked;

        public bool isInputLocked => lockCounter > 0;

        /// <summary>
        /// Lock input.
        /// </summary>
        public void LockInput()
        {
            // Nested locks stack: input reads as locked until each LockInput has a matching
            // UnlockInput.
            lockCounter++;
        }

        /// <summary>
        /// Unlock input.
        /// </summary>
        public void UnlockInput()
        {
            // Unlocking more times than locking takes the count below zero, and then that many
            // extra locks are needed before input reads as locked.
            lockCounter--;
        }

        private int lockCounter;

        /// <summary>
        /// Forcibly unlock input.
        /// </summary>
        public void ForceUnlock()
        {
            // Clears every outstanding lock at once, whoever took it.
            lockCounter = 0;
        }

        /// <summary>
        /// Saves keys to disk.
        /// </summary>
        public void SaveOverridesToDisk()
        {
            try
            {
                // Writes the current rebound keys; a failure is logged and not rethrown.
                serializer.SaveOverridesToDisk(inputMap);
            }
            catch (Exception e)
            {
                Debug.LogError("Could not save keybindings to file");
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Null buttons are skipped. An existing handler is logged and then replaced, so the last
        /// call wins.
        /// </summary>
        public void SetBlockHandler(IInputButtonBlockHandler handler, params InputButton[] buttons)
        {
            foreach (var button in buttons)
            {
                if (!button) continue;
                if (_blockHandlers.ContainsKey(button))
                {
                    Debug.LogError("Button '" + button.displayName + "' already had a block handler set.");
                }

                _blockHandlers[button] = handler;
            }
        }

        /// <summary>
        /// A button is cleared only when it holds this same handler; a mismatch is logged and left
        /// in place.
        /// </summary>
        public void RemoveBlockHandler(IInputButtonBlockHandler handler, params InputButton[] buttons)
        {
            foreach (var button in buttons)
            {
                if (!button) continue;
                if (!_blockHandlers.TryGetValue(button, out var current))
                    continue;

                if (current != handler)
                {
                    Debug.LogError("Button '" + button.displayName + "' had a different block handler set.");
                    continue;
                }

                _blockHandlers.Remove(button);
            }
        }

        private void AddInputEntry(InputButton button)
        {
            if (inputMap.ContainsKey(button))
            {
                Debug.LogError("Key '" + button.name + "' already registered!");
                return;
            }

            // Keys are copied so rebinding never touches the asset; an asset with null keys gets
            // an empty array.
            inputMap.Add(button, new InputEntry {keys = button.keys?.CopyArray() ?? new Key[0]});
            _inputButtonList.Add(button);
        }

        private List<InputButton> GetButtons()
        {
            return GameData.instance.GetAssets<InputButton>();
        }

        /// <summary>
        /// Revert to default keys.
        /// </summary>
        public void SetDefaultKeys()
        {
            // Rebuilds every entry from the asset defaults, dropping rebinds and all frame state.
            // The name map, block handlers and claimed key codes are kept, and nothing is written
            // to disk here.
            _inputButtonList.Clear();
            inputMap.Clear();
            GetButtons().ForEach(AddInputEntry);
        }

        public InputButton GetInputButton(string name)
        {
            // Returns null for an unknown name.
            buttonNameMap.TryGetValue(name, out var button);
            return button;
        }

        public string Format(string val)
        {
            return formatter.Format(val);
        }

        /// <summary>
        /// Returns the live array, not a copy, so writing its elements rebinds the button; null for
        /// an unregistered button.
        /// </summary>
        public Key[] GetKeys(InputButton button)
        {
            if (instance.inputMap.TryGetValue(button, out var entry))
            {
                return entry.keys;
            }

            return null;
        }

        /// <summary>
        /// An unregistered button or an index past the end gives a default Key, with no key code or
        /// axis.
        /// </summary>
        public Key GetKey(InputButton button, int index)
        {
            if (instance.inputMap.TryGetValue(button, out var entry))
            {
                if (index >= entry.keys.Length)
                    return new Key();
                return entry.keys[index];
            }

            return new Key();
        }


        /// <summary>
        /// Unregistered buttons are ignored; the sequence is copied into a new array.
        /// </summary>
        public void SetKeys(InputButton button, IEnumerable<Key> keys)
        {
            if (instance.inputMap.TryGetValue(button, out var entry))
            {
                entry.keys = keys.ToArray();
            }
        }

        public static bool HasKey(InputButton button)
        {
            // True only when at least one key has a key code or an axis.
            return instance.inputMap.TryGetValue(button, out var entry) && entry.keys.Any(instance.IsValid);
        }

        /// <summary>
        /// Shows only the first bound key; the other fixed strings cover a null button, no bound
        /// key and an unregistered button.
        /// </summary>
        public static string ToString(InputButton button)
        {
            if (!button) return "Null";
            if (instance.inputMap.TryGetValue(button, out var entry))
            {
                Key? key = null;
                foreach (var k in entry.keys)
                {
                    if (instance.IsValid(k))
                    {
                        key = k;
                        break;
                    }
                }

                if (key != null)
                    return ToString(key.Value);
                return "No Valid Key";
            }

            return "Missing Button";
        }

        /// <summary>
        /// Axis keys show only the axis name, without the modifier. Example: modifier LeftControl
        /// with key Alpha1 gives "Ctrl + 1".
        /// </summary>
        public static string ToString(Key key)
        {
            if (key.axisType != AxisType.None)
                return instance.formatter.Format(key.axisType);

            return ""
                   + (instance.IsValid(key.modifier) ? instance.formatter.Format(key.modifier.keyCode) + " + " : "")
                   + instance.formatter.Format(key.keyCode);
        }

        public static string ButtonMatchReplacer(Match match)
        {
            // Strips the first and last characters, so a match of "{button:Pause}" becomes
            // "button:Pause".
            var value = match.Value.Substring(1, match.Value.Length - 2);
            if (value.StartsWith("button:"))
            {
                var button = instance.GetInputButton(value.Substring("button:".Length));
                if (button)
                    return ToString(button);
            }

            // Another prefix or an unknown button name leaves the matched text unchanged.
            return match.Value;
        }

        /// <summary>
        /// Checks the rebound keys held in inputMap, not the asset keys.
        /// </summary>
        public IEnumerable<InputButton> IsAssigned(Key key) => inputMap.Where(kv => kv.Value.keys.Contains(key)).Select(kv => kv.Key);

        public int Compare(InputButton x, InputButton y)
        {
            // A null on either side compares as equal.
            if (!x || !y) return 0;
            return x.uiOrder.CompareTo(y.uiOrder);
        }

        public static bool GetButton(InputButton button)
        {
            // False for a null or unregistered button; reports the state from the last Update.
            return button && instance.inputMap.TryGetValue(button, out var entry) && entry.state.isDown;
        }

        public static bool GetButtonDown(InputButton button)
        {
            return button && instance.inputMap.TryGetValue(button, out var entry) && entry.state.downThisFrame;
        }

        public static bool GetButtonUp(InputButton button)
        {
            return button && instance.inputMap.TryGetValue(button, out var entry) && entry.state.upThisFrame;
        }

        public static bool GetButton(string key)
        {
            // A null or empty name returns false; a name that is not a button asset goes to
            // Unity's named input instead.
            if (!string.IsNullOrEmpty(key))
            {
                if (!instance.buttonNameMap.TryGetValue(key, out var button))
                    return UnityEngine.Input.GetButton(key);
                return GetButton(button);
            }

            return false;
        }

        public static bool GetButtonDown(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                if (!instance.buttonNameMap.TryGetValue(key, out var button))
                    return UnityEngine.Input.GetButtonDown(key);
                return GetButtonDown(button);
            }

            return false;
        }

        /// <summary>
        /// Reports the release edge, from the asset state or from Unity's GetButtonUp.
        /// </summary>
        public static bool GetButtonDownUp(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                if (!instance.buttonNameMap.TryGetValue(key, out var button))
                    return UnityEngine.Input.GetButtonUp(key);
                return GetButtonUp(button);
            }

            return false;
        }

        public static float GetAxisRaw(InputButton button)
        {
            if (button == null) return 0f;
            // Device axis and simulated button axis are summed and clamped; example: 0.6 + 1 gives
            // 1.
            return instance.inputMap.TryGetValue(button, out var entry) ? Mathf.Clamp(entry.state.axisRaw + entry.state.buttonAxisRaw, -1, 1) : 0;
        }

        public static float GetAxis(InputButton button)
        {
            if (button == null) return 0f;
            return instance.inputMap.TryGetValue(button, out var entry) ? Mathf.Clamp(entry.state.axis + entry.state.buttonAxis, -1, 1) : 0;
        }

        public static float GetAxisRaw(InputButton positive, InputButton negative)
        {
            // Holding both buttons cancels out to 0.
            return Mathf.Clamp(GetAxisRaw(positive) - GetAxisRaw(negative), -1f, 1f);
        }

        public static float GetAxis(string key)
        {
            if (!string.IsNullOrEmpty(key) && instance.buttonNameMap.TryGetValue(key, out var button))
                return GetAxis(button);
            // Names that are not button assets, including null or empty ones, are passed to
            // Unity's named axes.
            return UnityEngine.Input.GetAxis(key);
        }

        public static float GetAxisRaw(string key)
        {
            if (!string.IsNullOrEmpty(key) && instance.buttonNameMap.TryGetValue(key, out var button))
                return GetAxisRaw(button);
            return UnityEngine.Input.GetAxisRaw(key);
        }

        public static Vector3 pointerPosition => UnityEngine.Input.mousePosition;

        /// <summary>
        /// The delta is computed in Update, so it changes once per frame.
        /// </summary>
        public static Vector3 pointerDelta => instance._pointerDelta;

        public static bool pointerMoved => instance._pointerMovedLastFrame;

        public static bool pointerPresent => UnityEngine.Input.mousePresent;

        public class BlockInputDefault : IInputButtonBlockHandler
        {
            public bool ShouldBlock(InputButton button)
            {
                return true;
            }
        }

        /// <summary>
        /// One per registered button: its live keys and the state that Update writes.
        /// </summary>
        public class InputEntry
        {
            public Key[] keys;
            public ButtonState state;
        }
    }
}

/*
 * Drives the construction bar UI once the world is ready. It loads all command assets sorted by
 * uiOrder, wraps each in a view model, shows a scrolling window of them in commands, and owns the
 * popup menu model. Anything that changes bar state calls ConstructionBar.SetDirty. LateUpdate
 * then rebuilds the visible commands, forces every child data binding to refresh and clears the
 * flag, so several changes in one frame cost one refresh. It also relays menu opening and closing
 * through menuOpenedOrClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI.DataBindings;
using UnityEngine;

namespace ProjectAutomata
{
    public class ConstructionBarViewModel : MonoBehaviour, IWorldReadyListener
    {
        public int maxCommandCount = 8;
        public int commandBarScrollAmount = 3;
        public int maxGroupCount = 3;
        public int menuScrollAmount = 1;
        public float entryWidth = 130;

        private readonly List<ConstructionBarCommand> _allCommands = new List<ConstructionBarCommand>();
        private readonly List<ConstructionBarCommandViewModel> _allCommandModels = new List<ConstructionBarCommandViewModel>();
        public List<ConstructionBarCommandViewModel> commands { get; } = new List<ConstructionBarCommandViewModel>();

        /// <summary>
        /// The pre-HQ area shows only for a player actor without an HQ, outside scenario editing,
        /// and when the world's assistant flag is off.
        /// </summary>
        public bool preHqAreaVisible { get { var player = Player.activeActor as IPlayer; return player != null && !player.hqBuilt && !ManagerBehaviour<ScenarioManager>.instance.isEditing && !ManagerBehaviour<GameParametersManager>.instance.world.assistant; } }

        private int _commandIndex;
        private int _maxCommandIndex;

        public bool canScrollLeft => _commandIndex > 0;
        /// <summary>
        /// _maxCommandIndex is computed once at initialization; commands registered later don't
        /// change it.
        /// </summary>
        public bool canScrollRight => _commandIndex < _maxCommandIndex;
        public ConstructionBarMenuViewModel menu { get; private set; }
        public event Action<ConstructionBarMenuViewModel, bool> menuOpenedOrClosed;

        public void ScrollLeft()
        {
            _commandIndex = Mathf.Max(_commandIndex - commandBarScrollAmount, 0);
            ConstructionBar.SetDirty();
        }

        public void ScrollRight()
        {
            _commandIndex = Mathf.Min(_commandIndex + commandBarScrollAmount, _maxCommandIndex);
            ConstructionBar.SetDirty();
        }

        public void ForceUiUpdate()
        {
            // The list is borrowed from a pool and returned after use instead of allocating a new
            // one per refresh.
            var list = ListPool<DataBindingLeaf>.Get();
            GetComponentsInChildren(list);
            foreach (DataBindingLeaf dataBindingLeaf in list)
                dataBindingLeaf.ForceUpdate();
            ListPool<DataBindingLeaf>.Return(list);
        }

        private void Initialize()
        {
            // The menu is created here rather than at component start, so it stays null until the
            // world is ready; OnDestroy checks for that.
            menu = new ConstructionBarMenuViewModel(maxGroupCount, menuScrollAmount, entryWidth);
            menu.isOpenChanged += OnMenuIsOpenChanged;

            GameData.instance.GetAssets(_allCommands);
            _allCommands.Sort((x, y) => x.uiOrder.CompareTo(y.uiOrder));

            _allCommandModels.AddRange(_allCommands.Select(c => new ConstructionBarCommandViewModel { command = c }));

            _maxCommandIndex = GetMaxCommandIndex();
            UpdateVisibleCommands();

            ConstructionBar.commandRegistered += OnConstructionBarCommandRegistered;
            // Every executed command marks the bar dirty so that active and enabled states are
            // redrawn.
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<ConstructionBarCommandExecuteEvent>(this, OnCommandExecuted);
        }

        private void OnDestroy()
        {
            if (menu != null)
                menu.isOpenChanged -= OnMenuIsOpenChanged;
            ConstructionBar.commandRegistered -= OnConstructionBarCommandRegistered;

            // The dispatcher instance can be null at destroy time, in which case removal is
            // skipped.
            if (ManagerBehaviour<EventDispatcher>.instance != null)
                ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<ConstructionBarCommandExecuteEvent>(this);
        }

        private void OnMenuIsOpenChanged(ConstructionBarMenuViewModel sender, bool isOpen)
        {
            ConstructionBar.SetDirty();
            menuOpenedOrClosed?.Invoke(sender, isOpen);
        }

        private void OnCommandExecuted(ConstructionBarCommandExecuteEvent e) { ConstructionBar.SetDirty(); }

        private void OnConstructionBarCommandRegistered(ConstructionBarCommand command) { UpdateVisibleCommands(); }

        /// <summary>
        /// Walks back from the end counting executable commands and returns the index where the
        /// last maxCommandCount of them begin. Example: 10 executable commands with a limit of 8
        /// give 2; with fewer than 8 executable commands the result is 0.
        /// </summary>
        private int GetMaxCommandIndex()
        {
            var count = 0;
            for (var i = _allCommands.Count - 1; i >= 0; i--)
            {
                if (!_allCommands[i].executable) continue;
                if (++count == maxCommandCount)
                    return i;
            }

            return 0;
        }

        private void UpdateVisibleCommands()
        {
            commands.Clear();

            var count = 0;
            // Non-executable entries are kept whatever their visibility and don't count toward
            // maxCommandCount, while hidden executable commands are skipped. The window ends at
            // the maxCommandCount-th executable command.
            foreach (ConstructionBarCommandViewModel commandViewModel in _allCommandModels.Skip(_commandIndex))
            {
                if (commandViewModel.executable && !commandViewModel.command.IsVisible()) continue;

                commands.Add(commandViewModel);

                if (!commandViewModel.executable) continue;
                if (++count == maxCommandCount) break;
            }
        }

        private void LateUpdate()
        {
            // Returning early when the bar is clean limits the child binding refresh to frames
            // that changed something.
            if (!ConstructionBar.isDirty) return;

            UpdateVisibleCommands();

            ForceUiUpdate();

            ConstructionBar.SetDirty(false);
        }

        /// <summary>
        /// Initialize runs only from this world-ready callback.
        /// </summary>
        public void OnWorldBecameReady(bool isLoadedFromSavegame) { Initialize(); }
    }
}

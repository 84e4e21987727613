using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Provides functionality to track and control various construction bar commands, including their logic and
    /// visibility state.
    /// </summary>
    /// <remarks>The ConstructionBar class serves as a central registry for command objects, enabling dynamic
    /// registration and evaluation of command logic such as enabled state, active state, and visibility.
    /// All methods and properties are static, and the class is not intended to be instantiated.</remarks>
    public static class ConstructionBar
    {
        /// <summary>
        /// Keyed by commandId; registering the same id again replaces the earlier logic, so the
        /// last registration wins.
        /// </summary>
        private static readonly Dictionary<string, IConstructionBarCommandLogic> _logicByCommandId = new Dictionary<string, IConstructionBarCommandLogic>();

        /// <summary>
        /// Starts true so the bar is treated as needing a refresh before anything has called
        /// SetDirty.
        /// </summary>
        public static bool isDirty { get; private set; } = true;

        public static event Action<ConstructionBarCommand> commandRegistered;

        /// <summary>
        /// Sets the dirty state of the construction bar.
        /// </summary>
        /// <param name="dirty">true to mark the construction bar as dirty; false to clear the dirty state.</param>
        public static void SetDirty(bool dirty = true)
        {
            isDirty = dirty;
        }

        /// <summary>
        /// Executes the logic associated with a specified construction bar command.
        /// </summary>
        /// <param name="command">The construction bar command to execute. Cannot be null.</param>
        /// <param name="fromHotkey">Indicates whether the command was triggered by a keyboard shortcut. Set to <see langword="true"/> if the command
        /// is invoked via hotkey; otherwise, <see langword="false"/>.</param>
        public static void Execute(ConstructionBarCommand command, bool fromHotkey)
        {
            ThrowIfInvalidCommand(command);

            // A command that is not executable is ignored silently, before any logic lookup, so
            // neither logic nor event runs.
            if (!command.executable)
            {
                return;
            }

            IConstructionBarCommandLogic logic;
            // An unregistered command is a no-op rather than an error.
            if (!TryGetCommandLogic(command, out logic))
            {
                return;
            }

            try
            {
                logic.Execute(command, fromHotkey);
                // Dispatched only after the logic returns normally; if the logic throws, no
                // execute event is sent and the exception is logged instead of propagating.
                ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new ConstructionBarCommandExecuteEvent(command));
            }
            catch (Exception e)
            {
                LogLogicError(command, "Execute", e);
            }
        }

        /// <summary>
        /// Determines whether the specified construction bar command is currently enabled.
        /// </summary>
        /// <param name="command">The construction bar command to evaluate for enabled state. Cannot be null.</param>
        /// <returns>true if the command is enabled; otherwise, false.</returns>
        public static bool IsEnabled(ConstructionBarCommand command)
        {
            ThrowIfInvalidCommand(command);

            IConstructionBarCommandLogic logic;
            if (!TryGetCommandLogic(command, out logic))
            {
                // With no registered logic a command counts as enabled, unlike IsActive and
                // IsVisible, which return false in that case.
                return true;
            }

            try
            {
                return logic.IsEnabled(command);
            }
            catch (Exception e)
            {
                LogLogicError(command, "IsEnabled", e);
            }

            // Reached only when the logic threw; the command is then reported as enabled.
            return true;
        }

        /// <summary>
        /// Determines whether the specified construction bar command is currently active.
        /// </summary>
        /// <param name="command">The construction bar command to evaluate for active status. Cannot be null.</param>
        /// <returns>true if the command is active; otherwise, false.</returns>
        public static bool IsActive(ConstructionBarCommand command)
        {
            ThrowIfInvalidCommand(command);

            IConstructionBarCommandLogic logic;
            if (!TryGetCommandLogic(command, out logic))
            {
                // Unregistered commands are reported as inactive.
                return false;
            }

            try
            {
                return logic.IsActive(command);
            }
            catch (Exception e)
            {
                LogLogicError(command, "IsActive", e);
            }

            // Reached only when the logic threw, and this returns true, whereas a missing
            // registration gives false.
            return true;
        }

        /// <summary>
        /// Determines whether the specified construction bar command is currently visible.
        /// </summary>
        /// <param name="command">The construction bar command to evaluate for visibility. Cannot be null.</param>
        /// <returns>true if the command is visible; otherwise, false.</returns>
        public static bool IsVisible(ConstructionBarCommand command)
        {
            ThrowIfInvalidCommand(command);

            IConstructionBarCommandLogic logic;
            if (!TryGetCommandLogic(command, out logic))
            {
                // Unregistered commands are hidden.
                return false;
            }

            try
            {
                return logic.IsVisible(command);
            }
            catch (Exception e)
            {
                LogLogicError(command, "IsVisible", e);
            }

            // Reached only when the logic threw, and this returns true, so a failing visibility
            // check shows the command.
            return true;
        }

        private static bool TryGetCommandLogic(ConstructionBarCommand command, out IConstructionBarCommandLogic logic)
        {
            return _logicByCommandId.TryGetValue(command.commandId, out logic);
        }

        private static void LogLogicError(ConstructionBarCommand command, string methodName, Exception e)
        {
            // Writes a line naming the command id and the failing method, then the exception, as
            // two separate log entries.
            Debug.LogError(command.commandId + ": exception thrown by " + methodName + ".");
            Debug.LogException(e);
        }

        /// <summary>
        /// isVisibleDelegate is optional and passes null through to the logic object when omitted.
        /// </summary>
        public static void RegisterCommand(ConstructionBarCommand command, ExecuteCommandDelegate executeDelegate, CommandIsEnanbled isEnabledDelegate, CommandIsActiveDelegate isActiveDelegate, CommandIsVisibleDelegate isVisibleDelegate = null)
        {
            ThrowIfInvalidCommand(command);

            ConstructionBarCommandLogic logic = new ConstructionBarCommandLogic(executeDelegate, isEnabledDelegate, isActiveDelegate, isVisibleDelegate);
            _logicByCommandId[command.commandId] = logic;
            // Raised after the logic is stored, so a handler can already query or execute the
            // command.
            commandRegistered?.Invoke(command);
        }

        private static void ThrowIfInvalidCommand(ConstructionBarCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            // An empty id is rejected the same as null, because it is the dictionary key for every
            // lookup.
            if (string.IsNullOrEmpty(command.commandId))
            {
                throw new ArgumentNullException("commandId");
            }
        }
    }
}

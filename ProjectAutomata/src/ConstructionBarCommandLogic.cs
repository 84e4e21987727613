/*
 * Adapts four delegates to the IConstructionBarCommandLogic interface so command behaviour can be
 * given as plain functions. Each method passes the command straight to its delegate and returns
 * the delegate's result.
 */
namespace ProjectAutomata
{
    public class ConstructionBarCommandLogic : IConstructionBarCommandLogic
    {
        private readonly ExecuteCommandDelegate _executeDelegate;
        private readonly CommandIsEnanbled _isEnabledDelegate;
        private readonly CommandIsActiveDelegate _isActiveDelegate;
        private readonly CommandIsVisibleDelegate _isVisibleDelegate;

        /// <summary>
        /// Only the visibility delegate may be omitted; the other three are called unconditionally
        /// by their methods.
        /// </summary>
        public ConstructionBarCommandLogic(ExecuteCommandDelegate executeDelegate,
                                            CommandIsEnanbled isEnabledDelegate,
                                            CommandIsActiveDelegate isActiveDelegate,
                                            CommandIsVisibleDelegate isVisibleDelegate = null)
        {
            _executeDelegate = executeDelegate;
            _isEnabledDelegate = isEnabledDelegate;
            _isActiveDelegate = isActiveDelegate;
            _isVisibleDelegate = isVisibleDelegate;
        }

        public void Execute(ConstructionBarCommand command, bool fromHotkey) { _executeDelegate.Invoke(command, fromHotkey); }

        public bool IsEnabled(ConstructionBarCommand command) { return _isEnabledDelegate.Invoke(command); }

        public bool IsActive(ConstructionBarCommand command) { return _isActiveDelegate.Invoke(command); }

        /// <summary>
        /// Without a visibility delegate every command counts as visible.
        /// </summary>
        public bool IsVisible(ConstructionBarCommand command) { return _isVisibleDelegate == null || _isVisibleDelegate.Invoke(command); }
    }
}

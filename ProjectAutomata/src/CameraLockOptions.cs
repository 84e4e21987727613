using System;

namespace ProjectAutomata
{
    /// <summary>
    /// Camera controls that a tutorial objective can lock; flags, so one objective can lock
    /// several.
    /// </summary>
    [Flags]
    public enum CameraLockOptions
    {
        MoveWithKeyboard = 1,
        MoveWithMouse = 2,
        Rotate = 4,
        Zoom = 8
    }
}

using System;
namespace Teigha.Runtime {
    /// <summary>
    /// What ICommandLineCallable.Flags returns; Modal, 0, is a command with no other flag set.
    /// </summary>
    [Flags]
    public enum CommandFlags {
        Modal = 0,
    }
}

using System;
namespace Teigha.Runtime {
    /// <summary>
    /// The argument of the six module load and unload events.
    /// </summary>
    public class DynamicLinkerEventArgs : EventArgs {
    }
}

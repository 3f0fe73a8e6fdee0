/*
 * Declares fixed-size value types marked NativeCppClass, which reserve the memory of native C++
 * classes so managed code can hold or pass them without reading their contents.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 32), NativeCppClass]
internal struct CIrxAppManager
{
    /// <summary>
    /// Size = 16 makes each nested struct take sixteen bytes, though it declares only one
    /// eight-byte long field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16), CLSCompliant(false), NativeCppClass]
    public struct AppLoadCommandStackReactor
    {
        long _pad0;
    }

    [StructLayout(LayoutKind.Sequential, Size = 16), CLSCompliant(false), NativeCppClass]
    public struct IcIRXCommandsEnumerator
    {
        long _pad0;
    }

    [StructLayout(LayoutKind.Sequential, Size = 16), CLSCompliant(false), NativeCppClass]
    public struct LoadedApps
    {
        long _pad0;
    }

    long _pad0;
}

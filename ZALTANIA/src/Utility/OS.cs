/*
 * Tells whether Windows itself, not this process, is 32-bit.
 */
using System;

namespace Utility
{
    public class OS
    {
        public static bool Is32bitOS()
        {
            return !Environment.Is64BitOperatingSystem;
        }
    }
}

/*
 * Enumerations shared by the helper: CPU and GPU vendors with Unknown as the zero default, the
 * five overclock modes, and a bit set recording which plugin config fields changed.
 */
using System;

namespace ThrottleGearXMLHelper
{
    public enum CpuVendor
    {
        Unknown,
        INTEL,
        AMD,
    }

    public enum GpuVendor
    {
        Unknown,
        NVIDIA,
        AMD,
    }

    /// <summary>
    /// Each value is a single bit, so changes combine; for example ModelName | Folder is 0x0009,
    /// and None (0) means nothing changed.
    /// </summary>
    [Flags]
    public enum ThrottlePluginConfigChanged
    {
        None = 0,   //0b0000
        ModelName = 0x0001, //0b0001
        Version = 0x0002, //0b0010
        Cryptography = 0x0004, //0b0100
        Folder = 0x0008, //0b1000
    }

    public enum OverclockMode
    {
        Windows,
        Saves,
        Balance,
        Turbo,
        Manual,
    }
}

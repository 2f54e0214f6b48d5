/*
 * Describes the Intel CPU section with a static table. The table maps each manual setting name to
 * its item kind and an extra value: ManualLimit.None for numeric settings and VoltageMode.Names
 * for the two voltage-mode options. The base class gets the table through the ItemInfo override.
 * Create builds an instance and runs Initialize on it before handing it out.
 */
using System;
using System.Collections.Generic;
using ThrottleGearXMLHelper.Items;

namespace ThrottleGearXMLHelper
{
    /// <summary>
    /// Intel section of a CPU profile: the manual settings of TurboGearManualItem, with its two
    /// voltage modes as options.
    /// </summary>
    internal class ThrottlePluginIntelCPUSettings : ThrottlePluginCPUSettings
    {
        /// <summary>
        /// Built from the enum name, upper-cased with invariant casing, so the result does not
        /// change with the current culture; the tests expect the string INTEL.
        /// </summary>
        public static readonly string VENDOR = CpuVendor.INTEL.ToString().ToUpperInvariant();
        /// <summary>
        /// Holds nineteen entries: seventeen numbers and two options. Keys are the setting names,
        /// so a repeated key would throw when the type is initialized. Being static, the table is
        /// shared by every Intel instance.
        /// </summary>
        public static readonly Dictionary<string, Tuple<OverclockItemType, object>> OverclockItemInfo = new Dictionary<string, Tuple<OverclockItemType, object>>
        {
            { "Core 1", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Core 2", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Core 3", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Core 4", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Core 5", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Core 6", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Cache Ratio", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Core Voltage", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Core Voltage Mode", new Tuple<OverclockItemType, object>(OverclockItemType.Option, VoltageMode.Names) },
            { "Turbo Boost Short Power Max", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Turbo Boost Power Max", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Turbo Boost Power Time", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Cache Voltage", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Cache Voltage Mode", new Tuple<OverclockItemType, object>(OverclockItemType.Option, VoltageMode.Names) },
            { "Cache Icc Max", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Core Icc Max", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Core Voltage Offset", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Cache Voltage Offset", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Processor Core Icc Max", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
        };

        public override string Vendor { get { return VENDOR; } }
        protected override Dictionary<string, Tuple<OverclockItemType, object>> ItemInfo { get { return OverclockItemInfo; } }

        /// <summary>
        /// Initialize must run before the object is used; Create makes that call and returns the
        /// settings only afterwards.
        /// </summary>
        internal static ThrottlePluginIntelCPUSettings Create(bool isDT)
        {
            ThrottlePluginIntelCPUSettings settings = new ThrottlePluginIntelCPUSettings();
            settings.Initialize();
            return settings;
        }
    }
}

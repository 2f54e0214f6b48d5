/*
 * Gives the CPU profile base class a one-entry item table: an Option item "Overclocking Mode"
 * whose choices are AmdOverclockingMode.Names. The base class's Initialize builds OverclockItems
 * from this table. Its Deserialize picks this class by the upper-case name in VENDOR, so reading
 * and writing need nothing more here.
 */
using System;
using System.Collections.Generic;
using ThrottleGearXMLHelper.Items;

namespace ThrottleGearXMLHelper
{
    /// <summary>
    /// AMD section of a CPU profile: its overclocking mode.
    /// </summary>
    internal class ThrottlePluginAmdCPUSettings : ThrottlePluginCPUSettings
    {
        public static readonly string VENDOR = CpuVendor.AMD.ToString().ToUpperInvariant();
        public static readonly Dictionary<string, Tuple<OverclockItemType, object>> OverclockItemInfo = new Dictionary<string, Tuple<OverclockItemType, object>>
        {
            { "Overclocking Mode", new Tuple<OverclockItemType, object>(OverclockItemType.Option, AmdOverclockingMode.Names) },
        };

        public override string Vendor { get { return VENDOR; } }
        protected override Dictionary<string, Tuple<OverclockItemType, object>> ItemInfo { get { return OverclockItemInfo; } }

        internal static ThrottlePluginAmdCPUSettings Create(bool isDT)
        {
            ThrottlePluginAmdCPUSettings settings = new ThrottlePluginAmdCPUSettings();
            settings.Initialize();
            return settings;
        }
    }
}

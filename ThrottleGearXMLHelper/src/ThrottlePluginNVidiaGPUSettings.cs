/*
 * Holds the NVIDIA GPU part of a throttle profile: overclock, manual-limit, fan-curve,
 * driver-setting and whisper-mode item lists, each kept twice, once for non-SLI and once for SLI
 * use. Create fills every list with defaults from the static tables, while Deserialize rebuilds
 * the same lists from an XML element, taking each item from a matching child node when one exists
 * and a default otherwise. Both walk the lists by property name through reflection, so the names
 * in their string tuples must match the real properties. Serialize writes the lists back under
 * elements named after those properties, which are the names Deserialize looks up.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ThrottleGearXMLHelper.Items;

namespace ThrottleGearXMLHelper
{
    internal class ThrottlePluginNVidiaGPUSettings : ThrottlePluginGPUSettings
    {
        /// <summary>
        /// Evaluates to "NVIDIA"; Serialize writes it as the Vendor attribute and Deserialize
        /// compares a present Vendor attribute against it.
        /// </summary>
        public static readonly string VENDOR = GpuVendor.NVIDIA.ToString().ToUpperInvariant();
        /// <summary>
        /// Maps each overclock item's display name to its kind and its creation parameter, a
        /// ManualLimit for Number items or a List&lt;string&gt; of choices for Option items. The
        /// name with its spaces removed is the XML child element name, e.g. "Power Target" is
        /// stored as PowerTarget.
        /// </summary>
        public static readonly Dictionary<string, Tuple<OverclockItemType, object>> OverclockItemInfo = new Dictionary<string, Tuple<OverclockItemType, object>>
        {
            { "GPU Processor Clock Offset", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.Both) },
            { "GPU Memory Clock Offset", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.Both) },
            { "Power Target", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
            { "Thermal Target", new Tuple<OverclockItemType, object>(OverclockItemType.Number, ManualLimit.None) },
        };
        /// <summary>
        /// Maps a driver setting ID to its label and to the value-to-label choices offered for it;
        /// when loading, the ID is matched against each node's hexadecimal SettingID attribute.
        /// </summary>
        public static readonly Dictionary<uint, Tuple<string, Dictionary<uint, string>>> NVIDIASettingItemInfo = new Dictionary<uint, Tuple<string, Dictionary<uint, string>>>
        {
            {
                (uint)NvESetting.PREFERRED_PSTATE_ID, new Tuple<string, Dictionary<uint, string>>(
                    NvMacro.PREFERRED_PSTATE_STRING,
                    new Dictionary<uint, string>
                    {
                        { (uint)NvEValuePreferredPstate.PREFERRED_PSTATE_OPTIMAL_POWER, "Optimal power"},
                        { (uint)NvEValuePreferredPstate.PREFERRED_PSTATE_ADAPTIVE, "Adaptive"},
                        { (uint)NvEValuePreferredPstate.PREFERRED_PSTATE_PREFER_MAX, "Prefer maximum performance"},
                        { (uint)NvEValuePreferredPstate.PREFERRED_PSTATE_DRIVER_CONTROLLED, "NVIDIA driver-controlled"},
                        { (uint)NvEValuePreferredPstate.PREFERRED_PSTATE_PREFER_CONSISTENT_PERFORMANCE, "Prefer consistent performance"},
                    })
            },
            {
                (uint)NvESetting.QUALITY_ENHANCEMENTS_ID, new Tuple<string, Dictionary<uint, string>>(
                    NvMacro.QUALITY_ENHANCEMENTS_STRING,
                    new Dictionary<uint, string>
                    {
                        { (uint)NvEValueQualityEnhancements.QUALITY_ENHANCEMENTS_QUALITY, "Quality"},
                        { (uint)NvEValueQualityEnhancements.QUALITY_ENHANCEMENTS_HIGHQUALITY, "High quality"},
                        { (uint)NvEValueQualityEnhancements.QUALITY_ENHANCEMENTS_PERFORMANCE, "Performance"},
                        { (uint)NvEValueQualityEnhancements.QUALITY_ENHANCEMENTS_HIGHPERFORMANCE, "High performance"},
                    })
            },
        };
        /// <summary>
        /// Whisper mode item names in table order; loading matches them exactly against each
        /// WhisperModeItem node's Name attribute.
        /// </summary>
        public static readonly string[] WhisperModeItemInfo = { "Manual Mode 1", "Manual Mode 2", "Slient", "Balance", "Balance PD 100W" };

        public override string Vendor { get { return VENDOR; } }
        /// <summary>
        /// Each fan curve has this many points, created with indexes 1 through 10.
        /// </summary>
        public override int FanCurveSize { get { return 10; } }

        public List<NVIDIASettingItem> NonSLINVIDIASettingItems { get; private set; }
        public List<NVIDIASettingItem> ForSLINVIDIASettingItems { get; private set; }
        /// <summary>
        /// The SLI list is chosen only when SupportSLI and ForSLI are both true; with ForSLI set
        /// but SupportSLI false, the non-SLI list is still returned.
        /// </summary>
        public List<NVIDIASettingItem> SelectedNVIDIASettingItems
        {
            get { return SupportSLI && ForSLI ? ForSLINVIDIASettingItems : NonSLINVIDIASettingItems; }
        }

        public List<WhisperModeItem> NonSLIWhisperModeItems { get; private set; }
        public List<WhisperModeItem> ForSLIWhisperModeItems { get; private set; }
        public List<WhisperModeItem> SelectedWhisperModeItems
        {
            get { return SupportSLI && ForSLI ? ForSLIWhisperModeItems : NonSLIWhisperModeItems; }
        }
        /// <summary>
        /// Read from the optional WhisperModeLevel attribute and written only while
        /// SupportWhisperMode is true, so otherwise it reloads as the constructor's 0.
        /// </summary>
        public int WhisperModeLevel { get; set; }

        /// <summary>
        /// The Selected properties are computed and have no setter that could raise their own
        /// notification, so they are announced here whenever an item change is signalled.
        /// </summary>
        protected override void NotifyItemsChanged()
        {
            base.NotifyItemsChanged();

            OnPropertyChanged("SelectedNVIDIASettingItems");
            OnPropertyChanged("SelectedWhisperModeItems");
        }

        /// <summary>
        /// The lists start empty and Create or Deserialize fills them. Both also add to the
        /// overclock, manual-limit and fan-curve lists, so those properties must already hold lists
        /// before either runs.
        /// </summary>
        protected ThrottlePluginNVidiaGPUSettings()
        {
            NonSLINVIDIASettingItems = new List<NVIDIASettingItem>();
            ForSLINVIDIASettingItems = new List<NVIDIASettingItem>();
            NonSLIWhisperModeItems = new List<WhisperModeItem>();
            ForSLIWhisperModeItems = new List<WhisperModeItem>();
            WhisperModeLevel = 0;
        }

        /// <summary>
        /// Returns null for any type other than Number or Option; for Option the parameter must be
        /// a List&lt;string&gt;, since the as cast otherwise hands null to the factory.
        /// </summary>
        private static OverclockItem CreateOverclockItem(string name, OverclockItemType type, object param)
        {
            OverclockItem item = null;
            if (type == OverclockItemType.Number)
                item = OverclockItem.Create(name, (ManualLimit)param);
            else if (type == OverclockItemType.Option)
                item = OverclockItem.Create(name, param as List<string>);
            return item;
        }

        /// <summary>
        /// Fills both SLI variants with defaults, in the order overclock items, manual-limit items,
        /// fan curve, driver settings, whisper modes. The manual-limit list is derived from the
        /// overclock list just built, so that step must come after it.
        /// </summary>
        private void Initialize(bool isDT)
        {
            // Each tuple names the five list properties of one variant; a renamed property makes
            // GetProperty return null and the following GetValue throw.
            var sliProps = new List<Tuple<string, string, string, string, string>>
            {
                new Tuple<string, string, string, string, string>("NonSLIOverclockItems", "NonSLIManualLimitItems", "NonSLIFanCurveItems", "NonSLINVIDIASettingItems", "NonSLIWhisperModeItems"),
                new Tuple<string, string, string, string, string>("ForSLIOverclockItems", "ForSLIManualLimitItems", "ForSLIFanCurveItems", "ForSLINVIDIASettingItems", "ForSLIWhisperModeItems"),
            };
            foreach (var p in sliProps)
            {
                var prop = GetType().GetProperty(p.Item1);
                var oItems = prop.GetValue(this) as List<OverclockItem>;

                foreach (var info in OverclockItemInfo)
                {
                    var item = CreateOverclockItem(info.Key, info.Value.Item1, info.Value.Item2);
                    // On notebooks (isDT false) the power and thermal targets stay in the list but
                    // are marked unsupported, so both variants keep one overclock item per table
                    // entry.
                    if (!isDT)
                    {
                        if (info.Key == "Power Target"
                            || info.Key == "Thermal Target")
                        {
                            item.IsSupported = false;
                        }
                    }
                    oItems.Add(item);
                }

                var prop2 = GetType().GetProperty(p.Item2);
                var manualLimitedItems = prop2.GetValue(this) as List<OverclockItem>;
                // Adds references to the same item objects, not copies, for Number items whose
                // LimitSetting shares a bit with ManualLimit.Both; the table passes Both for the
                // two clock offsets and None for the two targets.
                foreach (var item in oItems)
                {
                    if (item.Type == OverclockItemType.Number
                        && (item.LimitSetting & ManualLimit.Both) != 0)
                        manualLimitedItems.Add(item);
                }

                var prop3 = GetType().GetProperty(p.Item3);
                var items = prop3.GetValue(this) as List<FanCurveItem>;
                // Points are numbered from 1, not 0, so a ten-point curve gets indexes 1 to 10.
                for (int i = 1; i <= FanCurveSize; ++i)
                {
                    items.Add(FanCurveItem.Create(i));
                }

                var prop4 = GetType().GetProperty(p.Item4);
                var nvidiaSettingItems = prop4.GetValue(this) as List<NVIDIASettingItem>;
                foreach (var info in NVIDIASettingItemInfo)
                {
                    nvidiaSettingItems.Add(NVIDIASettingItem.Create(info.Key, info.Value.Item1, info.Value.Item2));
                }

                var prop5 = GetType().GetProperty(p.Item5);
                var whisperModeItems = prop5.GetValue(this) as List<WhisperModeItem>;
                foreach (var info in WhisperModeItemInfo)
                {
                    whisperModeItems.Add(WhisperModeItem.Create(info));
                }
            }
        }

        /// <summary>
        /// Builds a default instance; isDT false gives the notebook variant, which only changes
        /// whether the two targets are supported.
        /// </summary>
        internal static ThrottlePluginNVidiaGPUSettings Create(bool isDT)
        {
            ThrottlePluginNVidiaGPUSettings settings = new ThrottlePluginNVidiaGPUSettings();
            settings.Initialize(isDT);
            return settings;
        }

        /// <summary>
        /// Expects an element named ThrottlePluginGPUSettings and throws otherwise. It never calls
        /// Initialize; each list is built straight from the XML, one item per table entry in table
        /// order, with a default wherever the element lacks a matching child, so the result has the
        /// same shape as a freshly created instance.
        /// </summary>
        internal static ThrottlePluginNVidiaGPUSettings Deserialize(XmlNode root, bool isDT)
        {
            if (root == null)
                throw new ArgumentNullException("root", "The null arguemnt in Deserialize of ThrottlePluginNVidiaGPUSettings");
            ThrottlePluginNVidiaGPUSettings settings = new ThrottlePluginNVidiaGPUSettings();

            if (root.Name == "ThrottlePluginGPUSettings")
            {
                var vendor = root.Attributes["Vendor"];
                // A missing Vendor attribute is accepted; a present one must equal "NVIDIA", case
                // included.
                if (vendor != null && string.Compare(VENDOR, vendor.Value) != 0)
                {
                    throw new Exception("Wrong vendor");
                }
                // These five attributes are required: a missing one makes the indexer return null
                // and .Value throw. bool.Parse accepts "True" or "False" in any case, which is
                // what Serialize writes.
                settings.IsEnabled = bool.Parse(root.Attributes["IsEnabled"].Value);
                settings.SupportManualMode = bool.Parse(root.Attributes["SupportManualMode"].Value);
                settings.SupportFanCurve = bool.Parse(root.Attributes["SupportFanCurve"].Value);
                settings.SupportSLI = bool.Parse(root.Attributes["SupportSLI"].Value);
                settings.ForSLI = bool.Parse(root.Attributes["ForSLI"].Value);
                // The optional attributes keep the constructor's defaults when absent.
                if (root.Attributes["SupportNVIDIASetting"] != null)
                {
                    settings.SupportNVIDIASetting = bool.Parse(root.Attributes["SupportNVIDIASetting"].Value);
                }
                if (root.Attributes["SupportWhisperMode"] != null)
                {
                    settings.SupportWhisperMode = bool.Parse(root.Attributes["SupportWhisperMode"].Value);
                }
                if (root.Attributes["WhisperModeLevel"] != null)
                {
                    settings.WhisperModeLevel = int.Parse(root.Attributes["WhisperModeLevel"].Value);
                }

                // Same five property names per variant as in Initialize; the overclock and
                // fan-curve sections must be present as child elements of root, while the
                // driver-setting and whisper-mode sections may be absent.
                var sliProps = new List<Tuple<string, string, string, string, string>>
                {
                    new Tuple<string, string, string, string, string>("NonSLIOverclockItems", "NonSLIManualLimitItems", "NonSLIFanCurveItems", "NonSLINVIDIASettingItems", "NonSLIWhisperModeItems"),
                    new Tuple<string, string, string, string, string>("ForSLIOverclockItems", "ForSLIManualLimitItems", "ForSLIFanCurveItems", "ForSLINVIDIASettingItems", "ForSLIWhisperModeItems"),
                };
                foreach (var p in sliProps)
                {
                    // root[name] returns the first child element with that name, or null.
                    var oElem = root[p.Item1];
                    if (oElem == null)
                        throw new Exception("The " + p.Item1 + " element of ThrottlePluginGPUSettings element is not exist");
                    var prop = settings.GetType().GetProperty(p.Item1);
                    var oItems = prop.GetValue(settings) as List<OverclockItem>;

                    foreach (var info in OverclockItemInfo)
                    {
                        // The factory applies the same notebook rule as Initialize, to a read
                        // item and to the default item for a missing element alike.
                        OverclockItem.OverclockItemCreateCallback create = () =>
                        {
                            OverclockItem item = CreateOverclockItem(info.Key, info.Value.Item1, info.Value.Item2);
                            if (!isDT)
                            {
                                if (info.Key == "Power Target"
                                    || info.Key == "Thermal Target")
                                {
                                    item.IsSupported = false;
                                }
                            }
                            return item;
                        };
                        bool found = false;
                        if (oElem != null)
                        {
                            // Looks for the table key without spaces, e.g. "GPU Memory Clock
                            // Offset" looks for GPUMemoryClockOffset; only the first matching
                            // child is read and children with other names are ignored.
                            var name = info.Key.Replace(" ", "");
                            for (int i = 0; i < oElem.ChildNodes.Count; ++i)
                            {
                                if (oElem.ChildNodes[i].Name == name)
                                {
                                    oItems.Add(OverclockItem.Deserialize(oElem.ChildNodes[i], create));
                                    found = true;
                                    break;
                                }
                            }
                        }
                        // A missing child yields the default item, so each table entry still
                        // produces exactly one list entry.
                        if (!found)
                            oItems.Add(create());
                    }

                    // Rebuilt from the loaded overclock items rather than read from XML, which is
                    // why Serialize writes no manual-limit section.
                    var prop2 = settings.GetType().GetProperty(p.Item2);
                    var manualLimitedItems = prop2.GetValue(settings) as List<OverclockItem>;
                    foreach (var item in oItems)
                    {
                        if (item.Type == OverclockItemType.Number
                            && (item.LimitSetting & ManualLimit.Both) != 0)
                            manualLimitedItems.Add(item);
                    }

                    var fElem = root[p.Item3];
                    if (fElem == null)
                        throw new Exception("The " + p.Item3 + " element of ThrottlePluginGPUSettings element is not exist");
                    var prop3 = settings.GetType().GetProperty(p.Item3);
                    var items = prop3.GetValue(settings) as List<FanCurveItem>;
                    for (int i = 1; i <= settings.FanCurveSize; ++i)
                    {
                        bool found = false;
                        if (fElem != null)
                        {
                            // Point i is read from the child named XML_ITEM_PREFIX followed by i,
                            // so point 3 uses the prefix with 3 appended; points with no such
                            // child get a default point.
                            var name = FanCurveItem.XML_ITEM_PREFIX + i;
                            for (int j = 0; j < fElem.ChildNodes.Count; ++j)
                            {
                                if (fElem.ChildNodes[j].Name == name)
                                {
                                    items.Add(FanCurveItem.Deserialize(fElem.ChildNodes[j],
                                        () => { return FanCurveItem.Create(i); }));
                                    found = true;
                                    break;
                                }
                            }
                        }
                        if (!found)
                            items.Add(FanCurveItem.Create(i));
                    }

                    // No existence check here: with no section, every driver setting falls back to
                    // its default.
                    var sElem = root[p.Item4];
                    var prop4 = settings.GetType().GetProperty(p.Item4);
                    var nvidiaSettingItems = prop4.GetValue(settings) as List<NVIDIASettingItem>;
                    foreach (var info in NVIDIASettingItemInfo)
                    {
                        bool found = false;
                        if (sElem != null)
                        {
                            for (int i = 0; i < sElem.ChildNodes.Count; ++i)
                            {
                                var node = sElem.ChildNodes[i];
                                if (node.Name != "NVIDIASettingItem")
                                    continue;
                                // SettingID is parsed as base 16, e.g. "1F" gives 31; every
                                // NVIDIASettingItem child is expected to carry this attribute, and
                                // a value that is not valid hex makes Convert throw.
                                var id = Convert.ToUInt32(node.Attributes["SettingID"].Value, 16);
                                if (id == info.Key)
                                {
                                    nvidiaSettingItems.Add(
                                        NVIDIASettingItem.Deserialize(node,
                                            () => { return NVIDIASettingItem.Create(info.Key, info.Value.Item1, info.Value.Item2); }));
                                    found = true;
                                    break;
                                }
                            }
                        }
                        if (!found)
                            nvidiaSettingItems.Add(NVIDIASettingItem.Create(info.Key, info.Value.Item1, info.Value.Item2));
                    }

                    // Whisper mode items are matched on their Name attribute with an exact,
                    // case-sensitive comparison; a missing section or unmatched name gives the
                    // default item.
                    var wElem = root[p.Item5];
                    var prop5 = settings.GetType().GetProperty(p.Item5);
                    var whisperModeItems = prop5.GetValue(settings) as List<WhisperModeItem>;
                    foreach (var info in WhisperModeItemInfo)
                    {
                        bool found = false;
                        if (wElem != null)
                        {
                            for (int i = 0; i < wElem.ChildNodes.Count; ++i)
                            {
                                var node = wElem.ChildNodes[i];
                                if (node.Name != "WhisperModeItem")
                                    continue;
                                var name = node.Attributes["Name"].Value;
                                if (name == info)
                                {
                                    whisperModeItems.Add(
                                        WhisperModeItem.Deserialize(node,
                                            () => { return WhisperModeItem.Create(info); }));
                                    found = true;
                                    break;
                                }
                            }
                        }
                        if (!found)
                            whisperModeItems.Add(WhisperModeItem.Create(info));
                    }
                }
            }
            else
            {
                throw new Exception("The name of ThrottlePluginCPUSettings element is not correct");
            }

            return settings;
        }

        /// <summary>
        /// Builds an element owned by doc but not attached to it, leaving the caller to append it.
        /// Boolean attributes are written with ToString, giving "True" or "False" for Deserialize's
        /// bool.Parse.
        /// </summary>
        internal static XmlElement Serialize(XmlDocument doc, ThrottlePluginNVidiaGPUSettings settings)
        {
            if (doc == null)
                throw new ArgumentNullException("doc", "The null arguemnt in Serialize of ThrottlePluginNVidiaGPUSettings");
            if (settings == null)
                throw new ArgumentNullException("settings", "The null arguemnt in Serialize of ThrottlePluginNVidiaGPUSettings");

            XmlElement root = doc.CreateElement("ThrottlePluginGPUSettings");
            root.SetAttribute("Vendor", VENDOR);
            root.SetAttribute("IsEnabled", settings.IsEnabled.ToString());
            root.SetAttribute("SupportManualMode", settings.SupportManualMode.ToString());
            root.SetAttribute("SupportFanCurve", settings.SupportFanCurve.ToString());
            root.SetAttribute("SupportNVIDIASetting", settings.SupportNVIDIASetting.ToString());
            root.SetAttribute("SupportWhisperMode", settings.SupportWhisperMode.ToString());
            root.SetAttribute("SupportSLI", settings.SupportSLI.ToString());
            root.SetAttribute("ForSLI", settings.ForSLI.ToString());
            if (settings.SupportWhisperMode)
            {
                root.SetAttribute("WhisperModeLevel", settings.WhisperModeLevel.ToString());
            }

            // Only four lists per variant: the manual-limit list is left out because Deserialize
            // derives it from the overclock items. Element names come from the property names, the
            // same strings Deserialize looks up, and the non-SLI sections are written before the
            // SLI ones.
            var sliProps = new List<Tuple<string, string, string, string>>
            {
                new Tuple<string, string, string, string>("NonSLIOverclockItems", "NonSLIFanCurveItems", "NonSLINVIDIASettingItems", "NonSLIWhisperModeItems"),
                new Tuple<string, string, string, string>("ForSLIOverclockItems", "ForSLIFanCurveItems", "ForSLINVIDIASettingItems", "ForSLIWhisperModeItems"),
            };
            foreach (var p in sliProps)
            {
                var prop = settings.GetType().GetProperty(p.Item1);
                var oItems = prop.GetValue(settings) as List<OverclockItem>;
                var oElem = doc.CreateElement(prop.Name);
                foreach (var item in oItems)
                    oElem.AppendChild(OverclockItem.Serialize(doc, item));
                root.AppendChild(oElem);

                var prop3 = settings.GetType().GetProperty(p.Item2);
                var fItems = prop3.GetValue(settings) as List<FanCurveItem>;
                var fElem = doc.CreateElement(prop3.Name);
                foreach (var item in fItems)
                    fElem.AppendChild(FanCurveItem.Serialize(doc, item));
                root.AppendChild(fElem);

                var prop4 = settings.GetType().GetProperty(p.Item3);
                var sItems = prop4.GetValue(settings) as List<NVIDIASettingItem>;
                var sElem = doc.CreateElement(prop4.Name);
                foreach (var item in sItems)
                    sElem.AppendChild(NVIDIASettingItem.Serialize(doc, item));
                root.AppendChild(sElem);

                var prop5 = settings.GetType().GetProperty(p.Item4);
                var wItems = prop5.GetValue(settings) as List<WhisperModeItem>;
                var wElem = doc.CreateElement(prop5.Name);
                foreach (var item in wItems)
                    wElem.AppendChild(WhisperModeItem.Serialize(doc, item));
                root.AppendChild(wElem);
            }

            return root;
        }
    }
}

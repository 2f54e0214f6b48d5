/*
 * Builds, reads and writes the GPU profile section for the vendor in VENDOR. Sets() pairs each SLI
 * variant's lists with their element names, and Create, Deserialize and Serialize all loop over
 * it. As a result, both variants get a processor-clock and a memory-clock item, each with upper
 * and lower manual limits, plus a ten-point fan curve. Each set's manual-limit list holds the same
 * item objects as its overclock list, so a change made through one shows in the other. Only the
 * overclock and fan curve lists are written; the manual-limit list is rebuilt from the overclock
 * items on read.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ThrottleGearXMLHelper.Items;

namespace ThrottleGearXMLHelper
{
    /// <summary>
    /// AMD section of a GPU profile: the processor and memory clocks and the fan curve, in the same
    /// XML scheme as the NVIDIA section, without NVIDIA settings or whisper mode items.
    /// </summary>
    internal class ThrottlePluginAmdGPUSettings : ThrottlePluginGPUSettings
    {
        /// <summary>
        /// Upper-case vendor name written as the Vendor attribute and required on read.
        /// </summary>
        public static readonly string VENDOR = GpuVendor.AMD.ToString().ToUpperInvariant();
        /// <summary>
        /// The clocks that GPULimitInformation limits; both have a manual upper and lower limit.
        /// </summary>
        public static readonly string[] OverclockItemInfo = { "GPU Processor Clock", "GPU Memory Clock" };

        public override string Vendor { get { return VENDOR; } }
        /// <summary>
        /// Points are numbered 1 to 10, and each point's element is named XML_ITEM_PREFIX plus its
        /// number.
        /// </summary>
        public override int FanCurveSize { get { return 10; } }

        /// <summary>
        /// Protected, so instances come only from Create or Deserialize, which fill the lists.
        /// </summary>
        protected ThrottlePluginAmdGPUSettings() { }

        /// <summary>
        /// Pairs each SLI set's overclock, manual-limit and fan curve lists with the element names of
        /// the first and the last.
        /// </summary>
        private List<Tuple<string, List<OverclockItem>, List<OverclockItem>, string, List<FanCurveItem>>> Sets()
        {
            return new List<Tuple<string, List<OverclockItem>, List<OverclockItem>, string, List<FanCurveItem>>>
            {
                Tuple.Create("NonSLIOverclockItems", NonSLIOverclockItems, NonSLIManualLimitItems, "NonSLIFanCurveItems", NonSLIFanCurveItems),
                Tuple.Create("ForSLIOverclockItems", ForSLIOverclockItems, ForSLIManualLimitItems, "ForSLIFanCurveItems", ForSLIFanCurveItems),
            };
        }

        internal static ThrottlePluginAmdGPUSettings Create(bool isDT)
        {
            ThrottlePluginAmdGPUSettings settings = new ThrottlePluginAmdGPUSettings();
            foreach (var set in settings.Sets())
            {
                foreach (var name in OverclockItemInfo)
                    set.Item2.Add(OverclockItem.Create(name, ManualLimit.Both));
                // These are the same objects, not copies: each overclock item is also its own
                // manual-limit item.
                set.Item3.AddRange(set.Item2);
                for (int i = 1; i <= settings.FanCurveSize; ++i)
                    set.Item5.Add(FanCurveItem.Create(i));
            }
            return settings;
        }

        /// <summary>
        /// IsEnabled through ForSLI and both SLI sets' overclock and fan curve containers are
        /// required. Items are rebuilt in table order; a missing element gets a default item.
        /// </summary>
        internal static ThrottlePluginAmdGPUSettings Deserialize(XmlNode root, bool isDT)
        {
            if (root == null)
                throw new ArgumentNullException("root", "The null arguemnt in Deserialize of ThrottlePluginAmdGPUSettings");
            if (root.Name != "ThrottlePluginGPUSettings")
                throw new Exception("The name of ThrottlePluginGPUSettings element is not correct");
            if (root.Attributes["Vendor"] == null || root.Attributes["Vendor"].Value != VENDOR)
                throw new Exception("Wrong vendor");

            ThrottlePluginAmdGPUSettings settings = new ThrottlePluginAmdGPUSettings();
            // bool.Parse accepts only True or False in any case and throws otherwise; a missing
            // attribute throws NullReferenceException, so all five attributes are required.
            settings.IsEnabled = bool.Parse(root.Attributes["IsEnabled"].Value);
            settings.SupportManualMode = bool.Parse(root.Attributes["SupportManualMode"].Value);
            settings.SupportFanCurve = bool.Parse(root.Attributes["SupportFanCurve"].Value);
            settings.SupportSLI = bool.Parse(root.Attributes["SupportSLI"].Value);
            settings.ForSLI = bool.Parse(root.Attributes["ForSLI"].Value);

            foreach (var set in settings.Sets())
            {
                // The XmlNode indexer returns the first child element with this name, or null.
                var oElem = root[set.Item1];
                if (oElem == null)
                    throw new Exception("The " + set.Item1 + " element of ThrottlePluginGPUSettings element is not exist");
                foreach (var name in OverclockItemInfo)
                {
                    // Item elements are looked up by display name with spaces removed, so "GPU
                    // Processor Clock" is read from GPUProcessorClock.
                    var itemElem = oElem[name.Replace(" ", "")];
                    // A missing element gets the default item directly; otherwise
                    // OverclockItem.Deserialize is also given a factory for that default item.
                    set.Item2.Add(itemElem == null ? OverclockItem.Create(name, ManualLimit.Both) :
                        OverclockItem.Deserialize(itemElem, () => { return OverclockItem.Create(name, ManualLimit.Both); }));
                }
                set.Item3.AddRange(set.Item2);

                var fElem = root[set.Item4];
                if (fElem == null)
                    throw new Exception("The " + set.Item4 + " element of ThrottlePluginGPUSettings element is not exist");
                // Points are read in numbered order, whatever their order in the file; a missing
                // point gets the default for its number.
                for (int i = 1; i <= settings.FanCurveSize; ++i)
                {
                    var itemElem = fElem[FanCurveItem.XML_ITEM_PREFIX + i];
                    set.Item5.Add(itemElem == null ? FanCurveItem.Create(i) :
                        FanCurveItem.Deserialize(itemElem, () => { return FanCurveItem.Create(i); }));
                }
            }
            return settings;
        }

        /// <summary>
        /// Writes the five flags as attributes. Then, for each set in Sets() order, it writes the
        /// overclock container followed by the fan curve container. ToString writes the bools as
        /// True or False, which Deserialize's bool.Parse accepts.
        /// </summary>
        internal static XmlElement Serialize(XmlDocument doc, ThrottlePluginAmdGPUSettings settings)
        {
            if (doc == null)
                throw new ArgumentNullException("doc", "The null arguemnt in Serialize of ThrottlePluginAmdGPUSettings");
            if (settings == null)
                throw new ArgumentNullException("settings", "The null arguemnt in Serialize of ThrottlePluginAmdGPUSettings");

            XmlElement root = doc.CreateElement("ThrottlePluginGPUSettings");
            root.SetAttribute("Vendor", VENDOR);
            root.SetAttribute("IsEnabled", settings.IsEnabled.ToString());
            root.SetAttribute("SupportManualMode", settings.SupportManualMode.ToString());
            root.SetAttribute("SupportFanCurve", settings.SupportFanCurve.ToString());
            root.SetAttribute("SupportSLI", settings.SupportSLI.ToString());
            root.SetAttribute("ForSLI", settings.ForSLI.ToString());

            // The manual-limit lists are not written, because Deserialize rebuilds them from the
            // overclock items.
            foreach (var set in settings.Sets())
            {
                var oElem = doc.CreateElement(set.Item1);
                foreach (var item in set.Item2)
                    oElem.AppendChild(OverclockItem.Serialize(doc, item));
                root.AppendChild(oElem);

                var fElem = doc.CreateElement(set.Item4);
                foreach (var item in set.Item5)
                    fElem.AppendChild(FanCurveItem.Serialize(doc, item));
                root.AppendChild(fElem);
            }
            return root;
        }
    }
}

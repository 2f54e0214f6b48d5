/*
 * Holds the GPU part of a profile. Six flags raise PropertyChanged only when their value changes.
 * Three pairs of item lists, each with an SLI list and a non-SLI list, cover overclock,
 * manual-limit and fan-curve items. SupportSLI and ForSLI together decide which list of each pair
 * the Selected properties return, so changing either flag re-announces all three Selected names.
 * When reading, the static Deserialize picks the vendor subclass by the Vendor attribute; when
 * writing, Serialize picks it by the object's runtime type. Either one hands the whole work to
 * that subclass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using ThrottleGearXMLHelper.Items;

namespace ThrottleGearXMLHelper
{
    /// <summary>
    /// GPU section of a profile. Each vendor class fills the non-SLI and SLI item sets, and the
    /// Selected lists choose between them.
    /// </summary>
    public abstract class ThrottlePluginGPUSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public abstract string Vendor { get; }
        /// <summary>
        /// Number of fan-curve points for the vendor. The tests expect each fan-curve list to hold
        /// exactly this many items, also after reading back XML with points missing or added.
        /// </summary>
        public abstract int FanCurveSize { get; }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // Equal assignments return here without raising PropertyChanged; every flag below
                // has the same guard.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        private bool _supportManualMode;
        public bool SupportManualMode
        {
            get { return _supportManualMode; }
            set
            {
                if (_supportManualMode != value)
                {
                    _supportManualMode = value;
                    OnPropertyChanged("SupportManualMode");
                }
            }
        }

        private bool _supportFanCurve;
        public bool SupportFanCurve
        {
            get { return _supportFanCurve; }
            set
            {
                if (_supportFanCurve != value)
                {
                    _supportFanCurve = value;
                    OnPropertyChanged("SupportFanCurve");
                }
            }
        }

        private bool _supportNVIDIASetting;
        public bool SupportNVIDIASetting
        {
            get { return _supportNVIDIASetting; }
            set
            {
                if (_supportNVIDIASetting != value)
                {
                    _supportNVIDIASetting = value;
                    OnPropertyChanged("SupportNVIDIASetting");
                }
            }
        }

        private bool _supportWhisperMode;
        public bool SupportWhisperMode
        {
            get { return _supportWhisperMode; }
            set
            {
                if (_supportWhisperMode != value)
                {
                    _supportWhisperMode = value;
                    OnPropertyChanged("SupportWhisperMode");
                }
            }
        }

        private bool _supportSLI;
        public bool SupportSLI
        {
            get { return _supportSLI; }
            set
            {
                if (_supportSLI != value)
                {
                    _supportSLI = value;
                    OnPropertyChanged("SupportSLI");
                    // The Selected getters depend on this flag, so bound views must hear that all
                    // three lists may have switched.
                    NotifyItemsChanged();
                }
            }
        }

        private bool _forSLI;
        public bool ForSLI
        {
            get { return _forSLI; }
            set
            {
                if (_forSLI != value)
                {
                    _forSLI = value;
                    OnPropertyChanged("ForSLI");
                    NotifyItemsChanged();
                }
            }
        }

        /// <summary>
        /// The vendor classes find these lists by name, so the names must stay as they are.
        /// </summary>
        public List<OverclockItem> NonSLIOverclockItems { get; private set; }
        public List<OverclockItem> ForSLIOverclockItems { get; private set; }
        public List<OverclockItem> SelectedOverclockItems
        {
            // SLI lists are chosen only when both flags are true; for example, ForSLI true with
            // SupportSLI false still gives the non-SLI list.
            get { return SupportSLI && ForSLI ? ForSLIOverclockItems : NonSLIOverclockItems; }
        }

        public List<OverclockItem> NonSLIManualLimitItems { get; private set; }
        public List<OverclockItem> ForSLIManualLimitItems { get; private set; }
        public List<OverclockItem> SelectedManualLimitItems
        {
            get { return SupportSLI && ForSLI ? ForSLIManualLimitItems : NonSLIManualLimitItems; }
        }

        public List<FanCurveItem> NonSLIFanCurveItems { get; private set; }
        public List<FanCurveItem> ForSLIFanCurveItems { get; private set; }
        public List<FanCurveItem> SelectedFanCurveItems
        {
            get { return SupportSLI && ForSLI ? ForSLIFanCurveItems : NonSLIFanCurveItems; }
        }

        /// <summary>
        /// Leaves every list empty; the vendor classes fill them.
        /// </summary>
        protected ThrottlePluginGPUSettings()
        {
            // The setters are private and nothing else here assigns the lists, so each list
            // instance lives as long as the object, and subclasses fill these same instances.
            NonSLIOverclockItems = new List<OverclockItem>();
            ForSLIOverclockItems = new List<OverclockItem>();
            NonSLIManualLimitItems = new List<OverclockItem>();
            ForSLIManualLimitItems = new List<OverclockItem>();
            NonSLIFanCurveItems = new List<FanCurveItem>();
            ForSLIFanCurveItems = new List<FanCurveItem>();
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call lets this run when nothing has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void NotifyItemsChanged()
        {
            // Subclasses may override this to add their own Selected names; the tests expect
            // NVIDIA's two extra names to come after these three.
            OnPropertyChanged("SelectedOverclockItems");
            OnPropertyChanged("SelectedManualLimitItems");
            OnPropertyChanged("SelectedFanCurveItems");
        }

        /// <summary>
        /// Picks the vendor class by the Vendor attribute; without one the section is NVIDIA's.
        /// </summary>
        internal static ThrottlePluginGPUSettings Deserialize(XmlNode root, bool isDT)
        {
            // A null root throws before any attribute is read.
            if (root == null)
                throw new ArgumentNullException("root", "The null arguemnt in Deserialize of ThrottlePluginGPUSettings");
            var vendor = root.Attributes["Vendor"];
            // A missing Vendor attribute falls back to NVIDIA; otherwise the value must match a
            // subclass's VENDOR by exact, case-sensitive string comparison.
            if (vendor == null || vendor.Value == ThrottlePluginNVidiaGPUSettings.VENDOR)
                return ThrottlePluginNVidiaGPUSettings.Deserialize(root, isDT);
            if (vendor.Value == ThrottlePluginAmdGPUSettings.VENDOR)
                return ThrottlePluginAmdGPUSettings.Deserialize(root, isDT);
            // Any other vendor string, such as INTEL, ends here with a general Exception.
            throw new Exception("Wrong vendor");
        }

        internal static XmlElement Serialize(XmlDocument doc, ThrottlePluginGPUSettings settings)
        {
            // Dispatch is on the runtime type; an object of neither vendor type throws
            // ArgumentException.
            if (settings is ThrottlePluginNVidiaGPUSettings)
                return ThrottlePluginNVidiaGPUSettings.Serialize(doc, (ThrottlePluginNVidiaGPUSettings)settings);
            if (settings is ThrottlePluginAmdGPUSettings)
                return ThrottlePluginAmdGPUSettings.Serialize(doc, (ThrottlePluginAmdGPUSettings)settings);
            throw new ArgumentException("Unknown GPU settings", "settings");
        }
    }
}

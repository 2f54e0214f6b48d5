using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using ThrottleGearXMLHelper.Items;

namespace ThrottleGearXMLHelper
{
    /// <summary>
    /// CPU section of a profile. Each vendor class gives only its item table; the reader and the
    /// writer here serve both vendors.
    /// </summary>
    public abstract class ThrottlePluginCPUSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public abstract string Vendor { get; }

        /// <summary>
        /// The key is the display name, written without spaces as the element name. Item2 is a
        /// ManualLimit for Number items and a List&lt;string&gt; for Option items.
        /// </summary>
        protected abstract Dictionary<string, Tuple<OverclockItemType, object>> ItemInfo { get; }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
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

        public List<OverclockItem> OverclockItems { get; private set; }

        protected ThrottlePluginCPUSettings()
        {
            OverclockItems = new List<OverclockItem>();
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static OverclockItem CreateOverclockItem(string name, Tuple<OverclockItemType, object> info)
        {
            if (info.Item1 == OverclockItemType.Number)
                return OverclockItem.Create(name, (ManualLimit)info.Item2);
            return OverclockItem.Create(name, info.Item2 as List<string>);
        }

        /// <summary>
        /// Fills the items from the vendor's table, in table order.
        /// </summary>
        protected void Initialize()
        {
            foreach (var info in ItemInfo)
                OverclockItems.Add(CreateOverclockItem(info.Key, info.Value));
        }

        /// <summary>
        /// The root must be named ThrottlePluginCPUSettings and carry the Vendor attribute of a
        /// known vendor. Items are rebuilt in table order; a missing element gets a default item.
        /// </summary>
        internal static ThrottlePluginCPUSettings Deserialize(XmlNode root, bool isDT)
        {
            if (root == null)
                throw new ArgumentNullException("root", "The null arguemnt in Deserialize of ThrottlePluginCPUSettings");
            if (root.Name != "ThrottlePluginCPUSettings")
                throw new Exception("The name of ThrottlePluginCPUSettings element is not correct");

            ThrottlePluginCPUSettings settings;
            var vendor = root.Attributes["Vendor"];
            if (vendor != null && vendor.Value == ThrottlePluginIntelCPUSettings.VENDOR)
                settings = new ThrottlePluginIntelCPUSettings();
            else if (vendor != null && vendor.Value == ThrottlePluginAmdCPUSettings.VENDOR)
                settings = new ThrottlePluginAmdCPUSettings();
            else
                throw new Exception("Wrong vendor");

            settings.IsEnabled = bool.Parse(root.Attributes["IsEnabled"].Value);
            settings.SupportManualMode = bool.Parse(root.Attributes["SupportManualMode"].Value);
            foreach (var info in settings.ItemInfo)
            {
                var itemElem = root[info.Key.Replace(" ", "")];
                settings.OverclockItems.Add(itemElem == null ? CreateOverclockItem(info.Key, info.Value) :
                    OverclockItem.Deserialize(itemElem, () => { return CreateOverclockItem(info.Key, info.Value); }));
            }
            return settings;
        }

        internal static XmlElement Serialize(XmlDocument doc, ThrottlePluginCPUSettings settings)
        {
            if (doc == null)
                throw new ArgumentNullException("doc", "The null arguemnt in Serialize of ThrottlePluginCPUSettings");
            if (settings == null)
                throw new ArgumentNullException("settings", "The null arguemnt in Serialize of ThrottlePluginCPUSettings");

            XmlElement root = doc.CreateElement("ThrottlePluginCPUSettings");
            root.SetAttribute("Vendor", settings.Vendor);
            root.SetAttribute("IsEnabled", settings.IsEnabled.ToString());
            root.SetAttribute("SupportManualMode", settings.SupportManualMode.ToString());
            foreach (var item in settings.OverclockItems)
                root.AppendChild(OverclockItem.Serialize(doc, item));
            return root;
        }
    }
}

/*
 * Bindable setting items that a profile edits per overclock mode and stores as XML elements. Each
 * class hides its constructor behind a static Create that fixes the item's identity (name, index,
 * setting ID or value kind). Deserialize never builds that identity from XML: a callback hands
 * back an item that was already created, and only the per-mode values are parsed from attributes
 * onto it. Serialize is the inverse and writes those values as attributes of a new element made
 * from the given document. Every property setter raises PropertyChanged only when the value
 * actually changes, so loading values into a bound item notifies its subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace ThrottleGearXMLHelper.Items
{
    /// <summary>
    /// One whisper-mode entry: an on/off flag plus two integer limits, saved as attributes of a
    /// WhisperModeItem element.
    /// </summary>
    public class WhisperModeItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the item that Deserialize fills; if it returns null, Deserialize throws.
        /// </summary>
        public delegate WhisperModeItem WhisperModeItemCreateCallback();
        #region Properties
        public uint SettingID { get; private set; }
        public string Name { get; private set; }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get
            {
                return this._isEnabled;
            }
            set
            {
                // Skipping equal values stops PropertyChanged from firing when nothing changed,
                // for example when Deserialize writes back the value the item already holds.
                if (this._isEnabled != value)
                {
                    this._isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }
        private int _splLimit; 
        public int SplLimit
        {
            get
            {
                return this._splLimit;
            }
            set
            {
                if (this._splLimit != value)
                {
                    this._splLimit = value;
                    OnPropertyChanged("SplLimit");
                }
            }
        }
        private int _minFps; 
        public int MinFps
        {
            get
            {
                return this._minFps;
            }
            set
            {
                if (this._minFps != value)
                {
                    this._minFps = value;
                    OnPropertyChanged("MinFps");
                }
            }
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
        #region Contructors
        /// <summary>
        /// Private, so instances come only from Create, which sets Name through Initialize.
        /// </summary>
        private WhisperModeItem() { }
        private void Initialize(string name)
        {
            Name = name;
        }
        #endregion
        #region InotifyPropertyChanged
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The ?. makes raising the event a no-op while no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Creators
        internal static WhisperModeItem Create(string name)
        {
            WhisperModeItem newItem = new WhisperModeItem();
            newItem.Initialize(name);
            return newItem;
        }
        /// <summary>
        /// Fills the item returned by callback from the attributes of root; neither the element's
        /// name nor its Name attribute is read, so Name is whatever the callback's item already
        /// has. A missing attribute makes the indexer return null and the .Value access throw
        /// NullReferenceException. bool.Parse accepts only True or False in any letter case, and
        /// int.Parse uses the current culture.
        /// </summary>
        internal static WhisperModeItem Deserialize(XmlNode root, WhisperModeItemCreateCallback callback)
        {
            if (root == null) throw new ArgumentNullException(nameof(root),"The null arguemnt in Deserialize of WhisperModeItem");
            if (callback == null) throw new ArgumentNullException(nameof(callback),"The null arguemnt in Deserialize of WhisperModeItem");

            WhisperModeItem item = callback();
            if (item == null) throw new Exception("Can't handle unknown WhisperModeItem");

            item.IsEnabled = bool.Parse(root.Attributes["IsEnabled"].Value);
            item.SplLimit = int.Parse(root.Attributes["SplLimit"].Value);
            item.MinFps = int.Parse(root.Attributes["MinFps"].Value);

            return item;
        }
        #endregion
        #region Exporters
        /// <summary>
        /// Builds a WhisperModeItem element in doc but does not append it; the caller must insert
        /// it. bool.ToString writes True or False, which bool.Parse in Deserialize reads back.
        /// </summary>
        internal static XmlElement Serialize(XmlDocument doc, WhisperModeItem item)
        {
            if (doc == null) throw new ArgumentNullException(nameof(doc), "The null arguemnt in Serialize of WhisperModeItem");
            if (item == null) throw new ArgumentNullException(nameof(item),"The null arguemnt in Serialize of WhisperModeItem");

            XmlElement itemRoot = doc.CreateElement("WhisperModeItem");
            itemRoot.SetAttribute("Name", item.Name);
            itemRoot.SetAttribute("IsEnabled", item.IsEnabled.ToString());
            itemRoot.SetAttribute("SplLimit", item.SplLimit.ToString());
            itemRoot.SetAttribute("MinFps", item.MinFps.ToString());

            return itemRoot;

        }
        #endregion
    }



    /// <summary>
    /// One point of a fan curve, identified by Index, holding a degree point and fan ratio pair for
    /// each of the silent, default and turbo profiles.
    /// </summary>
    public class FanCurveItem : INotifyPropertyChanged
    {
        public delegate FanCurveItem FanCurveItemCreateCallback();
        #region Properties
        /// <summary>
        /// Element names are this prefix followed by Index, so Index 2 gives FanCurveItem2;
        /// Deserialize checks only the prefix.
        /// </summary>
        public const string XML_ITEM_PREFIX = "FanCurveItem";

        public int Index { get; private set; }

        private int _silentDegreePoint;
        public int SilentDegreePoint
        {
            get { return _silentDegreePoint; }
            set
            {
                if (_silentDegreePoint != value)
                {
                    _silentDegreePoint = value;
                    OnPropertyChanged("SilentDegreePoint");
                }
            }
        }

        private int _silentFanRatio;
        public int SilentFanRatio
        {
            get { return _silentFanRatio; }
            set
            {
                if (_silentFanRatio != value)
                {
                    _silentFanRatio = value;
                    OnPropertyChanged("SilentFanRatio");
                }
            }
        }

        private int _defaultDegreePoint;
        public int DefaultDegreePoint
        {
            get { return _defaultDegreePoint; }
            set
            {
                if (_defaultDegreePoint != value)
                {
                    _defaultDegreePoint = value;
                    OnPropertyChanged("DefaultDegreePoint");
                }
            }
        }

        private int _defaultFanRatio;
        public int DefaultFanRatio
        {
            get { return _defaultFanRatio; }
            set
            {
                if (_defaultFanRatio != value)
                {
                    _defaultFanRatio = value;
                    OnPropertyChanged("DefaultFanRatio");
                }
            }
        }

        private int _turboDegreePoint;
        public int TurboDegreePoint
        {
            get { return _turboDegreePoint; }
            set
            {
                if (_turboDegreePoint != value)
                {
                    _turboDegreePoint = value;
                    OnPropertyChanged("TurboDegreePoint");
                }
            }
        }

        private int _turboFanRatio;
        public int TurboFanRatio
        {
            get { return _turboFanRatio; }
            set
            {
                if (_turboFanRatio != value)
                {
                    _turboFanRatio = value;
                    OnPropertyChanged("TurboFanRatio");
                }
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        #region Contructors
        private FanCurveItem() { }
        private void Initialize(int index)
        {
            Index = index;
        }
        #endregion

        #region InotifyPropertyChanged
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Creators
        /// <summary>
        /// Index is fixed here and never read from XML.
        /// </summary>
        internal static FanCurveItem Create(int index)
        {
            FanCurveItem newItem = new FanCurveItem();
            newItem.Initialize(index);
            return newItem;
        }
        /// <summary>
        /// Accepts any element whose name starts with the prefix, so FanCurveItem7 is accepted even
        /// if the callback returns the item with Index 2; matching the element to the right index
        /// is up to the callback. Any other name throws before the callback runs.
        /// </summary>
        internal static FanCurveItem Deserialize(XmlNode root, FanCurveItemCreateCallback callback)
        {
            if (root == null) throw new ArgumentNullException(nameof(root),"The null arguemnt in Deserialize of OverclockItem");
            if (callback == null) throw new ArgumentNullException(nameof(callback),"The null arguemnt in Deserialize of OverclockItem");
            if (root.Name.StartsWith(XML_ITEM_PREFIX))
            {
                FanCurveItem item = callback();
                if (item == null) throw new Exception("Can't handle unknown FanCurveItem");

                // Each of the six attributes must be present and a valid integer. A failure
                // partway leaves the earlier properties already set on the callback's item.
                item.SilentDegreePoint = int.Parse(root.Attributes["SilentDegreePoint"].Value);
                item.SilentFanRatio = int.Parse(root.Attributes["SilentFanRatio"].Value);

                item.DefaultDegreePoint = int.Parse(root.Attributes["DefaultDegreePoint"].Value);
                item.DefaultFanRatio = int.Parse(root.Attributes["DefaultFanRatio"].Value);

                item.TurboDegreePoint = int.Parse(root.Attributes["TurboDegreePoint"].Value);
                item.TurboFanRatio = int.Parse(root.Attributes["TurboFanRatio"].Value);

                return item;
            }
            else
            {
                throw new Exception("The name of FanCurveItem is invalid");
            }
        }
        #endregion

        #region Exporters
        /// <summary>
        /// Index 0 produces an element named FanCurveItem0, returned without being attached to doc.
        /// </summary>
        internal static XmlElement Serialize(XmlDocument doc, FanCurveItem item)
        {
            if (doc == null) throw new ArgumentNullException(nameof(doc), "The null arguemnt in Serialize of FanCurveItem");
            if (item == null) throw new ArgumentNullException(nameof(item),"The null arguemnt in Serialize of FanCurveItem");

            XmlElement itemRoot = doc.CreateElement(XML_ITEM_PREFIX + item.Index.ToString());
            itemRoot.SetAttribute("SilentDegreePoint", item.SilentDegreePoint.ToString());
            itemRoot.SetAttribute("SilentFanRatio", item.SilentFanRatio.ToString());
            itemRoot.SetAttribute("DefaultDegreePoint", item.DefaultDegreePoint.ToString());
            itemRoot.SetAttribute("DefaultFanRatio", item.DefaultFanRatio.ToString());
            itemRoot.SetAttribute("TurboDegreePoint", item.TurboDegreePoint.ToString());
            itemRoot.SetAttribute("TurboFanRatio", item.TurboFanRatio.ToString());

            return itemRoot;

        }
        #endregion
    }

    /// <summary>
    /// One NVIDIA driver setting chosen separately for each overclock mode, including Windows.
    /// Per-mode choices are held as positions in FeatureSettings, while the XML stores the driver
    /// value itself.
    /// </summary>
    public class NVIDIASettingItem : INotifyPropertyChanged
    {
        public delegate NVIDIASettingItem NVIDIASettingItemCreateCallback();
        #region Properties
        public uint SettingID { get; private set; }
        public string Name { get; private set; }

        private int _windowsIndex; 
        public int WindowsIndex
        {
            get
            {
                return this._windowsIndex;
            }
            set
            {
                if (this._windowsIndex != value)
                {
                    this._windowsIndex = value;
                    OnPropertyChanged("WindowsIndex");
                }
            }
        }

        private int _savesIndex; 
        public int SavesIndex
        {
            get
            {
                return _savesIndex;
            }
            set
            {
                if (_savesIndex != value)
                {
                    _savesIndex = value;
                    OnPropertyChanged("SavesIndex");
                }
            }
        }
        private int _balanceIndex; 
        public int BalanceIndex
        {
            get
            {
                return _balanceIndex;
            }
            set
            {
                if (_balanceIndex != value)
                {
                    _balanceIndex = value;
                    OnPropertyChanged("BalanceIndex");
                }
            }
        }
        private int _turboIndex; 
        public int TurboIndex
        {
            get
            {
                return _turboIndex;
            }
            set
            {
                if (_turboIndex != value)
                {
                    _turboIndex = value;
                    OnPropertyChanged("TurboIndex");
                }
            }
        }
        private int _manualIndex; 
        public int ManualIndex
        {
            get
            {
                return _manualIndex;
            }
            set
            {
                if (_manualIndex != value)
                {
                    _manualIndex = value;
                    OnPropertyChanged("ManualIndex");
                }
            }
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get
            {
                return this._isEnabled;
            }
            set
            {
                if (this._isEnabled != value)
                {
                    this._isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }
        /// <summary>
        /// Built anew on each access from the dictionary's values, so position i holds the label of
        /// the i-th key used by SettingValueToOptionIndex and OptionIndexToSettingValue.
        /// </summary>
        public List<string> Options => this.FeatureSettings.Values.ToList();

        /// <summary>
        /// Maps a driver setting value to its display label; Initialize stores the dictionary
        /// passed to Create as given rather than a copy.
        /// </summary>
        public Dictionary<uint,string> FeatureSettings { get; private set; }
        #endregion
        #region Methods
        /// <summary>
        /// Finds the position of settingValue in key order, and an unknown value falls back to 0,
        /// the first option. With keys {0x00, 0x0A, 0x14}, 0x0A gives 1 and 0x05 gives 0.
        /// </summary>
        public int SettingValueToOptionIndex(uint settingValue)
        {
            int index = this.FeatureSettings.Keys.ToList().IndexOf(settingValue);
            return index < 0 ? 0 : index;
        }

        /// <summary>
        /// Inverse of SettingValueToOptionIndex: an index at or past Count is reset to 0, so with
        /// three keys index 5 returns the first key. A negative index, or any index on an empty
        /// dictionary, makes ElementAt throw ArgumentOutOfRangeException.
        /// </summary>
        public uint OptionIndexToSettingValue(int optionIndex)
        {
            if (optionIndex >= this.FeatureSettings.Count)
                optionIndex = 0;

            return this.FeatureSettings.ElementAt(optionIndex).Key;
        }
        #endregion
        

        public event PropertyChangedEventHandler PropertyChanged;
        #region Contructors
        private NVIDIASettingItem() { }
        private void Initialize(uint settingID, string name, Dictionary<uint,string> featureSettings)
        {
            SettingID = settingID;
            Name = name;
            FeatureSettings = featureSettings;
        }
        #endregion
        #region InotifyPropertyChanged
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Creators
        /// <summary>
        /// SettingID, Name and the value-to-label map are fixed here; Deserialize relies on them
        /// being set before it maps values to indices.
        /// </summary>
        internal static NVIDIASettingItem Create(uint settingID, string name, Dictionary<uint,string> featureSettings)
        {
            NVIDIASettingItem newItem = new NVIDIASettingItem();
            newItem.Initialize(settingID, name, featureSettings);
            return newItem;
        }
        /// <summary>
        /// SettingID, Name and FeatureSettings all come from the callback's item, and the SettingID
        /// attribute is not compared. Each per-mode attribute is parsed as hexadecimal and mapped
        /// to an option index, so "0000000A" becomes 10 and then the position of key 10, or 0 if
        /// the map lacks it.
        /// </summary>
        internal static NVIDIASettingItem Deserialize(XmlNode root, NVIDIASettingItemCreateCallback callback)
        {
            if (root == null) throw new ArgumentNullException(nameof(root),"The null arguemnt in Deserialize of NVIDIASettingItem");
            if (callback == null) throw new ArgumentNullException(nameof(callback),"The null arguemnt in Deserialize of NVIDIASettingItem");



            NVIDIASettingItem item = callback();
            if (item == null) throw new Exception("Can't handle unknown NVIDIASettingItem");

            item.IsEnabled = bool.Parse(root.Attributes["IsEnabled"].Value);
            // Convert.ToUInt32 with base 16 throws FormatException on non-hex text and
            // OverflowException above FFFFFFFF.
            item.WindowsIndex = item.SettingValueToOptionIndex(Convert.ToUInt32(root.Attributes["WindowsSettingValue"].Value, 16));
            item.SavesIndex = item.SettingValueToOptionIndex(Convert.ToUInt32(root.Attributes["SavesSettingValue"].Value, 16));
            item.BalanceIndex = item.SettingValueToOptionIndex(Convert.ToUInt32(root.Attributes["BalanceSettingValue"].Value, 16));
            item.TurboIndex = item.SettingValueToOptionIndex(Convert.ToUInt32(root.Attributes["TurboSettingValue"].Value, 16));
            item.ManualIndex = item.SettingValueToOptionIndex(Convert.ToUInt32(root.Attributes["ManualSettingValue"].Value, 16));

            return item;
        }
        #endregion

        #region Exporters
        /// <summary>
        /// Each stored index is turned back into its driver value and written as eight uppercase
        /// hex digits; for example 0x14 becomes 00000014, which Deserialize reads with base 16.
        /// </summary>
        internal static XmlElement Serialize(XmlDocument doc, NVIDIASettingItem item)
        {
            if (doc == null) throw new ArgumentNullException(nameof(doc), "The null arguemnt in Serialize of NVIDIASettingItem");
            if (item == null) throw new ArgumentNullException(nameof(item),"The null arguemnt in Serialize of NVIDIASettingItem");

            XmlElement itemRoot = doc.CreateElement("NVIDIASettingItem");
            // SettingID is written in the same format, so 0x1057EB71 becomes 1057EB71.
            itemRoot.SetAttribute("SettingID", String.Format("{0:X8}", item.SettingID));
            itemRoot.SetAttribute("IsEnabled", item.IsEnabled.ToString());

            itemRoot.SetAttribute("WindowsSettingValue", string.Format("{0:X8}", item.OptionIndexToSettingValue(item.WindowsIndex)));
            itemRoot.SetAttribute("SavesSettingValue", string.Format("{0:X8}", item.OptionIndexToSettingValue(item.SavesIndex)));
            itemRoot.SetAttribute("BalanceSettingValue", string.Format("{0:X8}", item.OptionIndexToSettingValue(item.BalanceIndex)));
            itemRoot.SetAttribute("TurboSettingValue", string.Format("{0:X8}", item.OptionIndexToSettingValue(item.TurboIndex)));
            itemRoot.SetAttribute("ManualSettingValue", string.Format("{0:X8}", item.OptionIndexToSettingValue(item.ManualIndex)));


            return itemRoot;

        }
        #endregion
    }

    /// <summary>
    /// An index and display name pair set once in the constructor; PowerManagementMode,
    /// RefreshRateMode and VoltageMode derive from it to declare fixed instances.
    /// </summary>
    public class Mode
    {
        public int Index { get; private set; }
        public string Name { get; private set; }
        public Mode(int index, string name)
        {
            Index = index;
            Name = name;
        }
    }

    /// <summary>
    /// One tunable value with a setting for each of the Saves, Balance, Turbo and Manual modes.
    /// Type decides which members are used: Number items use the decimal properties and optional
    /// limits, while Option items use the index properties, which point into Options.
    /// </summary>
    public class OverclockItem : INotifyPropertyChanged
    {
        public delegate OverclockItem OverclockItemCreateCallback();
        #region Properties
        public OverclockItemType Type { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Decides which of LowerLimit and UpperLimit a Number item saves and loads; it stays None
        /// for Option items.
        /// </summary>
        public ManualLimit LimitSetting { get; private set; }
        /// <summary>
        /// Null for Number items; Option items hold their own copy of the list passed to Create.
        /// </summary>
        public List<string> Options { get; private set; }

        private decimal _saves;
        public decimal Saves
        {
            get
            {
                return _saves;
            }
            set
            {
                if (_saves != value)
                {
                    _saves = value;
                    OnPropertyChanged("Saves");
                }
            }
        }
        private decimal _balance;
        public decimal Balance
        {
            get
            {
                return _balance;
            }
            set
            {
                if (_balance != value)
                {
                    _balance = value;
                    OnPropertyChanged("Balance");
                }
            }
        }
        private decimal _turbo;
        public decimal Turbo
        {
            get
            {
                return _turbo;
            }
            set
            {
                if (_turbo != value)
                {
                    _turbo = value;
                    OnPropertyChanged("Turbo");
                }
            }
        }
        private decimal _manual;
        public decimal Manual
        {
            get
            {
                return _manual;
            }
            set
            {
                if (_manual != value)
                {
                    _manual = value;
                    OnPropertyChanged("Manual");
                }
            }
        }
        private decimal _upperlimit;
        public decimal UpperLimit
        {
            get
            {
                return _upperlimit;
            }
            set
            {
                if (_upperlimit != value)
                {
                    _upperlimit = value;
                    OnPropertyChanged("UpperLimit");
                }
            }
        }
        /// <summary>
        /// Initialize sets this to true when LimitSetting includes Lower (Lower or Both);
        /// Initialize never sets it back to false.
        /// </summary>
        private bool _isLowerLimitSupported = false;
        public bool IsLowerLimitSupported
        {
            get
            {
                return _isLowerLimitSupported;
            }
            set
            {
                if (this._isLowerLimitSupported != value)
                {
                    this._isLowerLimitSupported = value;
                    OnPropertyChanged("IsLowerLimitSupported");
                }
            }
        }
        private decimal _lowerlimit;
        public decimal LowerLimit
        {
            get
            {
                return _lowerlimit;
            }
            set
            {
                if (_lowerlimit != value)
                {
                    _lowerlimit = value;
                    OnPropertyChanged("LowerLimit");
                }
            }
        }

        private int _savesIndex;
        public int SavesIndex
        {
            get
            {
                return _savesIndex;
            }
            set
            {
                if (_savesIndex != value)
                {
                    _savesIndex = value;
                    OnPropertyChanged("SavesIndex");
                }
            }
        }
        private int _balanceIndex;
        public int BalanceIndex
        {
            get
            {
                return _balanceIndex;
            }
            set
            {
                if (_balanceIndex != value)
                {
                    _balanceIndex = value;
                    OnPropertyChanged("BalanceIndex");
                }
            }
        }
        private int _turboIndex;
        public int TurboIndex
        {
            get
            {
                return _turboIndex;
            }
            set
            {
                if (_turboIndex != value)
                {
                    _turboIndex = value;
                    OnPropertyChanged("TurboIndex");
                }
            }
        }
        private int _manualIndex;
        public int ManualIndex
        {
            get
            {
                return _manualIndex;
            }
            set
            {
                if (_manualIndex != value)
                {
                    _manualIndex = value;
                    OnPropertyChanged("ManualIndex");
                }
            }
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get
            {
                return this._isEnabled;
            }
            set
            {
                if (this._isEnabled != value)
                {
                    this._isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }
        /// <summary>
        /// Starts true; Serialize and Deserialize neither read nor write it.
        /// </summary>
        private bool _isSupported = true;
        public bool IsSupported
        {
            get
            {
                return _isSupported;
            }
            set
            {
                if (_isSupported != value)
                {
                    _isSupported = value;
                    OnPropertyChanged("IsSupported");
                }
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        #region Contructors
        private OverclockItem() { }
        /// <summary>
        /// HasFlag(Lower) is true for Lower and for Both, since Both (3) contains the Lower bit
        /// (2).
        /// </summary>
        private void Initialize(string name, ManualLimit limitSetting)
        {
            Type = OverclockItemType.Number;
            Name = name;
            LimitSetting = limitSetting;
            if (LimitSetting.HasFlag(ManualLimit.Lower))
                IsLowerLimitSupported = true;
        }
        /// <summary>
        /// Copying the options means later changes to the caller's list do not alter this item's
        /// choices.
        /// </summary>
        private void Initialize(string name, List<string> options)
        {
            Type = OverclockItemType.Option;
            Name = name;
            this.Options = new List<string>(options);
        }
        #endregion
        #region InotifyPropertyChanged
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Creators
        /// <summary>
        /// The overload chosen sets Type: a ManualLimit makes a Number item, and a list of option
        /// labels makes an Option item.
        /// </summary>
        internal static OverclockItem Create(string name, ManualLimit limitSetting)
        {
            OverclockItem newItem = new OverclockItem();
            newItem.Initialize(name, limitSetting);
            return newItem;
        }

        internal static OverclockItem Create(string name, List<string> options)
        {
            OverclockItem newItem = new OverclockItem();
            newItem.Initialize(name, options);
            return newItem;
        }
        /// <summary>
        /// Which attributes are parsed depends on the Type of the callback's item, not on anything
        /// in the element, and the element's name is not checked. Limits are read only when
        /// LimitSetting has the matching flag, so an item with only Upper keeps LowerLimit at 0 and
        /// its XML needs no LowerLimit attribute.
        /// </summary>
        internal static OverclockItem Deserialize(XmlNode root, OverclockItemCreateCallback callback)
        {
            if (root == null) throw new ArgumentNullException(nameof(root),"The null arguemnt in Deserialize of OverclockItem");
            if (callback == null) throw new ArgumentNullException(nameof(callback),"The null arguemnt in Deserialize of OverclockItem");

            OverclockItem item = callback();
            // A null from the callback throws before any attribute is read.
            if (item == null) throw new Exception("Can't handle unknown OverclockItem");

            item.IsEnabled = bool.Parse(root.Attributes["IsEnabled"].Value);
            
            if(item.Type == OverclockItemType.Number)
            {
                // A fixed en-US culture makes '.' the decimal separator whatever the machine's
                // culture, matching Serialize. "1.25" always parses as 1.25, whereas a culture
                // that uses ',' for decimals would not read it that way.
                CultureInfo enUSCulture = new CultureInfo("en-US");
                item.Saves = decimal.Parse(root.Attributes["Saves"].Value, provider: enUSCulture);
                item.Balance = decimal.Parse(root.Attributes["Balance"].Value, provider: enUSCulture);
                item.Turbo = decimal.Parse(root.Attributes["Turbo"].Value, provider: enUSCulture);
                item.Manual = decimal.Parse(root.Attributes["Manual"].Value, provider: enUSCulture);
                if (item.LimitSetting.HasFlag(ManualLimit.Lower))
                    item.LowerLimit = decimal.Parse(root.Attributes["LowerLimit"].Value, provider: enUSCulture);
                if (item.LimitSetting.HasFlag(ManualLimit.Upper))
                    item.UpperLimit = decimal.Parse(root.Attributes["UpperLimit"].Value, provider: enUSCulture);
            }
            else if(item.Type == OverclockItemType.Option)
            {
                // Indices are stored as parsed, without being checked against Options.Count.
                item.SavesIndex = int.Parse(root.Attributes["SavesIndex"].Value);
                item.BalanceIndex = int.Parse(root.Attributes["BalanceIndex"].Value);
                item.TurboIndex = int.Parse(root.Attributes["TurboIndex"].Value);
                item.ManualIndex = int.Parse(root.Attributes["ManualIndex"].Value);
            }

            return item;

        }

        #endregion

        #region Exporters
        /// <summary>
        /// The element name is Name with spaces removed, so "Cache Ratio" becomes CacheRatio;
        /// CreateElement throws XmlException if the result is not a valid XML name. The element is
        /// returned unattached.
        /// </summary>
        internal static XmlElement Serialize(XmlDocument doc, OverclockItem item)
        {
            if (doc == null) throw new ArgumentNullException(nameof(doc), "The null arguemnt in Serialize of OverclockItem");
            if (item == null) throw new ArgumentNullException(nameof(item),"The null arguemnt in Serialize of OverclockItem");

            XmlElement itemRoot = doc.CreateElement(item.Name.Replace(" ", ""));
            itemRoot.SetAttribute("IsEnabled", item.IsEnabled.ToString());


            if (item.Type == OverclockItemType.Number)
            {
                // decimal keeps its scale, so 1.50 is written as 1.50, and because en-US uses '.',
                // Deserialize reads it back exactly.
                CultureInfo enUSCulture = new CultureInfo("en-US");
                itemRoot.SetAttribute("Saves", item.Saves.ToString(provider: enUSCulture));
                itemRoot.SetAttribute("Balance", item.Balance.ToString(provider: enUSCulture));
                itemRoot.SetAttribute("Turbo", item.Turbo.ToString(provider: enUSCulture));
                itemRoot.SetAttribute("Manual", item.Manual.ToString(provider: enUSCulture));
                if (item.LimitSetting.HasFlag(ManualLimit.Lower))
                    itemRoot.SetAttribute("LowerLimit", item.LowerLimit.ToString(provider: enUSCulture));
                if (item.LimitSetting.HasFlag(ManualLimit.Upper))
                    itemRoot.SetAttribute("UpperLimit", item.UpperLimit.ToString(provider: enUSCulture));
            }
            else if (item.Type == OverclockItemType.Option)
            {
                itemRoot.SetAttribute("SavesIndex", item.SavesIndex.ToString());
                itemRoot.SetAttribute("BalanceIndex", item.BalanceIndex.ToString());
                itemRoot.SetAttribute("TurboIndex", item.TurboIndex.ToString());
                itemRoot.SetAttribute("ManualIndex", item.ManualIndex.ToString());
            }

            return itemRoot;

        }
        #endregion
    }

    /// <summary>
    /// Flags naming which limits a Number item stores; Both is Upper | Lower.
    /// </summary>
    [Flags]
    public enum ManualLimit
    {
        None = 0,
        Upper = 1,
        Lower = 2,
        Both = 3
    }
    

    /// <summary>
    /// Fixed when the item is created by the Create overload used; selects the attribute set that
    /// Serialize and Deserialize handle.
    /// </summary>
    public enum OverclockItemType
    {
        Number,
        Option
    }
}

/*
 * Represents one named throttle profile holding CPU settings, GPU settings or both, and raises
 * PropertyChanged when its settings objects or its match flag change. Create either builds fresh
 * vendor-specific settings, choosing which sections exist from the device and the desktop or
 * notebook flag, or copies an existing profile by writing it to XML and reading it back. Serialize
 * and Deserialize map a profile to one XML element, named after the profile when the name is a
 * valid XML name and otherwise a generic element carrying a Name attribute, and Deserialize reads
 * back either form.
 */
using System;
using System.Xml;
using System.ComponentModel;

#pragma warning disable CS0660, CS0661

namespace ThrottleGearXMLHelper
{
    public class ThrottlePluginSettings : INotifyPropertyChanged
    {
        #region SubSettings

        public event PropertyChangedEventHandler PropertyChanged;
        
        private ThrottlePluginCPUSettings _cpuSettings;
        public ThrottlePluginCPUSettings CPUSettings
        {
            get { return _cpuSettings; }
            private set
            {
                // Notifies only when a different object is assigned; changes inside the current
                // settings object raise nothing here.
                if (!ReferenceEquals(_cpuSettings, value))
                {
                    _cpuSettings = value;
                    OnPropertyChanged("CPUSettings");
                }
            }
        }

        private ThrottlePluginGPUSettings _gpuSettings;
        public ThrottlePluginGPUSettings GPUSettings
        {
            get { return _gpuSettings; }
            private set
            {
                if (!ReferenceEquals(_gpuSettings, value))
                {
                    _gpuSettings = value;
                    OnPropertyChanged("GPUSettings");
                }
            }
        }

        private bool _isMatched;
        public bool IsMatched
        {
            get { return _isMatched; }
            set
            {
                if (_isMatched != value)
                {
                    _isMatched = value;
                    OnPropertyChanged("IsMatched");
                }
            }
        }

        /// <summary>
        /// Decides how Serialize names the element: XmlConvert.VerifyName throws for invalid names,
        /// e.g. "Gaming" passes while "2 Fans" fails on the leading digit and the space. Null or
        /// whitespace names are rejected before the call.
        /// </summary>
        public bool IsValidXmlName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Name))
                    return false;
                try
                {
                    XmlConvert.VerifyName(Name);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public string Name { get; private set; }

        public bool IsCPU { get; private set; }

        #endregion

        #region Constructor

        private ThrottlePluginSettings() { }

        /// <summary>
        /// Desktop profiles (isDT true) get only the section for their device, while notebook
        /// profiles get both CPU and GPU sections regardless of isCPU. Any CPU vendor other than
        /// INTEL selects the AMD CPU settings, and any GPU vendor other than NVIDIA selects the AMD
        /// GPU settings.
        /// </summary>
        private void Initialize(string name, bool isCPU, bool isDT,
            CpuVendor cpuVendor = CpuVendor.INTEL, GpuVendor gpuVendor = GpuVendor.NVIDIA)
        {
            Name = name;
            IsCPU = isCPU;
            if (isDT)
            {
                if (isCPU)
                {
                    CPUSettings = (cpuVendor != CpuVendor.INTEL ?
                        ThrottlePluginAmdCPUSettings.Create(isDT) as ThrottlePluginCPUSettings :
                        ThrottlePluginIntelCPUSettings.Create(isDT));
                }
                else
                {
                    GPUSettings = (gpuVendor != GpuVendor.NVIDIA ?
                        ThrottlePluginAmdGPUSettings.Create(isDT) as ThrottlePluginGPUSettings :
                        ThrottlePluginNVidiaGPUSettings.Create(isDT));
                }
            }
            else
            {
                CPUSettings = (cpuVendor != CpuVendor.INTEL ?
                    ThrottlePluginAmdCPUSettings.Create(isDT) as ThrottlePluginCPUSettings :
                    ThrottlePluginIntelCPUSettings.Create(isDT));
                GPUSettings = (gpuVendor != GpuVendor.NVIDIA ?
                    ThrottlePluginAmdGPUSettings.Create(isDT) as ThrottlePluginGPUSettings:
                    ThrottlePluginNVidiaGPUSettings.Create(isDT));
            }
        }
        #endregion

        #region Event Funcitons
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Create Functions

        /// <summary>
        /// Copies source by serializing it into a scratch document and deserializing that element;
        /// isDT is inverted because Deserialize takes a notebook flag. IsMatched is not serialized,
        /// so the copy starts with it false, and the name is replaced afterwards.
        /// </summary>
        internal static ThrottlePluginSettings Create(string name, ThrottlePluginSettings source, bool isDT)
        {
            XmlDocument doc = new XmlDocument();
            var settings = ThrottlePluginSettings.Deserialize(ThrottlePluginSettings.Serialize(doc, source), !isDT);
            settings.Name = name;
            return settings;
        }

        internal static ThrottlePluginSettings Create(string name, bool isCPU, bool isDT,
            CpuVendor cpuVendor = CpuVendor.INTEL, GpuVendor gpuVendor = GpuVendor.NVIDIA)
        {
            ThrottlePluginSettings settings = new ThrottlePluginSettings();
            settings.Initialize(name, isCPU, isDT, cpuVendor, gpuVendor);
            return settings;
        }

        /// <summary>
        /// Inverse of Serialize: the Name attribute wins when present, otherwise the element's own
        /// name becomes the profile name. The Device attribute is required and compared
        /// case-insensitively, so "cpu" and "GPU" both work and any other value throws. The
        /// sub-settings receive !isNB as their desktop flag.
        /// </summary>
        internal static ThrottlePluginSettings Deserialize(XmlNode root, bool isNB)
        {
            if (root == null)
                throw new ArgumentNullException("root", "The null arguemnt in Deserialize of ThrottlePluginSettings");
            ThrottlePluginSettings settings = new ThrottlePluginSettings();

            if (root.Attributes["Name"] == null)
            {
                settings.Name = root.Name;
            }
            else
            {
                settings.Name = root.Attributes["Name"].Value;
            }
            string device = root.Attributes["Device"].Value;
            if (string.Compare(device, "CPU", true) == 0)
                settings.IsCPU = true;
            else if (string.Compare(device, "GPU", true) == 0)
                settings.IsCPU = false;
            else
                throw new Exception("The Device attribute of ThrottlePluginSettings element is invalid");

            // Each section is read for profiles of its device and for every notebook profile,
            // matching what Initialize creates.
            if (isNB || settings.IsCPU)
            {
                var cpuSettingsElem = root["ThrottlePluginCPUSettings"];
                if (cpuSettingsElem == null)
                    throw new Exception("The ThrottlePluginCPUSettings element of ThrottlePluginSettings element is not exist");
                settings.CPUSettings = ThrottlePluginCPUSettings.Deserialize(cpuSettingsElem, !isNB);
            }
            if (isNB || !settings.IsCPU)
            {
                var gpuSettingsElem = root["ThrottlePluginGPUSettings"];
                if (gpuSettingsElem == null)
                    throw new Exception("The ThrottlePluginGPUSettings element of ThrottlePluginSettings element is not exist");
                settings.GPUSettings = ThrottlePluginGPUSettings.Deserialize(gpuSettingsElem, !isNB);
            }

            return settings;
        }

        /// <summary>
        /// Returns an element owned by doc but not attached to it. A section is written only for
        /// non-null settings, so a desktop profile carries one section and a notebook profile both,
        /// matching what Deserialize requires.
        /// </summary>
        internal static XmlElement Serialize(XmlDocument doc, ThrottlePluginSettings settings)
        {
            if (doc == null)
                throw new ArgumentNullException("doc", "The null arguemnt in Serialize of ThrottlePluginSettings");
            if (settings == null)
                throw new ArgumentNullException("settings", "The null arguemnt in Serialize of ThrottlePluginSettings");

            XmlElement root = null;
            // A profile named Gaming becomes an element named Gaming, while My Profile, which
            // contains a space, becomes a ThrottlePluginSettings element whose Name attribute
            // holds My Profile.
            if (settings.IsValidXmlName)
            {
                root = doc.CreateElement(settings.Name);
            }
            else
            {
                root = doc.CreateElement("ThrottlePluginSettings");
                root.SetAttribute("Name", settings.Name);
            }
            root.SetAttribute("Device", settings.IsCPU ? "CPU" : "GPU");

            if (settings.CPUSettings != null)
            {
                root.AppendChild(ThrottlePluginCPUSettings.Serialize(doc, settings.CPUSettings));
            }
            if (settings.GPUSettings != null)
            {
                root.AppendChild(ThrottlePluginGPUSettings.Serialize(doc, settings.GPUSettings));
            }

            return root;
        }

        #endregion
    }
}

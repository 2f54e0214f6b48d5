/*
 * Xunit tests for profile settings. They build profiles through ThrottlePluginSettings.Create,
 * write them with Serialize into a fresh XmlDocument and read them back with Deserialize. They pin
 * down which CPU and GPU sections each device and platform gets, and that a write-read-write cycle
 * gives the same XML. They also cover which broken inputs throw, how NVIDIA option values and fan
 * curves read back, when the SLI lists are selected, and that copies share no items with their
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ThrottleGearXMLHelper.Items;
using Xunit;

namespace ThrottleGearXMLHelper.Tests
{
    public class ThrottlePluginSettingsTests
    {
        /// <summary>
        /// Serializes into a new document and returns its root, so callers can edit attributes
        /// through XPath before reading.
        /// </summary>
        private static XmlElement Write(ThrottlePluginSettings settings)
        {
            var doc = new XmlDocument();
            doc.AppendChild(ThrottlePluginSettings.Serialize(doc, settings));
            return doc.DocumentElement;
        }

        private static ThrottlePluginSettings Read(string xml, bool isNB)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return ThrottlePluginSettings.Deserialize(doc.DocumentElement, isNB);
        }

        /// <summary>
        /// Columns are isCPU, isDT, CPU vendor and GPU vendor, then the expected vendor strings,
        /// with null for an absent section. A CPU profile on desktop has only a CPU section and a
        /// GPU profile on desktop only a GPU one, while a notebook (isDT false) has both. Unknown
        /// vendors come out as AMD.
        /// </summary>
        [Theory]
        [InlineData(true, true, CpuVendor.INTEL, GpuVendor.NVIDIA, "INTEL", null)]
        [InlineData(true, true, CpuVendor.Unknown, GpuVendor.NVIDIA, "AMD", null)]
        [InlineData(false, true, CpuVendor.INTEL, GpuVendor.NVIDIA, null, "NVIDIA")]
        [InlineData(false, true, CpuVendor.INTEL, GpuVendor.Unknown, null, "AMD")]
        [InlineData(false, false, CpuVendor.INTEL, GpuVendor.NVIDIA, "INTEL", "NVIDIA")]
        [InlineData(true, false, CpuVendor.AMD, GpuVendor.AMD, "AMD", "AMD")]
        public void Create_GivesTheSectionsOfDeviceAndPlatform(bool isCPU, bool isDT, CpuVendor cpu, GpuVendor gpu, string cpuVendor, string gpuVendor)
        {
            var settings = ThrottlePluginSettings.Create("Profile", isCPU, isDT, cpu, gpu);

            Assert.Equal(cpuVendor, settings.CPUSettings?.Vendor);
            Assert.Equal(gpuVendor, settings.GPUSettings?.Vendor);
            Assert.Equal(isCPU, settings.IsCPU);
            if (settings.CPUSettings != null)
                Assert.NotEmpty(settings.CPUSettings.OverclockItems);
            if (settings.GPUSettings != null)
            {
                Assert.NotEmpty(settings.GPUSettings.NonSLIOverclockItems);
                Assert.NotEmpty(settings.GPUSettings.ForSLIManualLimitItems);
                // Fan-curve lists are filled to FanCurveSize at creation, the SLI one included.
                Assert.Equal(settings.GPUSettings.FanCurveSize, settings.GPUSettings.ForSLIFanCurveItems.Count);
            }
        }

        [Theory]
        [InlineData("Notebook", CpuVendor.INTEL, GpuVendor.NVIDIA)]
        [InlineData("My 1st profile", CpuVendor.AMD, GpuVendor.AMD)]
        public void WriteThenRead_GivesEqualValues(string name, CpuVendor cpu, GpuVendor gpu)
        {
            // A notebook CPU profile, so both sections exist and the GPU part can be edited too.
            var settings = ThrottlePluginSettings.Create(name, true, false, cpu, gpu);
            settings.CPUSettings.IsEnabled = true;
            foreach (var item in settings.CPUSettings.OverclockItems)
            {
                item.Manual = 1.25m;
                item.TurboIndex = 1;
            }
            var gpuSettings = settings.GPUSettings;
            gpuSettings.SupportFanCurve = true;
            // ForSLI is set while SupportSLI stays false, and the SLI list is edited anyway, so
            // values in the unselected list must survive the cycle too.
            gpuSettings.ForSLI = true;
            foreach (var item in gpuSettings.ForSLIOverclockItems)
            {
                item.Turbo = -50;
                item.UpperLimit = 200;
            }
            gpuSettings.NonSLIFanCurveItems[3].TurboFanRatio = 70;
            string written = Write(settings).OuterXml;

            var read = Read(written, true);

            Assert.Equal(name, read.Name);
            // Writing the read profile again must give the same XML text, so every written
            // attribute is read back unchanged.
            Assert.Equal(written, Write(read).OuterXml);
            // Option items keep an index rather than a number; this takes the last option item in
            // the list and expects its index 1.
            Assert.Equal(1, read.CPUSettings.OverclockItems.Last(i => i.Type == OverclockItemType.Option).TurboIndex);
            Assert.Equal(-50, read.GPUSettings.ForSLIOverclockItems[0].Turbo);
            Assert.Equal(70, read.GPUSettings.NonSLIFanCurveItems[3].TurboFanRatio);
            // After reading, the SLI overclock and manual-limit lists hold the very same first
            // item object, so a change made through one list shows in the other.
            Assert.Same(read.GPUSettings.ForSLIOverclockItems[0], read.GPUSettings.ForSLIManualLimitItems[0]);
        }

        /// <summary>
        /// Each row must fail. The cases are a missing or unknown Device, a Device without its
        /// section, a lower-case device name read with isNB true, an unknown or missing CPU vendor,
        /// a GPU vendor that Deserialize rejects, and an AMD GPU section with no child items.
        /// </summary>
        [Theory]
        [InlineData("<P><ThrottlePluginCPUSettings Vendor='INTEL' IsEnabled='True' SupportManualMode='False' /></P>", false)]
        [InlineData("<P Device='TPU'><ThrottlePluginCPUSettings Vendor='INTEL' IsEnabled='True' SupportManualMode='False' /></P>", false)]
        [InlineData("<P Device='CPU' />", false)]
        [InlineData("<P Device='GPU' />", false)]
        [InlineData("<P Device='cpu'><ThrottlePluginCPUSettings Vendor='INTEL' IsEnabled='True' SupportManualMode='False' /></P>", true)]
        [InlineData("<P Device='CPU'><ThrottlePluginCPUSettings Vendor='ARM' IsEnabled='True' SupportManualMode='False' /></P>", false)]
        [InlineData("<P Device='CPU'><ThrottlePluginCPUSettings IsEnabled='True' SupportManualMode='False' /></P>", false)]
        [InlineData("<P Device='GPU'><ThrottlePluginGPUSettings Vendor='INTEL' IsEnabled='True' SupportManualMode='True' SupportFanCurve='True' SupportSLI='False' ForSLI='False' /></P>", false)]
        [InlineData("<P Device='GPU'><ThrottlePluginGPUSettings Vendor='AMD' IsEnabled='True' SupportManualMode='True' SupportFanCurve='True' SupportSLI='False' ForSLI='False' /></P>", false)]
        public void Read_MissingOrWrongPartsThrow(string xml, bool isNB)
        {
            // ThrowsAny accepts any exception type, so the rows don't depend on which check fails
            // first.
            Assert.ThrowsAny<Exception>(() => Read(xml, isNB));
        }

        [Fact]
        public void NVIDIASettings_HexValuesReadBackToTheirOptionIndex_UnknownAsFirst()
        {
            var settings = ThrottlePluginSettings.Create("G", false, true);
            var item = ((ThrottlePluginNVidiaGPUSettings)settings.GPUSettings).NonSLINVIDIASettingItems[1];
            item.TurboIndex = 1;
            item.ManualIndex = 3;
            var xml = Write(settings);
            // Setting items are found by their hex SettingID, and TurboIndex 1 must be written as
            // the hex value given below.
            var node = (XmlElement)xml.SelectSingleNode("//NonSLINVIDIASettingItems/NVIDIASettingItem[@SettingID='00CE2691']");
            Assert.Equal("FFFFFFF6", node.GetAttribute("TurboSettingValue"));
            // Overwrites the balance value with one that matches none of the options; it must read
            // back as index 0.
            node.SetAttribute("BalanceSettingValue", "000000FF");

            var read = ((ThrottlePluginNVidiaGPUSettings)Read(xml.OuterXml, false).GPUSettings).NonSLINVIDIASettingItems[1];

            Assert.Equal(1, read.TurboIndex);
            Assert.Equal(3, read.ManualIndex);
            Assert.Equal(0, read.BalanceIndex);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PowerAndThermalTarget_UnsupportedOnNotebooks(bool isDT)
        {
            var settings = ThrottlePluginSettings.Create("G", false, isDT);
            // Reads back with isNB set to the opposite of isDT, so a desktop profile is read as a
            // desktop one.
            var read = Read(Write(settings).OuterXml, !isDT);

            foreach (var items in new[] { settings.GPUSettings.NonSLIOverclockItems, read.GPUSettings.ForSLIOverclockItems })
            {
                // Power Target and Thermal Target are supported only on desktop, both in the
                // created non-SLI list and in the read SLI list, while GPU Memory Clock Offset is
                // supported in every case.
                Assert.Equal(isDT, items.Single(i => i.Name == "Power Target").IsSupported);
                Assert.Equal(isDT, items.Single(i => i.Name == "Thermal Target").IsSupported);
                Assert.True(items.Single(i => i.Name == "GPU Memory Clock Offset").IsSupported);
            }
        }

        [Fact]
        public void WhisperModeLevel_KeptOnlyWhileWhisperModeIsSupported()
        {
            var settings = ThrottlePluginSettings.Create("G", false, true);
            var nvidia = (ThrottlePluginNVidiaGPUSettings)settings.GPUSettings;
            nvidia.WhisperModeLevel = 3;

            // With SupportWhisperMode false, level 3 is not kept and reads back as 0; after the
            // flag is turned on, the same level survives the cycle.
            Assert.Equal(0, ((ThrottlePluginNVidiaGPUSettings)Read(Write(settings).OuterXml, false).GPUSettings).WhisperModeLevel);
            nvidia.SupportWhisperMode = true;
            Assert.Equal(3, ((ThrottlePluginNVidiaGPUSettings)Read(Write(settings).OuterXml, false).GPUSettings).WhisperModeLevel);
        }

        [Theory]
        [InlineData(GpuVendor.NVIDIA)]
        [InlineData(GpuVendor.AMD)]
        public void FanCurve_AlwaysReadsBackFanCurveSizeItems(GpuVendor vendor)
        {
            var settings = ThrottlePluginSettings.Create("G", false, true, CpuVendor.INTEL, vendor);
            settings.GPUSettings.NonSLIFanCurveItems[4].SilentFanRatio = 30;
            var xml = Write(settings);
            var fan = xml.SelectSingleNode("//NonSLIFanCurveItems");
            // Removes point 2 and adds an element named for point 11; reading must still yield
            // exactly the indexes 1 to FanCurveSize, in order.
            fan.RemoveChild(fan.SelectSingleNode("FanCurveItem2"));
            fan.AppendChild(xml.OwnerDocument.CreateElement("FanCurveItem11"));

            var items = Read(xml.OuterXml, false).GPUSettings.NonSLIFanCurveItems;

            Assert.Equal(Enumerable.Range(1, settings.GPUSettings.FanCurveSize), items.Select(i => i.Index));
            // Point 5, at list position 4, keeps its value although an earlier point was dropped
            // from the XML.
            Assert.Equal(30, items[4].SilentFanRatio);
        }

        [Fact]
        public void SelectedLists_AreTheSLIOnesOnlyWithSupportSLIAndForSLI()
        {
            var gpu = ThrottlePluginSettings.Create("G", false, true).GPUSettings;
            var changed = new List<string>();
            gpu.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // ForSLI alone does not switch the lists, but the Selected names are still announced.
            gpu.ForSLI = true;
            Assert.Same(gpu.NonSLIOverclockItems, gpu.SelectedOverclockItems);
            Assert.Same(gpu.NonSLIFanCurveItems, gpu.SelectedFanCurveItems);
            Assert.Contains("SelectedOverclockItems", changed);

            changed.Clear();
            gpu.SupportSLI = true;
            Assert.Same(gpu.ForSLIOverclockItems, gpu.SelectedOverclockItems);
            Assert.Same(gpu.ForSLIManualLimitItems, gpu.SelectedManualLimitItems);
            Assert.Same(gpu.ForSLIFanCurveItems, gpu.SelectedFanCurveItems);
            Assert.Same(((ThrottlePluginNVidiaGPUSettings)gpu).ForSLIWhisperModeItems, ((ThrottlePluginNVidiaGPUSettings)gpu).SelectedWhisperModeItems);
            // The order is exact: the changed flag first, then the three base Selected names, then
            // NVIDIA's two.
            Assert.Equal(new[] { "SupportSLI", "SelectedOverclockItems", "SelectedManualLimitItems", "SelectedFanCurveItems", "SelectedNVIDIASettingItems", "SelectedWhisperModeItems" }, changed);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Copy_OfANotebookProfile_KeepsBothSections_AndSharesNoItemsWithItsSource(bool isCPU)
        {
            var source = ThrottlePluginSettings.Create("Source", isCPU, false);
            source.CPUSettings.OverclockItems[2].Balance = 7;

            // The copy keeps both sections of the notebook source, whichever device flag the
            // source was created with.
            var copy = ThrottlePluginSettings.Create("Copy", source, false);

            Assert.Equal("Copy", copy.Name);
            Assert.Equal(7, copy.CPUSettings.OverclockItems[2].Balance);
            // Intersect finds none of the copy's items among the source's, checked in the CPU list
            // and in two GPU lists.
            Assert.Empty(copy.CPUSettings.OverclockItems.Intersect(source.CPUSettings.OverclockItems));
            Assert.Empty(copy.GPUSettings.NonSLIOverclockItems.Intersect(source.GPUSettings.NonSLIOverclockItems));
            Assert.Empty(copy.GPUSettings.ForSLIFanCurveItems.Intersect(source.GPUSettings.ForSLIFanCurveItems));
        }
    }
}

// Creates a notebook profile and a desktop GPU profile, writes them as XML, reads one back and copies it.
using System;
using System.Xml;
using ThrottleGearXMLHelper;

namespace ThrottleGearXMLHelperExample
{
    internal static class Program
    {
        private static void Print(string title, ThrottlePluginSettings settings)
        {
            // Serialize only builds an element inside doc; appending it makes it the document
            // root, so WriteTo prints it.
            var doc = new XmlDocument();
            doc.AppendChild(ThrottlePluginSettings.Serialize(doc, settings));
            var writer = new XmlTextWriter(Console.Out) { Formatting = Formatting.Indented };
            Console.WriteLine("--- " + title);
            doc.WriteTo(writer);
            // Pushes the buffered XML out before the newline is written.
            writer.Flush();
            Console.WriteLine();
        }

        private static void Main()
        {
            // The result carries default item lists, which the next lines change by index.
            var notebook = ThrottlePluginSettings.Create("NotebookCPU", true, false, CpuVendor.INTEL, GpuVendor.NVIDIA);
            notebook.CPUSettings.IsEnabled = true;
            // Index 0 is the first entry of the vendor's item table, because items are built in
            // table order.
            notebook.CPUSettings.OverclockItems[0].Manual = 45;
            notebook.GPUSettings.NonSLIOverclockItems[0].Turbo = 150;
            Print("notebook profile (Intel CPU, NVIDIA GPU)", notebook);

            var desktop = ThrottlePluginSettings.Create("Desktop GPU", false, true, CpuVendor.INTEL, GpuVendor.AMD);
            desktop.GPUSettings.SupportFanCurve = true;
            desktop.GPUSettings.NonSLIFanCurveItems[0].TurboFanRatio = 60;
            Print("desktop GPU profile (AMD GPU)", desktop);

            var doc = new XmlDocument();
            // The element is read back without being attached to doc.
            var read = ThrottlePluginSettings.Deserialize(ThrottlePluginSettings.Serialize(doc, notebook), true);
            Print("notebook profile read back", read);

            Print("notebook profile copied as NotebookCopy", ThrottlePluginSettings.Create("NotebookCopy", read, false));
        }
    }
}

/*
 * Defines the two AMD overclocking modes as shared static instances, PBO at index 0 and Manual at
 * index 1, and exposes their names as a list for choosing between them.
 */
using System.Collections.Generic;

namespace ThrottleGearXMLHelper.Items
{
    internal class AmdOverclockingMode : Mode
    {
        public static readonly AmdOverclockingMode PBO = new AmdOverclockingMode(0, "PBO");
        public static readonly AmdOverclockingMode Manual = new AmdOverclockingMode(1, "Manual");

        private static List<string> _names;
        /// <summary>
        /// Builds the list on first use and caches it, so every later call returns that same list
        /// instance.
        /// </summary>
        public static List<string> Names
        {
            get
            {
                var names = _names;
                if (names == null)
                {
                    names = new List<string>();
                    names.Add(PBO.Name);
                    names.Add(Manual.Name);
                }
                _names = names;
                return names;
            }
        }
        
        public AmdOverclockingMode(int index, string name) : base(index, name) { }
    }
}

/*
 * Two fixed voltage choices, Adaptive (0) and Static (1), as Mode instances. With no access
 * modifier the class is internal to its assembly, and Names caches their display names in Index
 * order.
 */
using System.Collections.Generic;

namespace ThrottleGearXMLHelper.Items
{
    class VoltageMode : Mode
    {
        public static readonly VoltageMode Adaptive = new VoltageMode(0, "Adaptive");
        public static readonly VoltageMode Static = new VoltageMode(1, "Static");

        public VoltageMode(int index, string name) : base(index, name)
        {

        }

        private static List<string> _names = null;
        public static List<string> Names
        {
            get
            {
                var names = _names;
                if (names == null)
                {
                    names = new List<string>();
                    names.Add(Adaptive.Name);
                    names.Add(Static.Name);

                }
                _names = names;
                return names;
            }
        }
    }
}

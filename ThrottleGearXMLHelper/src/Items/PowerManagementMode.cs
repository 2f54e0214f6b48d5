/*
 * Fixed set of three power management choices, each a Mode with an index and display name. Names
 * lists their display names in Index order, so a list position maps back to the instance with that
 * Index.
 */
using System.Collections.Generic;

namespace ThrottleGearXMLHelper.Items
{
    public class PowerManagementMode : Mode
    {
        public static readonly PowerManagementMode OptimalPower = new PowerManagementMode(0, "Optimal Power");
        public static readonly PowerManagementMode Adaptive = new PowerManagementMode(1, "Adaptive");
        public static readonly PowerManagementMode PreferMaximumPerformance = new PowerManagementMode(2, "Prefer Maximum Performance");

        public PowerManagementMode(int index, string name) : base(index, name)
        {

        }

        private static List<string> _names = null;
        /// <summary>
        /// Built on first access and cached, so later calls return the same list instance, and any
        /// change a caller makes to it is seen by later callers.
        /// </summary>
        public static List<string> Names
        {
            get
            {
                var names = _names;
                if (names == null)
                {
                    names = new List<string>();
                    names.Add(OptimalPower.Name);
                    names.Add(Adaptive.Name);
                    names.Add(PreferMaximumPerformance.Name);

                }
                _names = names;
                return names;
            }
        }
    }
}

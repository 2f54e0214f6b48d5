/*
 * Two fixed refresh-rate choices as Mode instances with indices 0 and 1. Names is built on first
 * access, cached, and holds the display names in Index order, so a list position equals the
 * matching instance's Index.
 */
using System.Collections.Generic;

namespace ThrottleGearXMLHelper.Items
{
    public class RefreshRateMode : Mode
    {
        public static readonly RefreshRateMode ApplicationControlled = new RefreshRateMode(0, "Application Controlled");
        public static readonly RefreshRateMode HighestAvailable = new RefreshRateMode(1, "Highest Available");
        public RefreshRateMode(int index, string name):base(index,name)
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
                    names.Add(ApplicationControlled.Name);
                    names.Add(HighestAvailable.Name);

                }
                _names = names;
                return names;
            }
        }
    
    }
}

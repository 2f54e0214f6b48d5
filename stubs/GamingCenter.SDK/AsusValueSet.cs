// Stand-in for the maker's GamingCenter.SDK value set, which no registry serves: a key/value set
// that AutoConnectHelper builds its app-service requests from and reads the replies with.
using System.Collections.Generic;
using Windows.Foundation.Collections;

namespace GamingCenter.SDK
{
    public class AsusValueSet
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object this[string key]
        {
            get { return _values[key]; }
        }

        public void Set(string key, object value)
        {
            _values[key] = value;
        }

        public ValueSet ToValueSet()
        {
            var valueSet = new ValueSet();
            foreach (var entry in _values)
                valueSet[entry.Key] = entry.Value;
            return valueSet;
        }
    }

    public static class ValueSetExtensions
    {
        public static AsusValueSet ToAsusValueSet(this ValueSet valueSet)
        {
            var set = new AsusValueSet();
            foreach (var entry in valueSet)
                set.Set(entry.Key, entry.Value);
            return set;
        }
    }
}

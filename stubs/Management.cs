// Stand-in for System.Management (WMI). Mono's throws NotImplementedException and this OS has no
// WMI, so a class queried here has no instances; callers then use their fallback values.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly IDictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> instances = new List<ManagementObject>();

        public IEnumerator GetEnumerator()
        {
            return instances.GetEnumerator();
        }
    }

    public class ManagementClass
    {
        public ManagementClass(string path)
        {
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection();
        }
    }
}

// Stand-in for WMI (System.Management), which cannot run outside Windows.
// It serves the instances of the queried class from the plain text repository
// file that WMI_REPOSITORY names: a [ClassName] line for each instance,
// followed by its Property=Value lines.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string className;

        public ManagementObjectSearcher(string query)
        {
            className = query.Substring(query.LastIndexOf(' ') + 1);
        }

        public IEnumerable<ManagementObject> Get()
        {
            List<ManagementObject> instances = new List<ManagementObject>();
            bool inClass = false;
            foreach (string line in File.ReadAllLines(Environment.GetEnvironmentVariable("WMI_REPOSITORY")))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("["))
                {
                    inClass = line.Trim('[', ']') == className;
                    if (inClass)
                        instances.Add(new ManagementObject());
                }
                else if (inClass && equals > 0)
                {
                    instances[instances.Count - 1].properties[line.Substring(0, equals)] = line.Substring(equals + 1);
                }
            }
            return instances;
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public object this[string propertyName]
        {
            get
            {
                string value;
                // An unknown property gives null in this stub; System.Management throws
                // ManagementException instead.
                return properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }
}

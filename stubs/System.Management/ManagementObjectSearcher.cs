// Stand-in for WMI's System.Management, which Mono leaves unimplemented, with only what ScreenClass
// calls. It serves Win32_VideoController alone: one display adapter, whose refresh rates come from
// the environment variable DISPLAY_REFRESH="current,max,min"; unset, there is no adapter, and an
// empty field is a rate that the adapter does not report. A query of any other class yields nothing.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public IEnumerable<ManagementObject> Get()
        {
            string rates = Environment.GetEnvironmentVariable("DISPLAY_REFRESH");
            if (rates != null && Regex.IsMatch(queryString, @"\bfrom\s+Win32_VideoController\s*$", RegexOptions.IgnoreCase))
            {
                string[] rate = rates.Split(',');
                ManagementObject adapter = new ManagementObject();
                string[] names = { "CurrentRefreshRate", "MaxRefreshRate", "MinRefreshRate" };
                for (int i = 0; i < names.Length; i++)
                    adapter.properties[names[i]] = rate[i] == string.Empty ? null : (object)uint.Parse(rate[i]);
                yield return adapter;
            }
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }
}

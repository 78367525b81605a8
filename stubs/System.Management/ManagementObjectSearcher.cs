// Stand-in for WMI (the System.Management package), which works on Windows alone.
// It answers "SELECT <Property> FROM <Class>" with one object whose <Property> is the value of
// the environment variable <Class>_<Property>, and with no object when that variable is unset.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly string _property;
        private readonly string _value;

        public ManagementObject(string property, string value)
        {
            _property = property;
            _value = value;
        }

        public object? this[string propertyName] => propertyName == _property ? _value : null;
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string[] _words;

        public ManagementObjectSearcher(string queryString)
        {
            _words = queryString.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }

        public IEnumerable<ManagementObject> Get()
        {
            var value = Environment.GetEnvironmentVariable(_words[3] + "_" + _words[1]);
            return value == null ? new ManagementObject[] { } : new[] { new ManagementObject(_words[1], value) };
        }

        public void Dispose() { }
    }
}

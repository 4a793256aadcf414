using System.Collections.Generic;

namespace SqlMiM.Common.Framework.Configuration
{
    /// <summary>
    /// The named settings of one plugin. Values keep the type they were set with, so callers
    /// unbox them with the same type.
    /// </summary>
    public class ConfigurationObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public ConfigurationObject(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public IEnumerable<KeyValuePair<string, object>> Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// Returns defaultValue when the name was never set.
        /// </summary>
        public object GetProperty(string name, object defaultValue)
        {
            object value;
            return properties.TryGetValue(name, out value) ? value : defaultValue;
        }

        public void SetProperty(string name, object value)
        {
            properties[name] = value;
        }
    }
}

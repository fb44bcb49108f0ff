// Stand-in for WMI (System.Management), which Mono does not implement. It answers
// "SELECT ... FROM Class" queries per namespace from the XML repository file named by the
// environment variable WMI_REPOSITORY:
//   <repository>
//     <namespace name="root\WMI">
//       <class name="PELRAVEL_AP"> <instance AP="12"/> ... </class>
//     </namespace>
//   </repository>
// Instances come back in file order; an integer value comes back as a number, other text as a
// string. An unknown namespace or class, or no repository, throws ManagementException.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementBaseObject(XElement instance)
        {
            foreach (XAttribute attribute in instance.Attributes())
            {
                long number;
                properties[attribute.Name.LocalName] = long.TryParse(attribute.Value, out number) ? (object)number : attribute.Value;
            }
        }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }

        public object GetPropertyValue(string propertyName)
        {
            object value;
            if (!properties.TryGetValue(propertyName, out value))
            {
                throw new ManagementException("Not found");
            }
            return value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(XElement instance) : base(instance)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public IEnumerator GetEnumerator()
        {
            return instances.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string scope;
        private readonly string query;

        public ManagementObjectSearcher(ObjectQuery query) : this(@"root\CIMV2", query.QueryString)
        {
        }

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = scope;
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // Only the class name is read: the property list and any WHERE clause are ignored, so
            // every instance comes back with all its attributes, whereas WMI filters rows by
            // WHERE.
            Match match = Regex.Match(query, @"^\s*SELECT\s+.+?\s+FROM\s+(\w+)", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query");
            }
            string file = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            if (string.IsNullOrEmpty(file) || !IO.File.Exists(file))
            {
                throw new ManagementException("No WMI repository");
            }

            List<XElement> namespaces = XDocument.Load(file).Root.Elements("namespace")
                .Where(n => string.Equals((string)n.Attribute("name"), scope, StringComparison.OrdinalIgnoreCase)).ToList();
            if (namespaces.Count == 0)
            {
                throw new ManagementException("Invalid namespace");
            }
            XElement classElement = namespaces.SelectMany(n => n.Elements("class"))
                .FirstOrDefault(c => string.Equals((string)c.Attribute("name"), match.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
            if (classElement == null)
            {
                throw new ManagementException("Invalid class");
            }
            return new ManagementObjectCollection(classElement.Elements("instance").Select(i => new ManagementObject(i)).ToList());
        }

        public void Dispose()
        {
        }
    }
}

// Stand-in for WMI's view of the Windows services (Win32_Service), which Mono does not run: only
// the members this service's installer uses. The services are those in the stand-in service
// control manager's list, InstalledServices.txt in the current folder, one name a line.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementClass : Component
    {
        internal const string ServiceList = "InstalledServices.txt";

        public ManagementClass(string path)
        {
        }

        public ManagementObjectCollection GetInstances()
        {
            ManagementObjectCollection instances = new ManagementObjectCollection();
            if (File.Exists(ServiceList)) instances.AddRange(File.ReadAllLines(ServiceList).Select(name => new ManagementObject(name)));
            return instances;
        }
    }

    /// <summary>The instances that GetInstances read; the stand-in holds no handle to release.</summary>
    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ManagementObject : Component
    {
        private readonly string name;

        internal ManagementObject(string name)
        {
            this.name = name;
        }

        /// <summary>The service's properties; the stand-in knows its Name alone.</summary>
        public object this[string propertyName]
        {
            get { return name; }
        }

        /// <summary>Delete removes the service from the list; every method returns 0, success.</summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName == "Delete")
                File.WriteAllLines(ManagementClass.ServiceList, File.ReadAllLines(ManagementClass.ServiceList).Where(line => line != name));
            return 0;
        }
    }
}

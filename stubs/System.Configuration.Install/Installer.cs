// Stand-in for System.Configuration.Install, whose Mono build runs no child installer and logs
// nothing: only the members this service's installer uses. Install hands the installer's context
// to each child installer and runs the child's Install; InstallContext logs to standard output.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace System.Configuration.Install
{
    public class Installer : Component
    {
        public InstallContext Context { get; set; }

        public InstallerCollection Installers { get; } = new InstallerCollection();

        public virtual void Install(IDictionary stateSaver)
        {
            foreach (Installer installer in Installers)
            {
                installer.Context = Context;
                installer.Install(stateSaver);
            }
        }
    }

    public class InstallerCollection : List<Installer>
    {
    }

    public class InstallContext
    {
        public void LogMessage(string message)
        {
            Console.WriteLine(message);
        }
    }
}

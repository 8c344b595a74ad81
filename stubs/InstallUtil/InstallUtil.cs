// Stand-in for InstallUtil.exe: `mono InstallUtil.exe <assembly>` runs Install on each public
// type of the assembly marked [RunInstaller(true)], with a new InstallContext and an empty state.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

internal static class InstallUtil
{
    private static int Main(string[] args)
    {
        try
        {
            foreach (Type type in Assembly.LoadFrom(args[0]).GetExportedTypes())
            {
                RunInstallerAttribute runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (runInstaller == null || !runInstaller.RunInstaller) continue;
                Installer installer = (Installer)Activator.CreateInstance(type);
                installer.Context = new InstallContext();
                installer.Install(new Hashtable());
            }
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex);
            return 1;
        }
    }
}

// Stand-in for .NET Framework's InstallUtil.exe, which is not on this machine. It creates each
// public Installer of the assembly marked [RunInstaller(true)] and calls Install then Commit, or
// Rollback when Install throws; with /u it calls Uninstall.
// Usage: mono InstallUtil.exe [/u] <assembly>
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

namespace InstallUtil
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool uninstall = args.Length == 2 && args[0] == "/u";
            if (args.Length != (uninstall ? 2 : 1))
            {
                Console.Error.WriteLine("usage: InstallUtil [/u] <assembly>");
                return 2;
            }

            var installerTypes = Assembly.LoadFrom(args[args.Length - 1]).GetExportedTypes()
                .Where(t => typeof(Installer).IsAssignableFrom(t) &&
                            t.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true);
            foreach (var type in installerTypes)
            {
                var installer = (Installer)Activator.CreateInstance(type);
                var state = new Hashtable();
                if (uninstall)
                {
                    installer.Uninstall(state);
                    Console.WriteLine($"Uninstalled {type.FullName}.");
                    continue;
                }
                try
                {
                    installer.Install(state);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"Install of {type.FullName} failed, rolling back: {e.Message}");
                    installer.Rollback(state);
                    return 1;
                }
                installer.Commit(state);
                Console.WriteLine($"Installed {type.FullName}.");
            }
            return 0;
        }
    }
}

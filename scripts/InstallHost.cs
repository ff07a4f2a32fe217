// Runs the [RunInstaller(true)] installers of an assembly as an installer host does: OnBeforeInstall, Install and
// Commit (Rollback on failure), with the custom action's parameters. Mono's installutil cannot pass parameters (it
// never sets Installer.Context), so this takes its place:  mono InstallHost.exe ASSEMBLY KEY=VALUE ...
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

static class InstallHost
{
    static int Main(string[] args)
    {
        Type[] types;
        try { types = Assembly.LoadFrom(args[0]).GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        // Mono's InstallContext lower-cases the values it parses (paths, passwords), so only the log switch goes through it.
        var context = new InstallContext(null, new[] { "LogToConsole=true" });
        foreach (var arg in args.Skip(1)) context.Parameters[arg.Split('=')[0]] = arg.Substring(arg.IndexOf('=') + 1);
        foreach (var type in types.Where(t => t.IsSubclassOf(typeof(Installer))))
        {
            var run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
            if (run == null || !run.RunInstaller) continue;
            var installer = (Installer)Activator.CreateInstance(type);
            installer.Context = context;
            var state = new Hashtable();
            try
            {
                Call(installer, "OnBeforeInstall", state);
                installer.Install(state);
                Call(installer, "OnAfterInstall", state);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Install failed, rolling back: " + (e.InnerException ?? e));
                installer.Rollback(state);
                return 1;
            }
            try
            {
                Call(installer, "OnCommitting", state);
                installer.Commit(state);
                Call(installer, "OnCommitted", state);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Commit failed: " + (e.InnerException ?? e));
                return 1;
            }
            Console.WriteLine(type.FullName + ": installed and committed");
        }
        return 0;
    }

    // The On... steps are protected; Mono's Installer.Install and Commit do not call them, so the host does.
    static void Call(Installer installer, string step, IDictionary state)
    {
        typeof(Installer).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
    }
}

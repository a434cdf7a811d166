// Stands in for the AutoCAD host program: "AutoCAD.exe <plug-in dll> [command ...]" loads the
// plug-in as NETLOAD does, initializes its extension applications, runs the named commands on
// the command line (standard output) and terminates the applications at the end.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD
{
    static class Program
    {
        static void Main(string[] args) {
            Type[] types = Assembly.LoadFrom(args[0]).GetTypes();
            List<IExtensionApplication> apps = types
                .Where(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (IExtensionApplication)Activator.CreateInstance(t)).ToList();
            apps.ForEach(app => app.Initialize());
            foreach (string name in args.Skip(1)) {
                MethodInfo command = types.SelectMany(t => t.GetMethods())
                    .FirstOrDefault(m => m.GetCustomAttributes<CommandMethodAttribute>()
                        .Any(a => string.Equals(a.GlobalName, name, StringComparison.OrdinalIgnoreCase)));
                if (command == null) {
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Unknown command \"" + name.ToUpperInvariant() + "\".\n");
                }
                else {
                    command.Invoke(command.IsStatic ? null : Activator.CreateInstance(command.DeclaringType), null);
                }
            }
            apps.ForEach(app => app.Terminate());
        }
    }
}

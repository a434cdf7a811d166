// Stands in for AutoCAD's Autodesk.AutoCAD.Runtime namespace: only what the plug-in uses.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>
    /// Marks a static or instance method as a command; the host runs it when its name is typed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) {
            GlobalName = globalName;
        }

        public string GlobalName { get; private set; }
    }

    /// <summary>
    /// Created and initialized by the host when the plug-in is loaded, terminated when it ends.
    /// </summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum LispDataType
    {
        Text = 5005
    }
}

/*
 * Registers an AutoCAD extension application whose load and unload hooks do nothing.
 */
using Autodesk.AutoCAD.Runtime;

namespace MSCUI_10
{
    public class MyPlugin : IExtensionApplication
    {
        void IExtensionApplication.Initialize() {
        }

        void IExtensionApplication.Terminate() {
        }
    }
}

// Stands in for AutoCAD's ApplicationServices and EditorInput namespaces: one document whose
// command line is standard output, and a small table of system variables.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        static readonly Dictionary<string, object> systemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) {
            { "MENUNAME", "acad" },
            { "WSCURRENT", "Drafting & Annotation" },
            { "FILEDIA", 1 },
            { "CMDECHO", 1 }
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static object GetSystemVariable(string name) {
            return systemVariables[name];
        }

        public static void SetSystemVariable(string name, object value) {
            systemVariables[name] = value;
        }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; } = new Document();
    }

    public class Document
    {
        public Editor Editor { get; } = new Editor();

        /// <summary>
        /// Echoes the string on the command line; the stand-in has no command queue to run it.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) {
            Editor.WriteMessage("Command: " + command + "\n");
        }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        public void WriteMessage(string message) {
            Console.Write(message);
        }
    }
}

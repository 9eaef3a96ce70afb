// Stand-in for the Plant 3D managed API that PnP3dMain.Module1 calls (the host is not rebuilt).
// The project, its parts and drawings, the migration flag and the commands that warn are set by whoever plays the host.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.ProcessPower.PlantInstance
{
    public static class PlantApplication
    {
        public static ProjectManager.Project CurrentProject { get; set; }
    }
}

namespace Autodesk.ProcessPower.ProjectManager
{
    public class Project
    {
        public string ProjectInfo;
        public readonly ProjectPartCollection ProjectParts = new ProjectPartCollection();
    }

    // one part of a project (Piping, P&ID, ...) and its drawings
    public class DwgProject
    {
        public string PartName;
        public readonly List<Document> Drawings = new List<Document>();
    }

    public class ProjectPartCollection : KeyedCollection<string, DwgProject>
    {
        protected override string GetKeyForItem(DwgProject part) { return part.PartName; }
    }

    public static class PnPProjectUtils
    {
        public static bool MigrationInProgress { get; set; }

        // the part of the current project that holds the document, or null where it is none of its drawings
        public static DwgProject DoesDocumentBelongToCurrentProject(Document document, ref string partName, ref string projectInfo)
        {
            Project project = PlantInstance.PlantApplication.CurrentProject;
            if (project != null)
            {
                foreach (DwgProject part in project.ProjectParts)
                {
                    if (part.Drawings.Contains(document))
                    {
                        partName = part.PartName;
                        projectInfo = project.ProjectInfo;
                        return part;
                    }
                }
            }
            return null;
        }
    }
}

namespace Autodesk.ProcessPower.PnPUtilMgd
{
    public static class CommandChecking
    {
        public static readonly HashSet<string> WarningCommands = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static bool CommandCheckWarning(string cmdName) { return WarningCommands.Contains(cmdName); }
    }
}

namespace Autodesk.ProcessPower.PnP3dCommonUIMgd
{
    public static class TaskDialogs
    {
        /// <summary>
        /// This prints to the console and ignores owner, where Plant 3D shows a task dialog.
        /// </summary>
        public static void ShowPipeSpecificationNotLoadedAlertDialog(object owner, string spec)
        {
            Console.WriteLine("Alert: the pipe specification \"{0}\" is not loaded.", spec);
        }
    }
}

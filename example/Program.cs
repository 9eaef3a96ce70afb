/*
 * Builds a current project with a Piping part and a P&ID part, gives each one drawing and keeps a
 * third drawing outside the project, then sets the migration flag and marks PLANTPIPE as a warning
 * command. It calls each PnP3d callback and prints its answer, has SynchDwg report a project
 * change and synchronise a new Database, and hooks a UISettings object to a settings block. The
 * project, drawings and flags must be in place first, because the later calls read them.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.P3dUI;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.PnPUtilMgd;
using Autodesk.ProcessPower.ProjectManager;
using Host = global::Module1;
using PnP3d = PnP3dMain.Module1;

// Plays the host: a current project with a Piping and a P&ID part and their drawings, then calls each job and prints its result.
internal static unsafe class Program
{
    /// <summary>
    /// Allocates a native document block and, for a non-null part, adds the Document for that
    /// pointer to the part's drawings; with null, the pointer belongs to no project.
    /// </summary>
    private static AcApDocument* NewDocument(DwgProject part)
    {
        AcApDocument* pDoc = (AcApDocument*)Marshal.AllocHGlobal(sizeof(AcApDocument));
        if (part != null) { part.Drawings.Add(Document.Create(new IntPtr(pDoc))); }
        return pDoc;
    }

    private static void Main()
    {
        Project project = new Project { ProjectInfo = "Sample Plant" };
        DwgProject piping = new DwgProject { PartName = "Piping" };
        DwgProject pid = new DwgProject { PartName = "PnId" };
        project.ProjectParts.Add(piping);
        project.ProjectParts.Add(pid);
        // Lookups reach the parts only through PlantApplication.CurrentProject, so the project
        // counts once it is set here.
        PlantApplication.CurrentProject = project;
        AcApDocument* pipingDwg = NewDocument(piping);
        AcApDocument* pidDwg = NewDocument(pid);
        AcApDocument* otherDwg = NewDocument(null);
        PnPProjectUtils.MigrationInProgress = true;
        CommandChecking.WarningCommands.Add("PLANTPIPE");

        Console.WriteLine("has3dProjectPart: {0}", PnP3d.has3dProjectPart());
        Console.WriteLine("documentBelongToCurrent3dProject: Piping drawing {0}, P&ID drawing {1}, other drawing {2}, none {3}",
            PnP3d.documentBelongToCurrent3dProject(pipingDwg), PnP3d.documentBelongToCurrent3dProject(pidDwg),
            PnP3d.documentBelongToCurrent3dProject(otherDwg), PnP3d.documentBelongToCurrent3dProject(null));
        Console.WriteLine("migrationInProgress: {0}", PnP3d.migrationInProgress());
        // Pins the strings so that their char pointers stay valid, which they are only inside this
        // block.
        fixed (char* pipe = "PLANTPIPE", line = "LINE", spec = "CS150")
        {
            Console.WriteLine("acppCommandCheckWarning: PLANTPIPE {0}, LINE {1}", PnP3d.acppCommandCheckWarning(pipe), PnP3d.acppCommandCheckWarning(line));
            PnP3d.ShowPipeSpecificationNotLoadedAlertDialog(spec);
        }

        SynchDwg.ProjectChanged();
        Console.WriteLine("SynchDwg.ProjectChanged: the host was told {0} time(s)", Host.ProjectChanges);
        Database dwg = new Database();
        SynchDwg.Execute(dwg);
        // Prints True only when the pointer the host recorded equals this Database's
        // UnmanagedObject.
        Console.WriteLine("SynchDwg.Execute: the host synchronised the drawing's database: {0}", new IntPtr(Host.SynchedDatabase) == dwg.UnmanagedObject);

        AcPp3dUISettings* hostSettings = stackalloc AcPp3dUISettings[1];
        UISettings settings = new UISettings(hostSettings);
        settings.OnSettingChanged += (sender, type) => Console.WriteLine("UISettings.OnSettingChanged: {0}", type);
        // The host walks its reactor list and raises each change, so the handler prints
        // CompassColor and then Size.
        hostSettings->changeSetting(AcPp3dUISettingsReactor.ESetting.kCompassColor);
        hostSettings->changeSetting(AcPp3dUISettingsReactor.ESetting.kSize);
        settings.Dispose();
        Console.WriteLine("UISettings disposed; the host changes Spec:");
        // After Dispose, the UISettings test expects this change to reach no subscriber.
        hostSettings->changeSetting(AcPp3dUISettingsReactor.ESetting.kSpec);
    }
}

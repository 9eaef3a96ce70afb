/*
 * xUnit tests that build a current project with its parts, drawings and flags, then assert what
 * the PnP3d callbacks, SynchDwg and UISettings return or pass to the host. Earlier tests leave
 * their project, migration flag and warning commands in place. Each test therefore sets up the
 * state it reads itself, and counters are compared with their value before the call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.P3dUI;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.PnPUtilMgd;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;
using Host = global::Module1;
using PnP3d = PnP3dMain.Module1;

// the host's stand-ins keep static state: the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class PnP3dCallbackTests
{
    /// <summary>
    /// Document.Create returns the same Document for the same pointer, so the drawing registered
    /// here is the one found when the pointer is passed back.
    /// </summary>
    private static AcApDocument* NewDrawing(DwgProject part)
    {
        AcApDocument* pDoc = (AcApDocument*)Marshal.AllocHGlobal(sizeof(AcApDocument));
        if (part != null) { part.Drawings.Add(Document.Create(new IntPtr(pDoc))); }
        return pDoc;
    }

    /// <summary>
    /// Checks three states in turn on the same project object: no project, a P&amp;ID part only,
    /// then a Piping part added after the project became current.
    /// </summary>
    [Fact]
    public void Has3dProjectPartOnlyWhereTheCurrentProjectHasAPipingPart()
    {
        PlantApplication.CurrentProject = null;
        Assert.False(PnP3d.has3dProjectPart());
        Project project = new Project();
        project.ProjectParts.Add(new DwgProject { PartName = "PnId" });
        PlantApplication.CurrentProject = project;
        Assert.False(PnP3d.has3dProjectPart());
        project.ProjectParts.Add(new DwgProject { PartName = "Piping" });
        Assert.True(PnP3d.has3dProjectPart());
    }

    /// <summary>
    /// A P&amp;ID drawing belongs to the project but not to its Piping part, so it is expected to
    /// give false, as do an unregistered drawing and a null pointer.
    /// </summary>
    [Fact]
    public void OnlyThePipingDrawingsOfTheCurrentProjectBelongToIt()
    {
        Project project = new Project();
        DwgProject piping = new DwgProject { PartName = "Piping" };
        DwgProject pid = new DwgProject { PartName = "PnId" };
        project.ProjectParts.Add(piping);
        project.ProjectParts.Add(pid);
        PlantApplication.CurrentProject = project;
        Assert.True(PnP3d.documentBelongToCurrent3dProject(NewDrawing(piping)));
        Assert.False(PnP3d.documentBelongToCurrent3dProject(NewDrawing(pid)));
        Assert.False(PnP3d.documentBelongToCurrent3dProject(NewDrawing(null)));
        Assert.False(PnP3d.documentBelongToCurrent3dProject(null));
    }

    [Fact]
    public void MigrationInProgressIsTheProjectManagers()
    {
        PnPProjectUtils.MigrationInProgress = true;
        Assert.True(PnP3d.migrationInProgress());
    }

    /// <summary>
    /// The command set compares with OrdinalIgnoreCase, and the names are read from the pinned char
    /// pointers; LINE is not in the set.
    /// </summary>
    [Fact]
    public void CommandCheckWarningReadsTheNativeCommandName()
    {
        CommandChecking.WarningCommands.Add("PLANTPIPE");
        fixed (char* pipe = "PLANTPIPE", line = "LINE")
        {
            Assert.True(PnP3d.acppCommandCheckWarning(pipe));
            Assert.False(PnP3d.acppCommandCheckWarning(line));
        }
    }

    /// <summary>
    /// Swaps Console.Out to capture the alert, and the finally block restores it even when the call
    /// throws.
    /// </summary>
    [Fact]
    public void ThePipeSpecificationAlertNamesTheSpec()
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            fixed (char* spec = "CS150") { PnP3d.ShowPipeSpecificationNotLoadedAlertDialog(spec); }
        }
        finally { Console.SetOut(console); }
        // The quotes around CS150 check that the spec text arrives whole.
        Assert.Contains("\"CS150\"", output.ToString());
    }
}

public unsafe class SynchDwgTests
{
    [Fact]
    public void ProjectChangedTellsTheHost()
    {
        // The counter is static and other callers also raise it, so the test checks for a rise of
        // one and not for a fixed value.
        int before = Host.ProjectChanges;
        SynchDwg.ProjectChanged();
        Assert.Equal(before + 1, Host.ProjectChanges);
    }

    [Fact]
    public void ExecuteSynchronisesTheDrawingsNativeDatabase()
    {
        Database dwg = new Database();
        SynchDwg.Execute(dwg);
        Assert.Equal(dwg.UnmanagedObject, new IntPtr(Host.SynchedDatabase));
    }
}

public unsafe class UISettingsTests
{
    /// <summary>
    /// The host raises CompassColor and Size, then Dispose runs twice and must not throw on the
    /// second call. The kSpec change after that must not arrive.
    /// </summary>
    [Fact]
    public void TheHostsChangesReachTheSubscribersUntilDispose()
    {
        AcPp3dUISettings* host = stackalloc AcPp3dUISettings[1];
        UISettings settings = new UISettings(host);
        List<UISettings.SettingType> changes = new List<UISettings.SettingType>();
        settings.OnSettingChanged += (sender, type) => changes.Add(type);
        host->changeSetting(AcPp3dUISettingsReactor.ESetting.kCompassColor);
        host->changeSetting(AcPp3dUISettingsReactor.ESetting.kSize);
        settings.Dispose();
        settings.Dispose();
        host->changeSetting(AcPp3dUISettingsReactor.ESetting.kSpec);
        // The enum names appear without their k prefix, in the order the changes were raised.
        Assert.Equal("CompassColor Size", string.Join(" ", changes));
    }
}

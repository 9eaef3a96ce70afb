// Stand-in for the native side of Plant 3D (the host is not rebuilt): the value types that src/ takes pointers to,
// and the native functions that it calls. Each function keeps what it is handed, for whoever plays the host to read.
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices;

public struct AcApDocument { }
public struct AcDbDatabase { }
public struct AcEditorReactor { }
public struct AcEditorReactor2 { }
public struct CView { }
public struct CWnd { }

public struct AcPp3dUISettingsReactor
{
    public enum ESetting
    {
        kCompassLowerBound, kCompassColor, kCompassDiameter, kCompassEnabled, kCompassSnapEnabled, kCompassSnapIncrement,
        kCompassTickmarkEnabled, kCompassTickmarkIncrement, kCompassToleranceRoutingEnabled, kCompassToleranceSnapIncrement,
        kCompassUpperBound, kPipingLowerBound, kSpec, kSize, kOffset, kOffsetConnect, kElevation, kSlope, kCutback, kStubin,
        kLineNumber, kLineNumberList, kThresholdAngle, kPipingUpperBound, kGripEditMode, kDisplayMarkers, kDisplayInsulation,
        kDisplayPlaceholder, kDisplayNativeSize, kOrthoViewName, kOrthoViewType, kOrthoViewScale,
    }
}

public unsafe struct AcPp3dUISettingsReactorMgd
{
    public void* p_managed;
    internal AcPp3dUISettingsReactorMgd* m_next;
}

// The host's UI settings: keeps the reactors added to it and tells each of a changed setting, as the native reactor does.
public unsafe struct AcPp3dUISettings
{
    private AcPp3dUISettingsReactorMgd* m_first;

    public void addReactor(AcPp3dUISettingsReactorMgd* pReactor)
    {
        pReactor->m_next = m_first;
        m_first = pReactor;
    }

    public void removeReactor(AcPp3dUISettingsReactorMgd* pReactor)
    {
        if (m_first == pReactor)
        {
            m_first = pReactor->m_next;
        }
        for (AcPp3dUISettingsReactorMgd* p = m_first; p != null; p = p->m_next)
        {
            if (p->m_next == pReactor)
            {
                p->m_next = pReactor->m_next;
            }
        }
    }

    public void changeSetting(AcPp3dUISettingsReactor.ESetting type)
    {
        for (AcPp3dUISettingsReactorMgd* p = m_first; p != null; p = p->m_next)
        {
            PnP3dMain.Module1.RaiseUISettingChanged(p, type);
        }
    }
}

public static unsafe class Module1
{
    private static readonly IntPtr s_dwgView = Marshal.AllocHGlobal(1);

    public static int ProjectChanges;
    public static AcDbDatabase* SynchedDatabase;
    public static CWnd* FocusedWindow;

    public static void AcPp3dProjectChanged() { ProjectChanges++; }

    public static void AcPp3dSynchDwg(AcDbDatabase* pDb) { SynchedDatabase = pDb; }

    // the active document's drawing view, or null where there is none
    public static CView* acedGetAcadDwgView()
    {
        return Application.DocumentManager.MdiActiveDocument == null ? null : (CView*)s_dwgView;
    }

    /// <summary>
    /// This only records the window, unlike Win32 SetFocus, which moves the keyboard focus.
    /// </summary>
    public static void SetFocus(CWnd* pWnd) { FocusedWindow = pWnd; }
}

/*
 * Passes native editor pointers and null-terminated wide strings to managed plant APIs, wrapping
 * them first as managed documents or strings. It answers project questions: whether a piping part
 * exists and whether a document belongs to the current piping project. It also raises command
 * warnings, shows a missing-spec dialog and forwards UI setting changes to the managed settings
 * object held by a native reactor.
 */
using System;

namespace PnP3dMain
{
    internal static class Module1
    {
        internal static bool has3dProjectPart()
        {
            var project = Autodesk.ProcessPower.PlantInstance.PlantApplication.CurrentProject;
            // With no open project there are no parts to check, so this reports false.
            if (project == null)
            {
                return false;
            }

            return project.ProjectParts.Contains("Piping");
        }

        internal static unsafe bool documentBelongToCurrent3dProject(AcApDocument* pDoc)
        {
            if (pDoc == null)
            {
                return false;
            }

            // Both strings must be assigned before they are passed by ref; the call fills in the
            // part name.
            string projectInfo = string.Empty;
            string partName = string.Empty;
            var document = Autodesk.AutoCAD.ApplicationServices.Document.Create(new IntPtr(pDoc));
            // Both tests must pass: the project lookup returns non-null, and the part name equals
            // "piping", ignoring case.
            return Autodesk.ProcessPower.ProjectManager.PnPProjectUtils.DoesDocumentBelongToCurrentProject(document, ref partName, ref projectInfo) != null
                && string.Compare(partName, "piping", true) == 0;
        }

        internal static bool migrationInProgress()
        {
            return Autodesk.ProcessPower.ProjectManager.PnPProjectUtils.MigrationInProgress;
        }

        internal static unsafe bool acppCommandCheckWarning(char* cmdName)
        {
            // The string constructor copies characters up to the first null character.
            return Autodesk.ProcessPower.PnPUtilMgd.CommandChecking.CommandCheckWarning(new string(cmdName));
        }

        internal static unsafe void ShowPipeSpecificationNotLoadedAlertDialog(char* spec)
        {
            Autodesk.ProcessPower.PnP3dCommonUIMgd.TaskDialogs.ShowPipeSpecificationNotLoadedAlertDialog(null, new string(spec));
        }

        internal static unsafe void OnEditorNotification(AcEditorReactor* e)
        {
        }

        internal static unsafe void OnDatabaseNotification(AcEditorReactor2* e, AcDbDatabase* pDwg)
        {
        }

        internal static unsafe void OnDatabaseNotification2(AcEditorReactor2* e, AcDbDatabase* pDwg)
        {
        }

        internal static unsafe void OnDatabaseNotification3(AcEditorReactor2* e, AcDbDatabase* pDwg)
        {
        }

        internal static unsafe void OnLayoutSwitching(AcEditorReactor2* e, char* oldLayoutName, char* newLayoutName)
        {
        }

        internal static unsafe void OnDwgViewResized(AcEditorReactor2* e, int hwndDwgView)
        {
        }

        internal static void InvalidateDialogTracking()
        {
            Autodesk.ProcessPower.Windows.ModelessDialogManager.InvalidateTracking();
        }

        internal static unsafe void RaiseUISettingChanged(AcPp3dUISettingsReactorMgd* pMgd, AcPp3dUISettingsReactor.ESetting type)
        {
            // p_managed holds a GCHandle to the managed settings object; the cast throws if the
            // handle's target is another type.
            var reactor = (Autodesk.ProcessPower.P3dUI.UISettings)System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(pMgd->p_managed)).Target;
            // The enum is converted by its numeric value, so the native and managed setting enums
            // must use the same numbering.
            reactor.RaiseSettingChanged((Autodesk.ProcessPower.P3dUI.UISettings.SettingType)type);
        }
    }
}

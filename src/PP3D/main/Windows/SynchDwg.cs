/*
 * Passes project changes and a drawing's native database pointer on to Module1's native
 * synchronization calls.
 */
using System;

namespace Autodesk.ProcessPower.P3dUI
{
    public class SynchDwg
    {
        public static void ProjectChanged() { Module1.AcPp3dProjectChanged(); }

        public static unsafe void Execute(Autodesk.AutoCAD.DatabaseServices.Database dwg)
        {
            // extract the unmanaged database pointer from dwg
            Module1.AcPp3dSynchDwg((AcDbDatabase*)dwg.UnmanagedObject.ToPointer());
        }
    }
}

/*
 * Wraps a native AcPp3dUISettings object and raises OnSettingChanged when its native reactor
 * reports a change. The reactor holds a GCHandle to this object, so this object cannot be
 * collected until Dispose frees that handle.
 */
using System;
using System.Runtime.InteropServices;
using pn = Autodesk.ProcessPower;
using System.Windows;

namespace Autodesk.ProcessPower.P3dUI
{
    public class PnP3dInteropService
    {
    }

    public partial class UISettings : IDisposable
    {
        /// <summary>
        /// Nine anchor positions, numbered row by row from top-left 0 to bottom-right 8.
        /// </summary>
        public enum JustType
        {
            TL = 0,
            TC = 1,
            TR = 2,
            CL = 3,
            CC = 4,
            CR = 5,
            BL = 6,
            BC = 7,
            BR = 8,
        }

        public enum ProjectUnit
        {
            Undefined = 0,
            Mm = 1,
            Inch = 2,
        }

        public enum GripEditMode
        {
            PipeSegment,
            PipeLine
        }

        public enum SettingType
        {
            /// <summary>
            /// The LowerBound and UpperBound members enclose compass settings (1–9) and piping
            /// settings (12–22); the values from 24 up fall outside both ranges.
            /// </summary>
            CompassLowerBound = 0,
            CompassColor = 1,
            CompassDiameter = 2,
            CompassEnabled = 3,
            CompassSnapEnabled = 4,
            CompassSnapIncrement = 5,
            CompassTickmarkEnabled = 6,
            CompassTickmarkIncrement = 7,
            CompassToleranceRoutingEnabled = 8,
            CompassToleranceSnapIncrement = 9,
            CompassUpperBound = 10,
            PipingLowerBound = 11,
            Spec = 12,
            Size = 13,
            Offset = 14,
            OffsetConnect = 15,
            Elevation = 16,
            Slope = 17,
            Cutback = 18,
            Stubin = 19,
            LineNumber = 20,
            LineNumberList = 21,
            ThresholdAngle = 22,
            PipingUpperBound = 23,
            GripEditMode = 24,
            DisplayMarkers = 25,
            DisplayInsulation = 26,
            DisplayPlaceholder = 27,
            DisplayNativeSize = 28,
            OrthoViewName = 29,
            OrthoViewType = 30,
            OrthoViewScale = 31,
        }

        public delegate void SettingChangedEventHandler(object sender, SettingType type);
        public event SettingChangedEventHandler OnSettingChanged;
        
        protected unsafe AcPp3dUISettings* m_pUISettings;
        protected unsafe AcPp3dUISettingsReactorMgd* m_pReactor;

        public unsafe UISettings(AcPp3dUISettings* pUISettings)
        {
            m_pUISettings = pUISettings;
            // Allocated in unmanaged memory so the native side keeps a fixed address; CleanUp
            // frees it.
            m_pReactor = (AcPp3dUISettingsReactorMgd*)Marshal.AllocHGlobal(sizeof(AcPp3dUISettingsReactorMgd));
            // A normal GCHandle keeps this object alive and lets the native reactor get back to it
            // through p_managed.
            m_pReactor->p_managed = GCHandle.ToIntPtr(GCHandle.Alloc(this)).ToPointer();
            m_pUISettings->addReactor(m_pReactor);
        }

        protected unsafe void CleanUp()
        {
            if (m_pReactor != null)
            {
                // Detached before the memory is freed so the settings object never holds a pointer
                // to freed memory; setting the field to null afterwards makes later calls do
                // nothing.
                m_pUISettings->removeReactor(m_pReactor);
                GCHandle.FromIntPtr(new IntPtr(m_pReactor->p_managed)).Free();
                Marshal.FreeHGlobal(new IntPtr(m_pReactor));
                m_pReactor = null;
            }
        }

        public void RaiseSettingChanged(SettingType type)
        {
            // Copied to a local so that a handler removed during the check cannot leave a null
            // delegate to call.
            SettingChangedEventHandler del = OnSettingChanged;
            if (del != null)
            {
                del(this, type);
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Nothing is released when disposing is false.
            if (disposing)
            {
                CleanUp();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    
    }
}

namespace Autodesk.ProcessPower.Windows
{
    /// <summary>
    /// Takes ValueType so InvalidateTracking can pass a boxed KeyValuePair through
    /// Dispatcher.BeginInvoke.
    /// </summary>
    internal delegate void UpdateLocationDelegate(System.ValueType pair);
}

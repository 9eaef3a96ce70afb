/*
 * Keeps one modeless WPF dialog per AutoCAD document and can place it beside a tracked 3D point on
 * screen. ModelessDialogManager holds the static document-to-MapItem map and hooks window,
 * document and editor events when a dialog is associated. On each move or resize, MapItem projects
 * TrackPos and TrackPos + TrackVec through the active view, picks the quadrant that stays inside
 * the screen's working area and turns the BeakyBorder beak toward the point. Callers queue
 * ModelessEventBase objects with SendModelessInterrupt and read them back in order with
 * GetNextEvent. Closing the dialog, which also happens when its document is destroyed or its
 * editor goes quiescent, removes the map entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using acAp = Autodesk.AutoCAD.ApplicationServices;
using acDb = Autodesk.AutoCAD.DatabaseServices;
using acEd = Autodesk.AutoCAD.EditorInput;
using acGeom = Autodesk.AutoCAD.Geometry;

namespace Autodesk.ProcessPower.Windows
{
    /// <summary>
    /// Carries an integer reason code from SendModelessInterrupt to whoever reads it with
    /// GetNextEvent.
    /// </summary>
    public class ModelessEventBase
    {
        private int m_reason;

        public ModelessEventBase(int reason) { m_reason = reason; }

        public int Reason {get{ return m_reason; }}
    }

    internal partial class MapItem
    {
        /// <summary>
        /// The window this entry positions and closes, and the value FindDocument matches against.
        /// </summary>
        public System.Windows.Window Dialog;
        /// <summary>
        /// Pending interrupts for this dialog, read first in, first out.
        /// </summary>
        protected Queue<ModelessEventBase> m_events;
        /// <summary>
        /// Set by InvalidateTracking or by DialogMoved, and cleared by UpdateLocation just before
        /// it moves the dialog.
        /// </summary>
        public bool NeedUpdate;
        /// <summary>
        /// Whether the dialog currently moves with the tracked point; the user can turn it off by
        /// dragging the dialog away, and it is turned on again when the dialog is dropped over the
        /// point.
        /// </summary>
        public bool Follow;
        /// <summary>
        /// Stays at the bFollow value given at construction and decides whether DialogMoved may
        /// turn Follow back on.
        /// </summary>
        public bool Tracking;
        /// <summary>
        /// World point the dialog points at; TrackVec offsets from it to the corner where the
        /// dialog is anchored.
        /// </summary>
        public acGeom.Point3d TrackPos;
        public acGeom.Vector3d TrackVec;

        public MapItem(Window dlg, acGeom.Point3d pos, acGeom.Vector3d vec, [MarshalAs(UnmanagedType.U1)] bool bFollow)
        {
            Dialog = dlg;
            m_events = new Queue<ModelessEventBase>();
            TrackPos = pos;
            TrackVec = vec;
            NeedUpdate = false;
            Follow = bFollow;
            Tracking = bFollow;
        }

        public void QueueEvent(ModelessEventBase e) { m_events.Enqueue(e); }

        public ModelessEventBase GetNextEvent()
        {
            // Returns null, not an exception, when nothing is queued.
            if (m_events.Count > 0) { return m_events.Dequeue(); }
            return null;
        }

        public void ClearEvents() { m_events.Clear(); }

        public void UpdateDialogLocation()
        {
            UpdateDialogLocation(new Size(Dialog.ActualWidth, Dialog.ActualHeight));
        }

        // puts the dialog at dialogLoc, on the side that keeps it inside the screen's working area, its beak at the tracked point
        public void UpdateDialogLocation(Size sz)
        {
            System.Drawing.Point loc;
            System.Drawing.Point dialogLoc;
            if (GetGDI(out loc, out dialogLoc))
            {
                PresentationSource source = PresentationSource.FromVisual(Dialog);
                if (source != null)
                {
                    Rect workingArea = GetScreenWorkingAreaFromPoint(loc);
                    // WPF sizes are device-independent units, but the screen points are in device
                    // pixels, so the size is converted first. For example, with dialogLoc.X =
                    // 1800, a 300-pixel width and a working area ending at 1920, 2100 > 1920 flips
                    // the dialog left to X = 1500, and with no vertical overflow the beak goes
                    // TopRight.
                    Vector szUnit = source.CompositionTarget.TransformToDevice.Transform(new Vector(sz.Width, sz.Height));
                    // An empty working area means no screen was found, and the dialog keeps the
                    // down-right quadrant.
                    bool left = !workingArea.IsEmpty && dialogLoc.X + szUnit.X > workingArea.Right;
                    bool up = !workingArea.IsEmpty && dialogLoc.Y + szUnit.Y > workingArea.Bottom;
                    Point ptUnit = new Point(left ? dialogLoc.X - szUnit.X : dialogLoc.X, up ? dialogLoc.Y - szUnit.Y : dialogLoc.Y);
                    // Converted back to WPF units because Window.Left and Top are not in device
                    // pixels.
                    Point pt = source.CompositionTarget.TransformFromDevice.Transform(ptUnit);
                    Dialog.Left = pt.X;
                    Dialog.Top = pt.Y;
                    BeakyBorder wrapper = Dialog.Content as BeakyBorder;
                    if (wrapper != null)
                    {
                        wrapper.Beak = up ? (left ? BeakPlacement.BottomRight : BeakPlacement.BottomLeft) : (left ? BeakPlacement.TopRight : BeakPlacement.TopLeft);
                    }
                }
            }
        }

        // the tracked point and the point TrackPos + TrackVec on the screen, in device pixels, through the active document's view
        public bool GetGDI(out System.Drawing.Point loc, out System.Drawing.Point dialogLoc)
        {
            acAp.Document doc = acAp.Application.DocumentManager.MdiActiveDocument;
            // Returning false leaves every caller without a position, so the dialog is not moved
            // while no document is active.
            if (doc == null)
            {
                loc = dialogLoc = System.Drawing.Point.Empty;
                return false;
            }
            loc = doc.View.WorldToScreen(TrackPos);
            dialogLoc = doc.View.WorldToScreen(TrackPos + TrackVec);
            return true;
        }

        public void DialogMoved()
        {
            System.Drawing.Point loc;
            System.Drawing.Point dialogLoc;
            if (GetGDI(out loc, out dialogLoc))
            {
                PresentationSource source = PresentationSource.FromVisual(Dialog);
                if (source != null)
                {
                    Rect workingArea = GetScreenWorkingAreaFromPoint(loc);
                    // With no known working area a move changes nothing, and neither does a drop
                    // whose top-left corner lies off that area.
                    if (!workingArea.IsEmpty)
                    {
                        Matrix toDevice = source.CompositionTarget.TransformToDevice;
                        Vector sz = new Vector(Dialog.ActualWidth, Dialog.ActualHeight);
                        Vector szUnit = toDevice.Transform(sz);
                        Point pt = new Point(Dialog.Left, Dialog.Top);
                        Point ptUnit = toDevice.Transform(pt);
                        Rect uiBounds = new Rect(ptUnit, szUnit);
                        if (workingArea.Contains(uiBounds.TopLeft))
                        {
                            if (Follow)
                            {
                                // 12.0 * 16.0 is 192 device pixels. For example, a right edge at
                                // 100 with the point at X = 400 leaves a 300-pixel gap, so
                                // following stops. Only horizontal distance is tested.
                                if ((uiBounds.Right < loc.X && (loc.X - uiBounds.Right) > (12.0 * 16.0)) ||
                                    (uiBounds.Left > loc.X && (uiBounds.Left - loc.X) > (12.0 * 16.0)))
                                {
                                    Follow = false;
                                    BeakyBorder wrapper = Dialog.Content as BeakyBorder;
                                    if (wrapper != null) { wrapper.Beak = BeakPlacement.TopLeft; }
                                }
                            } else
                            {
                                // Dropping the dialog so that it covers the tracked point resumes
                                // following, but only for dialogs associated with following on.
                                bool follow = Tracking && uiBounds.Contains(loc.X, loc.Y);
                                Follow = follow;
                                NeedUpdate = follow;
                            }
                        }
                    }
                }
            }
        }

        protected static Rect GetScreenWorkingAreaFromPoint(System.Drawing.Point loc)
        {
            System.Windows.Forms.Screen scrn = System.Windows.Forms.Screen.FromPoint(loc);
            if (scrn != null) 
            {
                return new Rect(scrn.WorkingArea.Left, scrn.WorkingArea.Top, scrn.WorkingArea.Width, scrn.WorkingArea.Height);
            }
            return Rect.Empty;
        }
    }

    public partial class ModelessDialogManager 
    {
        /// <summary>
        /// Created on the first Associate call together with the single DocumentToBeDestroyed
        /// subscription; stays null until then, which every reader checks.
        /// </summary>
        private static Dictionary<acAp.Document, MapItem> m_docWinMap;

        public static void Associate(Window dlg, acAp.Document doc, acGeom.Point3d pos, acGeom.Vector3d vec)
        {
            Associate(dlg, doc, pos, vec, true);
        }

        /// <summary>
        /// A zero point and vector with following off, so the dialog is never placed by tracking
        /// and DialogMoved cannot turn following on.
        /// </summary>
        public static void Associate(Window dlg, acAp.Document doc)
        {
            acGeom.Vector3d vec = new acGeom.Vector3d(0.0, 0.0, 0.0);
            acGeom.Point3d pos = new acGeom.Point3d(0.0, 0.0, 0.0);
            Associate(dlg, doc, pos, vec, false);
        }

        public static void Associate(Window dlg, acAp.Document doc, acGeom.Point3d pos, acGeom.Vector3d vec, [MarshalAs(UnmanagedType.U1)] bool bFollow)
        {
            if (m_docWinMap == null)
            {
                m_docWinMap = new Dictionary<acAp.Document, MapItem>();
                acAp.Application.DocumentManager.DocumentToBeDestroyed += OnDocumentToBeDestroyed;
            }
            MapItem item = new MapItem(dlg, pos, vec, bFollow);
            // Replaces any earlier entry for the same document, so each document maps to one
            // dialog at a time.
            m_docWinMap[doc] = item;
            dlg.Closing += OnClosing;
            // The lambdas capture this item, so window events keep updating it even if it is later
            // replaced in the map.
            dlg.LocationChanged += delegate { item.DialogMoved(); };
            dlg.SizeChanged += delegate
            {
                if (item.Follow) { item.UpdateDialogLocation(); }
            };
            // Subscribed on every Associate call; Dissociate(Window) removes one subscription.
            doc.Editor.EnteringQuiescentState += OnEnteringQuiescentState;
        }

        public static void SetNewTrackingLocation(Window dlg, acGeom.Point3d pos, acGeom.Vector3d vec)
        {
            SetNewTrackingLocation(dlg, pos, vec, false);
        }

        public static void SetNewTrackingLocation(Window dlg, acGeom.Point3d pos, acGeom.Vector3d vec, [MarshalAs(UnmanagedType.U1)] bool bFollow)
        {
            acAp.Document doc = FindDocument(dlg);
            if (doc != null)
            {
                // The indexer cannot throw here because FindDocument only returns keys taken from
                // the map.
                MapItem item = m_docWinMap[doc];
                item.TrackPos = pos;
                item.TrackVec = vec;
                // Passing false leaves Follow as it was rather than turning it off.
                if (bFollow) { item.Follow = true; }
                if (item.Follow) { item.UpdateDialogLocation(); }
            }
        }

        public static void Dissociate(acAp.Document doc)
        {
            MapItem item = null;
            if (m_docWinMap != null)
            {
                if (m_docWinMap.TryGetValue(doc, out item))
                {
                    // Closing raises OnClosing, which removes the entry, so the map is never
                    // changed during this lookup.
                    item.Dialog.Close();
                }
            }
        }

        public static void Dissociate(Window dlg)
        {
            acAp.Document doc = FindDocument(dlg);
            if (doc != null)
            {
                doc.Editor.EnteringQuiescentState -= OnEnteringQuiescentState;
                m_docWinMap.Remove(doc);
            }
        }

        private static acAp.Document FindDocument(Window dlg)
        {
            if (m_docWinMap != null)
            {
                // Linear search by reference; returns null when the window was never associated or
                // its entry was already removed.
                foreach (KeyValuePair<acAp.Document, MapItem> pair in m_docWinMap)
                {
                    if (pair.Value.Dialog == dlg) { return pair.Key; }
                }
            }
            return null;
        }

        public static void SendModelessInterrupt(int reason, [MarshalAs(UnmanagedType.U1)]bool switchFocus) { SendModelessInterrupt(new ModelessEventBase(reason), switchFocus); }

        public static void SendModelessInterrupt(int reason) { SendModelessInterrupt(new ModelessEventBase(reason), true); }

        public static void SendModelessInterrupt(ModelessEventBase e) { SendModelessInterrupt(e, true);  }

        public static unsafe void SendModelessInterrupt(ModelessEventBase e, [MarshalAs(UnmanagedType.U1)] bool switchFocus)
        {
            acAp.Document doc = acAp.Application.DocumentManager.MdiActiveDocument;
            MapItem item = null;
            // Events go only to the active document's dialog and are dropped when it has none.
            if (m_docWinMap != null && doc != null && m_docWinMap.TryGetValue(doc, out item))
            {
                item.QueueEvent(e);
                if (switchFocus)
                {
                    // Hands keyboard focus back to the drawing view so the command waiting on the
                    // interrupt can read it.
                    CView* acadView = Module1.acedGetAcadDwgView();
                    if (acadView != null) { Module1.SetFocus((CWnd*)acadView); }
                }
            }
        }

        // the drawing's view changed: each following dialog moves to its point again, on its own thread
        public static void InvalidateTracking()
        {
            if (m_docWinMap != null)
            {
                foreach (KeyValuePair<acAp.Document, MapItem> pair in m_docWinMap)
                {
                    pair.Value.NeedUpdate = true;
                    // The KeyValuePair is boxed as a ValueType to fit UpdateLocationDelegate. Each
                    // call runs later on the dialog's dispatcher, and NeedUpdate lets a queued
                    // call skip the move if the flag was cleared in the meantime.
                    pair.Value.Dialog.Dispatcher.BeginInvoke(new UpdateLocationDelegate(UpdateLocation), pair);
                }
            }
        }

        private static void UpdateLocation(ValueType pair)
        {
            MapItem item = ((KeyValuePair<acAp.Document, MapItem>)pair).Value;
            // A dialog that is not following keeps its place even though NeedUpdate was set for
            // it.
            if (item.Follow && item.NeedUpdate)
            {
                item.NeedUpdate = false;
                item.UpdateDialogLocation();
            }
        }

        public static ModelessEventBase GetNextEvent(acAp.Document doc)
        {
            MapItem item = null;
            if (m_docWinMap != null)
            {
                // A null document means the active one.
                if (doc == null) { doc = acAp.Application.DocumentManager.MdiActiveDocument; }
                if (doc != null)
                {
                    if (m_docWinMap.TryGetValue(doc, out item))
                    {
                        return item.GetNextEvent();
                    }
                }
            }
            return null;
        }

        protected static void OnDocumentToBeDestroyed(object sender, acAp.DocumentCollectionEventArgs e)
        {
            MapItem item = null;
            acAp.Document doc = e.Document;
            if (m_docWinMap != null)
            {
                if (m_docWinMap.TryGetValue(doc, out item))
                {
                    item.Dialog.Close();
                }
            }
        }

        /// <summary>
        /// Closes the document's dialog whenever its editor goes quiescent, such as after a command
        /// ends.
        /// </summary>
        protected static void OnEnteringQuiescentState(object sender, EventArgs e)
        {
            acEd.Editor ed = sender as acEd.Editor;
            if (ed != null)
            {
                acAp.Document doc = ed.Document;
                MapItem item = null;
                if (m_docWinMap != null)
                {
                    if (m_docWinMap.TryGetValue(doc, out item))
                    {
                        item.Dialog.Close();
                    }
                }
            }
        }

        protected static unsafe void OnClosing(object sender, CancelEventArgs e)
        {
            Window dlg = sender as Window;
            if (dlg != null) 
            { 
                // The close is not cancelled; the entry and the editor subscription are removed
                // first, then focus goes back to the drawing view.
                Dissociate(dlg);
                CView* acadView = Module1.acedGetAcadDwgView();
                if (acadView != null) { Module1.SetFocus((CWnd*)acadView); }
            }
        }
    }
}

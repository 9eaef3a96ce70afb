// Stand-in for the AutoCAD managed API (the host, a CAD system, is not rebuilt): only the members that src/ calls.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point3d operator +(Point3d pt, Vector3d vec) { return new Point3d(pt.X + vec.X, pt.Y + vec.Y, pt.Z + vec.Z); }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class Database
    {
        // the native AcDbDatabase that this drawing wraps
        public IntPtr UnmanagedObject { get; } = System.Runtime.InteropServices.Marshal.AllocHGlobal(1);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        private static readonly Dictionary<IntPtr, Document> s_documents = new Dictionary<IntPtr, Document>();

        private Document() { Editor = new EditorInput.Editor(this); }

        public EditorInput.Editor Editor { get; }

        public DrawingView View { get; } = new DrawingView();

        // the managed Document of a native AcApDocument: the same one for the same pointer
        public static Document Create(IntPtr unmanagedPointer)
        {
            Document doc;
            if (!s_documents.TryGetValue(unmanagedPointer, out doc))
            {
                doc = new Document();
                s_documents.Add(unmanagedPointer, doc);
            }
            return doc;
        }
    }

    // The drawing's view in plan, unrotated: where the drawing's origin lies on the screen and how many pixels a unit takes.
    public class DrawingView
    {
        public System.Drawing.Point ScreenOrigin;
        public double PixelsPerUnit = 1.0;

        public System.Drawing.Point WorldToScreen(Point3d pt)
        {
            return new System.Drawing.Point((int)Math.Round(ScreenOrigin.X + pt.X * PixelsPerUnit), (int)Math.Round(ScreenOrigin.Y - pt.Y * PixelsPerUnit));
        }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }

        public Document Document { get; }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }

        /// <summary>
        /// This stub never raises the event, unlike AutoCAD, which raises it before a document is
        /// closed.
        /// </summary>
        public event EventHandler<DocumentCollectionEventArgs> DocumentToBeDestroyed;
    }

    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        internal Editor(ApplicationServices.Document document) { Document = document; }

        public ApplicationServices.Document Document { get; }

        /// <summary>
        /// This stub never raises the event, unlike AutoCAD, which raises it when the editor goes
        /// idle.
        /// </summary>
        public event EventHandler EnteringQuiescentState;
    }
}

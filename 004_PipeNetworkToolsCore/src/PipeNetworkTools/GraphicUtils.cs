using System;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;


namespace PipeNetworkTools
{
    /// <summary>
    /// Provides static utility methods for drawing and managing temporary 2D graphics markers in AutoCAD drawings.
    /// These markers are intended for visual indication of points and are typically used to highlight locations or
    /// annotations during runtime. All drawing methods operate within the context of the active AutoCAD document and
    /// database, and marker geometry is automatically managed to avoid persistent changes to the drawing database.
    /// </summary>
    /// <remarks>GraphicUtils is designed for scenarios where transient visual feedback is required, such
    /// as interactive tools or debugging visualizations. Markers created by this class are not saved as permanent
    /// entities in the drawing and are intended to be erased using the provided methods. All methods assume that an
    /// AutoCAD editor session is active; behavior is undefined if no document or database is available. Thread safety
    /// is not guaranteed, as methods depend on AutoCAD global state and marker collections are managed statically.
    /// </remarks>
    public class GraphicUtils
    {
        /// <summary>
        /// Collection of drawable markers. 
        /// </summary>
        public static DBObjectCollection _markers;
        /// <summary>
        /// Collection of circle markers 
        /// </summary>
        public static DBObjectCollection _circleMarks;

        /// <summary>
        /// Removes all transient cross drawn by the previuos static Method.
        /// </summary>
        public static void ClearCrossMarks()
        {
            // Each marker must be erased from the TransientManager before it is disposed,
            // otherwise the graphics system keeps a reference to a disposed object.
            TransientManager tm = TransientManager.CurrentTransientManager;
            IntegerCollection icol = new IntegerCollection();

            if (_markers != null)
            {
                // The collection is cleared, so a second call does not erase and dispose the same
                // objects again; the Draw methods replace it right after.
                foreach (DBObject acDBObj in _markers)
                {
                    tm.EraseTransient(acDBObj, icol);
                    acDBObj.Dispose();
                }
                _markers.Clear();
            }
        }

        /// <summary>
        /// Removes all transient circle markers drawn by the previous static method.
        /// </summary>
        public static void ClearCircleMarks()
        {
            TransientManager tm = TransientManager.CurrentTransientManager;
            IntegerCollection icol = new IntegerCollection();

            if (_circleMarks != null)
            {
                foreach (DBObject acDBObj in _circleMarks)
                {
                    tm.EraseTransient(acDBObj, icol);
                    acDBObj.Dispose();
                }
                _circleMarks.Clear();
            }
        }

        /// <summary>
        /// Draws a cross marker, that extends right, left, top and bottom from the given point.
        /// The cross and the text display the provided elevation value (passed in as string convenience).
        /// </summary>
        /// <param name="myDwg">The document this mark should be drawn in.</param>
        /// <param name="FromPnt">The point the cross will have it's org. at.</param>
        /// <param name="elev">The value of the elevation to display next to the point.</param>
        /// <param name="dAng">Not used; the cross is always drawn axis-aligned.</param>
        public static void DrawNewCrossMarker(Autodesk.AutoCAD.ApplicationServices.Document myDwg, Point3d FromPnt, String elev, double dAng)
        {
            // The previous cross must be cleared before _markers is reassigned; otherwise the old
            // transients lose their last reference and stay on screen.
            ClearCrossMarks();  //remove previous, if any
            _markers = new DBObjectCollection();
            // Start a transaction
            using (Transaction tr = myDwg.Database.TransactionManager.StartTransaction())
            {
                IntegerCollection icol = new IntegerCollection();
                TransientManager tm = TransientManager.CurrentTransientManager;
                // The marker size follows the current view height, so markers look the same size
                // at any zoom. For example, VIEWSIZE 100 gives a scale of 20, arms 2 long, and
                // text 4 high placed 8 to the right.
                double scale = System.Convert.ToDouble(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("VIEWSIZE")) * 0.2;

                // Define the markers
                Point3d dwgPt1 = GenACADFunctions.PolarPoints3D(FromPnt, Math.PI * 2, scale * 0.1);
                Point3d dwgPt2 = GenACADFunctions.PolarPoints3D(FromPnt, Math.PI * 0.5, scale * 0.1);
                Point3d dwgPt3 = GenACADFunctions.PolarPoints3D(FromPnt, Math.PI * 1, scale * 0.1);
                Point3d dwgPt4 = GenACADFunctions.PolarPoints3D(FromPnt, Math.PI * 1.5, scale * 0.1);

                // Define a line as cross hair
                Line acLine01 = new Line(FromPnt, dwgPt1);
                acLine01.Color = Color.FromRgb(255, 0, 0);
                _markers.Add(acLine01);
                // The value 128 is the viewport number passed to the TransientManager, and the
                // empty IntegerCollection is passed along with it. The lines are never added to
                // the database, which is why the transaction has nothing to save.
                tm.AddTransient(acLine01, TransientDrawingMode.DirectShortTerm, 128, icol);

                // Define a line as cross hair
                Line acLine02 = new Line(FromPnt, dwgPt2);
                acLine02.Color = Color.FromRgb(255, 0, 0);
                _markers.Add(acLine02);
                tm.AddTransient(acLine02, TransientDrawingMode.DirectShortTerm, 128, icol);

                Line acLine03 = new Line(FromPnt, dwgPt3);
                acLine03.Color = Color.FromRgb(255, 0, 0);
                _markers.Add(acLine03);
                tm.AddTransient(acLine03, TransientDrawingMode.DirectShortTerm, 128, icol);

                Line acLine04 = new Line(FromPnt, dwgPt4);
                acLine04.Color = Color.FromRgb(255, 0, 0);
                _markers.Add(acLine04);
                tm.AddTransient(acLine04, TransientDrawingMode.DirectShortTerm, 128, icol);

                Point3d textLoc = GenACADFunctions.PolarPoints3D(FromPnt, Math.PI * 2, scale * 0.4);

                DBText acText = new DBText();
                acText.Position = textLoc;
                acText.Height = scale * 0.2;
                acText.Color = Color.FromRgb(255, 0, 0);
                acText.TextString = elev;
                _markers.Add(acText);
                tm.AddTransient(acText, TransientDrawingMode.DirectShortTerm, 128, icol);
                // Commit writes nothing here, because no object was appended to the database.
                tr.Commit();
            }
        }

        /// <summary>
        /// Draws a circle marker at the given point.
        /// </summary>
        /// <param name="myDwg">The document this mark should be drawn in.</param>
        /// <param name="FromPnt">The center point of the circle.</param>
        public static void DrawNewCircleMarker(Autodesk.AutoCAD.ApplicationServices.Document myDwg, Point3d FromPnt)
        {
            // This clears the previous circle marks before _circleMarks is replaced.
            ClearCircleMarks();  //remove previous, if any
            _circleMarks = new DBObjectCollection();
            // Start a transaction
            using (Transaction tr = myDwg.Database.TransactionManager.StartTransaction())
            {
                IntegerCollection icol = new IntegerCollection();
                TransientManager tm = TransientManager.CurrentTransientManager;
                double scale = System.Convert.ToDouble(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("VIEWSIZE")) * 0.2;
                Circle acCirc = new Circle();
                acCirc.Center = FromPnt;
                // The diameter is 0.02 × VIEWSIZE. For example, VIEWSIZE 100 gives a diameter of
                // 2.
                acCirc.Diameter = scale * 0.1;
                acCirc.Color = Color.FromRgb(255, 0, 0);
                _circleMarks.Add(acCirc);
                tm.AddTransient(acCirc, TransientDrawingMode.DirectShortTerm, 128, icol);
                tr.Commit();
            }
        }

        /// <summary>
        /// Draws multiple circle markers at the specified points.
        /// </summary>
        /// <param name="myDwg">The document this mark should be drawn in.</param>
        /// <param name="PtColl">The collection of (3d) points where the markers will be drawn.</param>
        public static void DrawNewMultiCircleMarker(Autodesk.AutoCAD.ApplicationServices.Document myDwg, Point3dCollection PtColl)
        {
            // The old transients are cleared before _circleMarks is replaced.
            ClearCircleMarks();  //remove previous, if any
            _circleMarks = new DBObjectCollection();
            // Start a transaction
            using (Transaction tr = myDwg.Database.TransactionManager.StartTransaction())
            {
                IntegerCollection icol = new IntegerCollection();
                TransientManager tm = TransientManager.CurrentTransientManager;
                double scale = System.Convert.ToDouble(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("VIEWSIZE")) * 0.2;
                // An empty collection draws nothing and leaves _circleMarks empty.
                foreach (Point3d pt in PtColl)
                {
                    Circle acCirc = new Circle();
                    acCirc.Center = pt;
                    acCirc.Diameter = scale * 0.1;
                    acCirc.Color = Color.FromRgb(255, 0, 0);
                    _circleMarks.Add(acCirc);
                    tm.AddTransient(acCirc, TransientDrawingMode.DirectShortTerm, 128, icol);
                }
                tr.Commit();
            }
        }
    }
}

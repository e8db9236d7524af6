/*
 * Drags a polyline so that its start point follows the cursor, turned by 0.05 rad, and offers
 * keywords that show a message box and restart the drag. The database, transaction, polyline and
 * keyword flag are static. The constructor must therefore run once before Jig can rebuild a jig
 * from them, and Sampler, Update and the loop in Jig all share kword.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System.Windows.Media.Media3D;
using Autodesk.AutoCAD.Windows;

namespace RalveTro
{
    public class ClothoidJig : EntityJig
    {
        /// <summary>
        /// kword is true after a keyword pick; Update then leaves the polyline alone and Jig keeps
        /// dragging.
        /// </summary>
        static bool kword = false;
        Point3d _pt0 = new Point3d();
        Point3d _origin = new Point3d();
        Point3d _tangent = new Point3d();
        double _A = 0;
        /// <summary>
        /// _angle is the rotation this instance has already applied.
        /// </summary>
        double _angle = 0;
        static Database _db;
        static Transaction _tr;
        public static Polyline _pl;

        public ClothoidJig(Database db, Transaction trans, Entity ent) : base(ent)
        {
            _db = db;
            _tr = trans;
            _pl = (Polyline)ent;
            _origin = _pl.StartPoint;
        }

        /// <summary>
        /// Jig builds a fresh instance, so _angle restarts at 0 and each call turns the shared
        /// polyline another 0.05 rad on its first update. Without an earlier constructor call _pl
        /// is null, and the resulting exception becomes false.
        /// </summary>
        public static bool Jig()
        {
            try
            {
                Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
                var jig = new ClothoidJig(_db, _tr, _pl);
                PromptResult res;
                do
                {
                    // The drag repeats while the last pick was a keyword; a picked point or Cancel
                    // ends it, and both return true.
                    res = ed.Drag(jig);
                  } while (res.Status != PromptStatus.Cancel && kword);
                return true;
            } catch { return false; }
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var jigOpts = new JigPromptPointOptions("\nSelect clothoid properties to change:");
            jigOpts.Keywords.Add("A");
            jigOpts.Keywords.Add("Length");
            jigOpts.Keywords.Add("Radius");
            jigOpts.Keywords.Add("ROtate");
            jigOpts.UseBasePoint = true;

            // Get the point, which will be passed to the Update()
            // function when the sampler is called
            PromptPointResult res = prompts.AcquirePoint(jigOpts);
            // A keyword shows its message, sets kword and falls through to return OK.
            if (res.Status == PromptStatus.Keyword)
            {
                switch (res.StringResult)
                {
                    case "A":
                        System.Windows.Forms.MessageBox.Show("Change A parameter:");
                        break;
                    case "Length":
                        System.Windows.Forms.MessageBox.Show("Change L value:");
                        break;
                    case "Radius":
                        System.Windows.Forms.MessageBox.Show("Change R value:");
                        break;
                    case "ROtate":
                        System.Windows.Forms.MessageBox.Show("Rotate polyline:");
                        break;
                }
                kword = true;
            }
            else if (res.Status == PromptStatus.OK) { _pt0 = res.Value; kword = false; return SamplerStatus.OK; }

            if (res.Status == PromptStatus.Cancel) return SamplerStatus.Cancel;

            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            if (kword) return false;
            // The displacement moves the polyline's start onto the picked point.
            _pl.TransformBy(Matrix3d.Displacement(_pl.StartPoint.GetVectorTo(_pt0)));
            // Then it is turned about the cursor by what is left of 0.05 rad, so it ends 0.05 rad
            // from where the drag began however often the update runs.
            _pl.TransformBy(Matrix3d.Rotation(0.05 - _angle, new Vector3d(0, 0, 1), _pt0));
            _angle = 0.05;
            return true;
        }
    }
}

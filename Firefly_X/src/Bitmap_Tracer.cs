/*
 * Grows a set of trace polylines that follow contours in a bitmap, keeping them across solves.
 * Seeds are random points in the unit square, mapped into the Sx by Sy rectangle. On each solve,
 * every trace takes one step from its last point, perpendicular to the image gradient at the
 * matching pixel. cnt == 0 means the seeds are rebuilt, which Reset forces. Changing N only adds
 * seeds at the end or removes them from the end, so the other traces keep their history.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Firefly_Bridge;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Firefly_X
{
    public class Bitmap_Tracer : GH_Component
    {
        /// <summary>
        /// Working copy of the input whose gradient is computed on each solve.
        /// </summary>
        Firefly_Bitmap theBitmap = new Firefly_Bitmap();
        /// <summary>
        /// Zero means the seeds must be created; it becomes 1 once they exist.
        /// </summary>
        public int cnt;
        /// <summary>
        /// Normalized seed positions in [0, 1), kept parallel to tracers.
        /// </summary>
        public List<Point3d> uv_points = new List<Point3d>();
        /// <summary>
        /// One polyline per seed. The first point is the seed, and one point may be added per
        /// solve.
        /// </summary>
        public List<Polyline> tracers = new List<Polyline>();
        public Random rnd = new Random();
        /// <summary>
        /// Bounding box that each new trace point is merged into.
        /// </summary>
        private Rhino.Geometry.BoundingBox CBox;
        /// <summary>
        /// Seed count from the previous solve, used to detect a change in N.
        /// </summary>
        public int p_seeds;

        public Bitmap_Tracer() : base("Bitmap Tracer", "Bitmap Tracer", "Spawn a series of particles which trace the edges of a bitmap using the nearest contour vector", @"Firefly", @"Vision") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Bitmap To Modify", GH_ParamAccess.item);
            pManager.AddIntervalParameter("X-Interval for Field Lines", "Sx", "Size of gradient field in base-plane X-direction", GH_ParamAccess.item, new Interval(0.0, 24.0));
            pManager.AddIntervalParameter("X-Interval for Field Lines", "Sy", "Size of gradient field  in base-plane Y-direction", GH_ParamAccess.item, new Interval(0.0, 18.0));
            pManager.AddIntegerParameter("Number of Seeds", "N", "Number of seed points", GH_ParamAccess.item, 100);
            pManager.AddBooleanParameter("Reset", "R", "Reset seed points", GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_CurveParam("Image trace lines", "L", "Image trace lines", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper GHBitmap = new GH_ObjectWrapper();
            Interval xu = new Interval();
            Interval yu = new Interval();
            int n_seeds = 0;
            bool Rset = false;

            // All five inputs must be read, or nothing is updated or output.
            if (DA.GetData(0, ref GHBitmap) && DA.GetData(1, ref xu) && DA.GetData(2, ref yu) && DA.GetData(3, ref n_seeds) && DA.GetData(4, ref Rset))
            {
                // Absolute lengths keep the sizes positive. Positions are still measured from each
                // interval's Min.
                double xsize = Math.Abs(xu.Length);
                double ysize = Math.Abs(yu.Length);

                if (Rset) {
                    cnt = 0;
                }

                // Only when seeds already exist and N changed: new random seeds are appended, or
                // the newest ones are dropped, keeping tracers and uv_points the same length.
                if (cnt != 0 && p_seeds != n_seeds) {
                    if (n_seeds > p_seeds) {
                        while (tracers.Count < n_seeds) {
                            uv_points.Add(new Point3d(rnd.NextDouble(), rnd.NextDouble(), 0.0));

                            tracers.Add(new Polyline());
                            // Maps u,v into the field. For example, u = 0.25 with Sx 0..24 gives x
                            // = 6.
                            tracers[tracers.Count - 1].Add(new Point3d(uv_points[uv_points.Count - 1].X * xsize + xu.Min, uv_points[uv_points.Count - 1].Y * ysize + yu.Min, uv_points[uv_points.Count - 1].Z));
                        }
                    }
                    else if (n_seeds < tracers.Count) {
                        while (tracers.Count > n_seeds) {
                            uv_points.RemoveAt(uv_points.Count - 1);
                            tracers.RemoveAt(tracers.Count - 1);
                        }
                    }
                }
                p_seeds = n_seeds;

                // Centre of the field. One percent of its coordinates is the inward nudge used
                // when a step crosses an edge.
                Point3d AvgPt = new Point3d(xu.Min + xsize * 0.5, yu.Min + ysize * 0.5, 0.0);

                // A full rebuild replaces both lists with n_seeds fresh random seeds.
                if (cnt == 0)
                {
                    tracers = new List<Polyline>(n_seeds);
                    uv_points = new List<Point3d>(n_seeds);

                    for (int j = 0; j < n_seeds; j++)
                    {
                        uv_points.Add(new Point3d(rnd.NextDouble(), rnd.NextDouble(), 0.0));
                        tracers.Add(new Polyline());
                        tracers[j].Add(new Point3d(uv_points[j].X * xsize + xu.Min, uv_points[j].Y * ysize + yu.Min, uv_points[j].Z));
                    }

                    cnt++;
                }

                try
                {
                    Firefly_Bitmap theImagINBitMap = (Firefly_Bitmap)GHBitmap.Value;

                    if (this.theBitmap == null)
                        this.theBitmap = theImagINBitMap.Clone();
                    else
                        theImagINBitMap.CopyPixelsTo(ref this.theBitmap);


                    // Must run before the loop, which reads each pixel's gx and gy.
                    theBitmap.ComputeGradient();


                    // The adjustments above keep tracers.Count equal to n_seeds here.
                    for (int i = 0; i < n_seeds; i++)
                    {
                        int post_count = tracers[i].Count;

                        // The last point, less the interval's start, is divided by the field size and
                        // clamped to [0, 1]. Example: x = 12 with Sx 0..24 gives 0.5.
                        double UU = ((tracers[i][post_count - 1].X - xu.Min) / (double)xsize);
                        if (UU <= 0.0)
                            UU = 0.0;
                        else if (UU >= 1.0)
                            UU = 1.0;

                        double VU = ((tracers[i][post_count - 1].Y - yu.Min) / (double)ysize);
                        if (VU <= 0.0)
                            VU = 0.0;
                        else if (VU >= 1.0)
                            VU = 1.0;

                        // Converts to a pixel column. UU = 1 would give Rx, so it is clamped to Rx
                        // - 1. For example, UU 0.5 with Rx 640 gives column 320.
                        int uu = (int)(UU * theBitmap.Rx);
                        if (uu <= 0)
                            uu = 0;
                        else if (uu >= theBitmap.Rx)
                            uu = theBitmap.Rx - 1;

                        // The row index grows with y, with no vertical flip.
                        int vu = (int)(VU * theBitmap.Ry);
                        if (vu <= 0)
                            vu = 0;
                        else if (vu >= theBitmap.Ry)
                            vu = theBitmap.Ry - 1;

                        // Where the gradient is zero, the trace gets no new point on this solve.
                        if (theBitmap.pixels[uu, vu].gy == 0.0 && theBitmap.pixels[uu, vu].gx == 0.0) continue;
                        else
                        {
                            // The step (gy, -gx) is perpendicular to the gradient, so the trace
                            // follows the contour. Its length equals the gradient magnitude in
                            // field units.
                            double Px = tracers[i][post_count - 1].X + theBitmap.pixels[uu, vu].gy;
                            // A step past an edge is pulled back inside. With Sx 0..24, AvgPt.X is
                            // 12, so a point beyond 24 lands at 23.88.
                            if (Px <= xu.Min)
                                Px = xu.Min + AvgPt.X * 0.01;
                            else if (Px >= xu.Max)
                                Px = xu.Max - AvgPt.X * 0.01;

                            double Py = tracers[i][post_count - 1].Y - theBitmap.pixels[uu, vu].gx;
                            if (Py <= yu.Min)
                                Py = yu.Min + AvgPt.Y * 0.01;
                            else if (Py >= yu.Max)
                                Py = yu.Max - AvgPt.Y * 0.01;

                            Point3d new_pt = new Point3d(Px, Py, 0.0);

                            tracers[i].Add(new_pt);
                            CBox.Union(new_pt);
                            // Removes segments shorter than 1e-5, so steps that barely move add no
                            // near-duplicate points.
                            tracers[i].DeleteShortSegments(1e-5);
                        }
                    }

                    theBitmap.needupdate = true;
                    // Outputs every trace, including ones that did not move on this solve.
                    DA.SetDataList(0, tracers);
                }
                catch (InvalidCastException ex)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message.ToString());
                }
            }
        }
        public override Guid ComponentGuid { get { return new Guid("{f2dac5bf-bf10-4d67-9cb9-f5b43671e5d7}"); } }
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
        protected override System.Drawing.Bitmap Icon { get {  return Properties.Resources.Icon_Bitmap_Tracer; } }
    }
}

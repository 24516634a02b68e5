/*
 * Crops a rectangular region out of a Firefly bitmap, with the two corners given as points in
 * normalised coordinates where 0 and 1 span the image. SolveInstance maps the X and Y of each
 * point onto pixel indices, then orders and clamps them. It then resizes a reused output bitmap to
 * the region and copies every per-pixel field from the source: colour plus the gx, gy, mx, my, dp,
 * V and V0 values.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Firefly_Bridge;
using Grasshopper.Kernel.Types;
using Firefly_X.Properties;

namespace Firefly_X
{
    public class Extract_Bitmap_Region : GH_Component
    {
        /// <summary>
        /// Output bitmap kept between solutions and resized each time; a new one is made for every
        /// iteration after the first, so earlier outputs aren't overwritten.
        /// </summary>
        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();
        public Extract_Bitmap_Region()
            : base("Image Region", "Region",
                    "Extract a smaller region within a Firefly Bitmap",
                    "Firefly", "Vision")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Bitmap To Modify", GH_ParamAccess.item);
            // The defaults select the middle half of the image in both directions, and the Z of
            // either point is ignored.
            pManager.AddPointParameter("Minimum Point of Bounding Area", "Pt1", "Minimum Point of Bounding Area. Note: (0.0, 0.0, 0.0) represents the lower left hand corner of the bitmap.", GH_ParamAccess.item, new Point3d(0.25, 0.25, 0d));
            pManager.AddPointParameter("Maximum Point of Bounding Area", "Pt2", "Maximum Point of Bounding Area. Note: (1.0, 1.0, 0.0) represents the upper right hand corner of the bitmap.", GH_ParamAccess.item, new Point3d(0.75, 0.75, 0d));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Modified Bitmap", "Bmp", "Modified Bitmap", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper bmp = new GH_ObjectWrapper();
            Point3d lo = new Point3d();
            Point3d hi = new Point3d();
            if (DA.GetData(0, ref bmp) && DA.GetData(1, ref lo) && DA.GetData(2, ref hi))
            {
                try
                {
                    // The as cast yields null for a value that isn't a bitmap, so such input, like
                    // a bitmap with Rx of 0, produces no output rather than a warning.
                    Firefly_Bitmap tmpBitmap = bmp.Value as Firefly_Bitmap;
                    if (tmpBitmap != null && tmpBitmap.Rx != 0)
                    {
                        // Normalised coordinates are scaled by the last index and rounded: with Rx
                        // = 101, X = 0.25 gives 25 and X = 0.75 gives 75.
                        int sx = (int)(lo.X * (tmpBitmap.Rx - 1) + 0.5);
                        int sy = (int)(lo.Y * (tmpBitmap.Ry - 1) + 0.5);
                        int ex = (int)(hi.X * (tmpBitmap.Rx - 1) + 0.5);
                        int ey = (int)(hi.Y * (tmpBitmap.Ry - 1) + 0.5);

                        // Swapping lets the two points be given in either order.
                        if (ex < sx) { int tmp = sx; sx = ex; ex = tmp; }
                        if (ey < sy) { int tmp = sy; sy = ey; ey = tmp; }

                        // Clamping keeps points outside 0..1 on the image, e.g. X = 1.5 with Rx =
                        // 101 gives 150, which is clamped to 100.
                        if (sx < 0) sx = 0;
                        else if (sx >= tmpBitmap.Rx) sx = tmpBitmap.Rx - 1;
                        if (ex < 0) ex = 0;
                        else if (ex >= tmpBitmap.Rx) ex = tmpBitmap.Rx - 1;
                        if (sy < 0) sy = 0;
                        else if (sy >= tmpBitmap.Ry) sy = tmpBitmap.Ry - 1;
                        if (ey < 0) ey = 0;
                        else if (ey >= tmpBitmap.Ry) ey = tmpBitmap.Ry - 1;

                        if (theBitmap == null || DA.Iteration > 0)
                        {
                            theBitmap = new Firefly_Bitmap();
                        }
                        // Width and height are ex - sx and ey - sy, so the region covers columns
                        // sx up to ex - 1. With sx = 25 and ex = 75 that is 50 columns, 25 to 74,
                        // and equal corners give an empty size.
                        theBitmap.SetSize(ex - sx, ey - sy);

                        for (int y = 0; y < ey - sy; y++)
                        {
                            for (int x = 0; x < ex - sx; x++)
                            {
                                // Each field is copied one by one from the source pixel offset by
                                // (sx, sy).
                                theBitmap.pixels[x, y].R = tmpBitmap.pixels[x + sx, y + sy].R;
                                theBitmap.pixels[x, y].G = tmpBitmap.pixels[x + sx, y + sy].G;
                                theBitmap.pixels[x, y].B = tmpBitmap.pixels[x + sx, y + sy].B;
                                theBitmap.pixels[x, y].A = tmpBitmap.pixels[x + sx, y + sy].A;
                                theBitmap.pixels[x, y].gx = tmpBitmap.pixels[x + sx, y + sy].gx;
                                theBitmap.pixels[x, y].gy = tmpBitmap.pixels[x + sx, y + sy].gy;
                                theBitmap.pixels[x, y].mx = tmpBitmap.pixels[x + sx, y + sy].mx;
                                theBitmap.pixels[x, y].my = tmpBitmap.pixels[x + sx, y + sy].my;
                                theBitmap.pixels[x, y].dp = tmpBitmap.pixels[x + sx, y + sy].dp;
                                theBitmap.pixels[x, y].V = tmpBitmap.pixels[x + sx, y + sy].V;
                                theBitmap.pixels[x, y].V0 = tmpBitmap.pixels[x + sx, y + sy].V0;
                            }
                        }
                        theBitmap.needupdate = true;
                        DA.SetData(0, theBitmap);
                    }
                }
                catch (InvalidCastException e)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message.ToString());
                }
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{5eaf0db8-f953-4344-b603-b0b55de68786}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Icon_Bitmap_Region2;
            }
        }
    }
}

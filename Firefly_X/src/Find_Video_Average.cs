/*
 * Measures a rectangular region of a Firefly bitmap given in normalized coordinates, reporting the
 * average colour, the average per-pixel movement vector and four weighted centroids. SolveInstance
 * converts the two corner points to pixel indices, orders them and clamps them to the bitmap. It
 * then makes a single pass over the inclusive region, accumulating channel sums, movement sums
 * and, for each centroid, a weighted sum of normalized pixel positions with its own weight total.
 * After the pass the sums become averages and each centroid is divided by its weight total.
 * Results are written only when the input is a non-empty Firefly bitmap.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;

using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Expressions;

using System.Drawing;

using Rhino.Geometry;

using Firefly_Bridge;

namespace Firefly_X
{
    public class Find_Video_Average : GH_Component
    {


        public Find_Video_Average()
            : base("Video Averages", "Average", "Find movement vectors and color averages within an area of a Firefly Bitmap.", "Firefly", "Vision")
        {
            
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Bitmap To Modify", GH_ParamAccess.item);
            pManager.AddPointParameter("Minimum Point of Bounding Area", "Pt1", "Minimum Point of Bounding Area. Note: (0.0, 0.0, 0.0) represents the lower left hand corner of the bitmap.", GH_ParamAccess.item, new Point3d(0.0, 0.0, 0.0));
            pManager.AddPointParameter("Maximum Point of Bounding Area", "Pt2", "Maximum Point of Bounding Area. Note: (1.0, 1.0, 0.0) represents the upper right hand corner of the bitmap.", GH_ParamAccess.item, new Point3d(1.0, 1.0, 0.0));
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddColourParameter("Average Color", "C", "Average Color Inside Bounding Area", GH_ParamAccess.item);
            pManager.AddVectorParameter("Average Movement Vector", "V", "The Average Direction of Movement Inside Bounding Area", GH_ParamAccess.item);

            pManager.AddPointParameter("Centroid of Movement", "M", "Centroid of Movement Inside Bounding Area", GH_ParamAccess.item);

            pManager.AddPointParameter("Centroid of Red Pixels", "R", "Centroid of Red Pixels Inside Bounding Area", GH_ParamAccess.item);
            pManager.AddPointParameter("Centroid of Green Pixels", "G", "Centroid of Green Pixels Inside Bounding Area", GH_ParamAccess.item);
            pManager.AddPointParameter("Centroid of Blue Pixels", "B", "Centroid of Blue Pixels Inside Bounding Area", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper FireBmp = new GH_ObjectWrapper();
            Point3d minBounds = new Point3d();
            Point3d maxBounds = new Point3d();

            if (!DA.GetData<GH_ObjectWrapper>(0, ref FireBmp)) { return; }
            if (!DA.GetData<Point3d>(1, ref minBounds)) { return; }
            if (!DA.GetData<Point3d>(2, ref maxBounds)) { return; }
            


            try
            {
                // 'as' yields null for non-Firefly values, so a wrong type produces no output
                // rather than reaching the catch.
                Firefly_Bitmap SrcBmp = FireBmp.Value as Firefly_Bitmap;

                // A bitmap of zero width leaves all outputs unset.
                if (SrcBmp != null && SrcBmp.Rx != 0)
                {

                    //make sure the points are in the correct order
                    int pt1x = (int)(minBounds.X * (SrcBmp.Rx - 1) + 0.5);
                    // Each corner maps 0..1 onto 0..size−1, rounded to the nearest index: for a
                    // 640-wide bitmap, X = 0.5 gives (int)(0.5 · 639 + 0.5) = 320.
                    int pt1y = (int)(minBounds.Y * (SrcBmp.Ry - 1) + 0.5);
                    int pt2x = (int)(maxBounds.X * (SrcBmp.Rx - 1) + 0.5);
                    int pt2y = (int)(maxBounds.Y * (SrcBmp.Ry - 1) + 0.5);

                    int tempVal;

                    // Swapping lets the corners be given in either order; afterwards pt1 holds the
                    // lower index on each axis.
                    if (pt2x < pt1x) { tempVal = pt1x; pt1x = pt2x; pt2x = tempVal; }
                    if (pt2y < pt1y) { tempVal = pt1y; pt1y = pt2y; pt2y = tempVal; }

                    //ensure the bounding points are within the range
                    if (pt1x < 0) { pt1x = 0; } else if (pt1x >= SrcBmp.Rx) { pt1x = SrcBmp.Rx - 1; }
                    // Coordinates outside 0..1 are pinned to the first or last pixel, so the
                    // region always contains at least one pixel.
                    if (pt2x < 0) { pt2x = 0; } else if (pt2x >= SrcBmp.Rx) { pt2x = SrcBmp.Rx - 1; }
                    if (pt1y < 0) { pt1y = 0; } else if (pt1y >= SrcBmp.Ry) { pt1y = SrcBmp.Ry - 1; }
                    if (pt2y < 0) { pt2y = 0; } else if (pt2y >= SrcBmp.Ry) { pt2y = SrcBmp.Ry - 1; }

                    //output values
                    int numPixelsConsidered = 0;

                    // Each centroid starts at the origin and stays there if its weights total
                    // zero.
                    Point3d vCentroid = Point3d.Origin;
                    Point3d rCentroid = Point3d.Origin;
                    Point3d gCentroid = Point3d.Origin;
                    Point3d bCentroid = Point3d.Origin;

                    double rSum = 0;
                    double gSum = 0;
                    double bSum = 0;

                    Vector3d vSum = new Vector3d(0.0, 0.0, 0.0);

                    double rDenominator = 0;
                    double gDenominator = 0;
                    double bDenominator = 0;
                    double mDenominator = 0;

                    //total area which is a number from 0 to 1 since the dimensions of the bitmap are treated as 1 by 1  
                    double xPixSize = 1.0 / SrcBmp.Rx;
                    // Positions use 1/size per pixel, so pixel x sits at x / Rx. The last pixel
                    // lands at (Rx−1)/Rx, just under 1, unlike the (size−1) scaling used for the
                    // corners.
                    double yPixSize = 1.0 / SrcBmp.Ry;

                    // Both bounds are inclusive.
                    for (int y = pt1y; y <= pt2y; y++)
                    {
                        for (int x = pt1x; x <= pt2x; x++)
                        {
                            Point3d pt = new Point3d(x * xPixSize, y * yPixSize, 0);
                            
                            numPixelsConsidered++; //count this pixel

                            //find the value to weight this pixel by
                            double a = SrcBmp.pixels[x, y].R - 0.5 * (SrcBmp.pixels[x, y].G + SrcBmp.pixels[x, y].B); if (a < 0)  { a = 0; }
                            // Weight a measures how far red exceeds the mean of green and blue,
                            // floored at 0. Pure red (255,0,0) weighs 255 and any grey weighs 0.
                            // vCentroid collects these red-weighted positions.
                            vCentroid += pt * a;
                            rDenominator += a;

                            rSum += SrcBmp.pixels[x, y].R; //add raw value of the red channel 
                            //---

                            double b = SrcBmp.pixels[x, y].G - 0.5 * (SrcBmp.pixels[x, y].R + SrcBmp.pixels[x, y].B); if (b < 0) { b = 0; }
                            // rCentroid is weighted by green excess; below, gCentroid is weighted
                            // by blue excess and bCentroid by movement magnitude.
                            rCentroid += pt * b;
                            gDenominator += b;

                            gSum += SrcBmp.pixels[x, y].G; //add raw value of the green channel
                            //---

                            double c = SrcBmp.pixels[x, y].B - 0.5 * (SrcBmp.pixels[x, y].R + SrcBmp.pixels[x, y].G); if (c < 0) { c = 0; }
                            gCentroid += pt * c;
                            bDenominator += c;

                            bSum += SrcBmp.pixels[x, y].B; //add raw value of the blue channel

                            //find the magnitude of the movement vector for weighting
                            double d = Math.Sqrt(SrcBmp.pixels[x, y].mx * SrcBmp.pixels[x, y].mx + SrcBmp.pixels[x, y].my * SrcBmp.pixels[x, y].my);
                            // d is the length of the pixel's stored movement vector (mx, my); for
                            // example, mx = 3 and my = 4 give a weight of 5.
                            bCentroid += pt * d;
                            mDenominator += d;

                            //add raw values of the movement vector
                            vSum.X += SrcBmp.pixels[x, y].mx;
                            // The raw components are also summed so they can be averaged into the
                            // movement output.
                            vSum.Y += SrcBmp.pixels[x, y].my;
                            //---

                        }
                    }

                    //scale everything into its proper range as a point
                    if (numPixelsConsidered > 0)
                    {
                        // A zero total would divide by zero, so in that case the centroid is left
                        // at the origin.
                        if (rDenominator != 0) { vCentroid /= rDenominator; }
                        if (gDenominator != 0) { rCentroid /= gDenominator; }
                        if (bDenominator != 0) { gCentroid /= bDenominator; }
                        if (mDenominator > 0) { bCentroid /= mDenominator; }

                        //scale the sums into their proper range as double values
                        rSum /= numPixelsConsidered;
                        // The channel sums become per-pixel means in 0..255, which fit
                        // Color.FromArgb below.
                        gSum /= numPixelsConsidered;
                        bSum /= numPixelsConsidered;

                        vSum /= numPixelsConsidered;
                    }


                    //output the Values
                    DA.SetData(0, Color.FromArgb((int)rSum, (int)gSum, (int)bSum));
                    // The averaged movement vector is scaled by 50 before output.
                    DA.SetData(1, vSum * 50.0);
                    // Output order follows the registered parameters. The movement-weighted
                    // bCentroid goes to the movement centroid, and the red-, green- and
                    // blue-weighted vCentroid, rCentroid and gCentroid go to the red, green and
                    // blue centroids.
                    DA.SetData(2, bCentroid);
                    DA.SetData(3, vCentroid);
                    DA.SetData(4, rCentroid);
                    DA.SetData(5, gCentroid);
                }
            }
            catch (InvalidCastException Err)
            {
                // Only cast failures are caught, reported as a warning with the exception message.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Err.Message.ToString());
            }
        }

        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{1868efd5-b26b-49f3-817b-ce996f3188fd}");
            }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.tertiary;
            }
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon_Color_Average;
            }
        }
    }
}

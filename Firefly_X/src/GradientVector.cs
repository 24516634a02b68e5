/*
 * Turns the gradient of a Firefly bitmap into a vector field laid out from the world XY origin.
 * Each solve copies the input bitmap's pixels into a working bitmap held by the component and asks
 * it to compute per-pixel gradients. It then samples every Nth column and row. For each sample it
 * outputs the scaled gradient vector, a line from the sample's grid point along that vector, and
 * the line's length, with one tree branch per sampled row.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using System.Drawing;
using System.Web.Script.Serialization;


using Firefly_Bridge;



namespace Firefly_X
{
    public class GradientVector : GH_Component
    {
        /// <summary>
        /// Working bitmap kept between solves. Gradients are computed on this copy, and needupdate
        /// is set on it after each run.
        /// </summary>
        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();

        public GradientVector()
            : base("Gradient Vector", "Gradient Vector",
                "Generate a Gradient Vector for a Firefly Bitmap.",
                "Firefly", "Vision")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Bitmap To Modify", GH_ParamAccess.item);
            pManager.AddIntervalParameter("X-Interval for Field Lines", "Sx", "Size of gradient field in base-plane X-direction", GH_ParamAccess.item, new Interval(0.0, 24.0));
            pManager.AddIntervalParameter("X-Interval for Field Lines", "Sy", "Size of gradient field  in base-plane Y-direction", GH_ParamAccess.item, new Interval(0.0, 18.0));
            pManager.AddNumberParameter("Line Scale Factor", "L", "Line Scale Factor", GH_ParamAccess.item, 12.0);
            pManager.AddIntegerParameter("Skip Nth Pixel", "N", "Skip Nth Pixel.  Note: The higher the number the faster the solution will be.", GH_ParamAccess.item, 2);

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddVectorParameter("Vectors", "V", "Vectors", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Vector Magnitude", "M", "Vector Magnitude", GH_ParamAccess.tree);
            pManager.Register_LineParam("Vector Field Lines", "L", "Vector Field Lines", GH_ParamAccess.tree);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper bitmap = new GH_ObjectWrapper();
            double scale_factor = 0;
            int nth=0;

            Interval sx = new Interval();
            Interval sy = new Interval();
            Plane theBasePlane = Plane.WorldXY;

            if (DA.GetData(0,ref bitmap) && DA.GetData(1,ref sx) && DA.GetData(2,ref sy) && DA.GetData(3,ref scale_factor) && DA.GetData(4,ref nth))
            {
                // A step below 1 would never advance the loops, so it is raised to 1, which
                // samples every pixel.
                if (nth < 1)
                    nth = 1;

                // Only the span is used: a reversed interval such as 24 to 0 has length -24 and is
                // used as 24. The interval starts are ignored, and the grid always begins at the
                // plane origin.
                double lengthX = Math.Abs(sx.Length);
                double lengthY = Math.Abs(sy.Length);

                try
                {

                Firefly_Bitmap theInputBitmap = (Firefly_Bitmap)bitmap.Value;
                if (theBitmap == null)
                    theBitmap = theInputBitmap.Clone();
                else
                    theInputBitmap.CopyPixelsTo(ref theBitmap);

                // Spacing that puts pixel 0 on the origin and the last pixel on the far edge.
                // Example: a width of 24 with Rx 80 gives 24 / 79, about 0.304 units per pixel.
                double x_delta = lengthX / (theBitmap.Rx - 1);
                double y_delta = lengthY / (theBitmap.Ry - 1);

                DataTree<Line> vectorLVF = new DataTree<Line>();
                DataTree<Vector3d> vectorV = new DataTree<Vector3d>();
                DataTree<double> vectorM = new DataTree<double>();
                GH_Path thePath = new GH_Path();
                int pCounter = 0;


                Point3d thePt = theBasePlane.Origin;

                // Fills gx and gy on each pixel of the working bitmap, so it must run before the
                // loops read them.
                theBitmap.ComputeGradient();

                for (int y = 0; y < theBitmap.Ry; y += nth)
                {
                    thePt.Y = y * y_delta + theBasePlane.Origin.Y;

                    for (int x = 0; x < theBitmap.Rx; x += nth)
                    {
                        // One branch per sampled row, because pCounter rises only after a row
                        // ends. With Ry 60 and N 2 there are 30 branches, {0} to {29}, each
                        // holding 40 items when Rx is 80.
                        thePath = new GH_Path(pCounter);

                        thePt.X = x * x_delta + theBasePlane.Origin.X;
                        Vector3d theVector3 = new Vector3d(theBitmap.pixels[x, y].gx, theBitmap.pixels[x, y].gy, 0);
                        // The vector's z is 0, so the lines stay in the plane. scale_factor
                        // multiplies the raw gradient, and the V output carries the same scaled
                        // vector.
                        Line theLine = new Line(thePt, thePt + (theVector3 * scale_factor));

                        vectorLVF.Add(theLine, thePath);
                        vectorV.Add(theVector3 * scale_factor, thePath );
                        // The magnitude is the scaled line length, which is the gradient length
                        // times the absolute value of the scale factor.
                        vectorM.Add(theLine.Length, thePath);
                    }

                    pCounter++;

                }

                    theBitmap.needupdate = true;
                    DA.SetDataTree(0, vectorV);
                    DA.SetDataTree(1, vectorM);
                    DA.SetDataTree(2, vectorLVF);
                }
                catch (InvalidCastException iCe)
                {
                    // Raised when the Bmp input is not a Firefly bitmap. A warning is shown and no
                    // outputs are set.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, iCe.Message.ToString());
                }
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{a11aeeee-e1f1-45e1-be81-14e6e2473559}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.tertiary;
            }
        }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.Icon_GradientVector; }
        }

    }
}

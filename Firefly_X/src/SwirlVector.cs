/*
 * Builds a swirl vector field from a Firefly_Bitmap's per-pixel gradient. Each sampled pixel
 * yields its gradient plus the same gradient turned a quarter turn clockwise in the XY plane,
 * scaled by L. The input bitmap is copied into a bitmap held by the component and its gradient is
 * computed there. Every m-th pixel in each direction is then sampled on a grid that starts at the
 * world origin and is sized by the two interval lengths. The results go out as three trees with
 * one branch per sampled row: the vectors, their lengths, and lines drawn from the grid points.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Firefly_Bridge;

namespace Firefly_X
{

    public class SwirlVector : GH_Component
    {
        /// <summary>
        /// Kept across solves, this bitmap is the one the gradient is computed on, rather than the
        /// input object.
        /// </summary>
        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();
        public SwirlVector() : base( "Swirl Vector", "Swirl Vector", "Generate a Swirl Vector for a Firefly Bitmap.", "Firefly", "Vision" ){ }

        #region Register and Solve
        protected override void RegisterInputParams( GH_InputParamManager pManager )
        {
            pManager.AddGenericParameter( "Bitmap To Modify", "Bmp", "Bitmap To Modify", GH_ParamAccess.item );
            pManager.AddIntervalParameter( "X-Interval for Field Lines", "Sx", "Size of gradient field in base-plane X-direction", GH_ParamAccess.item, new Interval( 0, 24 ) );
            pManager.AddIntervalParameter( "X-Interval for Field Lines", "Sy", "Size of gradient field  in base-plane Y-direction", GH_ParamAccess.item, new Interval( 0, 18 ) );
            pManager.AddNumberParameter( "Line Scale Factor", "L", "Line Scale Factor", GH_ParamAccess.item, 12f );
            pManager.AddIntegerParameter( "Skip Nth Pixel", "N", "Skip Nth Pixel.  Note: The higher the number the faster the solution will be.", GH_ParamAccess.item, 2 );
        }

        protected override void RegisterOutputParams( GH_OutputParamManager pManager )
        {
            pManager.AddVectorParameter( "Vectors", "V", "Vectors", GH_ParamAccess.tree );
            pManager.AddNumberParameter( "Vector Magnitude", "M", "Vector Magnitude", GH_ParamAccess.tree );
            pManager.Register_LineParam( "Vector Field Lines", "L", "Vector Field Lines", GH_ParamAccess.tree );
        }

        protected override void SolveInstance( IGH_DataAccess DA )
        {
            GH_ObjectWrapper theBobject = new GH_ObjectWrapper();
            double scale = 0.0;
            int m = 0;

            Interval interX = new Interval();
            Interval interY = new Interval();


            //Generate Plane
            Plane pln = Plane.WorldXY;

            if (DA.GetData( 0, ref theBobject ) && DA.GetData(1, ref interX) && DA.GetData(2, ref interY) &&  DA.GetData(3, ref scale) && DA.GetData(4, ref m))
			{
                // The step is clamped to at least 1, so a zero or negative N cannot stall the
                // loops.
                if (m < 1) {
                    m = 1;
                }

                // Only the interval lengths are used and their start values are ignored. Abs makes
                // a reversed interval give a positive span.
                double span_X = Math.Abs(interX.Length);
                double span_Y = Math.Abs(interY.Length);

                try {
                    var theBob1 = (Firefly_Bitmap)theBobject.Value;

                    if(theBitmap==null){
                      theBitmap=theBob1.Clone();
                    }
                    else {theBob1.CopyPixelsTo( ref theBitmap );}

                    // Dividing by the resolution minus one puts the first pixel at the origin and
                    // the last at the full span. For example, with Rx 25 and the interval 0..24,
                    // xspan is 1.
                    double xspan = span_X / (theBitmap.Rx - 1f);
                    double yspan = span_Y / (theBitmap.Ry - 1f);

                    DataTree<Line> theVecField = new DataTree<Line>();
                    DataTree<Vector3d> theVectors = new DataTree<Vector3d>();
                    DataTree<double> theMag = new DataTree<double>();
                    GH_Path gpath = new GH_Path();

                    int p = 0;

                    Point3d pt = pln.Origin;

                    theBitmap.ComputeGradient();

                    // j walks rows and i walks columns. p counts sampled rows, so each row gets
                    // its own branch {p}.
                    for (int j = 0; j < theBitmap.Ry; j += m)
                    {
                        pt.Y = (j * yspan) + pln.Origin.Y;

                        for (int i = 0; i < theBitmap.Rx; i += m)
                        {
                            gpath = new GH_Path( p );
                            pt.X = (i * xspan) + pln.Origin.X;

                            // (gy, -gx) is the gradient turned clockwise. For example, gx=1 and
                            // gy=0 give (0,-1), and the sum is (1,-1): √2 times the gradient's
                            // length, pointing 45° clockwise of it.
                            Vector3d theCrossVec = new Vector3d( theBitmap.pixels[i, j].gy, -theBitmap.pixels[i, j].gx, 0f);

                            Vector3d theVec = new Vector3d( theBitmap.pixels[i, j].gx, theBitmap.pixels[i, j].gy, 0.0);

                            Vector3d swirlVec = theCrossVec + theVec;
                            // The line runs from the grid point along the scaled vector. Its
                            // length, which is the magnitude output, equals |swirlVec| times
                            // |scale|.
                            Line theVecLine = new Line( pt, (pt + (swirlVec * scale)) );
                            theVecField.Add( theVecLine, gpath );
                            theVectors.Add( swirlVec * scale, gpath );
                            theMag.Add( theVecLine.Length, gpath );
                        }

                        p++;
                    }

                    theBitmap.needupdate = true;

                    DA.SetDataTree( 0, theVectors );
                    DA.SetDataTree( 1, theMag );
                    DA.SetDataTree( 2, theVecField );
                }
                catch (InvalidCastException ze) {
                    AddRuntimeMessage( GH_RuntimeMessageLevel.Warning, ze.Message.ToString() );
                }
            }
        }
        #endregion

        #region General
        public override Guid ComponentGuid
        {
            get { return new Guid("{00bf3883-9f6a-4085-85ac-002d7fc2f154}"); }
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }

        protected override System.Drawing.Bitmap Icon {
            get { return Properties.Resources.Icon_Swirl_Vector; }
        }
        #endregion
    }
}

/*
 * Turns a Firefly bitmap into a grid of short lines that run perpendicular to the image gradient,
 * that is, along its contours. SolveInstance copies the input into a reusable bitmap and computes
 * its gradient. It then walks every Nth row and column, placing each sampled pixel at a point
 * spread over the X and Y interval lengths from the world origin. Each sample yields a vector, a
 * line and that line's length, stored in three trees with one branch per sampled row, so item k
 * matches across all outputs.
 */
using System;

using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using Firefly_Bridge;

namespace Firefly_X
{
    public class ContourVector : GH_Component
    {
        /// <summary>
        /// Reusable working bitmap; its pixels are refilled from the input on each solution and its
        /// gradient is computed on this copy.
        /// </summary>
        Firefly_Bitmap theBitmap = new Firefly_Bitmap();

        /// <summary>
        /// Initializes a new instance of the ContourVector class.
        /// </summary>
        public ContourVector()
            : base("Contour Vector", "Contour Vector", "Generate a Contour Vector for a Firefly Bitmap.", "Firefly", "Vision")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Bitmap To Modify", GH_ParamAccess.item);            
            // Only the lengths of the X and Y intervals are used, not their start values, so the
            // field always begins at the world origin.
            pManager.AddIntervalParameter("X-Interval for Field Lines", "Sx", "Size of gradient field in base-plane X-direction", GH_ParamAccess.item, new Interval(0,24));
            pManager.AddIntervalParameter("X-Interval for Field Lines", "Sy", "Size of gradient field  in base-plane Y-direction", GH_ParamAccess.item, new Interval(0, 18));
            pManager.AddNumberParameter("Line Scale Factor", "L", "Line Scale Factor", GH_ParamAccess.item, 12.0);
            pManager.AddIntegerParameter("Skip Nth Pixel", "N", "Skip Nth Pixel.  Note: The higher the number the faster the solution will be.", GH_ParamAccess.item, 2);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddVectorParameter("Vectors", "V", "Vectors", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Vector Magnitude", "M", "Vector Magnitude",GH_ParamAccess.tree);
            pManager.Register_LineParam("Vector Field Lines", "L", "Vector Field Lines", GH_ParamAccess.tree);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // inputs 
            GH_ObjectWrapper obj_bitmap = new GH_ObjectWrapper();            
            double lineScaleFactor = 0.0;
            int skipNthPixel = 0;
            Interval sx = new Interval(), sy = new Interval();
            Plane gradientFieldPlane = Plane.WorldXY;

            if (DA.GetData(0, ref obj_bitmap)   
                && DA.GetData(1, ref sx)
                && DA.GetData(2, ref sy)
                && DA.GetData(3, ref lineScaleFactor)
                && DA.GetData(4, ref skipNthPixel)
                ) // no data, no result
            {
                // A stride below 1 is raised to 1; with 0, the loop adjustment of skipNthPixel-1
                // cancels the ++ and the loops would never advance.
                if (skipNthPixel < 1)
                    skipNthPixel = 1;

                double stepX = Math.Abs(sx.Length);
                double stepY = Math.Abs(sy.Length);

                try
                {
                    Firefly_Bitmap theOriginalBitmap = (Firefly_Bitmap)obj_bitmap.Value;
                    if (theBitmap == null)
                        theBitmap = theOriginalBitmap.Clone();
                    else
                        theOriginalBitmap.CopyPixelsTo(ref theBitmap);

                    // Spacing between neighbouring pixels, chosen so column 0 lands on the origin
                    // and the last column at the full length; an X length of 24 over Rx = 25 gives
                    // 1.0 per pixel.
                    double stepXIMG = stepX / (theBitmap.Rx - 1);
                    double stepYIMG = stepY / (theBitmap.Ry - 1);

               
                    DataTree<Line> theLines = new DataTree<Line>();
                    DataTree<Vector3d> theVectors = new DataTree<Vector3d>();
                    DataTree<double> theMagnitudes = new DataTree<double>();
                    GH_Path thePath = new GH_Path();
                    int iPath = 0;
                    Point3d rowMarchCurrentPt = gradientFieldPlane.Origin;
                    // Must run before the loop, because the gx and gy values read for each pixel
                    // come from this computation.
                    theBitmap.ComputeGradient(); // update bitmap and calculate gradient                                        

                    for (int i_row = 0; i_row < theBitmap.Ry; i_row++)
                    {                        
                        // Uses the real row index, so with stride N the sampled rows are N ×
                        // stepYIMG apart.
                        rowMarchCurrentPt.Y = i_row * stepYIMG + gradientFieldPlane.Origin.Y;

                        for (int j_col = 0; j_col < theBitmap.Rx; j_col++)
                        {                                
                            // Branches count sampled rows, not image rows: with Ry = 5 and N = 2,
                            // rows 0, 2 and 4 go to branches 0, 1 and 2.
                            thePath = new GH_Path(iPath);   //each row has its own path                     
                            rowMarchCurrentPt.X = j_col * stepXIMG + gradientFieldPlane.Origin.X;
                            // (gy, -gx) is the gradient (gx, gy) turned a quarter turn clockwise;
                            // their dot product is zero, so the vector follows the line of equal
                            // intensity rather than crossing it.
                            Vector3d temp_vec = new Vector3d(theBitmap.pixels[j_col, i_row].gy, -theBitmap.pixels[j_col, i_row].gx, 0.0);
                            Line temp_line = new Line(rowMarchCurrentPt, rowMarchCurrentPt + (temp_vec*lineScaleFactor));
                            theLines.Add(temp_line, thePath);
                            theVectors.Add(temp_vec*lineScaleFactor, thePath);
                            // Equals the gradient magnitude times the absolute scale factor,
                            // because turning the vector does not change its length.
                            theMagnitudes.Add(temp_line.Length,thePath);
                            j_col += skipNthPixel-1; // account for the increment in the for loop
                        }
                        iPath++; // must be before update                        
                        i_row += skipNthPixel-1; // account for the increment in the nested for loop
                    }
                    
                    theBitmap.needupdate = true;
                    // set outputs 
                    DA.SetDataTree(0, theVectors);
                    DA.SetDataTree(1, theMagnitudes);
                    DA.SetDataTree(2, theLines);                                           
                }
                catch (System.InvalidCastException e)
                {
                    // Raised when the input is not a Firefly_Bitmap; no trees are output in that
                    // case.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message.ToString());
                }           
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                //supply a 24x24 pixel icon for the menu. 
                return Properties.Resources.Icon_ContourVector;
            }
        }
        /// <summary>
        /// Provides the Guid of the component
        /// </summary>
        public override Guid ComponentGuid
        {
            // Fixed identifier used to recognise the component in saved definitions; changing it
            // breaks files that contain it.
            get { return new Guid("{dd43301c-acbe-4f28-a75d-4cf77990f52d}"); }
        }
        
        /// <summary>
        /// Priority level by which component is presented in the UI.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }
    }
}

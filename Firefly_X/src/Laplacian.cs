/*
 * Applies a 3 x 3 Laplacian edge filter to a Firefly bitmap. The input is copied into a working
 * bitmap. Each output pixel's red, green and blue are then computed from the input pixel and its
 * four side neighbours, with indices wrapping around the image borders. Absolute values are
 * clamped to 0 to 255 and written into the working copy, which is marked for update and output;
 * alpha keeps its copied value.
 */
using System;
using System.Linq;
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
    public class Laplacian : GH_Component
    {
        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();

        public Laplacian()
            : base("Laplacian", "Laplacian",
                "Apply a Laplacian filter to a Firefly Bitmap.",
                "Firefly", "Vision")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Modified Bitmap", "Bmp", "Modified Bitmap", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper bitmap = new GH_ObjectWrapper();
       

            if (DA.GetData(0,ref bitmap))
            {
                // With scale 1 and offset 0, the filter response passes unchanged into the clamp.
                // Other values would scale or shift the result before clamping.
                double scaleFactor = 1.0;
                double offsetConst = 0;


                // The centre weight of 4 and the four side weights of -1 sum to zero, so flat
                // areas give 0, and the diagonals have weight 0. The matrix is symmetric, so
                // swapping i and j would not change any sum.
                double[,] theConvolutionMatrix = new double[,] {
                                                                  {  0.0, -1.0,  0.0 },
                                                                  { -1.0,  4.0, -1.0 },
                                                                  {  0.0, -1.0,  0.0 }  };




                try
                {

                    // Get the input Bitmap
                    Firefly_Bitmap theInputBitmap = (Firefly_Bitmap)bitmap.Value;
                    // A separate working bitmap is needed because neighbours are read from the
                    // input. Writing results into the source would feed filtered values into
                    // pixels processed later.
                    if (theBitmap == null || DA.Iteration > 0)
                        theBitmap = theInputBitmap.Clone();
                    else
                        theInputBitmap.CopyPixelsTo(ref theBitmap);

                    for (int y = 0; y < theBitmap.Ry; y++)
                    {
                        for (int x = 0; x < theBitmap.Rx; x++)
                        {
                            // Initialize the objects
                            double resultR = 0;
                            double resultG = 0;
                            double resultB = 0;

                            for (int i = 0; i < 3; i++)
                            {
                                for (int j = 0; j < 3; j++)
                                {
                                    // Look at the neighbours
                                    int xIdx = ((x - 1 + i) + theBitmap.Rx) % theBitmap.Rx;
                                    // Adding the size before the modulo wraps the edges. At x = 0
                                    // with i = 0, (-1 + Rx) % Rx = Rx - 1, the last column; rows
                                    // wrap the same way.
                                    int yIdx = ((y - 1 + j) + theBitmap.Ry) % theBitmap.Ry;
                                  
                                    resultR += theInputBitmap.pixels[xIdx, yIdx].R * theConvolutionMatrix[i, j];
                                    resultG += theInputBitmap.pixels[xIdx, yIdx].G * theConvolutionMatrix[i, j];
                                    resultB += theInputBitmap.pixels[xIdx, yIdx].B * theConvolutionMatrix[i, j];
                                }
                            }

                            // Negative responses are folded to positive, so both sides of an edge
                            // show. Example: a centre of 100 with all side neighbours at 150 gives
                            // 400 - 600 = -200, which becomes 200.
                            resultR = Math.Abs(resultR);
                            resultG = Math.Abs(resultG);
                            resultB = Math.Abs(resultB);



                            // Do some math
                            int conversionR = Math.Min(Math.Max((int)(scaleFactor * resultR + offsetConst), 0), 255);
                            // Each channel is clamped the same way. Example: a centre of 200 with
                            // side neighbours all at 100 gives 800 - 400 = 400, which is stored as
                            // 255.
                            int conversionG = Math.Min(Math.Max((int)(scaleFactor * resultG + offsetConst), 0), 255);
                            int conversionB = Math.Min(Math.Max((int)(scaleFactor * resultB + offsetConst), 0), 255);

                            theBitmap.pixels[x, y].R = (byte)conversionR;
                            theBitmap.pixels[x, y].G = (byte)conversionG;
                            theBitmap.pixels[x, y].B = (byte)conversionB;

                        }

                    }

         
                    theBitmap.needupdate = true;
                    DA.SetData(0, theBitmap);
                    
                }
                catch (InvalidCastException iCe)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, iCe.Message.ToString());
                }
            }
        }



        public override Guid ComponentGuid
        {
            get { return new Guid("{900aa965-187e-416e-b632-e0a98b6ba119}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                // Hidden exposure keeps the component off the toolbar tabs.
                return GH_Exposure.hidden;
            }
        }


    }
}

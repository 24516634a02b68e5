/*
 * Blurs a Firefly bitmap by replacing each channel of every pixel with the average of its four
 * edge neighbours: left, right, above and below. A pass reads one buffer and writes the other. The
 * two buffers are swapped after each pass, so Iter passes compound the blur. At the image border,
 * a missing neighbour is replaced by the pixel itself.
 */
using Grasshopper.Kernel;
using System;
using Firefly_Bridge;
using Grasshopper.Kernel.Types;

namespace Firefly_X
{
    public class Blur : GH_Component
    {
        /// <summary>
        /// Source buffer for the current pass. After the final swap, it holds the result.
        /// </summary>
        Firefly_Bitmap theBitmap = new Firefly_Bitmap();
        /// <summary>
        /// Destination buffer for the current pass. It is filled from the input only so that it has
        /// matching size.
        /// </summary>
        Firefly_Bitmap theBitmap2 = new Firefly_Bitmap();

        public Blur() : base("Blur", "Blur", "Blur a Firefly Bitmap.", "Firefly", "Vision") { }
        
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Blur Iterations", "Iter", "Number of Blurred Iterations.", GH_ParamAccess.item, 2);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Modified Bitmap", "Bmp", "Modified Bitmap", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper GHBitmap = new GH_ObjectWrapper();
            // Default iteration count used if the input is left at its default.
            int blur_iterations = 2;
            
            if (DA.GetData(0, ref GHBitmap) && DA.GetData(1, ref blur_iterations))
            {
                try
                {
                    Firefly_Bitmap theImagINBitMap = (Firefly_Bitmap)GHBitmap.Value;

                    // In later iterations of one solution, a fresh clone is made instead of
                    // refilling in place.
                    if (this.theBitmap == null || DA.Iteration > 0)
                        this.theBitmap = theImagINBitMap.Clone();
                    else
                        theImagINBitMap.CopyPixelsTo(ref this.theBitmap);

                    if (this.theBitmap2 == null)
                        this.theBitmap2 = theImagINBitMap.Clone();
                    else
                        theImagINBitMap.CopyPixelsTo(ref this.theBitmap2);  
                        

                    // With Iter zero or negative, no pass runs and the output is an unblurred
                    // copy.
                    for (int idx = 0; idx < blur_iterations; idx++) {
                        for (int j = 0; j < theBitmap.Ry; j++)
                        {
                            for (int i = 0; i < theBitmap.Rx; i++)
                            {
                                // Sums are kept in int, because four bytes can reach 1020, which
                                // would overflow a byte.
                                int a = 0, b = 0, c = 0, d = 0;

                                // At the left edge, the pixel itself stands in for its missing
                                // neighbour. The same rule applies to the other three edges below.
                                if (i == 0)
                                {
                                    a += theBitmap.pixels[i, j].R;
                                    b += theBitmap.pixels[i, j].G;
                                    c += theBitmap.pixels[i, j].B;
                                    d += theBitmap.pixels[i, j].A;
                                }
                                else
                                {
                                    a += theBitmap.pixels[i - 1, j].R;
                                    b += theBitmap.pixels[i - 1, j].G;
                                    c += theBitmap.pixels[i - 1, j].B;
                                    d += theBitmap.pixels[i - 1, j].A;
                                }
                                if (i == (theBitmap.Rx - 1))
                                {
                                    a += theBitmap.pixels[i, j].R;
                                    b += theBitmap.pixels[i, j].G;
                                    c += theBitmap.pixels[i, j].B;
                                    d += theBitmap.pixels[i, j].A;
                                }
                                else
                                {
                                    a += theBitmap.pixels[i + 1, j].R;
                                    b += theBitmap.pixels[i + 1, j].G;
                                    c += theBitmap.pixels[i + 1, j].B;
                                    d += theBitmap.pixels[i + 1, j].A;
                                }
                                if (j == 0)
                                {
                                    a += theBitmap.pixels[i, j].R;
                                    b += theBitmap.pixels[i, j].G;
                                    c += theBitmap.pixels[i, j].B;
                                    d += theBitmap.pixels[i, j].A;
                                }
                                else
                                {
                                    a += theBitmap.pixels[i, j - 1].R;
                                    b += theBitmap.pixels[i, j - 1].G;
                                    c += theBitmap.pixels[i, j - 1].B;
                                    d += theBitmap.pixels[i, j - 1].A;
                                }
                                if (j == (theBitmap.Ry - 1))
                                {
                                    a += theBitmap.pixels[i, j].R;
                                    b += theBitmap.pixels[i, j].G;
                                    c += theBitmap.pixels[i, j].B;
                                    d += theBitmap.pixels[i, j].A;
                                }
                                else
                                {
                                    a += theBitmap.pixels[i, j + 1].R;
                                    b += theBitmap.pixels[i, j + 1].G;
                                    c += theBitmap.pixels[i, j + 1].B;
                                    d += theBitmap.pixels[i, j + 1].A;
                                }
                                
                                // A shift by 2 divides by 4 and truncates. For example, 10 + 11 +
                                // 12 + 13 = 46 gives 11. The centre pixel counts only where it
                                // replaces an edge neighbour.
                                a = a >> 2;
                                b = b >> 2;
                                c = c >> 2;
                                d = d >> 2;

                                // Results go to the other buffer, so every read in this pass sees
                                // only values from the previous pass.
                                theBitmap2.pixels[i, j].R = (byte)a;
                                theBitmap2.pixels[i, j].G = (byte)b;
                                theBitmap2.pixels[i, j].B = (byte)c;
                                theBitmap2.pixels[i, j].A = (byte)d;

                            }
                        }
                        // Swaps the buffers so theBitmap holds the pass just written and becomes
                        // the next pass's source.
                        Firefly_Bitmap swag = theBitmap2;
                        theBitmap2 = theBitmap;
                        theBitmap = swag; 
                    }

                    // After the last swap, theBitmap is the most recently written buffer, so it is
                    // the output.
                    theBitmap.needupdate = true;
                    DA.SetData(0, theBitmap); 

                }
                catch (InvalidCastException ex)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message.ToString());
                }
            }


        }

        public override Guid ComponentGuid { get { return new Guid("{fadb7baf-14e3-45c0-8508-3749cb18fffe}"); } }
        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }
        protected override System.Drawing.Bitmap Icon { get {  return Properties.Resources.Icon_Bitmap_Blur3; } }
    }
}

/*
 * Grasshopper component that runs a 3x3 Sobel convolution around each pixel of an input
 * Firefly_Bitmap and outputs the absolute response per colour channel as an image. Neighbours are
 * read from the input bitmap while results go into theBitmap, so pixels already written never feed
 * into the sums of later ones. Edges wrap around to the opposite side of the image. A failed cast
 * of the input is reported as a runtime error, with no output.
 */
using System;
using System.Drawing;

using Rhino;
using Rhino.Collections;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.GUI.Canvas;

using Firefly_Bridge;


namespace Firefly_X
{
    public class Sobel : GH_Component
    {

        /// <summary>
        /// Reused across solves, so each solve's first output is this same instance with its pixels
        /// overwritten; each further item of a solve gets its own.
        /// </summary>
        Firefly_Bitmap theBitmap = new Firefly_Bitmap();

        public Sobel()
            : base("Sobel", "Sobel",
                "Apply a Sobel filter to a Firefly Bitmap.",
                "Firefly", "Vision")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Modified Bitmap", "Bmp", "Modified Bitmap", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper ghw = new GH_ObjectWrapper();
            if (!DA.GetData(0, ref ghw))
            {
                return;
            }

            double brightness = 1;
            double contrast = 0;
            // The sign of each weight follows the x offset i and its size follows the y offset j
            // (1, 2, 1), so the kernel measures change along x. A uniform area sums to zero.
            double[,] convolution = new double[3, 3] { { -1, -2, -1 }, { 0, 0, 0 }, { 1, 2, 1 } };

            try
            {
                Firefly_Bitmap objBitmap = (Firefly_Bitmap)ghw.Value;

                if (theBitmap == null || DA.Iteration > 0) { theBitmap = objBitmap.Clone(); }
                else { objBitmap.CopyPixelsTo(ref theBitmap); }

                for (int y = 0; y < theBitmap.Ry; y++)
                {
                    for (int x = 0; x < theBitmap.Rx; x++)
                    {
                        double r = 0, g = 0, b = 0;

                        for (int j = 0; j < 3; j++)
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                // this will wrap the pixels
                                int px = (x - 1 + i + theBitmap.Rx) % theBitmap.Rx;
                                // At x = 0 and i = 0, px is (−1 + Rx) % Rx = Rx − 1, the last
                                // column. Adding Rx keeps the left operand non-negative, so %
                                // never yields a negative index.
                                int py = (y - 1 + j + theBitmap.Ry) % theBitmap.Ry;

                                r += objBitmap.pixels[px, py].R * convolution[i, j];
                                g += objBitmap.pixels[px, py].G * convolution[i, j];
                                b += objBitmap.pixels[px, py].B * convolution[i, j];
                            }
                        }

                        // the sobel filter can return negative values, we take the
                        // absolute value for a positive-only result
                        r = Math.Abs(r);
                        g = Math.Abs(g);
                        b = Math.Abs(b);

                        // With brightness 1 and contrast 0 this only clamps to 0..255. For
                        // example, a left column of R = 200 against a right column of 0 sums to
                        // −800, the absolute value is 800, and it is stored as 255.
                        byte or = (byte)Math.Min(Math.Max((int)(brightness * r + contrast), 0), 255);
                        byte og = (byte)Math.Min(Math.Max((int)(brightness * g + contrast), 0), 255);
                        byte ob = (byte)Math.Min(Math.Max((int)(brightness * b + contrast), 0), 255);

                        theBitmap.pixels[x, y].R = or;
                        theBitmap.pixels[x, y].G = og;
                        theBitmap.pixels[x, y].B = ob;
                    }
                }

                // Sets the bitmap's needupdate flag because its pixels were rewritten.
                theBitmap.needupdate = true;
                DA.SetData(0, theBitmap);
            }
            catch (InvalidCastException ice)
            {
                // Thrown by the cast when the input value is not a Firefly_Bitmap; the message is
                // shown on the component.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ice.Message.ToString());
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{040e7c1c-454d-4f61-a782-d421d56dae33}"); }
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }
    }
}

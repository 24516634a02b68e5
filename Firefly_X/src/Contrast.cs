/*
 * Changes the contrast of a Firefly bitmap by pushing each red, green and blue value away from or
 * toward mid-grey. SolveInstance maps the 0 to 1 input onto a factor from 0 to 4 and refills a
 * reusable bitmap from the input. It then rescales each pixel's colour channels about 0.5 by that
 * factor, bounds them to the byte range, and outputs the bitmap with alpha taken from the input.
 */
using System;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using Firefly_Bridge;

namespace Firefly_X
{
    public class Contrast : GH_Component
    {
        /// <summary>
        /// Working bitmap kept between solutions; all edits below are written to it.
        /// </summary>
        Firefly_Bitmap theBitmap = new Firefly_Bitmap();

        /// <summary>
        /// Initializes a new instance of the Contrast class.
        /// </summary>
        public Contrast()
            : base("Contrast", "Contrast", "Modify the contrast of a Firefly Bitmap.", "Firefly", "Vision")
        {

        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {   
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Bitmap To Modify", GH_ParamAccess.item);
            pManager.AddNumberParameter("Contrast Multiplier", "C", "Contrast Multiplier.  Note: A multiplier value of 0.5 returns the same color value. Value ranges from 0.0 to 1.0", GH_ParamAccess.item, 0.5);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Modified Bitmap", "B", "Modified Bitmap", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // inputs 
            GH_ObjectWrapper obj_bitmap = new GH_ObjectWrapper();
            double contrast = 0.5;

            if (DA.GetData(0, ref obj_bitmap)
                && DA.GetData(1, ref contrast)
                ) // no data, no result
            {
                // adjust for ranges
                contrast = contrast * 200 - 100;
                // The input is first mapped from 0..1 onto -100..100 and then limited, so inputs
                // below 0 act as 0 and inputs above 1 act as 1.
                if (contrast > 100)
                    contrast = 100;
                else if (contrast < -100)
                    contrast = -100;

                // The factor is ((100 + c) / 100) squared: an input of 0.5 gives c = 0 and factor
                // 1 (no change), 0.75 gives 2.25, and 0 gives 0, which flattens every channel to
                // 127.
                contrast = (100.0 + contrast) / 100.0;
                contrast *= contrast;

                try
                {
                    Firefly_Bitmap theOriginalBitmap = (Firefly_Bitmap)obj_bitmap.Value;
                    // On the first iteration the field object is refilled; later iterations get a
                    // fresh clone, so each output item is a separate object.
                    if (theBitmap == null || DA.Iteration > 0)
                        theBitmap = theOriginalBitmap.Clone();
                    else
                        theOriginalBitmap.CopyPixelsTo(ref theBitmap);

                    for (int i_row = 0; i_row < theBitmap.Ry; i_row++)
                    {
                        for (int j_col = 0; j_col < theBitmap.Rx; j_col++)
                        {
                            // Channels are normalised to 0..1 so that the factor scales their
                            // distance from 0.5.
                            float red = theBitmap.pixels[j_col, i_row].R / 255.0f;
                            float green = theBitmap.pixels[j_col, i_row].G / 255.0f;
                            float blue = theBitmap.pixels[j_col, i_row].B / 255.0f;
                            // Modify pixel data   
                            red = (((red - 0.5f) * (float)contrast) + 0.5f) *255.0f;
                            // With factor 2.25, a value of 100 becomes 0.392, then (0.392 - 0.5) ×
                            // 2.25 + 0.5 = 0.257, times 255 gives about 65.6, which is stored as
                            // 65.
                            green = (((green - 0.5f) * (float)contrast) + 0.5f) * 255.0f;
                            blue = (((blue - 0.5f) * (float)contrast) + 0.5f) * 255.0f;
                            // clamp
                            red = theBitmap.ClampNum(red, byte.MinValue, byte.MaxValue);
                            // A value of 200 at factor 2.25 gives about 290, which must be bounded
                            // to 255 before the byte cast.
                            green = theBitmap.ClampNum(green, byte.MinValue, byte.MaxValue);
                            blue = theBitmap.ClampNum(blue, byte.MinValue, byte.MaxValue);
                            // store
                            theBitmap.pixels[j_col, i_row].R = (byte)(red);
                            theBitmap.pixels[j_col, i_row].G = (byte)(green);
                            theBitmap.pixels[j_col, i_row].B = (byte)(blue);                            
                            // Alpha is not scaled; it is copied from the matching pixel of the
                            // input bitmap.
                            theBitmap.pixels[j_col, i_row].A = theOriginalBitmap.pixels[j_col, i_row].A;                            
                        }
                    }

                    theBitmap.needupdate = true;

                    // OUTPUTS
                    DA.SetData(0, theBitmap);
                }
                catch (System.InvalidCastException e)
                {
                    // A wrong input type shows as a warning and leaves the output unset.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message.ToString());
                }
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                //supply a 24x24 pixel icon for the menu. 
                return Properties.Resources.Icon_Bitmap_Contrast2;
            }
        }
        /// <summary>
        /// Provides the Guid of the component
        /// </summary>
        public override Guid ComponentGuid
        {
            // Fixed identifier for saved definitions; changing it breaks existing files.
            get { return new Guid("{e9659b02-f47a-4824-8389-02446e377e25}"); }
        }
        /// <summary>
        /// Specifies the level at which the component
        /// will be displayed throughout the Grasshopper. 
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }
    }
}

/*
 * Scales the red, green, blue and alpha bytes of every pixel in an incoming Firefly bitmap by four
 * separate multipliers. SolveInstance reads the five inputs and refills the component's own bitmap
 * from the input. It then multiplies each channel of each pixel, bounds the result to the byte
 * range, flags the bitmap and sets it as the only output. All writes go to theBitmap, which
 * persists between solutions.
 */
using System;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using Firefly_Bridge;

namespace Firefly_X
{
    public class Color_Correction : GH_Component
    {
        /// <summary>
        /// Working bitmap that receives the input's pixels and every edit below; it lives as long
        /// as the component, so it is reused from one solution to the next.
        /// </summary>
        Firefly_Bitmap theBitmap = new Firefly_Bitmap();

        /// <summary>
        /// Initializes a new instance of the Color_Correction class.
        /// </summary>
        public Color_Correction()
            : base("Color Correction", "Color", "Modify the color properties (red, green, blue) for a Firefly Bitmap.", "Firefly", "Vision")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Bitmap To Modify", GH_ParamAccess.item);
            // Each multiplier defaults to 1.0 and is applied as a plain product, so 2.0 doubles a
            // channel (up to 255) and 0.0 zeroes it.
            pManager.AddNumberParameter("Alpha Multiplier", "A", "Alpha Multiplier.  Note: A multiplier value of 1.0 returns the same alpha value", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Red Multiplier", "R", "Red Multiplier.  Note: A multiplier value of 1.0 returns the same color value", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Green Multiplier", "G", "Green Multiplier.  Note: A multiplier value of 1.0 returns the same color value", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Blue Multiplier", "B", "Blue Multiplier.  Note: A multiplier value of 1.0 returns the same color value", GH_ParamAccess.item, 1.0);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Modified Bitmap", "Bmp", "Modified Bitmap", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // inputs 
            GH_ObjectWrapper obj_bitmap = new GH_ObjectWrapper();
            double tweak_alpha = 1.0, tweak_red = 1.0, tweak_green= 1.0, tweak_blue = 1.0;

            // All five reads must succeed; if any input has no data the body is skipped and
            // nothing is output for this iteration.
            if (   DA.GetData(0, ref obj_bitmap)                
                && DA.GetData(1, ref tweak_alpha)
                && DA.GetData(2, ref tweak_red)
                && DA.GetData(3, ref tweak_green)
                && DA.GetData(4, ref tweak_blue)
                ) // no data, no result
            {
                try
                {
                    Firefly_Bitmap theOriginalBitmap = (Firefly_Bitmap)obj_bitmap.Value;
                    // On the first iteration the existing field object is refilled in place; any
                    // later iteration in the same solution gets a fresh clone, so items output for
                    // different iterations are separate objects rather than one bitmap overwritten
                    // each time.
                    if (theBitmap == null || DA.Iteration > 0)
                        theBitmap = theOriginalBitmap.Clone();
                    else
                        theOriginalBitmap.CopyPixelsTo(ref theBitmap);

                    // Pixels are indexed [column, row], with Ry bounding the rows and Rx bounding
                    // the columns.
                    for(int i_row = 0; i_row < theBitmap.Ry; i_row++)
                    {
                        for (int j_col = 0; j_col < theBitmap.Rx; j_col++)
                        {                            
                            // red 
                            double temp_value = theBitmap.pixels[j_col, i_row].R * tweak_red;
                            // The product is bounded to 0..255 before the cast: R = 200 with a
                            // multiplier of 1.5 gives 300, which becomes 255, while 100 × 0.333
                            // gives 33.3, which the cast truncates to 33.
                            temp_value = theBitmap.ClampNum(temp_value, byte.MinValue, byte.MaxValue);
                            theBitmap.pixels[j_col, i_row].R = (byte)(temp_value);                            

                            // green 
                            temp_value = theBitmap.pixels[j_col, i_row].G * tweak_green;
                            temp_value = theBitmap.ClampNum(temp_value, byte.MinValue, byte.MaxValue);
                            theBitmap.pixels[j_col, i_row].G = (byte)(temp_value);
                            
                            // blue                                 
                            temp_value = theBitmap.pixels[j_col, i_row].B * tweak_blue;
                            temp_value = theBitmap.ClampNum(temp_value, byte.MinValue, byte.MaxValue);
                            theBitmap.pixels[j_col, i_row].B = (byte)(temp_value);
                            
                            // alpha
                            temp_value = theBitmap.pixels[j_col, i_row].A * tweak_alpha;
                            temp_value = theBitmap.ClampNum(temp_value, byte.MinValue, byte.MaxValue);
                            theBitmap.pixels[j_col, i_row].A = (byte)(temp_value);
                        }
                    }

                    // Set only after every pixel has been written.
                    theBitmap.needupdate = true;

                    // OUTPUTS
                    DA.SetData(0, theBitmap);
                }
                catch (System.InvalidCastException e)
                {
                    // Reached when the input is not a Firefly_Bitmap and the cast at the top of
                    // the try fails; the message is shown as a warning and no output is set.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message.ToString());
                }
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                //supply a 24x24 pixel icon for the menu. 
                return Properties.Resources.Icon_Bitmap_ColorCorrection2;
            }
        }
        /// <summary>
        /// Provides the Guid of the component
        /// </summary>
        public override Guid ComponentGuid
        {
            // Fixed identifier Grasshopper uses to recognise this component in saved definitions;
            // changing it breaks files that already contain it.
            get { return new Guid("{53d883f7-eaaa-4396-be57-5cb1d96117c7}"); }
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

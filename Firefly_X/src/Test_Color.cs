/*
 * Reports whether color A lies within a per-channel tolerance of color B. The tolerance is derived
 * from the threshold T. Red, green and blue are each checked against B's channel plus or minus
 * 255·(1 − T). Alpha is not compared.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Firefly_Bridge;
using System.Drawing;

namespace Firefly_X
{

    public class Test_Color : GH_Component
    {

        private Firefly_Bitmap theBitmap = new Firefly_Bitmap();

        public Test_Color() : base( "Test Color", "Test Color", "Test whether a color is included within a second list of colors", "Firefly", "Vision" ){ }

        #region Register and Solve
        protected override void RegisterInputParams( GH_InputParamManager pManager )
        {
            pManager.AddColourParameter( "Base list of colors", "A", "Base list of colors", GH_ParamAccess.item );
            pManager.AddColourParameter( "Color to test for inclusion", "B", "Color to test for inclusion", GH_ParamAccess.item );
            pManager.AddNumberParameter( "Color Threshold", "T", "Color Threshold", GH_ParamAccess.item, 0.9 );
        }

        protected override void RegisterOutputParams( GH_OutputParamManager pManager )
        {
            pManager.AddBooleanParameter( "Inclusion Flag. TRUE if color is inside the color threshold", "P", "Inclusion Flag", GH_ParamAccess.item );
        }

        protected override void SolveInstance( IGH_DataAccess DA )
        {
            GH_Colour theInCol = new GH_Colour();
            GH_Colour theTestCol = new GH_Colour();
            double theCThres = 0f;

            if (DA.GetData(0, ref theInCol) && DA.GetData(1, ref theTestCol) && DA.GetData(2, ref theCThres))
			{
                // For example, T 0.9 gives a tolerance of 25.5, so a B red of 100 accepts A reds
                // from 74.5 to 125.5, which means 75 to 125. T 1 needs an exact match, and T 0
                // accepts every color. A T above 1 makes the tolerance negative, so no color
                // passes.
                double theTCal = 255f - (theCThres * 255f);
                bool theBool = false;
                // All six bounds must hold. The first one that fails leaves theBool false.
                if (theInCol.Value.R >= theTestCol.Value.R - theTCal) {
                    if (theInCol.Value.R <= theTestCol.Value.R + theTCal) {
                        if (theInCol.Value.G >= theTestCol.Value.G - theTCal) {
                            if (theInCol.Value.G <= theTestCol.Value.G + theTCal) {
                                if (theInCol.Value.B >= theTestCol.Value.B - theTCal) {
                                    if (theInCol.Value.B <= theTestCol.Value.B + theTCal) {
                                        theBool = true;
                                    }
                                }
                            }
                        }
                    }
                }
                DA.SetData( 0, theBool );
            }
        }
        #endregion

        #region General
        public override Guid ComponentGuid
        {
            // This Guid identifies the component type in saved files, so it must stay constant.
            get { return new Guid("{fc779474-cc33-4230-969f-e328aa691669}"); }
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }

        protected override System.Drawing.Bitmap Icon {
            get { return Properties.Resources.Icon_Test_Color; }
        }
        #endregion
    }
}

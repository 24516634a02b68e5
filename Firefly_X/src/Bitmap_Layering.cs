/*
 * Merges several Firefly_Bitmap inputs into one image, the way layers are stacked in a paint
 * program. Each solve reads every input into a Layer record that carries the bitmap and the blend
 * mode and opacity stored on that input's Bitmap_Layers_Param. The layers are resized to the
 * largest width and height found. Each layer is then blended onto a running result, and that
 * result is the single output. The input list can grow or shrink through the variable-parameter
 * interface, but never below two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using talvino;
using Firefly_Bridge;
using Firefly_X.Properties;
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;
using GH_IO.Serialization;
using Grasshopper.Kernel.Special;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Types;

namespace Firefly_X
{
    /// <summary>
    /// One input's data for the current solve: its bitmap, its blend mode, and its opacity as a
    /// percentage, where the default of 100 means fully opaque.
    /// </summary>
    public class Layer{
        public FireFlyLayerType Type;
        public double Opacity = 100;
        public Firefly_Bitmap Bitmap = new Firefly_Bitmap();
        public Layer() { }
    }

    public class Bitmap_Layering : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Rebuilt from scratch at the start of every SolveInstance, holding only the inputs that
        /// supplied a Firefly_Bitmap.
        /// </summary>
        public List<Layer> Layers = new List<Layer>();
        public int param_cnt = 2;
        /// <summary>
        /// Result bitmap kept between solves, so the single-layer case can copy pixels into it
        /// instead of allocating a new one.
        /// </summary>
        Firefly_Bitmap theBitmap = new Firefly_Bitmap();

        /// <summary>
        /// Initializes a new instance of the Bitmap_Layering class.
        /// Subcategory the name(folder) in which this component will be assigned.
        /// </summary>
        public Bitmap_Layering()
            : base("Bitmap Layers", "Layers", "Bitmap Layers",
                "Firefly", "Vision")
        {           
        }
        /// <summary>
        /// The two starting inputs are not marked Optional, while inputs added later by
        /// CreateParameter are.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            Bitmap_Layers_Param parameter = new Bitmap_Layers_Param();
            parameter.LayerType = FireFlyLayerType.Normal;
            pManager.AddParameter(parameter, "Bitmap To Modify" , "L1", "Firefly Bitmap To Modify", GH_ParamAccess.item);
            
            Bitmap_Layers_Param parameter2 = new Bitmap_Layers_Param();
            parameter2.LayerType = FireFlyLayerType.Normal;
            pManager.AddParameter(parameter2, "Bitmap To Modify", "L2", "Firefly Bitmap To Modify", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Firefly Bitmap", "Bmp", "Firefly Bitmap", GH_ParamAccess.item);
        }

        

        /// <summary>
        /// Inputs may be inserted at any position; outputs are fixed at one.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            if (side == GH_ParameterSide.Input){
                return true;
            }
 
            return false;
        }

        /// <summary>
        /// Refusing removal at two or fewer inputs keeps at least two layer slots on the component.
        /// </summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            if (side == GH_ParameterSide.Output){
                return false;
            }
            if (Params.Input.Count <= 2){
                return false;
            }
            return true;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            Bitmap_Layers_Param parameter = new Bitmap_Layers_Param();
            
            // The nickname comes from the insertion index, so inserting at index 2 gives "L3".
            // Existing inputs are not renumbered, and duplicate nicknames can occur.
            parameter.NickName = "L" + (index + 1);
            parameter.Name = "Bitmap To Modify";
            parameter.Description = "Bitmap To Modify";
            parameter.Access = GH_ParamAccess.item;
            parameter.MutableNickName = true;

            parameter.LayerType = FireFlyLayerType.Normal;
            parameter.Optional = true;
            
            return parameter;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        /// <summary>
        /// Only fills in inputs whose nickname is empty. Nicknames the user has set are left as
        /// they are.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            foreach (IGH_Param parameter in Params.Input)
            {
                if (string.IsNullOrEmpty(parameter.NickName))
                {
                    parameter.NickName = "L";
                    parameter.Name = "Bitmap To Modify";
                    parameter.Description = "Bitmap To Modify";
                    parameter.Access = GH_ParamAccess.item;
                    parameter.MutableNickName = true;
                    
                }
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Counts inputs fresh on each solve because the user can add or remove inputs between
            // solves.
            param_cnt = this.Params.Input.Count;
            Layers.Clear();

            int maxRx = 0;
            int maxRy = 0;
            Firefly_Bitmap df;
            for (int i = 0; i < param_cnt; i++)
            {                
                GH_ObjectWrapper goo = new GH_ObjectWrapper();
                if (DA.GetData(i, ref goo))
                {
                    if (goo == null) continue;
                    if (goo.Value is Firefly_Bitmap)
                    {
                        df = goo.Value as Firefly_Bitmap;

                        maxRx = Math.Max(maxRx, df.Rx);
                        maxRy = Math.Max(maxRy, df.Ry);

                        Layer currentLayer = new Layer();
                        currentLayer.Bitmap = df;

                        // The blend mode and opacity live on the input parameter, set through its
                        // context menu, not on the bitmap itself.
                        Bitmap_Layers_Param param = this.Params.Input[i] as Bitmap_Layers_Param;
                        currentLayer.Opacity = param.Opacity;
                        currentLayer.Type = param.LayerType;
                        
                        Layers.Add(currentLayer);
                    }
                }
            }

            // With no bitmap input, or a largest size of zero, the method returns before setting
            // the output.
            if (Layers.Count == 0 || maxRx == 0 || maxRy == 0)
                return;

            if (Layers.Count == 1)
            {
                // Only the first iteration reuses theBitmap. Later iterations get a new clone,
                // which keeps them from overwriting the object already output by an earlier
                // iteration.
                if (theBitmap == null || DA.Iteration > 0)
                {
                    theBitmap = Layers[0].Bitmap.Clone();
                }
                else
                {
                    Layers[0].Bitmap.CopyPixelsTo(ref theBitmap);
                }
            }
            else
            {
                // After reversing, the last input becomes the base and L1 is blended last, so L1
                // ends up on top. The base layer's own blend mode and opacity are never applied.
                Layers.Reverse();
                theBitmap = Layers[0].Bitmap.Clone();
                // Example: L1 is 200x100 and L2 is 100x300, so the target is 200x300. L2 becomes
                // the base, is cloned, and is resized to 200x300.
                theBitmap.SetResolution(maxRx, maxRy);
                for (int i = 1; i < Layers.Count; i++)
                {
                    Firefly_Bitmap layerBitmap = Layers[i].Bitmap;
                    // A layer whose size differs is resized on a clone, so the caller's input
                    // bitmap is not changed. Continuing the example, L1 at 200x100 is cloned and
                    // resized to 200x300 before blending.
                    if (Layers[i].Bitmap.Rx != maxRx || Layers[i].Bitmap.Ry != maxRy)
                    {
                        layerBitmap = Layers[i].Bitmap.Clone();
                        layerBitmap.SetResolution(maxRx, maxRy);
                    }

                    // Opacity is converted from a percentage to a fraction, so 50 becomes 0.5. A
                    // layer type matching none of these branches is skipped without blending.
                    if (Layers[i].Type == FireFlyLayerType.Normal)
                    {
                        theBitmap.AlphaComposite(layerBitmap, Layers[i].Opacity * 0.01);                        
                    }
                    else if (Layers[i].Type == FireFlyLayerType.Multiply)
                    {
                        theBitmap.MultiplyComposite(layerBitmap, Layers[i].Opacity * 0.01);
                    }
                    else if (Layers[i].Type == FireFlyLayerType.Screen)
                    {
                        theBitmap.ScreenComposite(layerBitmap, Layers[i].Opacity * 0.01);
                    }
                    else if (Layers[i].Type == FireFlyLayerType.Overlay)
                    {
                        theBitmap.OverlayComposite(layerBitmap, Layers[i].Opacity * 0.01);
                    }
                    else if (Layers[i].Type == FireFlyLayerType.ColorDodge)
                    {
                        theBitmap.ColorDodgeComposite(layerBitmap, Layers[i].Opacity * 0.01);
                    }
                    else if (Layers[i].Type == FireFlyLayerType.ColorBurn)
                    {
                        theBitmap.ColorBurnComposite(layerBitmap, Layers[i].Opacity * 0.01);
                    }
                    else if (Layers[i].Type == FireFlyLayerType.SoftLight)
                    {
                        theBitmap.SoftLightComposite(layerBitmap, Layers[i].Opacity * 0.01);
                    }
                    else if (Layers[i].Type == FireFlyLayerType.HardLight)
                    {
                        theBitmap.HardLightComposite(layerBitmap, Layers[i].Opacity * 0.01);
                    }
                    else if (Layers[i].Type == FireFlyLayerType.Lighten)
                    {
                        theBitmap.LightenComposite(layerBitmap, Layers[i].Opacity * 0.01);
                    }
                    else if (Layers[i].Type == FireFlyLayerType.Darken)
                    {
                        theBitmap.DarkenComposite(layerBitmap, Layers[i].Opacity * 0.01);
                    }
                }
            }

            // Both the single-layer and the multi-layer branches set this flag before output, as
            // Bitmap_Info does for its input.
            theBitmap.needupdate = true;
            DA.SetData(0, theBitmap);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Icon_Bitmap_Layers;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{946491bc-12e1-4033-a6d2-3cc045eaccba}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.tertiary;
            }
        }
    }
}

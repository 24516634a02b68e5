/*
 * Builds a height-field mesh from a Firefly_Bitmap, lifting each vertex by the brightness of its
 * pixel. SolveInstance reads the bitmap, the X and Y intervals, the Z-scale and the colour switch.
 * It copies the pixels into the component's own bitmap field, then builds a flat grid on world XY
 * with one vertex per pixel. Each vertex is then raised by its pixel's luminance and given a grey
 * or original colour before the mesh is output. The field bitmap persists between solutions.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using Rhino;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Runtime;
using Rhino.Render;
using Firefly_Bridge;
using System.Windows.Forms;
using Rhino.UI;

namespace Firefly_X {
    public class Mesh_from_Image : GH_Component {
        /// <summary>
        /// Held across solutions so later runs copy pixels into the same object.
        /// </summary>
        Firefly_Bitmap theBitmap = new Firefly_Bitmap();


        public Mesh_from_Image()
            : base("Mesh From Image", "Mesh", "Create a mesh where the height of the mesh is determined by the brightness of a Firefly Bitmap.", "Firefly", "Vision") {
        }


        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Bitmap To Modify", GH_ParamAccess.item);

         // The interval defaults make the mesh span 24 by 18 units on world XY.
         pManager.AddIntervalParameter("X-Interval for Field Lines", "Sx", "Size of gradient field in base-plane X-direction", GH_ParamAccess.item, new Interval(0, 24));
         pManager.AddIntervalParameter("X-Interval for Field Lines", "Sy", "Size of gradient field  in base-plane Y-direction", GH_ParamAccess.item, new Interval(0, 18));
         pManager.AddNumberParameter("Z-scale", "Z", "Z-scale", GH_ParamAccess.item,1);
         pManager.AddBooleanParameter("Show Color", "C", "Show Mesh Color", GH_ParamAccess.item, true);
        }

      


        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.Register_MeshParam("Mesh", "M", "Mesh", GH_ParamAccess.item);
        }      


        protected override void SolveInstance(IGH_DataAccess DA) {
            GH_ObjectWrapper wrapper = new GH_ObjectWrapper();
            double z = 0; bool showcol = false;
            Plane xy = Plane.WorldXY;

            Interval Sx = new Interval(), Sy = new Interval();


            // Any input that cannot be read ends the solve with no output.
            if (!DA.GetData(0, ref wrapper)) return;
            if (!DA.GetData(1, ref Sx)) return; if (!DA.GetData(2, ref Sy)) return;
            if (!DA.GetData(3, ref z)) return; if (!DA.GetData(4, ref showcol)) return;

            try {
                Firefly_Bitmap theInput = (Firefly_Bitmap)wrapper.Value;

                // A clone is made only when the field is null; otherwise the input pixels
                // overwrite the held bitmap.
                if (theBitmap == null) {
                    theBitmap = theInput.Clone();
                }
                else {
                    theInput.CopyPixelsTo(ref theBitmap);
                }
               
                
               
           
                // Rx-1 by Ry-1 faces give Rx*Ry vertices, one per pixel; a 640x480 bitmap gives
                // 639x479 faces and 307200 vertices.
                Mesh zmesh = Mesh.CreateFromPlane(xy, Sx, Sy, theBitmap.Rx -1, theBitmap.Ry-1 );
                // The weights sum to 1, so channels of 0–255 give a luminance of 0–255; pure red
                // (255,0,0) gives 76.5.
                double rw = 0.3, gw = 0.59, bw = 0.11; int i = 0, j = 0; int k = 0;

                for (j = 0; j < theBitmap.Ry; j++) {
                    // k advances in step with the loops, x inner, so vertex k takes pixel (i, j).
                    for (i = 0; i < theBitmap.Rx; i++) {
                        double lum = rw * theBitmap.pixels[i, j].R + gw * theBitmap.pixels[i, j].G + bw * theBitmap.pixels[i, j].B;
                        int InstColor = (int)lum;
                        // The clamp affects only the grey colour; the height below uses the
                        // unclamped luminance.
                        if (InstColor < 0) { InstColor = 0; } else if (InstColor > 255) { InstColor = 255; }
                        // Height is lum * z / 100, so white at z = 1 rises 2.55 units.
                        zmesh.Vertices.SetVertex(k, zmesh.Vertices[k].X, zmesh.Vertices[k].Y, lum * z * 0.01);
                        if (!showcol) {
                            zmesh.VertexColors.Add(InstColor, InstColor, InstColor);
                        }
                        else {
                            zmesh.VertexColors.Add(theBitmap.pixels[i, j].R, theBitmap.pixels[i, j].G, theBitmap.pixels[i, j].B);
                        }



                        k++;
                    }
                }



                // Normals are recomputed because the vertices moved after the flat mesh was made.
                zmesh.FaceNormals.ComputeFaceNormals();
                zmesh.Normals.ComputeNormals();

                DA.SetData(0, zmesh);

                theBitmap.needupdate = true;
               
            }
            catch (System.InvalidCastException ice) {
                // A non-bitmap input fails the cast and is reported as an error, leaving the
                // output empty.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ice.Message.ToString());
            }
        }




        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Firefly_X.Properties.Resources.Icon_Mesh_From_Image;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{3d1ae4ed-5641-4fc3-ada3-80b475217577}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }
    }
}

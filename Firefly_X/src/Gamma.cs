/*
 * Applies gamma correction to a Firefly bitmap inside Grasshopper. Each solve reads the bitmap and
 * a gamma value clamped to 0.2–5.0, and builds a 256-entry lookup table per channel. It then
 * remaps every pixel's R, G and B through that table, copies alpha from the input, sets the
 * bitmap's needupdate flag and outputs it. The field theBitmap persists across solves, so the
 * first item of a solve reuses the same output instance while later items get a fresh clone.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System.Drawing;
using System.Drawing.Imaging;
using Firefly_Bridge;

namespace Firefly_X
{
  public class Gamma : GH_Component
  {
    /// <summary>
    /// Kept between solves, and the same instance is set as the output of each solve's first item.
    /// </summary>
    private Firefly_Bridge.Firefly_Bitmap theBitmap = new Firefly_Bridge.Firefly_Bitmap();

    #region constructor

    public Gamma()
      : base("Gamma Correction", "Gamma",
          "Specify the Gamma Correction for a Firefly Bitmap.",
          "Firefly", "Vision")
    {
    }

    #endregion constructor

    #region registration

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
      pManager.AddNumberParameter("Gamma Correction Value", "G", "Gamma Correction Value (between 0.2 and 5.0).", GH_ParamAccess.item, 1);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter("Modified Bitmap", "Bmp", "Modified Bitmap", GH_ParamAccess.item);
    }

    #endregion registration

    #region solution

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      GH_ObjectWrapper myOW = new GH_ObjectWrapper();
      double gamma = 0;

      if (DA.GetData<GH_ObjectWrapper>(0, ref myOW))
      {
        if (DA.GetData<double>(1, ref gamma))
        {
          // Out-of-range values, including zero and negatives, become 0.2 or 5.0, so the exponent
          // 1/gamma stays between 0.2 and 5.
          if (gamma <= 0.2)
            gamma = 0.2;
          else if (gamma >= 5.0)
            gamma = 5.0;

          try
          {
            Firefly_Bitmap FBmap = (Firefly_Bitmap)myOW.Value;

            // Later items of a list solve get their own clone so the instance already output for
            // an earlier item is not overwritten; the first item copies pixels into the kept
            // instance instead of allocating.
            if (theBitmap == null || DA.Iteration > 0)
              theBitmap = FBmap.Clone();
            else
              FBmap.CopyPixelsTo(ref theBitmap);

            int[] rgb_R = new int[256];
            int[] rgb_G = new int[256];
            int[] rgb_B = new int[256];

            // Entry i is 255·(i/255)^(1/gamma), rounded to nearest by adding 0.5 before
            // truncating; e.g. gamma 2 maps 64 to 255·0.501+0.5 ≈ 128, lifting midtones, while 0
            // and 255 map to themselves. The three channel tables hold the same values.
            for (int i = 0; i < 256; i++)
            {
              rgb_R[i] = theBitmap.ClampNum((int)(255.0 * Math.Pow(i / 255.0, 1.0 / gamma) + 0.5), 0x00, 0xFF);
              rgb_G[i] = theBitmap.ClampNum((int)(255.0 * Math.Pow(i / 255.0, 1.0 / gamma) + 0.5), 0x00, 0xFF);
              rgb_B[i] = theBitmap.ClampNum((int)(255.0 * Math.Pow(i / 255.0, 1.0 / gamma) + 0.5), 0x00, 0xFF);
            }
            for (int y = 0; y < theBitmap.Ry; y++)
            {
              for (int x = 0; x < theBitmap.Rx; x++)
              {
                int r = rgb_R[theBitmap.pixels[x, y].R];
                int g = rgb_G[theBitmap.pixels[x, y].G];
                int b = rgb_B[theBitmap.pixels[x, y].B];

                theBitmap.pixels[x, y].R = (byte)r;
                theBitmap.pixels[x, y].G = (byte)g;
                theBitmap.pixels[x, y].B = (byte)b;
                // Alpha is read from the source bitmap rather than passed through a lookup, so
                // transparency is unchanged.
                theBitmap.pixels[x, y].A = FBmap.pixels[x, y].A;
              }
            }

            theBitmap.needupdate = true;
            DA.SetData(0, theBitmap);

          }
          catch (InvalidCastException ex)
          {
            // An input that is not a Firefly_Bitmap fails the cast and becomes a warning, leaving
            // the output unset for that item.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message.ToString());
          }
        }
      }
    }

    #endregion solution

    #region properties

    public override Guid ComponentGuid
    {
      get { return new Guid("{a79e6341-f825-4115-8d6c-547fcab715e7}"); }
    }

    protected override System.Drawing.Bitmap Icon
    {
      get
      {
        return Firefly_X.Properties.Resources.Icon_Bitmap_Gamma;
      }
    }

    public override GH_Exposure Exposure
    {
      get
      {
        return GH_Exposure.secondary;
      }
    }

    #endregion properties
  }
}

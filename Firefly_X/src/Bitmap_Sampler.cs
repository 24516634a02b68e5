using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using Firefly_Bridge;
using Firefly_X;

/// <summary>
/// <para>Sample a color from a point in a bitmap.</para>
/// <para>The component will re-map a set of UVs to the boundary of a static image</para>
/// </summary>
public class Bitmap_Sampler : GH_Component
{
    /// <summary>
    /// State flags
    /// </summary>
    bool[] m_stateFlags;
    internal bool[] States { get { return m_stateFlags; } }

    /// <summary>
    /// Primary Bitmap Filter
    /// </summary>
    int m_bitmap_filter;
    public int Bitmap_Filter
    {
        get { return m_bitmap_filter; }
        set { m_bitmap_filter = value; }
    }
    
    /// <summary>
    /// Number of filter tyeps
    /// </summary>
    int m_num_filters = 8;
    

    public Bitmap_Sampler()
        : base("Bitmap Sampler", "Sample", "Sample a Firefly Bitmap based on an incoming set of points for a specified filter type.", "Firefly", "Vision")
    {
    }

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        // Firefly Bitmap
        pManager.AddGenericParameter("Bitmap To Modify", "Bmp", "Firefly Bitmap To Modify", GH_ParamAccess.item);
        
        // Point to sample with
        pManager.AddPointParameter("Point to Sample", "Pt", "Point to sample on the image", GH_ParamAccess.item);
    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        // Output
        pManager.AddGenericParameter("Sampled Image Data", "S", "Sampled Image Data", GH_ParamAccess.item);
    }

    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
    {
        AppendFilterMenu(menu);
    }

    #region Base Menu

    /// <summary>
    /// Append the filter menu items to the component context menu
    /// </summary>
    internal void AppendFilterMenu(ToolStripDropDown menu)
    {
        // Make sure we have created and updated the Menu State Flags
        if(States == null)
        {
            // The flags are created lazily, and the menu below indexes States[0] to States[7], so
            // they must exist first.
            SynchFilterStates(Bitmap_Filter);
        }

        MenuHeaderItem noise_type = new MenuHeaderItem();
        noise_type.Text = "Channel Type:";
        noise_type.Font = GH_FontServer.StandardItalic;
        menu.Items.Add(noise_type);
        // The order of these items follows BITMAP_FILTER, so States[i] is the check mark for enum
        // value i.
        GH_DocumentObject.Menu_AppendItem(menu, "RGB Colors", Menu_RGB_Clicked, true, States[0]);
        GH_DocumentObject.Menu_AppendItem(menu, "Red Channel", Menu_Red_Clicked, true, States[1]);
        GH_DocumentObject.Menu_AppendItem(menu, "Green Channel", Menu_Green_Clicked, true, States[2]);
        GH_DocumentObject.Menu_AppendItem(menu, "Blue Channel", Menu_Blue_Clicked, true, States[3]);
        GH_DocumentObject.Menu_AppendItem(menu, "Alpha Channel", Menu_Alpha_Clicked, true, States[4]);
        GH_DocumentObject.Menu_AppendItem(menu, "Hue", Menu_Hue_Clicked, true, States[5]);
        GH_DocumentObject.Menu_AppendItem(menu, "Saturation", Menu_Saturation_Clicked, true, States[6]);
        GH_DocumentObject.Menu_AppendItem(menu, "Brightness", Menu_Brightness_Clicked, true, States[7]);
    }

    /// <summary> Click event handler for RGB colors menu item</summary>
    private void Menu_RGB_Clicked(object sender, EventArgs e)
    {
        Bitmap_Filter = (int)BITMAP_FILTER.COLORS;
        SynchFilterStates(Bitmap_Filter);
        // Forces a new solution so the output switches to the chosen filter straight away.
        ExpireSolution(true);
    }

    /// <summary> Click event handler for Red channel menu item</summary>
    private void Menu_Red_Clicked(object sender, EventArgs e)
    {
        Bitmap_Filter = (int)BITMAP_FILTER.RED;
        SynchFilterStates(Bitmap_Filter);
        ExpireSolution(true);
    }

    /// <summary> Click event handler for Green channel menu item</summary>
    private void Menu_Green_Clicked(object sender, EventArgs e)
    {
        Bitmap_Filter = (int)BITMAP_FILTER.GREEN;
        SynchFilterStates(Bitmap_Filter);
        ExpireSolution(true);
    }

    /// <summary> Click event handler for Blue channel menu item</summary>
    private void Menu_Blue_Clicked(object sender, EventArgs e)
    {
        Bitmap_Filter = (int)BITMAP_FILTER.BLUE;
        SynchFilterStates(Bitmap_Filter);
        ExpireSolution(true);
    }
    
    /// <summary> Click event handler for Alpha channel menu item</summary>
    private void Menu_Alpha_Clicked(object sender, EventArgs e)
    {
        Bitmap_Filter = (int)BITMAP_FILTER.ALPHA;
        SynchFilterStates(Bitmap_Filter);
        ExpireSolution(true);
    }

    /// <summary> Click event handler for Hue menu item</summary>
    private void Menu_Hue_Clicked(object sender, EventArgs e)
    {
        Bitmap_Filter = (int)BITMAP_FILTER.HUE;
        SynchFilterStates(Bitmap_Filter);
        ExpireSolution(true);
    }
    
    /// <summary> Click event handler for Saturation menu item</summary>
    private void Menu_Saturation_Clicked(object sender, EventArgs e)
    {
        Bitmap_Filter = (int)BITMAP_FILTER.SATURATION;
        SynchFilterStates(Bitmap_Filter);
        ExpireSolution(true);
    }

    /// <summary> Click event handler for Brightness menu item</summary>
    private void Menu_Brightness_Clicked(object sender, EventArgs e)
    {
        Bitmap_Filter = (int)BITMAP_FILTER.BRIGHTNESS;
        SynchFilterStates(Bitmap_Filter);
        ExpireSolution(true);
    }

    #region Menu State

    /// <summary>
    /// Synchronize the Menu State Flags
    /// </summary>
    internal bool SynchFilterStates(int m_num)
    {
        // Make sure we have created and updated the Menu State Flags
        if (m_stateFlags == null)
        {
            m_stateFlags = new bool[m_num_filters];
        }

        // Update state
        for (int i = 0; i < m_num_filters; i++)
        {
            // Exactly one flag is set, the one at index m_num. A value outside 0..7 clears every
            // flag and leaves no menu item checked.
            if (i == m_num)
            {
                m_stateFlags[i] = true;
            }
            else
            {
                m_stateFlags[i] = false;
            }
        }

        return true;
    }

    #endregion

    #region (de)serialization

    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
        // The key must match the one read in Read.
        writer.SetInt32("bitmap_filter", Bitmap_Filter);
        this.Params.WriteAllParameterData(writer);
        return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
        int bitmap_filter = 0;
        bitmap_filter = reader.GetInt32("bitmap_filter");
        // The flags are rebuilt from the loaded value so the context menu shows the restored
        // filter.
        SynchFilterStates(bitmap_filter);
        Bitmap_Filter = bitmap_filter;
        ExpireSolution(true);
        return base.Read(reader);
    }

    #endregion
    #endregion

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">
    /// The DA object is used to retrieve from inputs and store in outputs.
    /// </param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
        
        Firefly_Bitmap f_bmp;

        GH_ObjectWrapper g_bmp = new GH_ObjectWrapper();
        GH_Point g_point = new GH_Point();

        if (DA.GetData(0, ref g_bmp) &&
            DA.GetData(1, ref g_point))
        {
            try
            {
                f_bmp = (Firefly_Bitmap)g_bmp.Value;
                double u = g_point.Value.X;
                double v = g_point.Value.Y;

                // A zero resolution would make the modulo below throw DivideByZeroException, so
                // such a bitmap produces no output.
                if (f_bmp.Rx != 0 && f_bmp.Ry != 0)
                {
                    // Maps u in 0..1 onto pixel columns 0..Rx-1, rounded to the nearest column.
                    // For Rx = 640 and u = 0.5: 639 * 0.5 + 0.5 = 320. The cast truncates, so the
                    // + 0.5 does the rounding.
                    int x = (int)(((f_bmp.Rx - 1) * u) + 0.5);
                    int y = (int)(((f_bmp.Ry - 1) * v) + 0.50);
                    // Points outside 0..1 wrap around the image instead of clamping. For Rx = 640
                    // and u = 1.2: 639 * 1.2 + 0.5 = 767.3, which gives 767, and 767 % 640 = 127.
                    x = x % f_bmp.Rx;
                    y = y % f_bmp.Ry;
                    // In C# the result of % takes the sign of the dividend, so a negative index
                    // stays negative and is shifted back into range here. For example -1 % 640 =
                    // -1, then -1 + 640 = 639.
                    if (x < 0) { x = x + f_bmp.Rx; }
                    if (y < 0) { y = y + f_bmp.Ry; }
                    // A filter number outside the enum matches no branch and leaves the output
                    // empty.
                    if (Bitmap_Filter == (int)BITMAP_FILTER.COLORS)
                    {
                        // Set Output
                        Color tempcolor = Color.FromArgb(f_bmp.pixels[x, y].R, f_bmp.pixels[x, y].G, f_bmp.pixels[x, y].B);
                        DA.SetData(0, tempcolor);
                    }
                    else if (Bitmap_Filter == (int)BITMAP_FILTER.RED)
                    {
                        int value = f_bmp.pixels[x, y].R;

                        // Set Output
                        DA.SetData(0, value);
                    }
                    else if (Bitmap_Filter == (int)BITMAP_FILTER.GREEN)
                    {
                        int value = f_bmp.pixels[x, y].G;

                        // Set Output
                        DA.SetData(0, value);
                    }
                    else if (Bitmap_Filter == (int)BITMAP_FILTER.BLUE)
                    {
                        int value = f_bmp.pixels[x, y].B;

                        // Set Output
                        DA.SetData(0, value);
                    }
                    else if (Bitmap_Filter == (int)BITMAP_FILTER.ALPHA)
                    {
                        int value = f_bmp.pixels[x, y].A;

                        // Set Output
                        DA.SetData(0, value);
                    }
                    else if (Bitmap_Filter == (int)BITMAP_FILTER.HUE)
                    {
                        Color tempcolor = Color.FromArgb(f_bmp.pixels[x, y].R, f_bmp.pixels[x, y].G, f_bmp.pixels[x, y].B);
                        float hue = tempcolor.GetHue();
                        // GetHue returns degrees from 0 up to 360. Dividing by 360 puts hue in the
                        // same 0..1 range as saturation and brightness, so 180 degrees becomes
                        // 0.5.
                        hue = hue / 360;
                        DA.SetData(0, hue);

                    }
                    else if (Bitmap_Filter == (int)BITMAP_FILTER.SATURATION)
                    {
                        Color tempcolor = Color.FromArgb(f_bmp.pixels[x, y].R, f_bmp.pixels[x, y].G, f_bmp.pixels[x, y].B);
                        float saturation = tempcolor.GetSaturation();

                        // Set Output
                        DA.SetData(0, (double)saturation);
                    }
                    else if (Bitmap_Filter == (int)BITMAP_FILTER.BRIGHTNESS)
                    {
                        Color tempcolor = Color.FromArgb(f_bmp.pixels[x, y].R, f_bmp.pixels[x, y].G, f_bmp.pixels[x, y].B);
                        // GetBrightness returns HSL lightness in 0..1, which is not the HSV value.
                        float brightness = tempcolor.GetBrightness();


                        // Set Output
                        DA.SetData(0, (double)brightness);
                    }
                }

            }
            catch(InvalidCastException exception)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, exception.Message);
            }

        }




        
    }

    /// <summary>
    /// Unique ID for this component.
    /// </summary>
    public override Guid ComponentGuid
    {
        // The component is identified by this value in saved documents. Changing it stops existing
        // files from finding the component.
        get { return new Guid("{6c673b2a-429b-4d54-8c04-3cda4271f8d6}"); }
    }

    /// <summary>
    /// Exposures
    /// </summary>
    public override GH_Exposure Exposure
    {
        get { return GH_Exposure.tertiary; }
    }

    /// <summary>
    /// Icon
    /// </summary>
    protected override System.Drawing.Bitmap Icon
    {
        get { return Firefly_X.Properties.Resources.Icon_Bitmap_Sampler; }
    }

    /// <summary>
    /// Filter types:
    /// </summary>
    public enum BITMAP_FILTER
    {
        /// <summary>
        /// The ordinal of each member is stored by Write and indexes States and the menu items, so
        /// reordering members changes what saved files and the menu mean.
        /// </summary>
        COLORS,
        RED,
        GREEN,
        BLUE,
        ALPHA,
        HUE,
        SATURATION,
        BRIGHTNESS
    }
}

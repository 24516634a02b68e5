using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Base;
using System.Drawing;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.IO;
using Rhino.DocObjects;
using Firefly_X;

/// <summary>
/// Input parameter for a bitmap layer, holding its blending mode and opacity.
/// </summary>
public class Bitmap_Layers_Param : Param_GenericObject
{
    /// <summary>
    /// A percentage that the component scales by 0.01. Read passes this field by ref to
    /// TryGetDouble.
    /// </summary>
    public double m_opacity = 100;
    /// <summary>
    /// Holds the enum's zero value until it is set.
    /// </summary>
    private FireFlyLayerType m_layer_type;

    #region Basic Param Stuff

    /// <summary>
    /// Make sure this parameter is hidden.
    /// </summary>
    public override GH_Exposure Exposure
    {
        get
        {
            return GH_Exposure.hidden;
        }
    }

    public double Opacity
    {
        get
        {
            return m_opacity;
        }
        set
        {
            m_opacity = value;
        }
    }

    public FireFlyLayerType LayerType
    {
        get
        {
            return m_layer_type;
        }
        set
        {
            m_layer_type = value;
        }
    }

    #endregion

    #region Param Implementation

    /// <summary>
    /// Provides a unique ID for this parameter.
    /// </summary>
    public override Guid ComponentGuid
    {
        get { return new Guid("{4060423d-3b7a-45ba-a301-3bab3c9a8e39}"); }
    }

    #endregion

    #region Menu System

    public override void AppendAdditionalMenuItems(ToolStripDropDown iMenu)
    {   
        //Wire Display
        Menu_AppendWireDisplay(iMenu);
        Menu_AppendSeparator(iMenu);

        //Content Type
        MenuHeaderItem tstrip = new MenuHeaderItem();
        tstrip.Text = "Blending Mode:";
        tstrip.Font = GH_FontServer.StandardItalic;
        iMenu.Items.Add(tstrip);
        // Items are made by casting 0 to Count-1. This matches the enum's members only while their
        // values run consecutively from 0.
        for(int i = 0; i < Enum.GetValues(typeof(FireFlyLayerType)).Length; i++){
            ToolStripMenuItem item = Menu_AppendItem(iMenu, ((FireFlyLayerType)i).ToString(), new EventHandler(this.MenuItem_Clicked), true, LayerType == (FireFlyLayerType)i);
            // The Tag carries the mode that MenuItem_Clicked reads back.
            item.Tag = ((FireFlyLayerType)i);
        }
        Menu_AppendSeparator(iMenu);

        //Opacity of this layer
        Menu_AppendSeparator(iMenu);
        MenuHeaderItem alphaHeader = new MenuHeaderItem();
        alphaHeader.Text = "Opacity:";
        alphaHeader.Font = GH_FontServer.StandardItalic;
        iMenu.Items.Add(alphaHeader);
        Menu_AppendTextItem(iMenu, this.Opacity.ToString(), MenuSingleIntegerValueKeyDown, MenuSingleIntegerValueTextChanged, true);
    }

    private void MenuSingleIntegerValueTextChanged(GH_MenuTextBox sender, string text)
    {

        double parsed_value = 0;

        if (text.Length == 0)
        {
            sender.TextBoxItem.ForeColor = SystemColors.WindowText; // Show as normal - there are no good values here...
        }
        else if (GH_Convert.ToDouble_Secondary(text, ref parsed_value))
        {
            sender.TextBoxItem.ForeColor = SystemColors.WindowText; // Valid number - show as normal
        }
        else
        {
            sender.TextBoxItem.ForeColor = Color.Red; // Not a number - show as red to indicate an error to the user.
        }
    }

    private void MenuSingleIntegerValueKeyDown(GH_MenuTextBox sender, KeyEventArgs e)
    {
        switch (e.KeyCode)
        {

            case (Keys.Return):
                string text = sender.Text;
                text = GH_ExpressionSyntaxWriter.RewriteForGraphicInterface(text);
                sender.Text = text; // Replace contents of Textbox, we do this to beautify the expression (spaces etc.)

                e.Handled = true;
                double intentered = 0;
                // Text that is not a plain number leaves the opacity unchanged, but the solution
                // is still expired below.
                if (Double.TryParse(text,out intentered))
                {
                    Opacity = intentered;
                }

                // Shift or Control with Return closes the whole menu; plain Return keeps it open.
                if (System.Windows.Forms.Control.ModifierKeys == Keys.Shift || System.Windows.Forms.Control.ModifierKeys == Keys.Control)
                    sender.CloseEntireMenuStructure();

                this.ExpireSolution(true); // Signal solution expiry.
                break;

            case (Keys.Escape):
                // We handled the key, but won't do anything with it. Close the menu
                sender.CloseEntireMenuStructure();
                break;
        }
    }

    private void MenuItem_Clicked(object sender, EventArgs e)
    {
        if (sender is ToolStripMenuItem)
        {
            ToolStripMenuItem item = (sender as ToolStripMenuItem);

            this.LayerType = (FireFlyLayerType)item.Tag;

            this.ExpireSolution(true); // Signal solution expiry.

        }

    }
    #endregion


    #region I/O

    public override bool Write(GH_IWriter writer)
    {            
        // Keys must match those read in Read. The layer type is stored as its integer value.
        writer.SetInt32("m_layer_type", (int)m_layer_type);
        writer.SetDouble("Opacity", Opacity);
        
        return base.Write(writer);
    }

    public override bool Read(GH_IReader reader)
    {
        // Reset first, so a document saved without an opacity gets full opacity instead of keeping
        // the current value.
        Opacity = 100;

        int lt = 0;        
        // A missing key leaves the current layer type in place.
        if (reader.TryGetInt32("m_layer_type", ref lt))
        {
            LayerType = (FireFlyLayerType)lt;
        }
        reader.TryGetDouble("Opacity", ref m_opacity);

        return base.Read(reader);
    }

    #endregion

}

/*
 * Custom canvas attributes for Note_Band: a resizable box that spaces parameter grips evenly along
 * its sides and draws the live spectrum. Layout derives the inner display rectangle and grip
 * positions from Bounds. The mouse handlers detect a press on the 5-pixel sizing border, drive a
 * GH_ResizeBorder between 240×160 and 800×800 while dragging, and set the cursor shape on hover.
 * Render draws input wires, then the capsule, a grid with a white header showing peak frequency
 * and note, a gradient-filled area and line graph of NoteBand, and a dashed line at its highest
 * point.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI.Canvas;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.Kernel;

namespace Firefly_X
{
  public class Note_Band_Attributes : GH_ComponentAttributes
  {
    #region constructor
    internal Note_Band_Attributes(Note_Band component)
      : base(component)
    {
      // Starts at 296×160; Layout afterwards keeps the current size and only moves the box to the
      // pivot.
      Bounds = new RectangleF(this.Pivot, defaultsize);
    }
    #endregion constructor

    #region policy
    /// <summary>
    /// Height of the strip that MenuRectangle returns along the bottom edge.
    /// </summary>
    private const int MenuBarHeight = 22;

    //size
    private static Size minimumsize = new Size(240, 160);
    private static Size maximumsize = new Size(800, 800);
    private static Size defaultsize = new Size(296, 160);

    //Resize
    private static System.Windows.Forms.Padding pad = new System.Windows.Forms.Padding(5);
    /// <summary>
    /// Non-null only between a mouse-down on the sizing border and the matching mouse-up; the move
    /// and up handlers test it to know a resize is in progress.
    /// </summary>
    private GH_ResizeBorder rb;
    /// <summary>
    /// Last cursor chosen by SetupCursor, reapplied on each move during a resize.
    /// </summary>
    private System.Windows.Forms.Cursor m_cursor = System.Windows.Forms.Cursors.Arrow;

    //Display
    private RectangleF innerrec = new RectangleF();

    //Menu
    private RectangleF menubar = new RectangleF();

    #region properties
    protected Size MinimumSize
    {
      get
      {
        return minimumsize;
      }
    }
    protected System.Windows.Forms.Padding SizingBorders
    {
      get
      {
        return pad;
      }
    }
    protected Size MaximumSize
    {
      get
      {
        return maximumsize;
      }
    }
    #endregion properties

    #endregion policy

    #region layout

    protected override void Layout()
    {
      //Define the bounds
      Bounds = new RectangleF(this.Pivot.X, this.Pivot.Y, Bounds.Width, Bounds.Height);

      //Define the inner rectangle
      innerrec = Bounds;
      // The inner display sits 6 pixels inside the outer bounds on every side; the default 296×160
      // gives 284×148.
      innerrec.Inflate(-6, -6);

      //Define input-output ports
        Grasshopper.Kernel.GH_Component component = DocObject as Grasshopper.Kernel.GH_Component;

        int output_counter = 1;
        int input_counter = 1;
        // component.Params enumerates inputs and outputs together, so separate counters place each
        // kind along its own side.
        foreach (Grasshopper.Kernel.IGH_Param param in component.Params)
        {
            if (param.Attributes.HasOutputGrip)
            {
                // Grips divide the height into count+1 equal gaps; with three outputs and height
                // 160 the spacing is 40, so grips sit 40, 80 and 120 below the top.
                float temp_y = Bounds.Height / (component.Params.Output.Count + 1);
                param.Attributes.Pivot = new PointF(Bounds.Right, Bounds.Top + temp_y * output_counter);
                // Grip bounds are a 4×4 square centred on the pivot.
                param.Attributes.Bounds = new RectangleF(Bounds.Right - 2,
                                                         Bounds.Top + temp_y * output_counter - 2,
                                                         4, 4);
                output_counter++;
            }

            if (param.Attributes.HasInputGrip)
            {
                // Same spacing on the left edge using the input count; Note_Band registers no
                // inputs, so this branch does not run for it.
                float temp_y = Bounds.Height / (component.Params.Input.Count + 1);
                param.Attributes.Pivot = new PointF(Bounds.Left, Bounds.Top + temp_y * input_counter);
                param.Attributes.Bounds = new RectangleF(Bounds.Left - 2,
                                                         Bounds.Top+ temp_y * input_counter - 2,
                                                         4, 4);
                input_counter++;
            }
        }
    }
    #endregion layout

    #region menubar
    public RectangleF MenuRectangle
    {
      get
      {
        // Rebuilt from Bounds on every read so it follows resizing; the menubar field only
        // supplies the starting struct.
        RectangleF TemBounds = menubar;
        TemBounds.Y = Bounds.Bottom - MenuBarHeight;
        TemBounds.X = Bounds.X;
        TemBounds.Height = MenuBarHeight;
        TemBounds.Width = Bounds.Width;

        //Create menu bar
        return TemBounds;
      }
    }
    #endregion menubar

    #region other properties

    public RectangleF InnerRectangle
    {
      get
      {
        return innerrec;
      }
    }

    #endregion other properties

    #region resize mouse actions
    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      // CreateBorders splits the outer edge into zones as wide as SizingBorders; if several zones
      // contain the point, the last one in the list wins.
      List<GH_Border> TemBorder = GH_Border.CreateBorders(Bounds, SizingBorders);
      rb = null;
      GH_Border border = null;
      foreach (GH_Border TemBorders in TemBorder)
      {
        if (TemBorders.Contains(e.CanvasLocation))
        {
          border = TemBorders;
        }
      }
      if (border != null)
      {
        rb = new GH_ResizeBorder(border);
        // Setup receives the press point and the minimum and maximum sizes for the drag.
        rb.Setup(this, e.CanvasLocation, MinimumSize, MaximumSize);
        // Capture routes the following move and up events to this object until Release is
        // returned.
        return GH_ObjectResponse.Capture;
      }
      rb = null;
      return base.RespondToMouseDown(sender, e);
    }


    public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      if (rb != null)
      {
        System.Windows.Forms.Cursor.Current = m_cursor;
        RectangleF newBounds;
        PointF newPivot;
        // Solve turns the current mouse position into new bounds and pivot; expiring the layout
        // makes the grips and inner rectangle follow, and the display is redrawn.
        rb.Solve(e.CanvasLocation, out newBounds, out newPivot);
        Pivot = newPivot;
        Bounds = newBounds;
        ExpireLayout();
        DocObject.OnDisplayExpired(true);
        return GH_ObjectResponse.Handled;
      }
      // When not resizing, hovering only updates the cursor; Handled is returned here too, so the
      // base class move handling never runs.
      SetupCursor(new Point((int)e.CanvasX, (int)e.CanvasY));
      return GH_ObjectResponse.Handled;
    }

    public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      if (rb != null)
      {
        // Ending the drag clears rb and releases the capture taken on mouse-down.
        rb = null;
        return GH_ObjectResponse.Release;
      }
      return base.RespondToMouseUp(sender, e);
    }

    /// <summary>
    /// Picks a resize cursor from the border side under the point, with opposite corners sharing a
    /// diagonal cursor; outside every border the cursor is left unchanged.
    /// </summary>
    public void SetupCursor(Point canvasPoint)
    {
            List <GH_Border> TemBorder = GH_Border.CreateBorders(Bounds, SizingBorders);
            foreach (GH_Border TemBorders in TemBorder)
            {
                if (TemBorders.Contains(canvasPoint))
                {
                    if (TemBorders.Topology == GH_BorderTopology.Left || TemBorders.Topology ==GH_BorderTopology.Right)
                    {
                        m_cursor = System.Windows.Forms.Cursors.SizeWE;
                    }
                    else if (TemBorders.Topology == GH_BorderTopology.Bottom || TemBorders.Topology == GH_BorderTopology.Top)
                    {
                        m_cursor = System.Windows.Forms.Cursors.SizeNS;
                    }
                    else if (TemBorders.Topology == GH_BorderTopology.TopLeft || TemBorders.Topology == GH_BorderTopology.BottomRight)
                    {
                        m_cursor = System.Windows.Forms.Cursors.SizeNWSE;
                    }
                    else if (TemBorders.Topology == GH_BorderTopology.TopRight || TemBorders.Topology == GH_BorderTopology.BottomLeft)
                    {
                        m_cursor = System.Windows.Forms.Cursors.SizeNESW;
                    }
                    else
                    {
                        m_cursor = System.Windows.Forms.Cursors.Arrow;
                    }
                    System.Windows.Forms.Cursor.Current = m_cursor;
                }
            }
        
    }
      #endregion resize mouse action

    #region render

    /// <summary>
    /// Only the Wires and Objects channels draw anything here.
    /// </summary>
    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
      #region wires
      //Draw Wires
      if (this.DocObject != null && channel == GH_CanvasChannel.Wires)
      {
        // Each input's wire runs from its pivot to the source's output grip, or to the source's
        // pivot when it has no output grip.
        Grasshopper.Kernel.GH_Component component = DocObject as Grasshopper.Kernel.GH_Component;
        foreach (Grasshopper.Kernel.IGH_Param param in component.Params.Input)
        {
          foreach (Grasshopper.Kernel.IGH_Param item in param.Sources)
          {
              if (item.Attributes.HasOutputGrip)
              {
                  canvas.Painter.DrawConnection(
                  param.Attributes.Pivot,
                  new PointF(item.Attributes.OutputGrip.X, item.Attributes.OutputGrip.Y),
                  GH_WireDirection.left,
                  GH_WireDirection.right,
                  param.Attributes.Selected,
                  item.Attributes.Selected,
                   GH_WireType.Default);
              }
              else
              {
                  canvas.Painter.DrawConnection(
                  param.Attributes.Pivot,
                  new PointF(item.Attributes.Pivot.X, item.Attributes.Pivot.Y),
                  GH_WireDirection.left,
                  GH_WireDirection.right,
                  param.Attributes.Selected,
                  item.Attributes.Selected,
                   GH_WireType.Default);
              }
          }
        }
      }
        #endregion wires

      #region message
      //Draw the message capsule
      if (channel == GH_CanvasChannel.Objects)
      {
        #region message button
        // The capsule colour follows the component's runtime message level: error first, then
        // warning, otherwise normal.
        GH_Palette palette = GH_Palette.Normal;
        if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error)
        {
          palette = GH_Palette.Error;
        }
        else if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning)
        {
          palette = GH_Palette.Warning;
        }

        GH_Capsule TemCapsule = null;
        // The capsule is given the grip heights Layout assigned, so its grips line up with where
        // the wires attach.
        TemCapsule = GH_Capsule.CreateCapsule(Bounds, palette, 6, 30);

        if (DocObject != null)
        {
          Grasshopper.Kernel.GH_Component component = DocObject as Grasshopper.Kernel.GH_Component;
          foreach (Grasshopper.Kernel.IGH_Param param in component.Params)
          {
            if (param.Attributes.HasOutputGrip)
            {
              TemCapsule.AddOutputGrip(param.Attributes.Pivot.Y);
            }
            if (param.Attributes.HasInputGrip)
            {
              TemCapsule.AddInputGrip(param.Attributes.Pivot.Y);
            }
          }
        }

        //Manual render the rest
        TemCapsule.Render(graphics, Selected, Owner.Locked, false);
        TemCapsule.Dispose();
        #endregion message button

        #region grid
        // The grid fills the inner rectangle below an 18-pixel header, with a white 17-pixel label
        // strip above it and a separator line along the header's bottom.
        GH_GraphicsUtil.Grid(graphics, new Rectangle((int)this.InnerRectangle.X, (int)this.InnerRectangle.Y + 18, (int)this.InnerRectangle.Width, (int)this.InnerRectangle.Height - 18), 6, 5, Color.FromArgb(255, 210, 210, 210), Color.FromArgb(70, 100, 100, 100)); //Big box grid

        graphics.FillRectangle(Brushes.White, new Rectangle((int)this.InnerRectangle.Left, (int)this.InnerRectangle.Top, (int)this.InnerRectangle.Width, 17)); //Fill top label with white color

        graphics.DrawLine(new Pen(new SolidBrush(Color.FromArgb(200, Color.Black)), 1), new PointF(this.InnerRectangle.Left, this.InnerRectangle.Top + 18), new PointF(this.InnerRectangle.Right, this.InnerRectangle.Top + 18));
        #endregion grid

        #region inner display
        if (DocObject != null)
        {
          // The cast leaves component null for any other object type, and then the graph is
          // skipped.
          Note_Band component = DocObject as Note_Band;
          if (component != null)
          {
            // Spreads the bands over the full width so the first sits at the left edge and the
            // last at the right; 198 bands over 284 pixels gives about 1.44 pixels per band.
            double note_interval = (double)(this.InnerRectangle.Width) / (component.NoteBand.Count - 1);
            // Pixels per unit of volume, 30 times the display height; at height 148 a volume of
            // 0.01 lifts the point 44.4 pixels above a baseline 6 pixels off the bottom.
            double height_percentage = (double)this.InnerRectangle.Height * 30;


            //Graph
            PointF[] vertices_line = new PointF[component.NoteBand.Count];
            // Two extra vertices close the fill polygon down to the bottom-right and bottom-left
            // corners.
            PointF[] vertices_gradient = new PointF[component.NoteBand.Count + 2];

            //display values
            double peak_vol = Double.MinValue;
            // Tracks the smallest y, which is the highest plotted point, for the dashed peak line.
            float peak_y = Single.MaxValue;

            #region graph polygons
            for (int i = 0; i < component.NoteBand.Count; i++)
            {
              #region peak
              if (component.NoteBand[i] > peak_vol)
              {
                peak_vol = component.NoteBand[i];
              }
              #endregion peak

              double pnt_x = note_interval * (i);
              double pnt_y = (this.InnerRectangle.Bottom - 6 - height_percentage * component.NoteBand[i]);

              #region peak_y
              // Points are capped 20 pixels below the top so loud bands never reach the header
              // text.
              if (pnt_y <= (this.InnerRectangle.Top + 20))
              {
                pnt_y = this.InnerRectangle.Top + 20;
              }

              if (pnt_y < peak_y)
              {
                peak_y = (float)pnt_y;
              }
              #endregion peak_y

              #region polygons and vertices
              vertices_line[i] = new PointF((float)(pnt_x + this.InnerRectangle.X), (float)(pnt_y));
              vertices_gradient[i] = new PointF((float)(pnt_x + this.InnerRectangle.X), (float)(pnt_y));
              #endregion polygons and vertices
            }

            vertices_gradient[component.NoteBand.Count] = new PointF(this.InnerRectangle.Right, (float)this.InnerRectangle.Bottom);
            vertices_gradient[component.NoteBand.Count + 1] = new PointF(this.InnerRectangle.Left, (float)this.InnerRectangle.Bottom);
            #endregion graph polygons

            #region display text
            // Peak frequency and peak note go in two 100×15 boxes side by side in the header,
            // trimmed with an ellipsis if too long.
            StringFormat TemFormat1 = new StringFormat();
            TemFormat1.Alignment = StringAlignment.Near;
            TemFormat1.LineAlignment = StringAlignment.Near;
            TemFormat1.Trimming = StringTrimming.EllipsisCharacter;
            RectangleF TextBox1 = new RectangleF();
            TextBox1.Width = 100f;
            TextBox1.Height = 15f;
            TextBox1.X = this.InnerRectangle.Left + 4;
            TextBox1.Y = this.InnerRectangle.Top + 2;

            graphics.DrawString(string.Format("Peak Hz: {0:0.00}", component.PeakFreq), Grasshopper.Kernel.GH_FontServer.Small, new SolidBrush(Color.FromArgb(225, Color.Black)), TextBox1, TemFormat1);
            TemFormat1.Dispose();

            //Flipped out version of the above
            StringFormat TemFormat2 = new StringFormat();
            TemFormat2.Alignment = StringAlignment.Near;
            TemFormat2.LineAlignment = StringAlignment.Near;
            TemFormat2.Trimming = StringTrimming.EllipsisCharacter;
            RectangleF TextBox2 = new RectangleF();
            TextBox2.Width = 100f;
            TextBox2.Height = 15f;
            TextBox2.X = this.InnerRectangle.Left + TextBox1.Width + 4;
            TextBox2.Y = this.InnerRectangle.Top + 2;

            graphics.DrawString(string.Format("Peak Note: {0:0.00}", component.PeakNote), Grasshopper.Kernel.GH_FontServer.Small, new SolidBrush(Color.FromArgb(225, Color.Black)), TextBox2, TemFormat2);
            TemFormat2.Dispose();
            #endregion display text

            #region graph render
            //render shadow
            GH_GraphicsUtil.ShadowRectangle(graphics, GH_Convert.ToRectangle(this.InnerRectangle), 15, 30);


            // Create a linear gradient brush
            System.Drawing.Drawing2D.LinearGradientBrush gradientBrush = new System.Drawing.Drawing2D.LinearGradientBrush(InnerRectangle, Color.FromArgb(255, 245, 151, 0), Color.FromArgb(255, 255, 209, 0), System.Drawing.Drawing2D.LinearGradientMode.Horizontal);

            // Render the rectangle using the gradient brush
            graphics.FillPolygon(gradientBrush, vertices_gradient);

            // Dispose of the brush (this can be done immediately after calling the Fill() method and
            // is necessary to prevent resource leaks
            gradientBrush.Dispose();

            // Set up the Pen object
            Pen linePen = new Pen(Brushes.Firebrick);
            // The 2-pixel line with flat caps is drawn after the gradient fill, so the spectrum
            // outline stays on top of it.
            linePen.Width = 2;
            linePen.MiterLimit = 1;

            // Set the style of the start, end, and dash ends.
            linePen.SetLineCap(System.Drawing.Drawing2D.LineCap.Flat,
                               System.Drawing.Drawing2D.LineCap.Flat,
                               System.Drawing.Drawing2D.DashCap.Flat);

            // Draw the polyline
            graphics.DrawLines(linePen, vertices_line);

            // Dispose of the linePen
            linePen.Dispose();

            #region peak line
            Pen pen_peak = new Pen(new SolidBrush(Color.FromArgb(150, Color.Black)),1);
            pen_peak.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            pen_peak.DashPattern = new Single[] { 4, 4 };
            // The dashed line marks the highest plotted band, which may sit at the top+20 cap.
            graphics.DrawLine(pen_peak, new PointF(this.InnerRectangle.Left, peak_y), new PointF(this.InnerRectangle.Right, peak_y));
            pen_peak.Dispose();

            #endregion peak line

            // The border is drawn last so it lies over the shadow, fill and lines.
            graphics.DrawRectangle(Pens.Black, GH_Convert.ToRectangle(this.InnerRectangle));
            #endregion graph render
          }
        }
        #endregion inner display
      }
      #endregion message
    }
    #endregion render
  }
}

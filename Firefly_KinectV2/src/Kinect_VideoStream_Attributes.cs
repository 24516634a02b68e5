/*
 * Draws the video stream component as a resizable box, between 100 and 800 units per side and 240
 * by 135 by default, instead of the standard component look. Inside a 6-unit inset it shows the
 * component's current bitmap with an FPS label and a pause/play button, or a checker pattern when
 * there is no bitmap. A mouse press on the button flips the component's Paused flag and re-solves
 * it. A press on a border starts a GH_ResizeBorder drag that is captured until mouse up. Moves
 * then update Bounds and trigger Layout, which recomputes the inner, button and grip rectangles.
 * Without a drag, moves only pick the cursor shape.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;
using System.Drawing;
using System.Windows.Forms;
using Firefly;
using Firefly.Kinect.V2;
using System.Drawing.Drawing2D;

using Rhino;
using Rhino.Geometry;

using Grasshopper.Kernel.Attributes;
using TrackingState = Microsoft.Kinect.TrackingState;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

namespace Firefly.Kinect.V2
{
  public class Kinect_VideoStream_Attributes : GH_ComponentAttributes
  {
    private static Size minimumsize = new Size( 100 , 100 );
    private static Size maximumsize = new Size( 800 , 800 );
    private static Size defaultsize = new Size( 240 , 135 );
    /// <summary>
    /// Height of the strip returned by MenuRectangle along the bottom edge.
    /// </summary>
    private const int MenuBarHeight = 22;
    private const int PauseButtonHeight = 24;
    /// <summary>
    /// Width of the edge zones GH_Border.CreateBorders treats as resize handles.
    /// </summary>
    private static Padding pad = new Padding( 5 );

    /// <summary>
    /// Non-null only between a press on a border and the following mouse up.
    /// </summary>
    GH_ResizeBorder rb;
    /// <summary>
    /// Gates the video drawing, pause clicks and the hand cursor together.
    /// </summary>
    public bool DrawVideo = true;

    RectangleF innerrec = new RectangleF();
    RectangleF menubar = new RectangleF();
    RectangleF pauserec = new RectangleF();

    /// <summary>
    /// Last cursor chosen by SetupCursor; reapplied on each move during a drag so the resize shape
    /// persists.
    /// </summary>
    Cursor m_cursor = Cursors.Arrow;

    internal Kinect_VideoStream_Attributes( Kinect_VideoStream component )
      : base( component )
    {
      Bounds = new RectangleF(Pivot, defaultsize);
    }

    protected Size MinimumSize
    {
      get { return minimumsize; }
    }
    protected Padding SizingBorders
    {
      get { return pad; }
    }
    protected Size MaximumSize
    {
      get { return maximumsize; }
    }

    protected override void Layout()
    {
      // Keeps the current size but moves the box to Pivot, so a canvas drag keeps a resized size.
      Bounds = new RectangleF( Pivot.X , Pivot.Y , Bounds.Width , Bounds.Height );
      innerrec = Bounds;
      // A 6-unit inset on each side: the default 240x135 gives a 228x123 video area.
      innerrec.Inflate( -6f , -6f );

      GH_Component comp = this.DocObject as GH_Component;

      int outparin = 1;
      int outparout = 1;

      pauserec.Width = PauseButtonHeight;
      pauserec.Height = PauseButtonHeight;
      // Places the button in the inner area's bottom-right corner, a further 6 units in.
      pauserec.X = innerrec.X + innerrec.Width - PauseButtonHeight - 6; ;
      pauserec.Y = innerrec.Y + innerrec.Height - PauseButtonHeight - 6; ;

      // Spreads grips evenly over the height at Top + k*Height/(count+1); one output on a 135-high
      // box sits at 67.5, centred, with 4x4 grip bounds around it.
      foreach (var p in comp.Params)
      {
        if (p.Attributes.HasOutputGrip)
        {
          float y = Bounds.Height/(comp.Params.Output.Count + 1);
          p.Attributes.Pivot = new PointF(Bounds.Right, Bounds.Top + y * outparin);
          p.Attributes.Bounds = new RectangleF(Bounds.Right - 2f, Bounds.Top + y * outparin - 2f, 4f, 4f);
          outparin++;

        }
        else if (p.Attributes.HasInputGrip)
        {
          float y = Bounds.Height/(comp.Params.Input.Count + 1);
          p.Attributes.Pivot = new PointF(Bounds.Left, Bounds.Top + y * outparout);
          p.Attributes.Bounds = new RectangleF(Bounds.Left - 2f, Bounds.Top + y * outparout - 2f, 4f, 4f);
          outparout++;
        }
      }


    }

    public RectangleF MenuRectangle
    {
      get
      {
        // Rebuilt from Bounds on every read; the stored menubar values are overwritten.
        RectangleF rec = menubar;
        rec.Y = Bounds.Bottom - MenuBarHeight;
        rec.X = Bounds.X;
        rec.Height = MenuBarHeight;
        rec.Width = Bounds.Width;
        return rec;
      }
    }

    public RectangleF PauseButton
    {
      get { return pauserec; }
    }

    public RectangleF InnerRectangle
    {
      get { return innerrec; }
    }

    public override GH_ObjectResponse RespondToMouseDown( GH_Canvas sender , GH_CanvasMouseEvent e )
    {

      var borders = GH_Border.CreateBorders( Bounds , SizingBorders );
      rb = null;

      GH_Border clickedborder = null;

      // The pause toggle does not return early, so the same press still goes through border
      // detection below.
      if (PauseButton.Contains(e.CanvasLocation) && DrawVideo)
      {
        Kinect_VideoStream comp = DocObject as Kinect_VideoStream;
        comp.Paused = !comp.Paused;
        comp.ExpireSolution(true);
      }

      // If several borders contain the point, the last one in the list is used.
      foreach (var border in borders)
      {
        if (border.Contains( e.CanvasLocation ))
          clickedborder = border;
      }

      if (clickedborder != null)
      {
        rb = new GH_ResizeBorder( clickedborder );
        rb.Setup( this , e.CanvasLocation , MinimumSize , MaximumSize );

        // Capture routes later moves and the release here until RespondToMouseUp returns Release.
        return GH_ObjectResponse.Capture;
      }

      rb = null;

      return base.RespondToMouseDown( sender , e );
    }

    public override GH_ObjectResponse RespondToMouseMove( GH_Canvas sender , GH_CanvasMouseEvent e )
    {
      if (rb != null)
      {
        Cursor.Current = m_cursor;

        RectangleF rec;
        PointF pt;
        // Solve gives the new rectangle and pivot for the drag, clamped by the minimum and maximum
        // sizes set up on press. Expiring the layout and display redraws it at that size.
        rb.Solve( e.CanvasLocation , out rec , out pt );
        this.Pivot = pt;
        this.Bounds = rec;

        this.ExpireLayout();
        this.DocObject.OnDisplayExpired( true );

        return GH_ObjectResponse.Handled;
      }
      else
      {
        // Both branches return Handled, so the base move handling never runs for this object.
        SetupCursor( new System.Drawing.Point( (int)e.CanvasX , (int)e.CanvasY ) );
        return GH_ObjectResponse.Handled;
      }
    }

    public override GH_ObjectResponse RespondToMouseUp( GH_Canvas sender , GH_CanvasMouseEvent e )
    {
      if (rb != null)
      {
        // Ending the drag releases the mouse capture taken in RespondToMouseDown.
        rb = null;
        return GH_ObjectResponse.Release;
      }
      else
      {
        return base.RespondToMouseUp( sender , e );
      }
    }

    public void SetupCursor( System.Drawing.Point canvasPoint )
    {
      // The hand cursor over the button is overridden if the point also lies in a resize border.
      if (PauseButton.Contains( canvasPoint ) && DrawVideo)
        m_cursor = Cursors.Hand;
      else
        m_cursor = Cursors.Arrow;

      //---- Borders
      var borders = GH_Border.CreateBorders( Bounds , SizingBorders );
      foreach (var border in borders)
      {
        if (border.Contains( canvasPoint ))
        {
          // Edge zones map to one-axis resize cursors; corners map to diagonal ones.
          if (border.Topology == GH_BorderTopology.MiddleRight || border.Topology == GH_BorderTopology.MiddleLeft)
          {
            m_cursor = Cursors.SizeWE;
          }
          else if (border.Topology == GH_BorderTopology.TopMiddle || border.Topology == GH_BorderTopology.BottomMiddle)
          {
            m_cursor = Cursors.SizeNS;
          }
          else if (border.Topology == GH_BorderTopology.TopLeft || border.Topology == GH_BorderTopology.BottomRight)
          {
            m_cursor = Cursors.SizeNWSE;
          }
          else if (border.Topology == GH_BorderTopology.TopRight || border.Topology == GH_BorderTopology.BottomLeft)
          {
            m_cursor = Cursors.SizeNESW;
          }
          else
          {
            m_cursor = Cursors.Arrow;
          }
        }
      }

      Cursor.Current = m_cursor;
    }

    /// <summary>
    /// Render is fully overridden, so incoming wires are drawn here on the Wires channel and the
    /// body is drawn on the Objects channel.
    /// </summary>
    protected override void Render( GH_Canvas canvas , Graphics graphics , GH_CanvasChannel channel )
    {
      // Draw Wires first:
      if (DocObject != null && channel == GH_CanvasChannel.Wires)
      {
        GH_Component comp = DocObject as GH_Component;
        foreach (IGH_Param par in comp.Params.Input)
        {
          // Each source wire ends at the source's output grip when it has one, otherwise at its
          // pivot.
          foreach (IGH_Param source in par.Sources)
          {
            if (source.Attributes.HasOutputGrip)
            {
              canvas.Painter.DrawConnection( par.Attributes.Pivot , new PointF( source.Attributes.OutputGrip.X , source.Attributes.OutputGrip.Y ) , GH_WireDirection.left , GH_WireDirection.right , par.Attributes.Selected , source.Attributes.Selected , GH_WireType.CapsuleArrow );
            }
            else
            {
              canvas.Painter.DrawConnection( par.Attributes.Pivot , new PointF( source.Attributes.Pivot.X , source.Attributes.Pivot.Y ) , GH_WireDirection.left , GH_WireDirection.right , par.Attributes.Selected , source.Attributes.Selected , GH_WireType.CapsuleArrow );
            }
          }
        }
      }
      if (channel == GH_CanvasChannel.Objects)
      {
        GH_Palette palette = GH_Palette.Normal;
        // The body colour follows the owner's runtime message level: warning or error palettes,
        // else normal.
        if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning)
          palette = GH_Palette.Warning;
        else if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error)
          palette = GH_Palette.Error;

        GH_Capsule mainComponent = GH_Capsule.CreateCapsule( Bounds , palette , 6 , 30 );

        GH_Component comp = DocObject as GH_Component;
        foreach (var p in comp.Params)
        {
          if (p.Attributes.HasOutputGrip)
            mainComponent.AddOutputGrip( p.Attributes.Pivot.Y );
          if (p.Attributes.HasInputGrip)
            mainComponent.AddInputGrip( p.Attributes.Pivot.Y );
        }


        mainComponent.Render( graphics , Selected , Owner.Locked , false );
        // The capsule holds drawing resources, so it is disposed right after rendering.
        mainComponent.Dispose();


        // Visualize Video

        var D = DocObject as Kinect_VideoStream;

            // Video is drawn only when enabled and the bitmap exists; otherwise the placeholder
            // branch runs.
            if (DrawVideo && D.WindowsBitmap != null)
            {

              //Create black background
              SolidBrush myBrush = new SolidBrush(Color.Black);
              graphics.FillRectangle(myBrush, GH_Convert.ToRectangle(InnerRectangle));
              myBrush.Dispose();

              //Draw image
              graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
              // The bitmap is stretched to fill the inner rectangle, with bicubic smoothing for
              // the upscaled samples.
              graphics.DrawImage(D.WindowsBitmap, InnerRectangle);

              //Draw FPS
              StringFormat stringjust = new StringFormat();
              stringjust.Alignment = StringAlignment.Near;
              stringjust.LineAlignment = StringAlignment.Near;
              stringjust.Trimming = StringTrimming.EllipsisCharacter;

              // A 60x16 label box sits 3 units from the left and 2 from the top of the video.
              var rec = new RectangleF();
              rec.Width = 60;
              rec.Height = 16;
              rec.X = InnerRectangle.Left + 3;
              rec.Y = InnerRectangle.Top + 2;

              string text = D.FPS + "fps";

              //Draw FPS counter
              if (D.IsCornerWhite == true)
              {
                graphics.DrawString(text.ToString(), GH_FontServer.Small, Brushes.Black, rec, stringjust);
              }
              else
              {
                graphics.DrawString(text.ToString(), GH_FontServer.Small, Brushes.LightGray, rec, stringjust);
              }
              stringjust.Dispose();

          // The icon shows the next action: play while paused, pause while running.
          if (D.Paused)
            GH_GraphicsUtil.RenderCenteredIcon( graphics , PauseButton , Properties.Resources.Icon_Play );
          else
            GH_GraphicsUtil.RenderCenteredIcon( graphics , PauseButton , Properties.Resources.Icon_Pause );
        }
            else
            {
              // Placeholder when there is no video: a tiled checker pattern with a centred
              // no-preview icon and no pause button.
              TextureBrush myBrush = new TextureBrush(Properties.Resources.CheckerPattern);
              myBrush.WrapMode = WrapMode.Tile;
              graphics.FillRectangle(myBrush, InnerRectangle);
              myBrush.Dispose();
              GH_GraphicsUtil.RenderCenteredIcon( graphics , InnerRectangle , Properties.Resources.Icon_NoPreview );
            }

        // Shadow and outline are drawn in both cases, framing the inner rectangle.
        GH_GraphicsUtil.ShadowRectangle( graphics , GH_Convert.ToRectangle( InnerRectangle ) , 15 , 40 );
        graphics.DrawRectangle( Pens.Black , GH_Convert.ToRectangle( InnerRectangle ) );


      }
    }
  }
}

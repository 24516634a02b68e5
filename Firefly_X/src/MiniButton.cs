/*
 * Draws a 24-unit upload button below a Grasshopper component's body and turns a click on it into
 * an upload request on the owning ArduinoBake. Layout places the button rectangle, which the hit
 * tests, mouse handlers and painter all read. A mouse-down inside it sets a capture flag and
 * redraws the button pressed. The matching mouse-up clears the flag. If the mouse is released
 * still over the button, it checks the owner's file path, port flag and an environment variable,
 * then asks for confirmation before calling BakeToBoard.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;

// ReSharper disable PossibleLossOfFraction

namespace Firefly_X
{
    /// <summary>
    /// Keeps the owner typed as ArduinoBake so the mouse-up handler can read its file path and port
    /// state and start the upload.
    /// </summary>
    public class Minibutton : GH_ComponentAttributes
    {

        private ArduinoBake m_baker;
        /// <summary>
        /// True between a mouse-down on the button and the next mouse-up; Render reads it to choose
        /// the pressed or released look.
        /// </summary>
        private bool m_capturing;
        /// <summary>
        /// Button rectangle in canvas coordinates; it stays empty until Layout runs, so before that
        /// no point hits it.
        /// </summary>
        private RectangleF m_executebox = new Rectangle();
        int button_offset = 5;   //offset between the mainbox and the minibutton

        public Minibutton(ArduinoBake _c) : base(_c)
        {
            m_baker = _c;
        }
        /// <summary>
        /// Determines whether a particular (screen) point is inside any of the interactive elements on this component.
        /// It activates when you hover on top of the button area.
        /// </summary>
        public override bool IsPickRegion(PointF point)
        {
            // The button lies below the component's inner bounds, so without this check clicks on
            // it would not be routed to this object.
            if (m_executebox.Contains(point.X, point.Y)) { return true; }
            return base.IsPickRegion(point);
        }
        /// <summary>
        /// This method is called by Grasshopper when you have a mouse cursor move nearby a control.
        /// </summary>
        public override bool IsTooltipRegion(PointF point)
        {
            // Lets the button area count as a tooltip region even though it lies outside the main
            // body.
            if (m_executebox.Contains(point.X, point.Y)) { return true; }
            return base.IsTooltipRegion(point);
        }
        /// <summary>
        /// This method is used to define the layout of the component.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();

            // Example: inner bounds with X = 40 and Bottom = 100 give a button from (40, 105) to
            // (64, 129), left-aligned with the body and 5 units under it.
            m_executebox.X = m_innerBounds.X;
            m_executebox.Y = (m_innerBounds.Bottom + button_offset);
            m_executebox.Width = 24;
            m_executebox.Height = 24;

        }
        /// <summary>
        /// Called when the user presses a mouse button on the canvas.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (m_executebox.Contains(e.CanvasX, e.CanvasY))
            {
                // The flag makes Render draw the pressed state, and expiring the display forces
                // that redraw now. Returning Capture sends the later mouse-up here even if the
                // cursor has moved off.
                m_capturing = true;

                Owner.OnDisplayExpired(true);
                return GH_ObjectResponse.Capture;
            }

            return base.RespondToMouseDown(sender, e);
        }
        /// <summary>
        /// Called when the user releases a mouse button on the canvas.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {

            if (m_capturing)
            {
                // Releasing outside the box still ends the capture below but starts nothing, so
                // dragging off the button cancels the click.
                if (m_executebox.Contains(e.CanvasX, e.CanvasY))
                {
                    //this method is called when we press the Upload button
                    if ((m_baker.m_fpath == null) && (m_baker.m_gotport == false))
                    {
                        // The checks run from both inputs missing to each one missing, so only one
                        // message appears; a null path or a false port flag blocks the upload.
                        MessageBox.Show("Please provide a valid file path and a port.");
                    }
                    else if (m_baker.m_fpath == null)
                    {

                        MessageBox.Show("Please provide a valid file path.");
                    }
                    else if (m_baker.m_gotport == false)
                    {

                        MessageBox.Show("Please provide a port.");
                    }
                    else if (Environment.GetEnvironmentVariable("AVR32_HOME") != null)
                    {
                        // Reached only when the path and port are set and the AVR32_HOME
                        // environment variable exists; BakeToBoard runs only if the user picks OK,
                        // and Cancel does nothing.
                        DialogResult result1 = MessageBox.Show("You are about to upload a sketch to the Arduino board.\r\n\n For best results, please make sure the COM port is closed and the Uno or Mega Read/Write components are not transmitting data.\r\n\nDo you want to proceed?", "Upload to I/O Board", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                        if (result1 == DialogResult.OK)
                        {
                            m_baker.BakeToBoard();
                        }

                    }
                    else
                    {

                        // Shown instead of uploading when the AVR32_HOME variable is absent.
                        MessageBox.Show("WinAVR is required to properly upload a sketch to the I/O board.\r\nYou can download the latest version of WinAVR at:\r\n\nhttp://sourceforge.net/projects/winavr/files/WinAVR/", "Download WinAVR before uploading");

                    }

                }

                // Runs whether or not the release was over the button, so the pressed look never
                // sticks; Release hands mouse control back to the canvas.
                m_capturing = false;
                Owner.OnDisplayExpired(true);
                return GH_ObjectResponse.Release;
            } //closes capturing

            return base.RespondToMouseUp(sender, e);
        }
        /// <summary>
        /// Called when the user moves the mouse cursor on the canvas.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {

            return base.RespondToMouseMove(sender, e);
        }
        /// <summary>
        /// Renders the component and the upload button.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {

            base.Render(canvas, graphics, channel);
            // Paints the button on top of the component after the base drawing, using the canvas's
            // own Graphics object.
            RenderLayout(canvas.Graphics, Color.Gray);


        }
        /// <summary>
        /// This is the function that renders the upload button.
        /// </summary>
        public void RenderLayout(Graphics G, Color fill)
        {

            G.SmoothingMode = SmoothingMode.AntiAlias;

            int width = 6;  //sets the width of the button.
            Size cornerSize = new Size(width, width);
            int shadow = 1;
            // Corner boxes are 6 by 6, so on a 24-unit button x1 and y1 sit 18 units past x and y;
            // for example X = 40, Y = 105 gives x1 = 58, y1 = 123.
            int x = Convert.ToInt32(m_executebox.X); int y = Convert.ToInt32(m_executebox.Y);
            int x1 = Convert.ToInt32(m_executebox.X + (m_executebox.Width - cornerSize.Width)); int y1 = Convert.ToInt32(m_executebox.Y + (m_executebox.Height - cornerSize.Height));
            float angle0 = 90;

            //Create Rectangles of Corners
            //button

            Rectangle topleft = new Rectangle(x, y, cornerSize.Width, cornerSize.Height);
            Rectangle topright = new Rectangle(x1, y, cornerSize.Width, cornerSize.Height);
            Rectangle bottomleft = new Rectangle(x, y1, cornerSize.Width, cornerSize.Height);
            Rectangle bottomright = new Rectangle(x1, y1, cornerSize.Width, cornerSize.Height);

            // This set is inset by one unit with 4 by 4 corners, giving an inner outline one unit
            // inside the button edge.
            Rectangle topleft_2 = new Rectangle(x + 1, y + 1, cornerSize.Width - 2, cornerSize.Height - 2);
            Rectangle topright_2 = new Rectangle(x1 + 1, y + 1, cornerSize.Width - 2, cornerSize.Height - 2);
            Rectangle bottomleft_2 = new Rectangle(x + 1, y1 + 1, cornerSize.Width - 2, cornerSize.Height - 2);
            Rectangle bottomright_2 = new Rectangle(x1 + 1, y1 + 1, cornerSize.Width - 2, cornerSize.Height - 2);

            Rectangle topleft_3 = new Rectangle(x + 1, y + 1, cornerSize.Width - 2, cornerSize.Height - 2);
            Rectangle topright_3 = new Rectangle(x1 + 1, y + 1, cornerSize.Width - 2, cornerSize.Height - 2);

            //shadow
            Rectangle topleft_shadow = new Rectangle(x + shadow, y + shadow, cornerSize.Width + shadow, cornerSize.Height + shadow);
            // Shadow corners are shifted one unit right and down and made one unit larger.
            Rectangle topright_shadow = new Rectangle(x1 + shadow, y + shadow, cornerSize.Width + shadow, cornerSize.Height + shadow);
            Rectangle bottomleft_shadow = new Rectangle(x + shadow, y1 + shadow, cornerSize.Width + shadow, cornerSize.Height + shadow);
            Rectangle bottomright_shadow = new Rectangle(x1 + shadow, y1 + shadow, cornerSize.Width + shadow, cornerSize.Height + shadow);


            //Create the Actual Paths and Gradients
            GraphicsPath listPath = new GraphicsPath();
            GraphicsPath listPath_up = new GraphicsPath();
            GraphicsPath path_up_dn = new GraphicsPath();
            GraphicsPath shadowPath = new GraphicsPath();


            //button pathways
            listPath.AddArc(topleft, 180, angle0);
            // Each AddArc sweeps 90 degrees from 180, 270, 360 and 90, tracing the corners
            // clockwise from top left; CloseAllFigures joins them with straight edges into a
            // rounded rectangle.
            listPath.AddArc(topright, 270, angle0);
            listPath.AddArc(bottomright, 360, angle0);
            listPath.AddArc(bottomleft, 90, angle0);
            listPath.CloseAllFigures();

            listPath_up.AddArc(topleft_2, 180, angle0);
            listPath_up.AddArc(topright_2, 270, angle0);
            listPath_up.AddArc(bottomright_2, 360, angle0);
            listPath_up.AddArc(bottomleft_2, 90, angle0);
            listPath_up.CloseAllFigures();

            path_up_dn.AddArc(topleft_3, 180, angle0);
            path_up_dn.AddArc(topright_3, 270, angle0);
            // The top two arcs plus a line back across at y + 7 close into a band over the top
            // seven units, later filled with fading white as a gloss highlight.
            path_up_dn.AddLine(x + m_executebox.Width - 1, y + 7, x + 1, y + 7);


            path_up_dn.CloseAllFigures();

            //shadow pathway
            shadowPath.AddArc(topleft_shadow, 180, angle0);
            shadowPath.AddArc(topright_shadow, 270, angle0);
            shadowPath.AddArc(bottomright_shadow, 360, angle0);
            shadowPath.AddArc(bottomleft_shadow, 90, angle0);
            shadowPath.CloseAllFigures();


            //the actual Arrow itself.
            //The points below draw the Arrow.
            Point[] arrow = new Point[] { new Point(x + 6, y + 10), new Point(x + 13, y + 10), new Point(x + 13, y + 7), new Point(x + 19, y + 12), new Point(x + 13, y + 17), new Point(x + 13, y + 14), new Point(x + 6, y + 14) };

            // All three gradients run vertically over the button box. outline_b goes white to dark
            // gray for the released rim, fill_x goes white to yellow-green for the pressed rim,
            // and ms fades from half-transparent white to clear for the highlight.
            LinearGradientBrush outline_b = new LinearGradientBrush(GH_Convert.ToRectangle(m_executebox), Color.White, Color.DarkGray, LinearGradientMode.Vertical);
            LinearGradientBrush fill_x = new LinearGradientBrush(GH_Convert.ToRectangle(m_executebox), Color.White, Color.GreenYellow, LinearGradientMode.Vertical);
            LinearGradientBrush ms = new LinearGradientBrush(GH_Convert.ToRectangle(m_executebox), Color.FromArgb(180, Color.White), Color.Transparent, LinearGradientMode.Vertical);

            Pen shadow_shadow = new Pen(Color.FromArgb(150, Color.Black), 1);
            Pen outline = new Pen(outline_b, 1);
            Pen outline_dn = new Pen(fill_x, 1);
            Pen outline_arr = new Pen(Color.Black, 1);

            //This is the pressed button
            if (m_capturing)
            {
                // Pressed state: solid yellow-green base.
                G.FillPath(new SolidBrush(Color.GreenYellow), listPath);

                // In a PathGradientBrush blend, position 0 is the path boundary and 1 its center.
                // Black at alpha 50, then 20, fades to transparent within the outer 30 percent,
                // darkening the edges like a bevel. Clamp stops the brush from tiling.
                using (PathGradientBrush pg_down = new PathGradientBrush(listPath))
                {
                    pg_down.WrapMode = WrapMode.Clamp;
                    ColorBlend blend_down = new ColorBlend(4);
                    blend_down.Colors = new Color[] { Color.FromArgb(50, Color.Black), Color.FromArgb(20, Color.Black), Color.Transparent, Color.Transparent };
                    blend_down.Positions = new float[] { 0f, 0.1f, 0.3f, 1f };
                    pg_down.InterpolationColors = blend_down;
                    G.FillPath(pg_down, listPath);
                }
                // The inner outline uses the white to yellow-green pen when pressed and the white
                // to gray pen when released.
                G.DrawPath(outline_dn, listPath_up);
            }
            else
            {
                //This is the released button
                G.FillPath(new SolidBrush(Color.FromArgb(255, 144, 144, 159)), listPath);

                // Released state: gray-blue base with the same edge darkening as when pressed;
                // only the base color and rim pen differ.
                using (PathGradientBrush pg = new PathGradientBrush(listPath))
                {
                    pg.WrapMode = WrapMode.Clamp;
                    ColorBlend blend = new ColorBlend(4);
                    blend.Colors = new Color[] { Color.FromArgb(50, Color.Black), Color.FromArgb(20, Color.Black), Color.Transparent, Color.Transparent };
                    blend.Positions = new float[] { 0f, 0.1f, 0.3f, 1f };
                    pg.InterpolationColors = blend;
                    G.FillPath(pg, listPath);
                }
                G.DrawPath(outline, listPath_up);
            }

            // The arrow has a shaft from x + 6 to x + 13 between y + 10 and y + 14. Its head runs
            // from x + 13 to a tip at (x + 19, y + 12) and spans y + 7 to y + 17, so the arrow
            // points right inside the 24-unit box.
            SolidBrush arrow_fill = new SolidBrush(Color.FromArgb(175, Color.Black));
            G.FillPolygon(arrow_fill, arrow);
            G.DrawPolygon(outline_arr, arrow);
            // Order matters: the arrow goes first, then the translucent highlight over the top
            // band, then the dark outer edge last so nothing covers it.
            G.FillPath(ms, path_up_dn);
            G.DrawPath(shadow_shadow, listPath);


            // These brushes, pens and paths are created on every paint, so they are disposed here
            // to release their GDI+ handles.
            ms.Dispose();
            outline.Dispose();
            outline_dn.Dispose();
            outline_b.Dispose();
            fill_x.Dispose();
            arrow_fill.Dispose();
            shadow_shadow.Dispose();

            listPath.Dispose();
            listPath_up.Dispose();
            shadowPath.Dispose();

            path_up_dn.Dispose();
        }////end of render layout
    }
}

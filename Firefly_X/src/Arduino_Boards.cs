/*
 * Grasshopper components and parameters for building Arduino sketches. They include pin parameters
 * whose right-click menus set mode flags, a board picker, per-board Read and Write components, a
 * moving average, and the Code Generator's attributes and editor window. Each Read and Write
 * component builds its pin parameters from the pin lists its constructor passes down. Mode and
 * board choices live in the parameters' fields, and each menu pick calls ExpireSolution(true) so
 * the document solves again with the new choice. Write components join their pin inputs, in the
 * order the pins were passed, into one comma-separated text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Firefly_X
{
    /// <summary>
    /// An integer pin input of a Write component. Its right-click menu picks how the pin is
    /// driven, and the Code Generator emits digitalWrite, analogWrite or a servo write to match.
    /// </summary>
    public class IntegerParameter_Servo : Param_Integer
    {
        /// <summary>
        /// Digital starts chosen. SetMode keeps at most one flag set, so choosing Servo clears
        /// Digital.
        /// </summary>
        public bool Digital = true;
        public bool Servo;

        public override Guid ComponentGuid
        {
            get { return new Guid("{3b9f6d2e-8a41-4c57-9e0d-5f1a7c2b6e84}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        protected virtual void SetMode(string mode)
        {
            // Both flags are set from the one name, so any name that is not listed leaves both
            // false.
            Digital = mode == "Digital";
            Servo = mode == "Servo";
        }

        protected virtual IEnumerable<string> Modes
        {
            get { return new[] { "Digital", "Servo" }; }
        }

        protected virtual bool IsMode(string mode)
        {
            // Any name other than Digital is answered by the Servo flag.
            return mode == "Digital" ? Digital : Servo;
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            foreach (string mode in Modes)
            {
                string m = mode;
                // The item is checked when IsMode reports that mode as current; clicking it
                // records the mode and re-solves.
                Menu_AppendItem(menu, mode, (s, e) => { SetMode(m); ExpireSolution(true); }, true, IsMode(mode));
            }
        }
    }

    /// <summary>
    /// The pin input of a PWM pin, which can also be written as an analog (PWM) value.
    /// </summary>
    public class IntegerParameter_PWM : IntegerParameter_Servo
    {
        public bool PWM;

        public override Guid ComponentGuid
        {
            get { return new Guid("{9c0e4a17-2d6b-4f38-b1e5-7a8d3c6f0b29}"); }
        }

        protected override void SetMode(string mode)
        {
            // When PWM is picked, the base call clears Digital and Servo. Any other pick clears
            // PWM here, so only one mode is set at a time.
            base.SetMode(mode);
            PWM = mode == "PWM";
        }

        protected override IEnumerable<string> Modes
        {
            get { return new[] { "Digital", "PWM", "Servo" }; }
        }

        protected override bool IsMode(string mode)
        {
            // PWM is answered here; the other names go to the base.
            return mode == "PWM" ? PWM : base.IsMode(mode);
        }
    }

    /// <summary>
    /// The board an upload is built for, chosen from the parameter's right-click menu (Uno to
    /// begin with) and saved with the file.
    /// </summary>
    public class Board_Select : Param_Integer
    {
        private static readonly string[] s_boards = { "Uno", "Mega2560", "Duem328", "Duem168", "Mega1280", "Mini", "Fio", "BT328",
            "BT168", "LilyPad328", "LilyPad168", "Pro5V328", "Pro5V168", "Pro3V328", "Pro3V168", "NG168" };
        /// <summary>
        /// The current board name. Each property below is true only for its own name, so exactly
        /// one is true while m_board holds a name from s_boards.
        /// </summary>
        private string m_board = "Uno";

        public bool Uno { get { return m_board == "Uno"; } }
        public bool Mega2560 { get { return m_board == "Mega2560"; } }
        public bool Duem328 { get { return m_board == "Duem328"; } }
        public bool Duem168 { get { return m_board == "Duem168"; } }
        public bool Mega1280 { get { return m_board == "Mega1280"; } }
        public bool Mini { get { return m_board == "Mini"; } }
        public bool Fio { get { return m_board == "Fio"; } }
        public bool BT328 { get { return m_board == "BT328"; } }
        public bool BT168 { get { return m_board == "BT168"; } }
        public bool LilyPad328 { get { return m_board == "LilyPad328"; } }
        public bool LilyPad168 { get { return m_board == "LilyPad168"; } }
        public bool Pro5V328 { get { return m_board == "Pro5V328"; } }
        public bool Pro5V168 { get { return m_board == "Pro5V168"; } }
        public bool Pro3V328 { get { return m_board == "Pro3V328"; } }
        public bool Pro3V168 { get { return m_board == "Pro3V168"; } }
        public bool NG168 { get { return m_board == "NG168"; } }

        public override Guid ComponentGuid
        {
            get { return new Guid("{6e1d9b42-3c85-4f07-a2b9-8d4f1e7c5a30}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            foreach (string board in s_boards)
            {
                string b = board;
                // Picking a board stores its name and re-solves; the item whose name is current is
                // shown checked.
                Menu_AppendItem(menu, board, (s, e) => { m_board = b; ExpireSolution(true); }, true, m_board == board);
            }
        }
    }

    /// <summary>
    /// The pins of a board that the Code Generator reads: outputs named APinN (analog) and DPinN
    /// (digital).
    /// </summary>
    public abstract class Board_Read : GH_Component
    {
        private readonly int m_analog;
        private readonly int[] m_digital;

        protected Board_Read(string name, string nickname, int analog, int[] digital)
            : base(name, nickname, "Arduino pins that the Code Generator reads into a sketch.", "Firefly", "Arduino & I/O Boards")
        {
            m_analog = analog;
            m_digital = digital;
            // Outputs are added here from the constructor's arguments, because the Register
            // overrides below add none. Analog outputs come first, numbered from 0, then one
            // output per digital pin in the given order.
            for (int i = 0; i < analog; i++)
                Params.RegisterOutputParam(new Param_Integer { Name = "Analog Pin " + i, NickName = "APin" + i, Description = "Analog Pin " + i });
            foreach (int d in digital)
                Params.RegisterOutputParam(new Param_Integer { Name = "Digital Pin " + d, NickName = "DPin" + d, Description = "Digital Pin " + d });
        }

        /// <summary>
        /// Left empty: the parameters depend on the board and are registered in the constructor.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        /// <summary>
        /// Nothing is computed, so the outputs carry no data.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
        }
    }

    public class Uno_Read : Board_Read
    {
        /// <summary>
        /// Enumerable.Range(2, 12) takes a start and a count, giving digital pins 2 to 13.
        /// </summary>
        public Uno_Read() : base("Uno Read", "Uno Read", 6, Enumerable.Range(2, 12).ToArray()) { }

        public override Guid ComponentGuid
        {
            get { return new Guid("{4d2b8e61-7f3a-4c09-a5d8-1e6b9f2c7a35}"); }
        }
    }

    public class Mega_Read : Board_Read
    {
        /// <summary>
        /// Gives 16 analog pins and digital pins 22 to 53.
        /// </summary>
        public Mega_Read() : base("Mega Read", "Mega Read", 16, Enumerable.Range(22, 32).ToArray()) { }

        public override Guid ComponentGuid
        {
            get { return new Guid("{8a5f1c39-2e7d-4b64-9c0a-3d8e6f1b5c72}"); }
        }
    }

    /// <summary>
    /// The pins of a board that the Code Generator writes: input 0 starts the writing, the last
    /// input is the port, and the pin inputs between are named DPinN, with a trailing ~ for PWM
    /// pins. The Out message (the pin values, comma separated) goes to the Code Generator.
    /// </summary>
    public abstract class Board_Write : GH_Component
    {
        protected Board_Write(string name, string nickname, int[] pins, int[] pwm)
            : base(name, nickname, "Arduino pins that the Code Generator writes from a sketch.", "Firefly", "Arduino & I/O Boards")
        {
            Params.RegisterInputParam(new Param_Boolean { Name = "Start", NickName = "Start", Description = "Start writing", Optional = true });
            foreach (int pin in pins)
            {
                // A pin in the pwm list gets the parameter with the extra PWM mode, and its
                // nickname gets the ~.
                IGH_Param p = pwm.Contains(pin) ? new IntegerParameter_PWM() : new IntegerParameter_Servo();
                p.Name = "Digital Pin " + pin;
                p.NickName = "DPin" + pin + (pwm.Contains(pin) ? "~" : "");
                p.Description = p.Name;
                p.Optional = true;
                Params.RegisterInputParam(p);
            }
            // Registered last, so the pin inputs sit at indices 1 to Count - 2.
            Params.RegisterInputParam(new Param_Integer { Name = "Port", NickName = "Port", Description = "Serial port number", Optional = true });
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Out", "Out", "The values written to the pins", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> values = new List<string>();
            // Skips Start at index 0 and Port at the end. An unset pin gives an empty entry so
            // positions stay aligned. Example: an Uno with only DPin13 = 1 and DPin3 = 255 gives
            // 1,,,,,,,,255.
            for (int i = 1; i < Params.Input.Count - 1; i++)
            {
                int value = 0;
                values.Add(DA.GetData(i, ref value) ? value.ToString() : "");
            }
            DA.SetData(0, string.Join(",", values));
        }
    }

    public class Uno_Write : Board_Write
    {
        public Uno_Write() : base("Uno Write", "Uno Write", new[] { 13, 12, 11, 10, 9, 8, 6, 5, 3 }, new[] { 11, 10, 9, 6, 5, 3 }) { }

        public override Guid ComponentGuid
        {
            get { return new Guid("{b7e20f4c-6d19-4a83-8f5b-c2a9d4e1f603}"); }
        }
    }

    public class Mega_Write : Board_Write
    {
        /// <summary>
        /// Pins are 2 to 13 and 22 to 53. PWM pins are 2 to 13 and 44 to 46; 44 to 46 fall within
        /// the second range, so they get the ~ too.
        /// </summary>
        public Mega_Write() : base("Mega Write", "Mega Write", Enumerable.Range(2, 12).Concat(Enumerable.Range(22, 32)).ToArray(), Enumerable.Range(2, 12).Concat(new[] { 44, 45, 46 }).ToArray()) { }

        public override Guid ComponentGuid
        {
            get { return new Guid("{e3c81a5d-9b42-4f70-a6d2-0f7b5e8c1d96}"); }
        }
    }

    /// <summary>
    /// The mean of the last N values that came in.
    /// </summary>
    public class Smoothing : GH_Component
    {
        /// <summary>
        /// Kept across solutions, so each solve adds one value to the window.
        /// </summary>
        private readonly Queue<double> m_values = new Queue<double>();

        public Smoothing()
            : base("Smoothing Moving Average", "Average", "Smooth (or average) an incoming value based on (N) number of samples.", "Firefly", "Utility")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Number", "V", "Incoming value to smooth", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Samples", "N", "Number of samples to average", GH_ParamAccess.item, 2);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Smoothed Value", "S", "The smoothed value", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double value = 0;
            int samples = 2;
            // If either input is missing, nothing is queued and S is left unset.
            if (DA.GetData(0, ref value) && DA.GetData(1, ref samples))
            {
                m_values.Enqueue(value);
                while (m_values.Count > Math.Max(1, samples)) m_values.Dequeue();
                // The loop above cuts the queue to the newest max(1, N) values, even after N is
                // lowered. Example: N = 3 and values 2, 4, 6, 8 leave 4, 6, 8, whose mean is 6.
                DA.SetData(0, m_values.Average());
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{5f6e2d8a-1c47-4b93-8e0f-a2d5c7b9e316}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }
    }

    /// <summary>
    /// The Code Generator's attributes.
    /// </summary>
    public class CodeGenEditor : Grasshopper.Kernel.Attributes.GH_ComponentAttributes
    {
        public CodeGenEditor(CodeGen owner) : base(owner)
        {
        }
    }

    /// <summary>
    /// The window that shows the generated sketch for editing.
    /// </summary>
    public class FFCodeEditor : Form
    {
        public TextBox textEditorControl1;
        public string titlename;

        public FFCodeEditor()
        {
            textEditorControl1 = new TextBox();
            // A plain multiline box fills the window; the monospace font, no wrapping and both
            // scrollbars keep sketch lines as written.
            textEditorControl1.Multiline = true;
            textEditorControl1.ScrollBars = ScrollBars.Both;
            textEditorControl1.WordWrap = false;
            textEditorControl1.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9f);
            textEditorControl1.Dock = DockStyle.Fill;
            Controls.Add(textEditorControl1);
            ClientSize = new System.Drawing.Size(640, 480);
        }
    }
}

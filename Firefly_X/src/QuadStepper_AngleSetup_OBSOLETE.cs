/*
 * Formats the same eight-field stepper line as the other setup components, but lets the user
 * choose from the context menu how many motors, one to four, get an input. Each input slot is
 * described by parallel arrays of names, descriptions, defaults and flags, where a true flag means
 * the slot is shown. Menu clicks and Read recompute the flags from the motor count and call
 * SynchParametersAndStates, which rebuilds the input list to match and reuses existing parameters
 * by nickname. SolveInstance reads as many motor inputs as the count allows and writes 0 for the
 * rest. The count and the menu check marks are saved with the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;


namespace Firefly_X
{
    /// <summary>
    /// Component whose motor inputs vary with m_num.
    /// </summary>
    public class QuadStepper_AngleSetup_OBSOLETE : GH_Component
    {
        #region globals
        /// <summary>
        /// Parallel arrays indexed by slot: 0 Run, 1 Rst, 2 Spd, 3 Acc, and 4 to 7 the motors N1 to
        /// N4. SynchParametersAndStates fills each one on its first call.
        /// </summary>
        string[] m_stateNames;
        string[] m_stateDesc;
        bool[] m_stateFlags;
        int[] m_stateDefaultValues;
        /// <summary>
        /// Menu check marks; each menu handler sets exactly one of them.
        /// </summary>
        public bool m_one = true;
        public bool m_two = false;
        public bool m_three = false;
        public bool m_four = false;
        /// <summary>
        /// Number of motor inputs, 1 to 4 as set by the menu; SolveInstance reads inputs 4 through
        /// 3+m_num.
        /// </summary>
        public int m_num = 1;
        /// <summary>
        /// Last values read; these initializers also become the persistent defaults of newly
        /// created inputs.
        /// </summary>
        public int m_reset = 0;
        public int m_run = 1;
        public int m_maxspeed = 1000;
        public int m_acceleration = 100;
        public int m_s1 = 0;
        public int m_s2 = 0;
        public int m_s3 = 0;
        public int m_s4 = 0;
        /// <summary>
        /// Last line built. It stays null until a full read succeeds and is kept between solves, so
        /// a failed read outputs the previous line.
        /// </summary>
        private string r = null;
        #endregion
        

        #region Constuctor
        public QuadStepper_AngleSetup_OBSOLETE()
            : base("Quad Stepper Motor",
            "Stepper Motor",
            "This component will format the data to control up to four stepper motors."+
            "  Note: This component will format the data according to the Firefly Stepper Firmata.",
            "Firefly", "Arduino & I/O Boards")
        {
            
        }
        #endregion

        #region input-outputs

        /// <summary>
        /// Inputs are not added directly here; SynchParametersAndStates builds them from the slot
        /// flags, which start with one motor input.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            SynchParametersAndStates();
        }


        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Formatted String", "S", "Formatted String to Send to the Arduino Board", GH_ParamAccess.item);
        }

        /// <summary>
        /// Returns the array itself, so callers that write States[i] change the flags used by the
        /// next sync.
        /// </summary>
        internal bool[] States
        {
            get
            {
                return m_stateFlags;
            }
        }
        internal string[] StateNames
        {
            get
            {
                return m_stateNames;
            }
        }
        internal string[] StateDescriptions
        {
            get
            {
                return m_stateDesc;
            }
        }
        internal int[] StateDefaultValues
        {
            get
            {
                return m_stateDefaultValues;
            }
        }
        public bool One
        {
            get { return m_one; }
            set { m_one = value; }
        }
        public bool Two
        {
            get { return m_two; }
            set { m_two = value; }
        }
        public bool Three
        {
            get { return m_three; }
            set { m_three = value; }
        }
        public bool Four
        {
            get { return m_four; }
            set { m_four = value; }
        }
        public int Reset
        {
            get { return m_reset; }
            set { m_reset = value; }
        }

        public int Run
        {
            get { return m_run; }
            set { m_run = value; }
        }
        public int MaxSpeed
        {
            get { return m_maxspeed; }
            set { m_maxspeed = value; }
        }
        public int Acceleration
        {
            get { return m_acceleration; }
            set { m_acceleration = value; }
        }
        public int m1_Pos
        {
            get { return m_s1; }
            set { m_s1 = value; }
        }
        public int m2_Pos
        {
            get { return m_s2; }
            set { m_s2 = value; }
        }
        public int m3_Pos
        {
            get { return m_s3; }
            set { m_s3 = value; }
        }
        public int m4_Pos
        {
            get { return m_s4; }
            set { m_s4 = value; }
        }

        #endregion

        #region Menu item handlers

        /// <summary>
        /// Adds the motor-count section to the component's right-click menu.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            AppendStateMenuItems(menu);
        }
        
        internal void AppendStateMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            MenuHeaderItem header1 = new MenuHeaderItem();
            header1.Text = "Number of Motors:";
            header1.Font = GH_FontServer.StandardItalic;
            menu.Items.Add(header1);
            // Each entry is enabled and checked by its own flag, so the current count shows as
            // checked.
            GH_DocumentObject.Menu_AppendItem(menu, "1", Menu_One_Clicked, true, One);
            GH_DocumentObject.Menu_AppendItem(menu, "2", Menu_Two_Clicked, true, Two);
            GH_DocumentObject.Menu_AppendItem(menu, "3", Menu_Three_Clicked, true, Three);
            GH_DocumentObject.Menu_AppendItem(menu, "4", Menu_Four_Clicked, true, Four);

        }

        /// <summary>
        /// Sets the count to one motor, recomputes the flags, rebuilds the inputs and then
        /// re-solves. The other three handlers differ only in the count.
        /// </summary>
        private void Menu_One_Clicked(Object sender, EventArgs e)
        {
            One = true;
            Two = false;
            Three = false;
            Four = false;

            m_num = 1;

            RecordUndoEvent("Generic State change");

            // All flags are cleared first, so a slot shown under a larger count is hidden again.
            for (int i = 0; i <= (States.Length - 1); i++)
            {
                States[i] = false;
            }

            // The four settings slots are shown for every count.
            for (int i = 0; i < 4; i++)
            {
                States[i] = true;
            }


            // Motor slots start at index 4; for m_num 1 only N1 is shown.
            for (int i = 0; i < m_num; i++)
            {
                States[i + 4] = true;
            }

            SynchParametersAndStates();
            ExpireSolution(true);
        }
        /// <summary>
        /// Two motors: the flags become T,T,T,T,T,T,F,F, so N1 and N2 become inputs 4 and 5.
        /// </summary>
        private void Menu_Two_Clicked(Object sender, EventArgs e)
        {
            One = false;
            Two = true;
            Three = false;
            Four = false;

            m_num = 2;

            RecordUndoEvent("Generic State change");

            for (int i = 0; i <= (States.Length - 1); i++)
            {
                States[i] = false;
            }

            for (int i = 0; i < 4; i++)
            {
                States[i] = true;
            }


            for (int i = 0; i < m_num; i++)
            {
                States[i + 4] = true;
            }

            SynchParametersAndStates();
            ExpireSolution(true);
        }
        /// <summary>
        /// Three motors: N1 to N3 are shown and N4 is removed.
        /// </summary>
        private void Menu_Three_Clicked(Object sender, EventArgs e)
        {
            One = false;
            Two = false;
            Three = true;
            Four = false;

            m_num = 3;

            RecordUndoEvent("Generic State change");

            for (int i = 0; i <= (States.Length - 1); i++)
            {
                States[i] = false;
            }

            for (int i = 0; i < 4; i++)
            {
                States[i] = true;
            }


            for (int i = 0; i < m_num; i++)
            {
                States[i + 4] = true;
            }

            SynchParametersAndStates();
            ExpireSolution(true);
        }

        /// <summary>
        /// Four motors: all eight slots are shown.
        /// </summary>
        private void Menu_Four_Clicked(Object sender, EventArgs e)
        {
            One = false;
            Two = false;
            Three = false;
            Four = true;

            m_num = 4;

            RecordUndoEvent("Generic State change");

            for (int i = 0; i <= (States.Length - 1); i++)
            {
                States[i] = false;
            }

            for (int i = 0; i < 4; i++)
            {
                States[i] = true;
            }


            for (int i = 0; i < m_num; i++)
            {
                States[i + 4] = true;
            }

            SynchParametersAndStates();
            ExpireSolution(true);
        }

        #endregion

        #region synch
       
        /// <summary>
        /// Rebuilds Params.Input from the slot flags. A parameter whose nickname matches a shown
        /// slot, ignoring case, is kept along with its wires, and new parameters are created for
        /// the remaining slots; parameters left over are disconnected and dropped. Inputs are added
        /// in slot order, so their indices match what SolveInstance reads.
        /// </summary>
        internal void SynchParametersAndStates()
        {
            if (m_stateNames == null)
            {
                m_stateNames = new string[] { "Run", "Rst", "Spd", "Acc", "N1", "N2", "N3", "N4"};
            }

            if (m_stateFlags == null)
            {
                // Initial flags show the four settings and N1, matching m_num 1.
                m_stateFlags = new bool[] { true, true, true, true, true, false, false, false};
            }

            if (m_stateDefaultValues == null)
            {
                // Defaults are captured from the fields on the first call only; later changes to
                // those fields do not alter them.
                m_stateDefaultValues = new int[] { Run, Reset, MaxSpeed, Acceleration, m1_Pos, m2_Pos ,m3_Pos , m4_Pos};
            }

            if (m_stateDesc == null)
            {
                m_stateDesc = new string[]{"Input a boolean value (True/False) to indicate whether or not to activate the motors.",
                    "Input a boolean value (True/False) to set the current position of the Stepper to the position you are feeding it. This can be used to calibarate the motors (e.g. to the desired zero position)",
                    "The max speed of the motor.",
                    "The amount of acceleration (and decceleration) to apply to the motors.  Note: Range is from 100.0 to 3200.0 where the lower value indicates more acceleration/decceleration.",
                    "The number of microsteps to move the first stepper. Note: if there are eight microsteps in every step, a 200 step motor would require 1600 steps to move one full turn.",
                    "The number of microsteps to move the second stepper. Note: if there are eight microsteps in every step, a 200 step motor would require 1600 steps to move one full turn.",
                    "The number of microsteps to move the third stepper. Note: if there are eight microsteps in every step, a 200 step motor would require 1600 steps to move one full turn.",
                    "The number of microsteps to move the fourth stepper. Note: if there are eight microsteps in every step, a 200 step motor would require 1600 steps to move one full turn."};
            }


            GH_Document owner = OnPingDocument();
            // The input list is not changed while the document is solving; in that case the call
            // returns with the arrays set up but the inputs untouched.
            if (owner != null && owner.SolutionState == GH_ProcessStep.Process)
            {
                return;
            }

            // Existing inputs are set aside so they can be matched and reused.
            List<IGH_Param> list = new List<IGH_Param>(Params.Input);
            // Taken before the list is cleared, and passed to Params.Sync once the new inputs are
            // in place.
            GH_ComponentParamServer.IGH_SyncObject iGH_SyncObject = Params.EmitSyncObject();
            Params.Input.Clear();
            for (int i = 0; i <= (States.Length - 1); i++)
            {
                if (States[i])
                {
                    IGH_Param iGH_Param = null;
                    foreach (IGH_Param current in list)
                    {
                        if (current.NickName.Equals(StateNames[i], StringComparison.OrdinalIgnoreCase))
                        {
                            // Removing the match stops it from being reused for another slot and
                            // from being isolated below; the loop breaks at once because the list
                            // has been modified.
                            list.Remove(current);
                            iGH_Param = current;
                            break;
                        }
                    }
                    // A new input gets its slot's default as persistent data, so the component can
                    // solve before anything is wired.
                    if (iGH_Param == null)
                    {
                        iGH_Param = new Param_Integer();
                        iGH_Param.Name = string.Format("{0}", StateNames[i]);
                        iGH_Param.NickName = StateNames[i];
                        iGH_Param.Description = StateDescriptions[i];
                        iGH_Param.MutableNickName = false;
                        if (iGH_Param.Sources.Count == 0)
                        {
                            ((Param_Integer)iGH_Param).SetPersistentData(StateDefaultValues[i]);
                        }
                    }
                    Params.Input.Add(iGH_Param);
                }
            }
            // Leftover inputs belong to hidden slots, and isolating them removes their wires.
            foreach (IGH_Param current2 in list)
            {
                current2.IsolateObject();
            }
            list.Clear();
            // Without a document the new inputs are kept, but the sync and the change notification
            // are skipped.
            if (owner != null)
            {
                Params.Sync(iGH_SyncObject);
                Params.RepairParamAssociations();
                Params.OnParametersChanged();
            }
        }
        #endregion

        #region ioRead Write
        /// <summary>
        /// Only the count and the check flags are stored; the slot flags are rebuilt from the count
        /// on Read.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32("mnum", m_num);
            writer.SetBoolean("mone", m_one);
            writer.SetBoolean("mtwo", m_two);
            writer.SetBoolean("mthree", m_three);
            writer.SetBoolean("mfour", m_four);

            return base.Write(writer);
        }

        /// <summary>
        /// The motor count and check flags are restored here, and the inputs rebuilt for that count
        /// as the menu does; their data is left to base.Read.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {


            m_num = reader.GetInt32("mnum");
            m_one= reader.GetBoolean("mone");
            m_two = reader.GetBoolean("mtwo");
            m_three = reader.GetBoolean("mthree");
            m_four = reader.GetBoolean("mfour");

            // For example, m_num 2 gives true for slots 0 to 5 and false for slots 6 and 7.
            for (int i = 0; i <= (States.Length - 1); i++)
            {
                States[i] = i < 4 + m_num;
            }
            SynchParametersAndStates();

            return base.Read(reader);
        }
        #endregion

        #region Solution
        /// <summary>
        /// Branches on m_num. Each branch reads only the inputs that exist for that count and
        /// writes 0 for motors beyond it. A count outside 1 to 4 reads nothing and only re-outputs
        /// the stored line.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (m_num == 1)
            {
                // Indices follow slot order: 0 run, 1 reset, 2 speed, 3 acceleration, 4 first
                // motor.
                if (DA.GetData( 0, ref m_run) && DA.GetData( 1, ref m_reset) && DA.GetData( 2, ref m_maxspeed) && 
                    DA.GetData( 3, ref m_acceleration) && DA.GetData( 4, ref m_s1))
                {
                    // Run and reset are clamped to 0..1; for example, 5 becomes 1 and -2 becomes
                    // 0.
                    if (m_run > 1)
                    {
                        m_run = 1;
                    }
                    else if (m_run < 0)
                    {
                        m_run = 0;
                    }

                    if (m_reset > 1)
                    {
                        m_reset = 1;
                    }
                    else if (m_reset < 0)
                    {
                        m_reset = 0;
                    }

                    // Speed and acceleration are clamped to 100..32000.
                    if (m_maxspeed > 32000)
                    {
                        m_maxspeed = 32000;
                    }
                    else if (m_maxspeed < 100)
                    {
                        m_maxspeed = 100;
                    }

                    if (m_acceleration > 32000)
                    {
                        m_acceleration = 32000;
                    }
                    else if (m_acceleration < 100)
                    {
                        m_acceleration = 100;
                    }
                    // One motor: for example, N1 800, speed 1000, acceleration 100, run 1 and
                    // reset 0 give 800,0,0,0,1000,100,1,0.
                    r = m_s1.ToString() + ",0,0,0," + m_maxspeed.ToString() + "," + m_acceleration.ToString() + "," + m_run.ToString() + "," + m_reset.ToString();
                }
            }


            else if (m_num == 2)
            {
                if (DA.GetData(0, ref m_run) && DA.GetData( 1, ref m_reset) && DA.GetData( 2, ref m_maxspeed) && 
                    DA.GetData( 3, ref m_acceleration) && DA.GetData( 4, ref m_s1) && DA.GetData( 5, ref m_s2))
                {

                    if (m_run > 1)
                    {
                        m_run = 1;
                    }
                    else if (m_run < 0)
                    {
                        m_run = 0;
                    }

                    if (m_reset > 1)
                    {
                        m_reset = 1;
                    }
                    else if (m_reset < 0)
                    {
                        m_reset = 0;
                    }

                    if (m_maxspeed > 32000)
                    {
                        m_maxspeed = 32000;
                    }
                    else if (m_maxspeed < 100)
                    {
                        m_maxspeed = 100;
                    }

                    if (m_acceleration > 32000)
                    {
                        m_acceleration = 32000;
                    }
                    else if (m_acceleration < 100)
                    {
                        m_acceleration = 100;
                    }
                    // Motors three and four are sent as 0.
                    r = m_s1.ToString() + "," + m_s2.ToString() + ",0,0," + m_maxspeed.ToString() + "," + m_acceleration.ToString() + "," + m_run.ToString() + "," + m_reset.ToString();
                    
                }

            }

            else if (m_num == 3)
            {
                if (DA.GetData( 0, ref m_run) && DA.GetData( 1, ref m_reset) && DA.GetData( 2, ref m_maxspeed) && 
                    DA.GetData( 3, ref m_acceleration) && DA.GetData( 4, ref m_s1) && DA.GetData( 5, ref m_s2) && DA.GetData( 6, ref m_s3))
                {
                    if (m_run > 1)
                    {
                        m_run = 1;
                    }
                    else if (m_run < 0)
                    {
                        m_run = 0;
                    }

                    if (m_reset > 1)
                    {
                        m_reset = 1;
                    }
                    else if (m_reset < 0)
                    {
                        m_reset = 0;
                    }

                    if (m_maxspeed > 32000)
                    {
                        m_maxspeed = 32000;
                    }
                    else if (m_maxspeed < 100)
                    {
                        m_maxspeed = 100;
                    }

                    if (m_acceleration > 32000)
                    {
                        m_acceleration = 32000;
                    }
                    else if (m_acceleration < 100)
                    {
                        m_acceleration = 100;
                    }
                           // Only the fourth motor is sent as 0.
                           r = m_s1.ToString() + "," + m_s2.ToString() + "," + m_s3.ToString() + ",0," + m_maxspeed.ToString() + "," + m_acceleration.ToString() + "," + m_run.ToString() + "," + m_reset.ToString();      
                    

                }

            }

            else if (m_num == 4)
            {
                if (DA.GetData( 0, ref m_run) && DA.GetData( 1, ref m_reset) && DA.GetData( 2, ref m_maxspeed) &&
                    DA.GetData( 3, ref m_acceleration) && DA.GetData( 4, ref m_s1) && DA.GetData( 5, ref m_s2) && DA.GetData( 6, ref m_s3) && DA.GetData(7, ref m_s4))
                {
                    
                    if (m_run > 1)
                    {
                        m_run = 1;
                    }
                    else if (m_run < 0)
                    {
                        m_run = 0;
                    }

                    if (m_reset > 1)
                    {
                        m_reset = 1;
                    }
                    else if (m_reset < 0)
                    {
                        m_reset = 0;
                    }

                    if (m_maxspeed > 32000)
                    {
                        m_maxspeed = 32000;
                    }
                    else if (m_maxspeed < 100)
                    {
                        m_maxspeed = 100;
                    }

                    if (m_acceleration > 32000)
                    {
                        m_acceleration = 32000;
                    }
                    else if (m_acceleration < 100)
                    {
                        m_acceleration = 100;
                    }

                    // All four motors are read, giving the same layout as the other setup
                    // components.
                    r = m_s1.ToString() + "," + m_s2.ToString() + "," + m_s3.ToString() + "," + m_s4.ToString() + "," + m_maxspeed.ToString() + "," + m_acceleration.ToString() + "," + m_run.ToString() + "," + m_reset.ToString();
                }
                
            }

            // Runs after every branch, so the previous line is output even when the current reads
            // failed.
            if (r != null)
            {
                DA.SetData(0, r);
            }
        }
        #endregion





        #region WorkField

        /// <summary>
        /// Fixed identifier by which Grasshopper matches saved instances to this class, so it must
        /// stay the same.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{d2002472-77a0-4f1e-8649-3c7267c45268}"); }
        }
        public override GH_Exposure Exposure
        {
            // Hidden exposure keeps the component off the toolbar, while documents that already
            // hold it still load.
            get { return GH_Exposure.hidden; }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Firefly_X.Properties.Resources.Icon_Gear; }
        }
        #endregion
    }
}

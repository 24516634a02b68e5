/*
 * Formats control lines for up to four stepper motors as eight comma-separated integers: four
 * motor step values, then max speed, acceleration, run and reset. Run and reset are clamped to
 * 0..1, and speed and acceleration to 100..32000. The hidden setup component builds this line once
 * per solve from single values. The stream component instead takes a list of step targets per
 * motor, keeps each list in a MotorState, and writes the current targets to a serial port. A bit
 * mask reported back by the board moves each motor to its next target, and the component re-solves
 * itself every 5 ms so that reports are polled without new input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Firefly_X
{
    #region LegacyComponents
    /// <summary>
    /// Component that turns eight single integer inputs into one formatted line without opening any
    /// port.
    /// </summary>
    public class QuadStepper_Setup_OBSOLETE : GH_Component
    {
        #region globals
        /// <summary>
        /// These hold the last values read from the inputs; the initializers match the input
        /// defaults, and the values persist between solves.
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
        /// Last formatted line. It stays null until the first solve that reads every input and is
        /// kept afterwards, so a solve whose reads fail outputs the previous line again.
        /// </summary>
        public string r = null;
        #endregion

        #region Constuctor
        public QuadStepper_Setup_OBSOLETE()
            : base("Quad Stepper Motor Setup",
            "Stepper Motor",
            "This component will format the data to control up to four stepper motors."+
            "  Note: This component will format the data according to the Firefly Stepper arduino sketch.",
            "Firefly", "Arduino & I/O Boards")
        {

        }
        #endregion

        #region input-outputs
        
        /// <summary>
        /// Input order fixes the indices read in SolveInstance: 0 run, 1 reset, 2 speed, 3
        /// acceleration, 4 to 7 motor steps.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Run", "Run", "Input a boolean value (True/False) to indicate whether or not to activate the motors.", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Reset", "Rst", "Input a boolean value (True/False) to set the current position of the Stepper to the position you are feeding it. This can be used to calibarate the motors (e.g. to the desired zero position)", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Max Speed", "Spd", "The max speed of the motors.", GH_ParamAccess.item, 1000);
            pManager.AddIntegerParameter("Acceleration", "Acc", "The amount of acceleration (and decceleration) to apply to the motors.  Note: Range is from 100.0 to 3200.0 where the lower value indicates more acceleration/decceleration.", GH_ParamAccess.item, 100);
            pManager.AddIntegerParameter("Motor 1 Steps", "M1", "The number of microsteps to move the first stepper. Note: if there are eight microsteps in every step, a 200 step motor would require 1600 steps to move one full turn. If you aren't using this motor, leave the default value at zero.", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Motor 2 Steps", "M2", "The number of microsteps to move the second stepper. Note: if there are eight microsteps in every step, a 200 step motor would require 1600 steps to move one full turn.  If you aren't using this motor, leave the default value at zero.", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Motor 3 Steps", "M3", "The number of microsteps to move the third stepper. Note: if there are eight microsteps in every step, a 200 step motor would require 1600 steps to move one full turn. If you aren't using this motor, leave the default value at zero.", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Motor 4 Steps", "M4", "The number of microsteps to move the fourth stepper. Note: if there are eight microsteps in every step, a 200 step motor would require 1600 steps to move one full turn. If you aren't using this motor, leave the default value at zero.", GH_ParamAccess.item, 0);
        }


        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Formatted String", "S", "Formatted String to Send to the Arduino Board", GH_ParamAccess.item);
        }
        #endregion

        #region Solution
        protected override void SolveInstance(IGH_DataAccess DA)
        {
                // Every read must succeed, and && stops at the first failure, so fields read
                // before that point keep their new values while r is not rebuilt.
                if (DA.GetData( 0, ref m_run) && DA.GetData( 1, ref m_reset) && DA.GetData( 2, ref m_maxspeed) && DA.GetData( 3, ref m_acceleration) && DA.GetData( 4, ref m_s1) && DA.GetData(5, ref m_s2) && DA.GetData(6, ref m_s3) && DA.GetData(7, ref m_s4))
                    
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

                    // Speed and acceleration are clamped to 100..32000; for example, 50 becomes
                    // 100 and 40000 becomes 32000.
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

            // Motor steps come first, then speed, acceleration, run and reset. For M1 1600, the
            // other motors 0, speed 500, acceleration 100, run 1 and reset 0, the line is
            // 1600,0,0,0,500,100,1,0.
            r = m_s1.ToString() + "," + m_s2.ToString() + "," + m_s3.ToString() + "," + m_s4.ToString() + "," + m_maxspeed.ToString() + "," + m_acceleration.ToString() + "," + m_run.ToString() + "," + m_reset.ToString();
            }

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
            get { return new Guid("{ebde4fc6-1a6c-47fb-93a7-b87adae985df}"); }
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
    #endregion

    #region MotorState
    /// <summary>
    /// Holds one motor's sequence of step targets. states is the active list, newstates receives
    /// the next input, head points at the current target, and needupdate tells the caller that the
    /// line to send has changed; the caller clears needupdate.
    /// </summary>
    public class MotorState
    {
        public List<int> states = new List<int>();
        public List<int> newstates = new List<int>();

        public bool needupdate = false;
        public int head = 0;

        /// <summary>
        /// Returns the target under head. It gives 0 for an empty list and the last entry once head
        /// has run past the end, so a finished sequence keeps holding its final value.
        /// </summary>
        public int CurrentState
        {
            get
            {
                if (states.Count == 0) return 0;
                if (head >= states.Count) return states[states.Count - 1];

                return states[head];
            }
        }
        /// <summary>
        /// State seen at the previous Advance, compared against the current one to spot a change of
        /// target.
        /// </summary>
        private int LastState = -10303;

        /// <summary>
        /// Promotes newstates to states. A list that differs in length or in any entry restarts the
        /// sequence at head 0 and flags an update; an identical list leaves head where it is, so
        /// repeated solves with the same input do not restart motion. For example, [100,200]
        /// replaced by [100,300] resets head to 0.
        /// </summary>
        public void Update()
        {
            if (states.Count != newstates.Count)
            {
                needupdate = true;
                head = 0;
            }
            else
            {
                for (int i = 0; i < states.Count; i++)
                {
                    if (states[i] != newstates[i])
                    {
                       needupdate = true;
                        head = 0;
                        break;
                    }
                }

            }

            // newstates is emptied after the copy so that the next solve's read starts from an
            // empty list.
            states.Clear();
            states.AddRange(newstates);
            newstates.Clear();

        }
        /// <summary>
        /// Moves to the next target and flags an update when the target changes. With states
        /// [100,200] and head 0, one call moves to 200 and flags; a second call moves head to 2,
        /// CurrentState stays 200, and this step sets no flag.
        /// </summary>
        public void Advance()
        {
            head ++;

            if (LastState != CurrentState) needupdate = true;
            LastState = CurrentState;

        }

    }
    #endregion

    #region QuadStepper_Stream

    /// <summary>
    /// Component that is solved repeatedly: it keeps per-motor target lists, reads completion bits
    /// from the serial port, and writes a new line only when something has changed.
    /// </summary>
    public class QuadStepper_Stream : GH_Component
    {
        #region globals
        public int m_reset = 0;
        public int m_run = 1;
        public int m_maxspeed = 1000;
        public int m_acceleration = 100;
        public int m_s1 = 0;
        public int m_s2 = 0;
        public int m_s3 = 0;
        public int m_s4 = 0;
        public string r = null;
        /// <summary>
        /// The port is looked up once, on the first successful solve, and then reused, so a later
        /// change of the Port input does not select another port while this is set.
        /// </summary>
        public Firefly.SerialPortWrapper myport;

        public int p_s1 = 1;
        public int p_s2 = 1;
        public int p_s3 = 1;
        public int p_s4 = 1;
        public int m_port = 3;

        /// <summary>
        /// Set when any motor's targets or current target change or when a report arrives. It is
        /// cleared only after a line is written, so while the port is closed the write is retried
        /// on each solve.
        /// </summary>
        public bool needUpdate = true;
        public string incoming_msg = "";

        /// <summary>
        /// One MotorState per motor; index i maps to input 4+i and to bit i of the board's report.
        /// </summary>
        public MotorState[] Motors = new MotorState[] { new MotorState(), new MotorState(), new MotorState(), new MotorState() };

        public bool m_flag = true;
        #endregion

        #region Constuctor
        public QuadStepper_Stream()
            : base("Quad Stepper Motor Stream",
            "Stepper Motor",
            "This component will stream data to control up to four\r\nstepper motors. Note: This component will format the data\r\naccording to the Firefly Stepper Arduino sketch.",
            "Firefly", "Arduino & I/O Boards")
        {
            
        }
        #endregion
        #region input-outputs

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Start", "Start", "Input a boolean value (True/False) to indicate whether or not to activate the motors.", GH_ParamAccess.item,1);
            pManager.AddIntegerParameter("Reset", "Rst", "Input a boolean value (True/False) to set the current position of the Stepper to the position you are feeding it. This can be used to calibarate the motors (e.g. to the desired zero position)", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Max Speed", "Spd", "The max speed of the motors.", GH_ParamAccess.item, 1000);
            pManager.AddIntegerParameter("Acceleration", "Acc", "The amount of acceleration (and decceleration) to apply to the motors.  Note: Range is from 100.0 to 3200.0 where the lower value indicates more acceleration/decceleration.", GH_ParamAccess.item, 100);
            pManager.AddIntegerParameter("Motor 1 Steps", "M1", "The number of microsteps to move the first stepper. Note: if there are eight microsteps in every step, a 200 step motor would require 1600 steps to move one full turn. If you aren't using this motor, leave the default value at zero.", GH_ParamAccess.list ,0);
            pManager.AddIntegerParameter("Motor 2 Steps", "M2", "The number of microsteps to move the second stepper. Note: if there are eight microsteps in every step, a 200 step motor would require 1600 steps to move one full turn.  If you aren't using this motor, leave the default value at zero.", GH_ParamAccess.list ,0);
            pManager.AddIntegerParameter("Motor 3 Steps", "M3", "The number of microsteps to move the third stepper. Note: if there are eight microsteps in every step, a 200 step motor would require 1600 steps to move one full turn. If you aren't using this motor, leave the default value at zero.", GH_ParamAccess.list ,0);
            pManager.AddIntegerParameter("Motor 4 Steps", "M4", "The number of microsteps to move the fourth stepper. Note: if there are eight microsteps in every step, a 200 step motor would require 1600 steps to move one full turn. If you aren't using this motor, leave the default value at zero.", GH_ParamAccess.list ,0);
            pManager.AddIntegerParameter("Port", "Port", "The Port Number has to be the same Serial Port assigned in the " + "Arduino Sketch.  You can find which COM port you are using by clicking on the Tools>Serial Port button on the Arduino IDE.", GH_ParamAccess.item);

        }


        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Formatted String", "Out", "Formatted String to Send to the Arduino Board", GH_ParamAccess.item);
            pManager.AddTextParameter("Status Message", "Msg", "Current status of Serial Port", GH_ParamAccess.item);
        }
        #endregion

        #region Solution
        /// <summary>
        /// Callback for ScheduleSolution; it expires this component without recomputing, so the
        /// component solves again in the scheduled solution.
        /// </summary>
        private void ScheduleDelegate(GH_Document doc)
        {
            ExpireSolution(false);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Port has no default, so until it is wired this read fails and nothing else happens,
            // including the rescheduling below.
            if (DA.GetData(0, ref m_run) && DA.GetData(1, ref m_reset) && DA.GetData(2, ref m_maxspeed) && DA.GetData(3, ref m_acceleration) && DA.GetDataList(4, Motors[0].newstates) && DA.GetDataList(5, Motors[1].newstates) && DA.GetDataList(6, Motors[2].newstates) && DA.GetDataList(7, Motors[3].newstates) && DA.GetData(8, ref m_port))
            {
                // Each motor's flag is moved into the shared needUpdate and then cleared, so a
                // flag raised by Advance in one solve is picked up in the next.
                for (int i = 0; i < 4; i++)
                {
                    Motors[i].Update();

                    if (Motors[i].needupdate) needUpdate = true;
                    Motors[i].needupdate = false;
                }

                if (myport == null)
                {
                    myport = Firefly.Module1.GetAPort("COM" + m_port);
                }
                if (myport.IsOpen)
                {
                    // SharedStoredValue holds the board's last report as an integer bit mask,
                    // where bit i set means motor i+1 finished. Text that is not an integer
                    // counts as 0, so no motor advances.
                    if (myport.SharedStoredValue != "")
                    {
                        int packet;
                        Int32.TryParse(myport.SharedStoredValue, out packet);

                        for (int i = 0; i < 4; i++)
                        {
                            if ((packet & (1 << i)) != 0)
                            {
                                Motors[i].Advance();
                                needUpdate = true;
                            }
                        }
                        // The report is cleared once applied so that the same bits do not advance
                        // the motors again on the next poll.
                        myport.SharedStoredValue = "";


                    }
                }


                // Clamping happens only when a line is about to be built; the ranges match those
                // of the setup component.
                if (needUpdate)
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

                    // Sends each motor's current target rather than its whole list; for example,
                    // M1 [800,1600] at head 1 puts 1600 in the first field.
                    r = Motors[0].CurrentState.ToString() + "," + Motors[1].CurrentState.ToString() + "," + Motors[2].CurrentState.ToString() + "," + Motors[3].CurrentState.ToString() + "," + m_maxspeed.ToString() + "," + m_acceleration.ToString() + "," + m_run.ToString() + "," + m_reset.ToString();

                    if (myport.IsOpen)
                    {
                        myport.WriteLine(r);
                        // Msg is set only on a solve that writes; other solves leave it empty.
                        DA.SetData(1, "Now writing values to the Arduino board.");
                        needUpdate = false;
                    }
                }

                if (r != null)
                {
                    DA.SetData(0, r);
                }

                // Asks the document to run another solution after 5 ms; together with
                // ScheduleDelegate this makes the component poll the port continuously while its
                // inputs are valid.
                OnPingDocument().ScheduleSolution(5, ScheduleDelegate);

            }

           
        }
        #endregion

        #region WorkField

        public override Guid ComponentGuid
        {
            get { return new Guid("{9c12b22b-a04a-4fcb-becb-75d55576cf06}"); }
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.senary; }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Firefly_X.Properties.Resources.Icon_Gear; }
        }
        #endregion
    }
    #endregion
}

/*
 * Grasshopper component that outputs one number per solve: a chosen waveform sampled at the
 * fraction of the period that has passed since a start tick, then scaled into the amplitude
 * interval A. SolveInstance reads T, A and S, advances the clock, maps the phase through
 * SignalValue and, while S is true, schedules its own re-solve after m_refresh milliseconds, which
 * is what makes the output animate. Right-click menu handlers set the wave flags that SignalValue
 * reads and the refresh delay. Hooks on document removal and object deletion clear the document
 * reference and the clock flag, so the next solve re-hooks and restarts from zero phase.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

// Rhino
using Rhino;
using Rhino.Geometry;
using Rhino.Display;

namespace Firefly_X
{
    /// <summary>
    /// Emits the chosen wave over the amplitude range A, one period every T milliseconds, and
    /// re-solves itself on a timer while S is true. The menu handlers keep the wave flags and the speed flags one-hot.
    /// </summary>
    public class Signal_Generator : GH_Component
    {
        /// <summary>
        /// Menu check states for the three refresh speeds; speed3 starts true to match the initial
        /// m_refresh of 5.
        /// </summary>
        public bool m_speed1_state;
        public bool m_speed2_state;

        public bool m_speed3_state = true;

        /// <summary>
        /// Wave flags read by SignalValue. Sine starts true, and sine is also what SignalValue
        /// returns when no other flag is set.
        /// </summary>
        public bool Sine_state = true;
        public bool Square_state;
        public bool Triangle_state;
        public bool Sawtooth_state;
        public bool RevSawtooth_state;
        public bool Noise_state;

        /// <summary>
        /// Document whose ObjectsDeleted event is hooked; null means the hooks are attached again
        /// on the next solve.
        /// </summary>
        private GH_Document mydoc;

        /// <summary>
        /// Delay in milliseconds passed to ScheduleSolution between self-triggered solves; the
        /// speed handlers set it to 900, 70 or 5.
        /// </summary>
        private int m_refresh = 5;

       

        #region init

        public Signal_Generator()
          : base("Signal Generator", "Signal Generator", "Generate Different Waveform Signals", "Firefly", "Utility")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Inputs T, A and S, with defaults; T values below 100 are raised to 100 in
            // SolveInstance.
            pManager.AddIntegerParameter("Time Interval (in millseconds) to Complete Cycle", "T", "The time interval (in milliseconds) to make one pass along the X-axis.", GH_ParamAccess.item, 5000);
            pManager.AddIntervalParameter("Signal Amplitude Scale", "A", "The signal amplitude scale corresponds to the Y-axis of the graph.", GH_ParamAccess.item, new Interval(0, 1));
            pManager.AddBooleanParameter("Start/Stop Signal", "S", "Start/Stop Signal", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Output of Signal Generator", "O", "Output of Signal Generator",GH_ParamAccess.item);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{7ba12c0b-4753-466e-b5ba-0e4e107e70b4}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

    
        public override void CreateAttributes()
        {
           
            #region Initialize Attributes
                m_attributes = new Signal_Generator_Attributes(this);
            #endregion
        }
        #endregion

      
       

        public bool speed1_state { get { return m_speed1_state; } set { m_speed1_state = value; } }
        public bool speed2_state { get { return m_speed2_state; } set { m_speed2_state = value; } }
        public bool speed3_state { get { return m_speed3_state; } set { m_speed3_state = value; } }

        /// <summary>
        /// Sine Wave State
        /// </summary>
        public bool Sine { get { return Sine_state; } set { Sine_state = value; } }

        /// <summary>
        /// Square Wave State.
        /// </summary>
        public bool Square { get { return Square_state; } set { Square_state = value; } }

        /// <summary>
        /// Triangle Wave State.
        /// </summary>
        public bool Triangle { get { return Triangle_state; } set { Triangle_state = value; } }

        /// <summary>
        /// Sawtooth Wave State.
        /// </summary>
        public bool Sawtooth { get { return Sawtooth_state; } set { Sawtooth_state = value; } }

        /// <summary>
        /// Reversed Sawtooth Wave State.
        /// </summary>
        public bool RevSawtooth { get { return RevSawtooth_state; } set { RevSawtooth_state = value; } }

        /// <summary>
        /// Noise State.
        /// </summary>
        public bool Noise { get { return Noise_state; } set { Noise_state = value; } }

        /// <summary>
        /// Add our own menu items.
        /// </summary>
        public override bool AppendMenuItems(ToolStripDropDown iMenu)
        {
         
            #region Signal Type
                // Signal Type:
                MenuHeaderItem header = new MenuHeaderItem();
                header.Text = "Signal Type";
                header.Font = GH_FontServer.StandardItalic;
                iMenu.Items.Add(header);

                Menu_AppendSeparator(iMenu);

                // Each item's checkmark shows the current flag, and the handler passed here runs
                // when the item is clicked.
                Menu_AppendItem(iMenu, "Sine", Menu_ItemClicked5, true, Sine);
                Menu_AppendItem(iMenu, "Square", Menu_ItemClicked6, true, Square);
                Menu_AppendItem(iMenu, "Triangle", Menu_ItemClicked7, true, Triangle);
                Menu_AppendItem(iMenu, "Sawtooth", Menu_ItemClicked8, true, Sawtooth);
                Menu_AppendItem(iMenu, "Reverse Sawtooth", Menu_ItemClicked9, true, RevSawtooth);
                Menu_AppendItem(iMenu, "Noise", Menu_ItemClicked10, true, Noise);
                Menu_AppendSeparator(iMenu);
            #endregion


            #region Timer Interval
                // Timer Interval:
                MenuHeaderItem header1 = new MenuHeaderItem();
                header1.Text = "Update Timer Interval:";
                header1.Font = GH_FontServer.StandardItalic;
                iMenu.Items.Add(header1);

                Menu_AppendSeparator(iMenu);

                Menu_AppendItem(iMenu, "Slow (1s)", Menu_ItemClicked1, true, speed1_state);
                Menu_AppendItem(iMenu, "Jagged (100ms)", Menu_ItemClicked2, true, speed2_state);
                Menu_AppendItem(iMenu, "Smooth (25ms)", Menu_ItemClicked3, true, speed3_state);
            #endregion

            return true;
        }

      

        #region Menu Items

        /// <summary>
        /// The speed handlers only change flags and m_refresh without expiring the solution, so the
        /// new delay applies from the next scheduled solve, which only happens on its own while S
        /// is true.
        /// </summary>
        private void Menu_ItemClicked1(object sender, EventArgs e)
        {
            speed1_state = true; speed2_state = false; speed3_state = false; 
            m_refresh = 900;
            
        }
        private void Menu_ItemClicked2(object sender, EventArgs e)
        {
            speed1_state = false; speed2_state = true; speed3_state = false; 
            m_refresh = 70; 
        }
        private void Menu_ItemClicked3(object sender, EventArgs e)
        {
            speed1_state = false; speed2_state = false; speed3_state = true; 
            m_refresh = 5;
        }
        /// <summary>
        /// Each wave handler sets exactly one flag, which keeps the order of SignalValue's if-chain
        /// from mattering.
        /// </summary>
        private void Menu_ItemClicked5(object sender, EventArgs e)
        {
            Sine_state = true; Square_state = false; Triangle_state = false; Sawtooth_state = false; RevSawtooth_state = false; Noise_state = false;
        }
        private void Menu_ItemClicked6(object sender, EventArgs e)
        {
            Sine_state = false; Square_state = true; Triangle_state = false; Sawtooth_state = false; RevSawtooth_state = false; Noise_state = false;
        }
        private void Menu_ItemClicked7(object sender, EventArgs e)
        {
            Sine_state = false; Square_state = false; Triangle_state = true; Sawtooth_state = false; RevSawtooth_state = false; Noise_state = false;
        }
        private void Menu_ItemClicked8(object sender, EventArgs e)
        {
            Sine_state = false; Square_state = false; Triangle_state = false; Sawtooth_state = true; RevSawtooth_state = false; Noise_state = false;
        }
        private void Menu_ItemClicked9(object sender, EventArgs e)
        {
            Sine_state = false; Square_state = false; Triangle_state = false; Sawtooth_state = false; RevSawtooth_state = true; Noise_state = false;
        }
        private void Menu_ItemClicked10(object sender, EventArgs e)
        {
            Sine_state = false; Square_state = false; Triangle_state = false; Sawtooth_state = false; RevSawtooth_state = false; Noise_state = true;
        }
        #endregion

        public int m_period;
        public bool m_start;
        public Interval m_amplitude = new Interval();
        /// <summary>
        /// True means the clock has not been started; the first solve with valid inputs sets
        /// starttime and clears it.
        /// </summary>
        private bool m_iter = true;

        /// <summary>
        /// _cv is the last computed phase in [0,1). starttime is the tick count at the start of the
        /// current period. waittime holds the accumulated pause in ms while running, or the stop
        /// tick minus the earlier pause while stopped. justswitched marks the stopped state.
        /// </summary>
        public double _cv;
        public long starttime;
        public long waittime;
        private bool justswitched;

        /// <summary>
        /// Detaches both handlers and resets mydoc and m_iter, so the next SolveInstance hooks the
        /// current document again and restarts the clock.
        /// </summary>
        public void UnregisterEvents()
        {
            Instances.DocumentServer.DocumentRemoved -= OnDocRemoved;
            if (mydoc != null) { mydoc.ObjectsDeleted -= ObjectsDeleted; }
            mydoc = null;
            m_iter = true;
        }

        public void OnDocRemoved(GH_DocumentServer ds, GH_Document doc)
        {
            // Unhooks when this component is in no document any more, or when its own document is
            // the one being removed.
            GH_Document grasshopperDocument = this.OnPingDocument();
            if (grasshopperDocument == null || object.ReferenceEquals(grasshopperDocument, doc))
            {
                this.UnregisterEvents();
            }
        }

        public void ObjectsDeleted(object sender, GH_DocObjectEventArgs e)
        {
            // Unhooks only when this component is among the deleted objects.
            if (e.Objects.Contains(this))
            {
                this.UnregisterEvents();
            }
        }


        private readonly Random m_random = new Random();

        /// <summary>
        /// The chosen wave at a phase (0 to 1 of the period), between 0 and 1.
        /// </summary>
        public double SignalValue(double phase)
        {
            // Flags are checked in order, so if more than one were set the earliest in the chain
            // would win. At phase 0.25: square 1, triangle 0.5, sawtooth 0.25, reverse 0.75, and
            // sine 0.5 + 0.5·sin(π/2) = 1. Noise ignores the phase.
            if (Square) return phase < 0.5 ? 1 : 0;
            if (Triangle) return phase < 0.5 ? 2 * phase : 2 - 2 * phase;
            if (Sawtooth) return phase;
            if (RevSawtooth) return 1 - phase;
            if (Noise) return m_random.NextDouble();
            return 0.5 + 0.5 * Math.Sin(2 * Math.PI * phase);
        }

        /// <summary>
        /// Callback for ScheduleSolution: it marks the component expired without starting a
        /// solution itself, so the scheduled solution recomputes it.
        /// </summary>
        private void ScheduleDelegate(GH_Document doc)
        {
            this.ExpireSolution(false);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // Runs once per attachment, so each handler is added only once until UnregisterEvents
            // clears mydoc.
            if (mydoc == null)
            {
                mydoc = OnPingDocument();
                Instances.DocumentServer.DocumentRemoved += OnDocRemoved;
                mydoc.ObjectsDeleted += ObjectsDeleted;
            }

            if (DA.GetData<int>(0, ref m_period))
            {

                if (DA.GetData<Interval>(1, ref m_amplitude))
                {

                    if (DA.GetData<bool>(2, ref m_start))
                    {

                        // The 100 ms floor keeps the period well above the smallest refresh delay.
                        if (m_period < 100)
                        {
                            m_period = 100;
                        }
                        if (m_iter == true)
                        {
                            starttime = Environment.TickCount;
                            waittime = 0;
                            m_iter = false;
                        }

                        if (m_start == true)
                        {
                            if (justswitched == true)
                            {
                                // On the first running solve after a stop, this turns the stored
                                // "stop tick minus earlier pause" into the total pause: now −
                                // (stop − earlier) equals this pause plus the earlier ones.
                                waittime = Environment.TickCount - waittime;
                                justswitched = false;
                            }
                            // Example: starttime 10000, total pause 2000, now 14000 gives 2000 ms,
                            // so with T = 5000 the phase _cv is 0.4.
                            long timepassed = (Environment.TickCount - starttime) - waittime;

                            if (timepassed < m_period)
                            {
                                _cv = timepassed * 1d / m_period;

                            }
                            else
                            {
                                // At or past the end of the period the clock restarts. _cv keeps
                                // the previous solve's value for this output, so the new period
                                // starts showing on the following solve.
                                starttime = Environment.TickCount;
                                waittime = 0;
                            }

                            // Maps the 0..1 wave value into A as T0 + v·Length; with A from 2 to 6
                            // and v = 0.5, the output is 4.
                            DA.SetData(0, m_amplitude.T0 + SignalValue(_cv) * m_amplitude.Length);
                            // Keeps the animation going: each running solve asks the document for
                            // another solution in m_refresh ms, and a stopped solve asks for none.
                            this.OnPingDocument().ScheduleSolution(m_refresh, ScheduleDelegate);
                        }
                        else
                        {
                            // Stores the stop time minus any earlier pause, once, on the first stopped
                            // solve, so the restart branch can derive the pause length. Nothing is
                            // output while stopped.
                            if (!justswitched) waittime = Environment.TickCount - waittime;
                            justswitched = true;
                        }
                    }
                }


            }
        }

       
    }
}

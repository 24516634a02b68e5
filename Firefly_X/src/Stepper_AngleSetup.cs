/*
 * Turns an integer angle or microstep input into a "direction,count" text value for a stepper
 * firmware. The value sent is the change since the previous solve, not the absolute input. A
 * context menu picks one of two modes. Each click records undo, sets the state flags and mode
 * booleans, then calls SynchParametersAndStates to rebuild the single input and re-solve. The
 * state flags are what gets saved and read back, and Deg, Step and m_caseflag are restored from
 * them.
 */
namespace Firefly_X
{
    #region Using Statements
    using System;
    using Grasshopper.Kernel;
    using GH_IO.Serialization;
    using System.Windows.Forms;
    using Grasshopper.GUI;
    using Grasshopper.Kernel.Types;
    #endregion

    public class Stepper_AngleSetup : GH_Component
    {
        /// <summary>
        /// Parallel arrays indexed by mode: index 0 is degrees ("D") and index 1 is microsteps
        /// ("N"). All three are filled lazily by SynchParametersAndStates.
        /// </summary>
        string[] m_stateNames;
        string[] m_stateDesc;
        bool[] m_stateFlags;
        /// <summary>
        /// True selects the microstep branch in SolveInstance. Every place that changes it also
        /// sets Step to the same value.
        /// </summary>
        bool m_caseflag;
        public bool m_deg = true;
        public bool m_step = false;

        /// <summary>
        /// newval is the latest input and oldval the previous one. oldval starts at 0, so the first
        /// solve reports the whole input as a move from 0. Write does not save oldval, so a
        /// reopened file also starts again from 0.
        /// </summary>
        int newval;
        int oldval;

        public Stepper_AngleSetup() : base( "Stepper Angle Setup", "Setup", "This utility component formats the direction and stepper angle values to work with the Firefly Stepper Firmata.  Note: this component (and the Firefly Stepper Firmata) has been setup for use with the Easy Stepper Driver by Sam Porter.  For more information visit: http://stepperdriverhome.example/EasyDriver/", "Firefly", "Arduino & I/O Boards" ){ }

        #region Register Parameters

        /// <summary>
        /// Builds the input list from the state flags. With the default flags that is a single
        /// integer input named "D".
        /// </summary>
        protected override void RegisterInputParams( GH_Component.GH_InputParamManager pManager ){ SynchParametersAndStates(); }

        protected override void RegisterOutputParams( GH_Component.GH_OutputParamManager pManager ){ pManager.AddTextParameter( "Formatted Stepper Value"  , "S", "Formatted stepper value to be sent out to the board.", GH_ParamAccess.item ); }

        #endregion

        #region Attributes

        public override void CreateAttributes(){ m_attributes = new Stepper_AngleSetup_Attributes( this ); }

        internal bool[] States { get{ return m_stateFlags; } }
        internal string[] StateNames { get{ return m_stateNames; } }
        internal string[] StateDescriptions { get{ return m_stateDesc; } }
        public bool Deg { get{ return m_deg; } set{ m_deg = value; }}
        public bool Step { get{ return m_step; } set{ m_step = value; }}


        protected override void AppendAdditionalComponentMenuItems( ToolStripDropDown menu )
        {
            AppendStateMenuItems( menu );

        }

        internal void AppendStateMenuItems( ToolStripDropDown menu )
        {

            // The checkmarks follow Deg and Step, which the menu handlers and Read keep in step
            // with the flags.
            Menu_AppendItem( menu, "Degrees", Menu_DegClicked, true, Deg );
            Menu_AppendItem( menu, "Steps", Menu_StepClicked, true, Step );
        }

        void Menu_DegClicked( object sender, EventArgs e )
        {
            // Undo is recorded before any flag changes, so it captures the mode in effect before
            // the click.
            RecordUndoEvent( "Generic State change" );

            // Clears every flag and then sets only this mode's flag, so the rebuild keeps one
            // input. Because the two modes use different nicknames, switching drops the old input
            // with its wires and adds a fresh one.
            for (int i = 0; i <= States.Length - 1; i++)
            {
                States[i] = false;
            }
            States[0] = true;
            Deg = true;
            Step = false;
            m_caseflag = false;
            SynchParametersAndStates(  );
            // Expiring after the rebuild makes the new input solve at once.
            ExpireSolution( true );
        }
        void Menu_StepClicked( object sender, EventArgs e )
        {
            RecordUndoEvent( "Generic State change" );

            for (int i = 0; i <= States.Length - 1; i++)
            {
                States[i] = false;
            }
            States[1] = true;
            Deg = false;
            Step = true;
            m_caseflag = true;
            SynchParametersAndStates(  );
            ExpireSolution( true );
        }

        #endregion

        #region Variant Parameter Handling

        /// <summary>
        /// Rebuilds the input list so it holds one parameter for each true flag, in flag order. It
        /// returns true once the rebuild is done.
        /// </summary>
        internal bool SynchParametersAndStates()
        {
            if (m_stateNames == null)
            {
                m_stateNames = new string[] {
					"D",
					"N"
				};
            }

            if (m_stateFlags == null)
            {
                m_stateFlags = new bool[] {
					true,
					false
				};
            }

            if (m_stateDesc == null)
            {
                m_stateDesc = new string[] {
					"The angle (in degrees) to move the stepper.",
					"The number of microsteps to move the stepper. Note: there are eight microsteps in every step, so a 200 step motor would require 1600 steps to move one full turn."
				};
            }

            var document = OnPingDocument();
            // Returns false without touching the inputs while the document is in the middle of a
            // solution.
            if (document != null && document.SolutionState == GH_ProcessStep.Process)
            {
                return false;
            }
            var list = new System.Collections.Generic.List<IGH_Param>(Params.Input);
            GH_ComponentParamServer.IGH_SyncObject syncObject = Params.EmitSyncObject();
            Params.Input.Clear();
            for (int i = 0; i <= States.Length - 1; i++)
            {
                if (States[i])
                {
                    IGH_Param gH_Param = null;
                    // Reuses an existing input whose nickname matches the state name, ignoring
                    // case, so its wires and data are kept.
                    foreach (IGH_Param current in list)
                    {
                        if (current.NickName.Equals(StateNames[i], System.StringComparison.OrdinalIgnoreCase))
                        {
                            list.Remove(current);
                            gH_Param = current;
                            break;
                        }
                    }
                    // When no input matches, a new integer input is created. For example, state
                    // "D" gets the name "Metric D" and a nickname that users cannot edit.
                    if (gH_Param == null)
                    {
                        gH_Param = new Grasshopper.Kernel.Parameters.Param_Integer();
                        gH_Param.Name = (string.Format("Metric {0}", StateNames[i]));
                        gH_Param.NickName = StateNames[i];
                        gH_Param.Description = StateDescriptions[i];
                        gH_Param.MutableNickName = false;
                    }
                    Params.Input.Add(gH_Param);
                }
            }
            // Any input left over from the old list has its connections cut before it is
            // discarded.
            foreach (IGH_Param current2 in list)
            {
                current2.IsolateObject();
            }
            list.Clear();
            // Syncing, association repair and the change notification run only when the component
            // is in a document.
            if (document != null)
            {
                Params.Sync(syncObject);
                Params.RepairParamAssociations();
                Params.OnParametersChanged();
            }
            return true;
        }

        #endregion

        #region Serialisation

        /// <summary>
        /// Writes one boolean per flag under the key "State" with the flag's index, followed by the
        /// parameter data and the base data.
        /// </summary>
        public override bool Write( GH_IWriter writer )
        {
            for (int i = 0; i <= States.Length - 1; i++)
            {
                writer.SetBoolean( "State", i, States[i] );
            }
            Params.WriteAllParameterData( writer );
            return base.Write( writer );
        }

        public override bool Read( GH_IReader reader )
        {
            for (int i = 0; i <= States.Length - 1; i++)
            {
                // A key that is missing from the file leaves v false.
                bool v = false;
                reader.TryGetBoolean( "State", i, ref v );
                States[i] = v;
            }
            // The mode booleans are derived from the restored flags, so the menu checkmarks and
            // SolveInstance match the saved mode.
            m_caseflag = Step = States[1];
            Deg = States[0];
            Params.ReadAllParameterData( reader );

            return base.Read( reader );
        }

        #endregion


        #region Process
        /// <summary>
        /// Both branches read input 0, since only one input exists at a time. dir is 1 when the
        /// input rose since the last solve, and 0 when it fell or stayed the same.
        /// </summary>
        protected override void SolveInstance( IGH_DataAccess DA )
        {
            if (!m_caseflag)
            {
                if (DA.GetData( 0, ref newval )) {
                    int dir;
                    int metValue = 0;
                    int micValue ;
                    // An unchanged input leaves metValue at 0, which gives "0,0".
                    if (oldval != newval) {
                        metValue = newval - oldval;
                        oldval = newval;
                    }
                    if (metValue <= 0) {
                        dir = 0;
                    } else {
                        dir = 1;
                    }
                    // The degree change is scaled, truncated toward zero and stripped of its sign.
                    // For example, going from 0 to 10 gives 44.44, so the output is "1,44". Going
                    // from 10 back to 0 gives "0,44".
                    micValue = Math.Abs( (int)( metValue * 4.444444444444445 ) );
                    string finalValue = dir.ToString() + "," + micValue.ToString();
                    DA.SetData( 0, finalValue );
                }
            }
            else {
                if (DA.GetData( 0, ref newval )) {
                    int dir;
                    int metValue = 0;
                    if (oldval != newval) {
                        metValue = newval - oldval;
                        oldval = newval;
                    }
                    if (metValue <= 0) {
                        dir = 0;
                    } else {
                        dir = 1;
                    }

                    // Microsteps pass through unscaled. For example, going from 100 to 40 gives
                    // "0,60".
                    string finalValue = dir.ToString() + "," + Math.Abs( metValue );
                    DA.SetData( 0, finalValue );
                }
            }
        }
        #endregion

        #region General
        public override Guid ComponentGuid
        {
            // This Guid identifies the component type in saved files, so it must stay constant.
            get { return new Guid("{0b4abd55-a06e-4bca-8904-0610aaccbe47}"); }
        }
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar panels.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override System.Drawing.Bitmap Icon {
            get {
                return Properties.Resources.Icon_Gear;
            }
        }
        #endregion
    }
}

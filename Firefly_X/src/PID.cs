/*
 * A Grasshopper component that runs one step of a PID controller on each solve. The process
 * variable and set point are clamped to the process-variable domain and mapped to -1..1.
 * Proportional, integral and derivative terms are computed on their difference. The sum is clamped
 * and mapped onto the set-point domain. The time, running integral and last error are kept in
 * fields between solves, so each result depends on the earlier solves of this instance.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows.Forms; 
using System.Drawing;
using Rhino; 
using Rhino.Runtime;
using System.Resources;

namespace Firefly_X
{
    public class PID : GH_Component
    {
        /// <summary>
        /// Domain bounds copied from the input intervals on each solve.
        /// </summary>
        private double pvMax; 
        private double pvMin;
        private double outMax;
        private double outMin;
        /// <summary>
        /// Starts at DateTime.MinValue, which SolveInstance treats as the first solve.
        /// </summary>
        private DateTime lastUpdate;
        private double lastPV;
        private double lastErr;
        /// <summary>
        /// Integral of error over seconds, carried from one solve to the next.
        /// </summary>
        private double errSum;

        /// <summary>
        /// Input values, reset and read again on every solve.
        /// </summary>
        private double m_p;
        private double m_i;
        private double m_d;
        private double m_pv;
        private Interval m_pvd;
        private double m_sp;
        private Interval m_spd;

        public PID()
            : base("PID", "PID",
                "Calculates the error value as the difference between a measured process variable and a desired set point.",
                "Firefly", "Utility")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Proportional Gain", "P", "Proportional Gain", GH_ParamAccess.item, 0.1);
            pManager.AddNumberParameter("Integral Gain", "I", "Integral Gain", GH_ParamAccess.item, 0.1);
            pManager.AddNumberParameter("Derivative Gain", "D", "Derivative Gain", GH_ParamAccess.item, 0.1);
            pManager.AddNumberParameter("Process Variable", "V", "The control variable that affects the output variable", GH_ParamAccess.item, 40.0);
            pManager.AddIntervalParameter("Process Variable Domain", "Vd", "The numeric interval of the process variable", GH_ParamAccess.item, new Interval(0, 100));
            pManager.AddNumberParameter("Set Point", "S", "Desired output value", GH_ParamAccess.item, 50.0);
            pManager.AddIntervalParameter("Set Point Domain", "Sd", "The numeric interval of the desired output", GH_ParamAccess.item, new Interval(0, 100));
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Output", "O", "Output", GH_ParamAccess.item);
        }
        /// <summary>
        /// Maps value linearly from [valuemin, valuemax] onto [scalemin, scalemax]. A zero-width
        /// source range divides by zero and gives NaN or infinity under double arithmetic.
        /// </summary>
        private double ScaleValue(double value, double valuemin, double valuemax, double scalemin, double scalemax)
        {
            double vPerc = (value - valuemin) / (valuemax - valuemin); // value percent  
            double bPerc = vPerc * (scalemax - scalemin); // blend percent  
            double  rValue = scalemin + bPerc;
            return rValue;
        }

        /// <summary>
        /// Checks max before min, so it expects min &lt;= max.
        /// </summary>
        private double Clamp( double value, double min, double max)
        {
            if (value > max)
            {
                return max;
            }
            else if (value < min)
            {
                return min;
            }
            else
            {
                return value;
            }
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            m_p = 0;
            m_i = 0;
            m_d = 0;
            m_pv = 0;
            m_pvd = new Interval();
            m_sp = 0;
            m_spd = new Interval();

            // The reads stop at the first input that cannot be read. In that case no output is set
            // and no stored state changes.
            if (DA.GetData(0, ref m_p) && DA.GetData(1, ref m_i) && DA.GetData(2, ref m_d) && DA.GetData(3, ref m_pv) && DA.GetData(4, ref m_pvd) && DA.GetData(5, ref m_sp) && DA.GetData(6, ref m_spd))
            {
                pvMax = m_pvd.Max;
                pvMin = m_pvd.Min;
                outMax = m_spd.Max;
                outMin = m_spd.Min;

                m_pv = Clamp(m_pv, pvMin, pvMax);
                m_pv = ScaleValue(m_pv, pvMin, pvMax, -1, 1);
                // The set point is clamped and scaled with the process-variable domain; Sd only
                // sets the output range.
                m_sp = Clamp(m_sp, pvMin, pvMax);
                m_sp = ScaleValue(m_sp, pvMin, pvMax, -1, 1);

                // With the defaults, V=40 maps to -0.2 and S=50 maps to 0, so err=0.2 and
                // pTerm=0.02.
                var err = m_sp - m_pv;
                var pTerm = err * m_p;

                double iTerm = 0;
                double dTerm = 0;
                double errSumAcc = 0;

                var now = DateTime.Now;
                // Measured with DateTime.Now since the last solve (0 on the first), so two solves
                // within one clock tick give zero.
                var dt = lastUpdate == DateTime.MinValue ? 0 : (now - lastUpdate).TotalSeconds;

                if (m_pv >= -1 && m_pv <= 1)  // Prevent integral windup
                {
                    // Rectangular integration: each solve adds the current error times the elapsed
                    // seconds.
                    errSumAcc = errSum + dt * err;
                    iTerm = m_i * errSumAcc;
                }


                // Derivative on error. It is skipped while dt is 0, for example on the first
                // solve.
                if (dt != 0) dTerm = m_d * (err - lastErr) / dt;


                // State is written only after all terms are computed, so the derivative uses the
                // previous error.
                lastUpdate = now;
                errSum = errSumAcc;
                lastPV = m_pv;
                lastErr = err;

                double u = pTerm + iTerm + dTerm;
                u = Clamp(u, -1, 1);
                // Continuing the defaults on a first solve: u=0.02 maps to 51 on the 0..100
                // set-point domain.
                u = ScaleValue(u, -1, 1, outMin, outMax);

                DA.SetData(0, u);
            }
        }




        #region Custom UI

        /// <summary>
        /// Grasshopper uses this fixed id to match saved component instances.
        /// </summary>
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{f28ff09b-71be-4563-826a-a434214880a4}");
            }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Hidden exposure keeps the component off the toolbar.
                return GH_Exposure.hidden;
            }
        }

        #endregion

    }
}

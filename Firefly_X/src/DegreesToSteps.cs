/*
 * Converts a list of angles in degrees into integer step counts for a stepper motor, given its
 * full steps per revolution and a microstep setting. SolveInstance accepts only microstep values
 * 1, 2, 4 or 8 and raises an error otherwise. It scales the steps per degree by the microsteps and
 * by the ratio of steps per revolution to 200, then truncates each product.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Firefly_X.Properties;

namespace Firefly_X
{
    public class DegreesToSteps : GH_Component
    {
        public DegreesToSteps()
            : base("Convert Degrees To Steps", "Convert To Steps",
                    "Convert an angle value in degrees to the appropriate amount of steps to move a Stepper Motor.",
                    "Firefly", "Arduino & I/O Boards")
        {

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Degrees", "D", "Degrees to convert into steps", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Steps Per Revolution", "S", "Each stepper motor is rated by the number of steps it takes to make one full revolution.  A 200 step motor, for example, would take 200 steps to rotate one full turn, or roughly 1.8deg per step.", GH_ParamAccess.item, 200);
            pManager.AddIntegerParameter("Number of Microsteps", "M", "Many stepper drivers use microstepping, which breaks down the minimum step into smaller micro steps.  Most drivers default to 8 microsteps. Thus to move a 200 step motor one full revolution you would need to move 1600 microsteps.  This input allows you to set how many microsteps your driver will use. Note: This input will only allow microsteps of 1, 2, 4, or 8.", GH_ParamAccess.item, 8);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Steps to Move", "S", "The converted number of steps to move the motor.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<double> degree = new List<double>();
            // Starting values match the registered defaults of inputs 1 and 2.
            int stepsPerRev = 200;
            int microSteps = 8;
            if (DA.GetDataList<double>(0, degree) && DA.GetData<int>(1, ref stepsPerRev) && DA.GetData<int>(2, ref microSteps))
            {
                if (microSteps == 1 || microSteps == 2 || microSteps == 4 || microSteps == 8)
                {
                    // Step counts below 100 per revolution are raised to 100, so e.g. S = 48 is
                    // treated as 100.
                    if (stepsPerRev < 100)
                    {
                        stepsPerRev = 100;
                    }
                    List<int> steps = new List<int>();
                    // Ratio to a 200-step motor, whose full step is 1.8 degrees; a 400-step motor
                    // gives 2.
                    double multiply = stepsPerRev / 200d;
                    double stepsPerDegree = 8 / 1.8;
                    // The earlier check guarantees that one of these branches runs, and each sets
                    // stepsPerDegree to microSteps / 1.8 * multiply, replacing the starting 8 /
                    // 1.8. With S = 200 and M = 8 that is about 4.444 steps per degree.
                    if (microSteps == 1)
                    {
                        stepsPerDegree = (microSteps / 1.8) * multiply;
                    }
                    else if (microSteps == 2)
                    {
                        stepsPerDegree = (microSteps / 1.8) * multiply;
                    }
                    else if (microSteps == 4)
                    {
                        stepsPerDegree = (microSteps / 1.8) * multiply;
                    }
                    else if (microSteps == 8)
                    {
                        stepsPerDegree = (microSteps / 1.8) * multiply;
                    }
                    for (int i = 0; i < degree.Count; i++)
                    {
                        // The cast truncates toward zero: at 4.444 steps per degree, 10 degrees
                        // gives 44 steps, 1 degree gives 4 and -10 degrees gives -44.
                        steps.Add((int)(degree[i] * stepsPerDegree));
                    }
                    DA.SetDataList(0, steps);
                }
                else
                {
                    // Other microstep values produce no output for this solution.
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Microsteps can only accept 1, 2, 4, or 8");
                }
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Icon_DegreeToStepper3;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{3ec40383-76ed-4ca7-9b28-93f0f21387f8}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.senary; }
        }
    }
}

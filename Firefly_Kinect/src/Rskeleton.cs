/*
 * Holds a Kinect skeleton as Rhino points: Rskeleton owns one Rjoint per joint type, stored at the
 * index equal to that type's integer value, so callers update J[(int)type].pos. GetPositions
 * returns these points in index order, and GetBones turns them into line segments between
 * connected joints.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

using Microsoft.Kinect;

namespace Firefly_Kinect
{
    /// <summary>
    /// Defines a Rhino equivilant Skeleton Joint obejct
    /// </summary>
    public class Rjoint
    {
        /// <summary>
        /// Joint count; every loop and array here assumes joint types 0..19.
        /// </summary>
        public const int JCOUNT = 20;

        public Point3d pos = Point3d.Origin;
        public JointType id = JointType.AnkleLeft;
        /// <summary>
        /// Joint-type names by index, filled once by the first Rjoint constructed and shared by
        /// all.
        /// </summary>
        public static string[] jnames;
        public Rjoint(JointType _id, Point3d _p)
        {
            pos = _p;
            id = _id;
            if (jnames == null)
            {
                jnames = new string[JCOUNT];
                for(int i = 0; i < JCOUNT; i++)
                {
                    jnames[i]= ((JointType)i).ToString();
                }
            }
        }
    }
    /// <summary>
    /// Defines a Rhino equivilant Skeleton obejct
    /// </summary>
    public class Rskeleton
    {
        public int UserID = -1;
        /// <summary>
        /// The constructor fills every slot with a joint at the origin, so no entry is null.
        /// </summary>
        public Rjoint[] J = new Rjoint[Rjoint.JCOUNT];

        public Rskeleton(int _UserID)
        {
            UserID = _UserID;
            for (int i = 0; i < Rjoint.JCOUNT; i++)
            {
                J[i] = new Rjoint((JointType)i, Point3d.Origin);
            }
        }

        /// <summary>
        /// Returns a new list of 20 points, copied from the joints at call time.
        /// </summary>
        public List<Point3d> GetPositions()
        {
            List<Point3d> P = new List<Point3d>(J.Length);
            foreach (Rjoint R in J) P.Add(R.pos);
            return P;
        }

        /// <summary>
        /// Builds 19 segments from the current joint positions: 8 for the legs, 3 for spine and
        /// head, and 4 per arm. Both legs meet at HipCenter and both arms meet at ShoulderCenter.
        /// </summary>
        public List<Line> GetBones()
        {
            List<Line> L = new List<Line>();
            // legs
            L.Add(new Line(J[(int)JointType.FootLeft].pos, J[(int)JointType.AnkleLeft].pos));
            L.Add(new Line(J[(int)JointType.AnkleLeft].pos, J[(int)JointType.KneeLeft].pos));
            L.Add(new Line(J[(int)JointType.KneeLeft].pos, J[(int)JointType.HipLeft].pos));
            L.Add(new Line(J[(int)JointType.HipLeft].pos, J[(int)JointType.HipCenter].pos));
            L.Add(new Line(J[(int)JointType.FootRight].pos, J[(int)JointType.AnkleRight].pos));
            L.Add(new Line(J[(int)JointType.AnkleRight].pos, J[(int)JointType.KneeRight].pos));
            L.Add(new Line(J[(int)JointType.KneeRight].pos, J[(int)JointType.HipRight].pos));
            L.Add(new Line(J[(int)JointType.HipRight].pos, J[(int)JointType.HipCenter].pos));

            // spine and head
            L.Add(new Line(J[(int)JointType.HipCenter].pos, J[(int)JointType.Spine].pos));
            L.Add(new Line(J[(int)JointType.Spine].pos, J[(int)JointType.ShoulderCenter].pos));
            L.Add(new Line(J[(int)JointType.ShoulderCenter].pos, J[(int)JointType.Head].pos));

            // left shoulder and arm
            L.Add(new Line(J[(int)JointType.ShoulderCenter].pos, J[(int)JointType.ShoulderLeft].pos));
            L.Add(new Line(J[(int)JointType.ShoulderLeft].pos, J[(int)JointType.ElbowLeft].pos));
            L.Add(new Line(J[(int)JointType.ElbowLeft].pos, J[(int)JointType.WristLeft].pos));
            L.Add(new Line(J[(int)JointType.WristLeft].pos, J[(int)JointType.HandLeft].pos));

            // right shoulder and arm
            L.Add(new Line(J[(int)JointType.ShoulderCenter].pos, J[(int)JointType.ShoulderRight].pos));
            L.Add(new Line(J[(int)JointType.ShoulderRight].pos, J[(int)JointType.ElbowRight].pos));
            L.Add(new Line(J[(int)JointType.ElbowRight].pos, J[(int)JointType.WristRight].pos));
            L.Add(new Line(J[(int)JointType.WristRight].pos, J[(int)JointType.HandRight].pos));
            return L;
        }
    }   
}

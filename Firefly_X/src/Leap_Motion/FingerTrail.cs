/*
 * Stores one trail: an id, a randomly picked colour, and the points recorded for it.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;
using System.Drawing;

using System.Windows.Forms;

namespace Leap_Motion {
    public class FingerTrail {
        public int id;
        public Color c = Color.White;
        public List<Point3d> p = new List<Point3d>();

        public FingerTrail(int _id) {
            id = _id;
            c = Color.FromArgb(rnd.Next(255), rnd.Next(255), rnd.Next(255));

        }

        /// <summary>
        /// Shared by all trails; Next(255) gives channel values from 0 to 254.
        /// </summary>
        public static Random rnd = new Random();
    }
}

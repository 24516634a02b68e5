// Stand-in for the CAD program's RhinoCommon geometry types (Rhino.Geometry): only the members the
// plug-ins call, with their real maths.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Rhino.Collections;

namespace Rhino.Geometry
{
  public struct Point3d
  {
    public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }

    public static Point3d Origin { get { return new Point3d(0, 0, 0); } }

    public void Transform(Transform xform)
    {
      double x = xform.M00 * X + xform.M01 * Y + xform.M02 * Z + xform.M03;
      double y = xform.M10 * X + xform.M11 * Y + xform.M12 * Z + xform.M13;
      double z = xform.M20 * X + xform.M21 * Y + xform.M22 * Z + xform.M23;
      X = x; Y = y; Z = z;
    }

    public double DistanceTo(Point3d other) { return (this - other).Length; }

    public static Point3d operator +(Point3d a, Vector3d b) { return new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
    public static Point3d operator +(Point3d a, Point3d b) { return new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
    public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
    public static Point3d operator *(Point3d a, double t) { return new Point3d(a.X * t, a.Y * t, a.Z * t); }
    public static Point3d operator /(Point3d a, double t) { return new Point3d(a.X / t, a.Y / t, a.Z / t); }
    public static bool operator ==(Point3d a, Point3d b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
    public static bool operator !=(Point3d a, Point3d b) { return !(a == b); }
    public override bool Equals(object obj) { return obj is Point3d && this == (Point3d)obj; }
    public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode(); }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }
  }

  public struct Point3f
  {
    public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }
  }

  public struct Vector3d
  {
    public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }

    public static Vector3d XAxis { get { return new Vector3d(1, 0, 0); } }
    public static Vector3d YAxis { get { return new Vector3d(0, 1, 0); } }
    public static Vector3d ZAxis { get { return new Vector3d(0, 0, 1); } }

    public bool IsValid
    {
      // Unlike RhinoCommon, which also rejects components equal to RhinoMath.UnsetValue, only NaN
      // and infinite components fail here.
      get { return !double.IsNaN(X + Y + Z) && !double.IsInfinity(X) && !double.IsInfinity(Y) && !double.IsInfinity(Z); }
    }

    public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }

    public static Vector3d operator *(Vector3d a, double t) { return new Vector3d(a.X * t, a.Y * t, a.Z * t); }
    public static Vector3d operator /(Vector3d a, double t) { return new Vector3d(a.X / t, a.Y / t, a.Z / t); }
    public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }
  }

  public struct Interval
  {
    public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

    public double T0 { get; set; }
    public double T1 { get; set; }
    public double Min { get { return Math.Min(T0, T1); } }
    public double Max { get { return Math.Max(T0, T1); } }
    public double Length { get { return T1 - T0; } }

    public static bool operator ==(Interval a, Interval b) { return a.T0 == b.T0 && a.T1 == b.T1; }
    public static bool operator !=(Interval a, Interval b) { return !(a == b); }
    public override bool Equals(object obj) { return obj is Interval && this == (Interval)obj; }
    public override int GetHashCode() { return T0.GetHashCode() ^ T1.GetHashCode(); }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "{0} To {1}", T0, T1);
    }
  }

  public struct Line
  {
    public Line(Point3d from, Point3d to) { From = from; To = to; }
    public Point3d From { get; set; }
    public Point3d To { get; set; }
    public double Length { get { return From.DistanceTo(To); } }
    public override string ToString() { return From + " -> " + To; }
  }

  public struct Plane
  {
    public Point3d Origin { get; set; }
    public Vector3d XAxis { get; set; }
    public Vector3d YAxis { get; set; }

    public static Plane WorldXY
    {
      get { return new Plane { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.YAxis }; }
    }
  }

  public struct Transform
  {
    /// <summary>
    /// Only the top three rows are held: RhinoCommon's Transform also has M30 to M33, and its
    /// Point3d.Transform divides by the bottom row's result, which Point3d.Transform here never
    /// does, acting as if that row were 0, 0, 0, 1.
    /// </summary>
    public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23;

    /// <summary>Rotation by angle (radians, right-handed) about an axis through a centre.</summary>
    public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
    {
      Vector3d a = rotationAxis / rotationAxis.Length;
      double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), t = 1 - c;
      Transform r = new Transform
      {
        M00 = t * a.X * a.X + c, M01 = t * a.X * a.Y - s * a.Z, M02 = t * a.X * a.Z + s * a.Y,
        M10 = t * a.X * a.Y + s * a.Z, M11 = t * a.Y * a.Y + c, M12 = t * a.Y * a.Z - s * a.X,
        M20 = t * a.X * a.Z - s * a.Y, M21 = t * a.Y * a.Z + s * a.X, M22 = t * a.Z * a.Z + c
      };
      Point3d p = rotationCenter;
      r.M03 = p.X - (r.M00 * p.X + r.M01 * p.Y + r.M02 * p.Z);
      r.M13 = p.Y - (r.M10 * p.X + r.M11 * p.Y + r.M12 * p.Z);
      r.M23 = p.Z - (r.M20 * p.X + r.M21 * p.Y + r.M22 * p.Z);
      return r;
    }
  }

  public struct BoundingBox
  {
    private bool m_valid;
    public Point3d Min { get; private set; }
    public Point3d Max { get; private set; }

    public void Union(Point3d point)
    {
      if (!m_valid) { Min = point; Max = point; m_valid = true; return; }
      Min = new Point3d(Math.Min(Min.X, point.X), Math.Min(Min.Y, point.Y), Math.Min(Min.Z, point.Z));
      Max = new Point3d(Math.Max(Max.X, point.X), Math.Max(Max.Y, point.Y), Math.Max(Max.Z, point.Z));
    }
  }

  public class Polyline : RhinoList<Point3d>
  {
    /// <summary>Removes vertices closer than the tolerance to the one before them; returns how many.</summary>
    public int DeleteShortSegments(double tolerance)
    {
      int removed = 0;
      for (int i = Count - 1; i > 0 && Count > 2; i--)
      {
        if (this[i].DistanceTo(this[i - 1]) <= tolerance)
        {
          RemoveAt(i);
          removed++;
        }
      }
      return removed;
    }

    public override string ToString() { return "Polyline (" + Count + " vertices)"; }
  }

  public abstract class GeometryBase : Rhino.Runtime.CommonObject { }

  public struct MeshFace
  {
    public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
    public int A, B, C, D;
  }

  public class Mesh : GeometryBase
  {
    public Mesh()
    {
      Vertices = new Collections.MeshVertexList();
      Faces = new Collections.MeshFaceList();
      VertexColors = new Collections.MeshVertexColorList(this);
      Normals = new Collections.MeshVertexNormalList(this);
      FaceNormals = new Collections.MeshFaceNormalList(this);
    }

    public Collections.MeshVertexList Vertices { get; private set; }
    public Collections.MeshFaceList Faces { get; private set; }
    public Collections.MeshVertexColorList VertexColors { get; private set; }
    public Collections.MeshVertexNormalList Normals { get; private set; }
    public Collections.MeshFaceNormalList FaceNormals { get; private set; }

    /// <summary>
    /// A grid of xCount by yCount quads on the plane; vertex j*(xCount+1)+i sits at grid column i, row j
    /// (rows from the interval's start, x fastest).
    /// </summary>
    public static Mesh CreateFromPlane(Plane plane, Interval xInterval, Interval yInterval, int xCount, int yCount)
    {
      Mesh mesh = new Mesh();
      for (int j = 0; j <= yCount; j++)
      {
        for (int i = 0; i <= xCount; i++)
        {
          double u = xInterval.T0 + xInterval.Length * i / xCount;
          double v = yInterval.T0 + yInterval.Length * j / yCount;
          mesh.Vertices.Add(plane.Origin + plane.XAxis * u + plane.YAxis * v);
        }
      }
      for (int j = 0; j < yCount; j++)
        for (int i = 0; i < xCount; i++)
        {
          int a = j * (xCount + 1) + i;
          mesh.Faces.AddFace(a, a + 1, a + xCount + 2, a + xCount + 1);
        }
      return mesh;
    }

    public override string ToString() { return "Mesh (" + Vertices.Count + " vertices, " + Faces.Count + " faces)"; }
  }
}

namespace Rhino.Geometry.Collections
{
  public class MeshVertexList : List<Point3f>
  {
    public int Add(Point3d vertex)
    {
      Add(new Point3f((float)vertex.X, (float)vertex.Y, (float)vertex.Z));
      return Count - 1;
    }

    public bool SetVertex(int index, Point3d vertex) { return SetVertex(index, vertex.X, vertex.Y, vertex.Z); }

    public bool SetVertex(int index, double x, double y, double z)
    {
      if (index < 0 || index >= Count) return false;
      this[index] = new Point3f((float)x, (float)y, (float)z);
      return true;
    }
  }

  public class MeshFaceList : List<MeshFace>
  {
    public int AddFace(int a, int b, int c, int d)
    {
      Add(new MeshFace(a, b, c, d));
      return Count - 1;
    }
  }

  public class MeshVertexColorList : List<Color>
  {
    private readonly Mesh m_mesh;
    internal MeshVertexColorList(Mesh mesh) { m_mesh = mesh; }

    public int Add(int red, int green, int blue)
    {
      Add(Color.FromArgb(red, green, blue));
      return Count - 1;
    }

    public bool CreateMonotoneMesh(Color baseColor)
    {
      Clear();
      for (int i = 0; i < m_mesh.Vertices.Count; i++) Add(baseColor);
      return true;
    }

    public bool SetColor(int index, int red, int green, int blue)
    {
      if (index < 0 || index >= Count) return false;
      this[index] = Color.FromArgb(red, green, blue);
      return true;
    }
  }

  public class MeshFaceNormalList : List<Vector3d>
  {
    private readonly Mesh m_mesh;
    internal MeshFaceNormalList(Mesh mesh) { m_mesh = mesh; }

    internal static Vector3d Cross(Point3f o, Point3f a, Point3f b)
    {
      double ax = a.X - o.X, ay = a.Y - o.Y, az = a.Z - o.Z, bx = b.X - o.X, by = b.Y - o.Y, bz = b.Z - o.Z;
      return new Vector3d(ay * bz - az * by, az * bx - ax * bz, ax * by - ay * bx);
    }

    public bool ComputeFaceNormals()
    {
      Clear();
      foreach (MeshFace f in m_mesh.Faces)
      {
        Vector3d n = Cross(m_mesh.Vertices[f.A], m_mesh.Vertices[f.B], m_mesh.Vertices[f.C]);
        Add(n.Length > 0 ? n / n.Length : n);
      }
      return true;
    }
  }

  public class MeshVertexNormalList : List<Vector3d>
  {
    private readonly Mesh m_mesh;
    internal MeshVertexNormalList(Mesh mesh) { m_mesh = mesh; }

    public bool ComputeNormals()
    {
      Vector3d[] sum = new Vector3d[m_mesh.Vertices.Count];
      foreach (MeshFace f in m_mesh.Faces)
      {
        Vector3d n = MeshFaceNormalList.Cross(m_mesh.Vertices[f.A], m_mesh.Vertices[f.B], m_mesh.Vertices[f.C]);
        foreach (int v in new[] { f.A, f.B, f.C, f.D }) sum[v] = sum[v] + n;
      }
      Clear();
      foreach (Vector3d s in sum) Add(s.Length > 0 ? s / s.Length : Vector3d.ZAxis);
      return true;
    }
  }
}

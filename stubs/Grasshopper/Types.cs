// Stand-in for the host's data types (Grasshopper.Kernel.Types): goo wrappers around values, with
// the conversions the host applies when data flows between parameters of different types.
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public interface IGH_Goo
  {
    bool CastFrom(object source);
    object ScriptVariable();
    string ToString();
  }

  public abstract class GH_Goo<T> : IGH_Goo
  {
    protected T m_value;

    protected GH_Goo() { }
    protected GH_Goo(T value) { m_value = value; }

    public virtual T Value
    {
      get { return m_value; }
      set { m_value = value; }
    }

    /// <summary>Takes the value of another goo or of a plain value, converted to T where the host would.</summary>
    public virtual bool CastFrom(object source)
    {
      object value;
      if (!GH_Convert.ToType(GH_Convert.Unwrap(source), typeof(T), out value)) return false;
      m_value = (T)value;
      return true;
    }

    public virtual object ScriptVariable() { return m_value; }

    public override string ToString() { return GH_Convert.Format(m_value); }
  }

  /// <summary>Carries any value that has no goo type of its own.</summary>
  public class GH_ObjectWrapper : GH_Goo<object>
  {
    public GH_ObjectWrapper() { }
    public GH_ObjectWrapper(object value) : base(value) { }

    public override bool CastFrom(object source)
    {
      m_value = GH_Convert.Unwrap(source);
      return true;
    }
  }

  public class GH_String : GH_Goo<string>
  {
    public GH_String() { }
    public GH_String(string value) : base(value) { }
  }

  public class GH_Integer : GH_Goo<int>
  {
    public GH_Integer() { }
    public GH_Integer(int value) : base(value) { }
  }

  public class GH_Number : GH_Goo<double>
  {
    public GH_Number() { }
    public GH_Number(double value) : base(value) { }
  }

  public class GH_Boolean : GH_Goo<bool>
  {
    public GH_Boolean() { }
    public GH_Boolean(bool value) : base(value) { }
  }

  public class GH_Colour : GH_Goo<Color>
  {
    public GH_Colour() { }
    public GH_Colour(Color value) : base(value) { }
  }

  public class GH_Point : GH_Goo<Point3d>
  {
    public GH_Point() { }
    public GH_Point(Point3d value) : base(value) { }
  }

  public class GH_Vector : GH_Goo<Vector3d>
  {
    public GH_Vector() { }
    public GH_Vector(Vector3d value) : base(value) { }
  }

  public class GH_Interval : GH_Goo<Interval>
  {
    public GH_Interval() { }
    public GH_Interval(Interval value) : base(value) { }
  }

  public class GH_Line : GH_Goo<Line>
  {
    public GH_Line() { }
    public GH_Line(Line value) : base(value) { }
  }

  public class GH_Mesh : GH_Goo<Mesh>
  {
    public GH_Mesh() { }
    public GH_Mesh(Mesh value) : base(value) { }
  }

  public class GH_Curve : GH_Goo<Polyline>
  {
    public GH_Curve() { }
    public GH_Curve(Polyline value) : base(value) { }
  }

  public class GH_Guid : GH_Goo<Guid>
  {
    public GH_Guid() { }
    public GH_Guid(Guid value) : base(value) { }
  }
}

// Stand-in for the host's conversion helpers (Grasshopper.Kernel.GH_Convert): the conversions
// between plain values and goo that parameters and data access apply.
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
  public static class GH_Convert
  {
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static Rectangle ToRectangle(RectangleF rec)
    {
      return Rectangle.Round(rec);
    }

    /// <summary>Reads a number from a number, an integer or text.</summary>
    public static bool ToDouble_Secondary(object data, ref double destination)
    {
      object value;
      if (!ToType(Unwrap(data), typeof(double), out value)) return false;
      destination = (double)value;
      return true;
    }

    /// <summary>The plain value inside a goo, or the object itself.</summary>
    internal static object Unwrap(object data)
    {
      IGH_Goo goo = data as IGH_Goo;
      return goo != null ? goo.ScriptVariable() : data;
    }

    internal static string Format(object value)
    {
      if (value == null) return "Null";
      if (value is double) return ((double)value).ToString(Inv);
      if (value is float) return ((float)value).ToString(Inv);
      if (value is Color)
      {
        Color c = (Color)value;
        return c.A == 255 ? string.Format("{0},{1},{2}", c.R, c.G, c.B) : string.Format("{0},{1},{2},{3}", c.A, c.R, c.G, c.B);
      }
      return value.ToString();
    }

    /// <summary>Wraps a value set on an output in the goo the host would give it.</summary>
    public static IGH_Goo ToGoo(object value)
    {
      if (value == null) return null;
      if (value is IGH_Goo) return (IGH_Goo)value;
      if (value is double || value is float || value is decimal) return new GH_Number(System.Convert.ToDouble(value, Inv));
      if (value is int || value is short || value is long || value is byte) return new GH_Integer(System.Convert.ToInt32(value, Inv));
      if (value is bool) return new GH_Boolean((bool)value);
      if (value is string) return new GH_String((string)value);
      if (value is Color) return new GH_Colour((Color)value);
      if (value is Point3d) return new GH_Point((Point3d)value);
      if (value is Vector3d) return new GH_Vector((Vector3d)value);
      if (value is Interval) return new GH_Interval((Interval)value);
      if (value is Line) return new GH_Line((Line)value);
      if (value is Mesh) return new GH_Mesh((Mesh)value);
      if (value is Polyline) return new GH_Curve((Polyline)value);
      if (value is Guid) return new GH_Guid((Guid)value);
      return new GH_ObjectWrapper(value);
    }

    private static double[] Numbers(string text)
    {
      string[] parts = text.Replace("{", "").Replace("}", "").Split(',');
      double[] values = new double[parts.Length];
      for (int i = 0; i < parts.Length; i++)
        if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, Inv, out values[i])) return null;
      return values;
    }

    /// <summary>Converts a plain value to the requested type, as the host's casts do.</summary>
    internal static bool ToType(object value, Type type, out object result)
    {
      result = null;
      if (value == null) return false;
      if (type.IsInstanceOfType(value)) { result = value; return true; }
      string text = value as string;
      if (text != null) text = text.Trim();
      bool isNumber = value is double || value is float || value is int || value is long || value is short || value is byte;

      if (type == typeof(double) || type == typeof(float))
      {
        double d;
        if (isNumber) d = System.Convert.ToDouble(value, Inv);
        else if (value is bool) d = (bool)value ? 1 : 0;
        else if (text == null || !double.TryParse(text, NumberStyles.Float, Inv, out d)) return false;
        result = type == typeof(double) ? (object)d : (float)d;
        return true;
      }
      if (type == typeof(int))
      {
        double d;
        if (isNumber) d = System.Convert.ToDouble(value, Inv);
        else if (value is bool) d = (bool)value ? 1 : 0;
        else if (text == null || !double.TryParse(text, NumberStyles.Float, Inv, out d)) return false;
        result = System.Convert.ToInt32(d);
        return true;
      }
      if (type == typeof(bool))
      {
        if (isNumber) { result = System.Convert.ToDouble(value, Inv) != 0; return true; }
        if (text == null) return false;
        if (text.Equals("true", StringComparison.OrdinalIgnoreCase) || text == "1") { result = true; return true; }
        if (text.Equals("false", StringComparison.OrdinalIgnoreCase) || text == "0") { result = false; return true; }
        return false;
      }
      if (type == typeof(string)) { result = Format(value); return true; }
      if (type == typeof(Guid))
      {
        Guid g;
        if (text == null || !Guid.TryParse(text, out g)) return false;
        result = g;
        return true;
      }
      if (type == typeof(Color))
      {
        double[] n = text == null ? null : Numbers(text);
        if (n != null && (n.Length == 3 || n.Length == 4))
        {
          int[] c = n.Select(v => Math.Max(0, Math.Min(255, (int)Math.Round(v)))).ToArray();
          result = c.Length == 3 ? Color.FromArgb(c[0], c[1], c[2]) : Color.FromArgb(c[0], c[1], c[2], c[3]);
          return true;
        }
        if (text != null && Color.FromName(text).IsKnownColor) { result = Color.FromName(text); return true; }
        return false;
      }
      if (type == typeof(Point3d) || type == typeof(Vector3d))
      {
        double[] n = null;
        if (value is Point3d) { Point3d p = (Point3d)value; n = new[] { p.X, p.Y, p.Z }; }
        else if (value is Vector3d) { Vector3d v = (Vector3d)value; n = new[] { v.X, v.Y, v.Z }; }
        else if (text != null) n = Numbers(text);
        if (n == null || n.Length != 3) return false;
        result = type == typeof(Point3d) ? (object)new Point3d(n[0], n[1], n[2]) : new Vector3d(n[0], n[1], n[2]);
        return true;
      }
      if (type == typeof(Interval))
      {
        if (isNumber) { double d = System.Convert.ToDouble(value, Inv); result = new Interval(0, d); return true; }
        if (text == null) return false;
        string[] parts = text.Split(new[] { " to ", " To ", "," }, StringSplitOptions.None);
        double a, b;
        if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, Inv, out a) || !double.TryParse(parts[1], NumberStyles.Float, Inv, out b)) return false;
        result = new Interval(a, b);
        return true;
      }
      if (typeof(IGH_Goo).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
      {
        IGH_Goo goo = (IGH_Goo)Activator.CreateInstance(type);
        if (!goo.CastFrom(value)) return false;
        result = goo;
        return true;
      }
      if (type == typeof(IGH_Goo)) { result = ToGoo(value); return true; }
      return false;
    }
  }
}

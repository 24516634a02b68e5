// Stand-in for the CAD program's document, application and object table (Rhino, Rhino.DocObjects):
// a document holding point objects with ids and a selection state.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Rhino.Geometry;

namespace Rhino
{
  public class RhinoDoc
  {
    private static RhinoDoc s_active = new RhinoDoc();

    public static RhinoDoc ActiveDoc { get { return s_active; } }

    public DocObjects.Tables.ObjectTable Objects { get; } = new DocObjects.Tables.ObjectTable();
  }

  public static class RhinoApp
  {
    /// <summary>The main window that owns plug-in windows; the stand-in has none.</summary>
    public static IWin32Window MainWindow() { return null; }
  }
}

namespace Rhino.DocObjects
{
  public class RhinoObject
  {
    internal RhinoObject() { Id = Guid.NewGuid(); }

    public Guid Id { get; private set; }
    public bool Selected { get; set; }

    /// <summary>0 when not selected, 1 when selected.</summary>
    public int IsSelected(bool checkSubObjects) { return Selected ? 1 : 0; }
  }
}

namespace Rhino.DocObjects.Tables
{
  public class ObjectTable
  {
    private readonly List<RhinoObject> m_objects = new List<RhinoObject>();

    public Guid AddPoint(Point3d point)
    {
      RhinoObject obj = new RhinoObject();
      m_objects.Add(obj);
      return obj.Id;
    }

    public RhinoObject Find(Guid id) { return m_objects.Find(o => o.Id == id); }
  }
}

namespace Rhino.Collections
{
  public class RhinoList<T> : List<T> { }
}

namespace Rhino.Runtime
{
  public abstract class CommonObject { }
}

// Namespaces the plug-ins import without using a type from them.
namespace Rhino.Display { internal static class Namespace { } }
namespace Rhino.Render { internal static class Namespace { } }
namespace Rhino.UI { internal static class Namespace { } }

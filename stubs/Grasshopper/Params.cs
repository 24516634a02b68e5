// Stand-in for the host's parameters (Grasshopper.Kernel.GH_Param, Grasshopper.Kernel.Parameters):
// wires, volatile data collected from sources, persistent data, and the typed parameters.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
  /// <summary>What the component and its data access need of any parameter, whatever its type.</summary>
  internal interface IGH_ParamData
  {
    IGH_Component Owner { get; set; }
    /// <summary>Adds an item, converted to the parameter's type, to a branch (null only makes the branch).</summary>
    void Append(IGH_Goo goo, GH_Path path);
    void SetDefaults(object[] values);
  }

  public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_ParamData where T : class, IGH_Goo
  {
    internal IGH_Component m_owner;

    IGH_Component IGH_ParamData.Owner { get { return m_owner; } set { m_owner = value; } }

    void IGH_ParamData.Append(IGH_Goo goo, GH_Path path)
    {
      List<T> branch = m_data.EnsurePath(path);
      if (goo != null) branch.Add(Convert(goo));
    }

    void IGH_ParamData.SetDefaults(object[] values) { SetDefaultData(values); }

    internal virtual void SetDefaultData(object[] values) { }
    protected GH_Structure<T> m_data = new GH_Structure<T>();
    private readonly List<IGH_Param> m_sources = new List<IGH_Param>();
    private readonly List<IGH_Param> m_recipients = new List<IGH_Param>();

    protected GH_Param(string name, string nickname, string description, string category, string subCategory, GH_ParamAccess access)
      : base(name, nickname, description, category, subCategory)
    {
      Access = access;
    }

    public GH_ParamKind Kind
    {
      get
      {
        if (m_owner == null) return GH_ParamKind.floating;
        if (m_owner.Params.Input.Contains(this)) return GH_ParamKind.input;
        if (m_owner.Params.Output.Contains(this)) return GH_ParamKind.output;
        return GH_ParamKind.floating;
      }
    }

    public IList<IGH_Param> Sources { get { return m_sources; } }
    public IList<IGH_Param> Recipients { get { return m_recipients; } }
    public int SourceCount { get { return m_sources.Count; } }
    public GH_ParamAccess Access { get; set; }
    public bool Optional { get; set; }
    public GH_ParamWireDisplay WireDisplay { get; set; }

    public GH_Structure<T> VolatileData { get { return m_data; } }
    IGH_Structure IGH_Param.VolatileData { get { return m_data; } }
    public int VolatileDataCount { get { return m_data.DataCount; } }

    public override void CreateAttributes()
    {
      if (m_owner != null) m_attributes = new GH_LinkedParamAttributes(this, m_owner);
      else m_attributes = new GH_FloatingParamAttributes(this);
    }

    public override GH_Document OnPingDocument()
    {
      return m_owner != null ? m_owner.OnPingDocument() : m_document;
    }

    public void AddSource(IGH_Param source)
    {
      if (m_sources.Contains(source)) return;
      m_sources.Add(source);
      source.Recipients.Add(this);
      ExpireSolution(false);
    }

    public void RemoveSource(IGH_Param source)
    {
      m_sources.Remove(source);
      source.Recipients.Remove(this);
      ExpireSolution(false);
    }

    public override bool IsolateObject()
    {
      foreach (IGH_Param s in m_sources.ToList()) RemoveSource(s);
      foreach (IGH_Param r in m_recipients.ToList()) r.RemoveSource(this);
      return true;
    }

    /// <summary>Converts an item to this parameter's type; null when the host could not.</summary>
    protected T Convert(object item)
    {
      if (item == null) return null;
      if (item is T) return (T)item;
      object result;
      if (GH_Convert.ToType(item, typeof(T), out result)) return (T)result;
      AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + item.GetType().Name + " to " + typeof(T).Name);
      return null;
    }

    public override void ClearData() { m_data.Clear(); }

    /// <summary>Takes the data of every source, converted to this type, branch by branch.</summary>
    public override void CollectData()
    {
      m_data.Clear();
      foreach (IGH_Param source in m_sources)
      {
        IGH_Structure data = source.VolatileData;
        for (int i = 0; i < data.PathCount; i++)
        {
          List<T> branch = m_data.EnsurePath(data.Paths[i]);
          foreach (object item in data.get_Branch(i)) branch.Add(Convert(item));
        }
      }
    }

    internal override IEnumerable<GH_ActiveObject> Downstream
    {
      get { return m_recipients.OfType<GH_ActiveObject>(); }
    }

    internal override void Expire()
    {
      if (m_owner != null && Kind == GH_ParamKind.input) ((GH_ActiveObject)m_owner).Expire();
      else base.Expire();
    }

    protected void Menu_AppendWireDisplay(ToolStripDropDown menu)
    {
      ToolStripMenuItem wires = Menu_AppendItem(menu, "Wire Display");
      foreach (GH_ParamWireDisplay mode in Enum.GetValues(typeof(GH_ParamWireDisplay)))
      {
        GH_ParamWireDisplay m = mode;
        Menu_AppendItem(wires.DropDown, mode.ToString(), (s, e) => WireDisplay = m, true, WireDisplay == mode);
      }
    }
  }

  public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
  {
    private readonly GH_Structure<T> m_persistent = new GH_Structure<T>();

    protected GH_PersistentParam(string name, string nickname, string description, string category, string subCategory)
      : base(name, nickname, description, category, subCategory, GH_ParamAccess.item) { }

    public GH_Structure<T> PersistentData { get { return m_persistent; } }
    public int PersistentDataCount { get { return m_persistent.DataCount; } }

    public void SetPersistentData(params object[] values)
    {
      m_persistent.Clear();
      foreach (object value in values)
      {
        T goo = Convert(GH_Convert.ToGoo(value));
        if (goo != null) m_persistent.Append(goo, new GH_Path(0));
      }
      ExpireSolution(false);
    }

    internal override void SetDefaultData(object[] values) { SetPersistentData(values); }

    public override void CollectData()
    {
      if (SourceCount > 0) base.CollectData();
      else
      {
        m_data.Clear();
        for (int i = 0; i < m_persistent.PathCount; i++)
          m_data.EnsurePath(m_persistent.Paths[i]).AddRange(m_persistent.Branches[i]);
      }
    }
  }
}

namespace Grasshopper.Kernel.Parameters
{
  public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
  {
    public Param_GenericObject() : base("Generic Data", "Generic", "Contains a collection of generic data", "Params", "Primitive") { }
    public override Guid ComponentGuid { get { return new Guid("8ec86459-bf01-4409-baee-174d0d2b13d0"); } }
  }

  public class Param_Integer : GH_PersistentParam<GH_Integer>
  {
    public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive") { }
    public override Guid ComponentGuid { get { return new Guid("2e3ab970-8545-46bb-836c-1c11e5610bce"); } }
  }

  public class Param_Number : GH_PersistentParam<GH_Number>
  {
    public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive") { }
    public override Guid ComponentGuid { get { return new Guid("3e8ca6be-fda8-4aaf-b5c0-3c54c8bb7312"); } }
  }

  public class Param_Boolean : GH_PersistentParam<GH_Boolean>
  {
    public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive") { }
    public override Guid ComponentGuid { get { return new Guid("cb95db89-6165-43b6-9c41-5702bc5bf137"); } }
  }

  public class Param_String : GH_PersistentParam<GH_String>
  {
    public Param_String() : base("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive") { }
    public override Guid ComponentGuid { get { return new Guid("3ede854e-c753-40eb-84cb-b48008f14fd4"); } }
  }

  public class Param_Interval : GH_PersistentParam<GH_Interval>
  {
    public Param_Interval() : base("Domain", "Dom", "Contains a collection of one-dimensional domains", "Params", "Primitive") { }
    public override Guid ComponentGuid { get { return new Guid("15b7afe5-d0d0-43e1-b894-34fcfe3be384"); } }
  }

  public class Param_Colour : GH_PersistentParam<GH_Colour>
  {
    public Param_Colour() : base("Colour", "Col", "Contains a collection of RGB colours", "Params", "Primitive") { }
    public override Guid ComponentGuid { get { return new Guid("203a91c3-287a-43b6-a9c5-ebb96240a650"); } }
  }

  public class Param_Point : GH_PersistentParam<GH_Point>
  {
    public Param_Point() : base("Point", "Pt", "Contains a collection of three-dimensional points", "Params", "Geometry") { }
    public override Guid ComponentGuid { get { return new Guid("fbac3e32-f100-4292-8692-77240a42fd1a"); } }
  }

  public class Param_Vector : GH_PersistentParam<GH_Vector>
  {
    public Param_Vector() : base("Vector", "Vec", "Contains a collection of three-dimensional vectors", "Params", "Geometry") { }
    public override Guid ComponentGuid { get { return new Guid("16ef3e75-e315-4899-b531-d3166b42dac9"); } }
  }

  public class Param_Line : GH_PersistentParam<GH_Line>
  {
    public Param_Line() : base("Line", "Ln", "Contains a collection of line segments", "Params", "Geometry") { }
    public override Guid ComponentGuid { get { return new Guid("8529dbdf-9b6f-42e9-8e1f-c7a2bde56a70"); } }
  }

  public class Param_Curve : GH_PersistentParam<GH_Curve>
  {
    public Param_Curve() : base("Curve", "Crv", "Contains a collection of generic curves", "Params", "Geometry") { }
    public override Guid ComponentGuid { get { return new Guid("d5967b9f-e8ee-436b-a8ad-29fdcecf32d5"); } }
  }

  public class Param_Mesh : GH_PersistentParam<GH_Mesh>
  {
    public Param_Mesh() : base("Mesh", "M", "Contains a collection of polygon meshes", "Params", "Geometry") { }
    public override Guid ComponentGuid { get { return new Guid("1e936df3-0eea-4246-8549-514cb8862b7a"); } }
  }
}

namespace Grasshopper.Kernel.Parameters.Hints
{
  /// <summary>Type hints of script parameters; the plug-ins only import the namespace.</summary>
  internal static class Namespace { }
}

namespace Grasshopper.GUI.Base
{
  public class GH_SliderBase
  {
    public decimal Value { get; set; }
  }
}

namespace Grasshopper.Kernel.Special
{
  using Grasshopper.GUI.Base;

  /// <summary>A value object on the canvas: its data is its own value unless it has sources.</summary>
  public abstract class GH_ValueObject<T> : GH_Param<T> where T : class, IGH_Goo
  {
    protected GH_ValueObject(string name, string nickname) : base(name, nickname, name, "Params", "Input", GH_ParamAccess.item) { }

    protected abstract T CurrentValue { get; }

    public override void CollectData()
    {
      if (SourceCount > 0) base.CollectData();
      else
      {
        m_data.Clear();
        m_data.Append(CurrentValue, new GH_Path(0));
      }
    }
  }

  public class GH_NumberSlider : GH_ValueObject<GH_Number>
  {
    public GH_NumberSlider() : base("Number Slider", "Slider") { }
    public GH_SliderBase Slider { get; } = new GH_SliderBase();
    public override Guid ComponentGuid { get { return new Guid("57da07bd-ecab-415d-9d86-af36d7073abc"); } }
    protected override GH_Number CurrentValue { get { return new GH_Number((double)Slider.Value); } }

    /// <summary>
    /// The value is stored as given, with no range or rounding, and the call always returns true;
    /// the host's slider keeps its value within its own range.
    /// </summary>
    public bool SetSliderValue(decimal value)
    {
      Slider.Value = value;
      ExpireSolution(false);
      return true;
    }
  }

  public class GH_DialKnob : GH_ValueObject<GH_Number>
  {
    public GH_DialKnob() : base("Control Knob", "Knob") { }
    public decimal Value { get; set; }
    public override Guid ComponentGuid { get { return new Guid("bc984576-7aa6-491f-a91d-e444d33675a7"); } }
    protected override GH_Number CurrentValue { get { return new GH_Number((double)Value); } }
  }

  public class GH_ButtonObject : GH_ValueObject<GH_Boolean>
  {
    public GH_ButtonObject() : base("Button", "Button") { }
    public bool ButtonDown { get; set; }
    public override Guid ComponentGuid { get { return new Guid("a8b97322-2d53-47cd-905e-b932c3ccd74e"); } }
    protected override GH_Boolean CurrentValue { get { return new GH_Boolean(ButtonDown); } }
  }

  public class GH_BooleanToggle : GH_ValueObject<GH_Boolean>
  {
    public GH_BooleanToggle() : base("Boolean Toggle", "Toggle") { }
    public bool Value { get; set; }
    public override Guid ComponentGuid { get { return new Guid("2e78987b-9dfb-42a2-8b76-3923ac8bd91a"); } }
    protected override GH_Boolean CurrentValue { get { return new GH_Boolean(Value); } }
  }

  public class GH_Panel : GH_ValueObject<GH_String>
  {
    public GH_Panel() : base("Panel", "Panel") { }
    public string UserText { get; set; } = "";
    public override Guid ComponentGuid { get { return new Guid("59e0b89a-e487-49f8-bab8-b5bab16be14c"); } }
    protected override GH_String CurrentValue { get { return new GH_String(UserText); } }
  }
}

// Stand-in for the host's components (Grasshopper.Kernel.GH_Component): parameter registration,
// the parameter server, and solving through IGH_DataAccess with one iteration per input item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
  public interface IGH_DataAccess
  {
    int Iteration { get; }
    bool GetData<T>(int index, ref T destination);
    bool GetDataList<T>(int index, List<T> list);
    bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
    bool SetData(int paramIndex, object data);
    bool SetDataList(int paramIndex, IEnumerable data);
    bool SetDataTree(int paramIndex, IGH_DataTree tree);
  }

  public abstract class GH_Component : GH_ActiveObject, IGH_Component
  {
    protected GH_Component(string name, string nickname, string description, string category, string subCategory)
      : base(name, nickname, description, category, subCategory)
    {
      Params = new GH_ComponentParamServer(this);
      RegisterInputParams(new GH_InputParamManager(this));
      RegisterOutputParams(new GH_OutputParamManager(this));
    }

    public GH_ComponentParamServer Params { get; private set; }

    protected abstract void RegisterInputParams(GH_InputParamManager pManager);
    protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
    protected abstract void SolveInstance(IGH_DataAccess DA);

    public override void CreateAttributes() { m_attributes = new GH_ComponentAttributes(this); }

    public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
    {
      AppendAdditionalComponentMenuItems(menu);
    }

    protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

    public override bool IsolateObject()
    {
      foreach (IGH_Param p in Params) p.IsolateObject();
      return true;
    }

    internal override IEnumerable<GH_ActiveObject> Downstream
    {
      get { return Params.Output.SelectMany(p => p.Recipients).OfType<GH_ActiveObject>(); }
    }

    internal override void Expire()
    {
      if (Phase == GH_SolutionPhase.Blank) return;
      foreach (IGH_Param p in Params)
      {
        p.Phase = GH_SolutionPhase.Blank;
        p.ClearData();
      }
      base.Expire();
    }

    public override void ClearData()
    {
      foreach (IGH_Param p in Params) p.ClearData();
    }

    public override void CollectData()
    {
      Params.RepairParamAssociations();
      foreach (IGH_Param p in Params.Input) p.CollectData();
    }

    /// <summary>
    /// Solves once per item of the longest item input (list and tree inputs are given whole). A
    /// required input without data skips the solution with a warning, as the host does.
    /// </summary>
    public override void ComputeData()
    {
      foreach (IGH_Param p in Params.Output) p.ClearData();
      foreach (IGH_Param p in Params.Input)
      {
        if (!p.Optional && p.VolatileDataCount == 0)
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + p.NickName + " failed to collect data");
          return;
        }
      }
      // Only item-access inputs set the iteration count here, and only by their total item count
      // across all branches. Grasshopper also matches inputs branch by branch, so a list-access
      // input with several branches runs one solution per branch; this stub runs a list-access
      // input once, whole.
      int iterations = 1;
      foreach (IGH_Param p in Params.Input)
        if (p.Access == GH_ParamAccess.item) iterations = Math.Max(iterations, p.VolatileDataCount);
      for (int i = 0; i < iterations; i++)
      {
        try
        {
          SolveInstance(new GH_DataAccess(this, i, iterations));
        }
        catch (Exception ex)
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
        }
      }
    }

    public class GH_InputParamManager
    {
      private readonly GH_Component m_owner;
      internal GH_InputParamManager(GH_Component owner) { m_owner = owner; }

      public IGH_Param this[int index] { get { return m_owner.Params.Input[index]; } }
      public int ParamCount { get { return m_owner.Params.Input.Count; } }

      public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
      {
        param.Name = name;
        param.NickName = nickname;
        param.Description = description;
        param.Access = access;
        m_owner.Params.RegisterInputParam(param);
        return ParamCount - 1;
      }

      private int Add<P>(string name, string nickname, string description, GH_ParamAccess access, object[] defaults) where P : IGH_Param, new()
      {
        P param = new P();
        int index = AddParameter(param, name, nickname, description, access);
        if (defaults.Length > 0) ((IGH_ParamData)param).SetDefaults(defaults);
        return index;
      }

      public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_GenericObject>(name, nickname, description, access, new object[0]); }
      public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Number>(name, nickname, description, access, new object[0]); }
      public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default)
      { return Add<Param_Number>(name, nickname, description, access, new object[] { @default }); }
      public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Integer>(name, nickname, description, access, new object[0]); }
      public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default)
      { return Add<Param_Integer>(name, nickname, description, access, new object[] { @default }); }
      public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Boolean>(name, nickname, description, access, new object[0]); }
      public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default)
      { return Add<Param_Boolean>(name, nickname, description, access, new object[] { @default }); }
      public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_String>(name, nickname, description, access, new object[0]); }
      public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default)
      { return Add<Param_String>(name, nickname, description, access, new object[] { @default }); }
      public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Interval>(name, nickname, description, access, new object[0]); }
      public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access, Interval @default)
      { return Add<Param_Interval>(name, nickname, description, access, new object[] { @default }); }
      public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Colour>(name, nickname, description, access, new object[0]); }
      public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Point>(name, nickname, description, access, new object[0]); }
      public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access, Point3d @default)
      { return Add<Param_Point>(name, nickname, description, access, new object[] { @default }); }
      public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Vector>(name, nickname, description, access, new object[0]); }
    }

    public class GH_OutputParamManager
    {
      private readonly GH_Component m_owner;
      internal GH_OutputParamManager(GH_Component owner) { m_owner = owner; }

      public int ParamCount { get { return m_owner.Params.Output.Count; } }

      private int Add<P>(string name, string nickname, string description, GH_ParamAccess access) where P : IGH_Param, new()
      {
        P param = new P();
        param.Name = name;
        param.NickName = nickname;
        param.Description = description;
        param.Access = access;
        m_owner.Params.RegisterOutputParam(param);
        return ParamCount - 1;
      }

      public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_GenericObject>(name, nickname, description, access); }
      public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Number>(name, nickname, description, access); }
      public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Integer>(name, nickname, description, access); }
      public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_String>(name, nickname, description, access); }
      public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Boolean>(name, nickname, description, access); }
      public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Vector>(name, nickname, description, access); }
      public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Point>(name, nickname, description, access); }
      public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Colour>(name, nickname, description, access); }
      public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Mesh>(name, nickname, description, access); }
      public int Register_GenericParam(string name, string nickname, string description)
      { return Add<Param_GenericObject>(name, nickname, description, GH_ParamAccess.item); }
      public int Register_PointParam(string name, string nickname, string description)
      { return Add<Param_Point>(name, nickname, description, GH_ParamAccess.item); }
      public int Register_LineParam(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Line>(name, nickname, description, access); }
      public int Register_CurveParam(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Curve>(name, nickname, description, access); }
      public int Register_MeshParam(string name, string nickname, string description, GH_ParamAccess access)
      { return Add<Param_Mesh>(name, nickname, description, access); }
    }
  }

  public class GH_ComponentParamServer : IEnumerable<IGH_Param>
  {
    private readonly IGH_Component m_owner;

    internal GH_ComponentParamServer(IGH_Component owner) { m_owner = owner; }

    public List<IGH_Param> Input { get; } = new List<IGH_Param>();
    public List<IGH_Param> Output { get; } = new List<IGH_Param>();

    public interface IGH_SyncObject { }

    private class SyncObject : IGH_SyncObject
    {
      public List<IGH_Param> Params;
    }

    public bool RegisterInputParam(IGH_Param param) { return RegisterInputParam(param, Input.Count); }

    public bool RegisterInputParam(IGH_Param param, int index)
    {
      Input.Insert(index, param);
      RepairParamAssociations();
      return true;
    }

    public bool RegisterOutputParam(IGH_Param param) { return RegisterOutputParam(param, Output.Count); }

    public bool RegisterOutputParam(IGH_Param param, int index)
    {
      Output.Insert(index, param);
      RepairParamAssociations();
      return true;
    }

    public bool UnregisterOutputParameter(IGH_Param param)
    {
      param.IsolateObject();
      return Output.Remove(param);
    }

    /// <summary>Gives every parameter its owner (and the attributes that go with it).</summary>
    public void RepairParamAssociations()
    {
      foreach (IGH_Param p in this)
      {
        IGH_ParamData param = (IGH_ParamData)p;
        if (param.Owner != m_owner)
        {
          param.Owner = m_owner;
          p.Attributes = null;
        }
      }
    }

    public IGH_SyncObject EmitSyncObject()
    {
      return new SyncObject { Params = this.ToList() };
    }

    /// <summary>Detaches the parameters that were dropped since the sync object was made.</summary>
    public void Sync(IGH_SyncObject syncObject)
    {
      foreach (IGH_Param p in ((SyncObject)syncObject).Params)
        if (!Input.Contains(p) && !Output.Contains(p)) p.IsolateObject();
    }

    public void OnParametersChanged()
    {
      m_owner.Attributes.ExpireLayout();
      m_owner.ExpireSolution(false);
    }

    public bool WriteAllParameterData(GH_IWriter writer)
    {
      for (int i = 0; i < Input.Count; i++) Input[i].Write(writer.CreateChunk("param_input", i));
      for (int i = 0; i < Output.Count; i++) Output[i].Write(writer.CreateChunk("param_output", i));
      return true;
    }

    public bool ReadAllParameterData(GH_IReader reader)
    {
      for (int i = 0; i < Input.Count; i++)
      {
        GH_IReader chunk = reader.FindChunk("param_input", i);
        if (chunk != null) Input[i].Read(chunk);
      }
      for (int i = 0; i < Output.Count; i++)
      {
        GH_IReader chunk = reader.FindChunk("param_output", i);
        if (chunk != null) Output[i].Read(chunk);
      }
      return true;
    }

    public IEnumerator<IGH_Param> GetEnumerator() { return Input.Concat(Output).GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  /// <summary>One iteration's access to a component's inputs and outputs.</summary>
  internal class GH_DataAccess : IGH_DataAccess
  {
    private readonly GH_Component m_component;
    private readonly int m_count;

    public GH_DataAccess(GH_Component component, int iteration, int count)
    {
      m_component = component;
      Iteration = iteration;
      m_count = count;
    }

    public int Iteration { get; private set; }

    /// <summary>
    /// Each iteration writes to its own branch in this stub: with 3 iterations the outputs go to
    /// {0}, {1} and {2}. Grasshopper instead keeps the input's paths, so three items from one flat
    /// list come out as one branch {0} holding three items.
    /// </summary>
    private GH_Path OutputPath { get { return new GH_Path(m_count > 1 ? Iteration : 0); } }

    private static bool To<T>(object item, out T result)
    {
      result = default(T);
      object value;
      if (item == null) return false;
      if (item is T) { result = (T)item; return true; }
      if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)))
      {
        if (!GH_Convert.ToType(item, typeof(T), out value)) return false;
      }
      else
      {
        IGH_Goo goo = item as IGH_Goo;
        object plain = goo != null ? goo.ScriptVariable() : item;
        if (plain is T) { result = (T)plain; return true; }
        if (!GH_Convert.ToType(plain, typeof(T), out value)) return false;
      }
      result = (T)value;
      return true;
    }

    private List<IGH_Goo> Items(int index)
    {
      return m_component.Params.Input[index].VolatileData.AllData(false).ToList();
    }

    /// <summary>
    /// The item is picked from the input's data flattened across all branches, repeating the last
    /// one once the iterations run past it. Grasshopper picks it within the branch being solved.
    /// </summary>
    public bool GetData<T>(int index, ref T destination)
    {
      List<IGH_Goo> items = Items(index);
      if (items.Count == 0) return false;
      T value;
      if (!To(items[Math.Min(Iteration, items.Count - 1)], out value)) return false;
      destination = value;
      return true;
    }

    /// <summary>
    /// This stub returns every item of the input, flattened across all branches. Grasshopper
    /// returns only the items of the branch being solved.
    /// </summary>
    public bool GetDataList<T>(int index, List<T> list)
    {
      List<IGH_Goo> items = Items(index);
      if (items.Count == 0) return false;
      foreach (IGH_Goo item in items)
      {
        T value;
        if (To(item, out value)) list.Add(value);
      }
      return true;
    }

    public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
    {
      tree = new GH_Structure<T>();
      IGH_Structure data = m_component.Params.Input[index].VolatileData;
      for (int i = 0; i < data.PathCount; i++)
      {
        List<T> branch = tree.EnsurePath(data.Paths[i]);
        foreach (object item in data.get_Branch(i))
        {
          T value;
          if (To(item, out value)) branch.Add(value);
        }
      }
      return true;
    }

    private bool Append(int paramIndex, object data, GH_Path path)
    {
      ((IGH_ParamData)m_component.Params.Output[paramIndex]).Append(GH_Convert.ToGoo(data), path);
      return true;
    }

    public bool SetData(int paramIndex, object data) { return Append(paramIndex, data, OutputPath); }

    public bool SetDataList(int paramIndex, IEnumerable data)
    {
      ((IGH_ParamData)m_component.Params.Output[paramIndex]).Append(null, OutputPath);
      if (data != null) foreach (object item in data) Append(paramIndex, item, OutputPath);
      return true;
    }

    public bool SetDataTree(int paramIndex, IGH_DataTree tree)
    {
      foreach (GH_Path path in tree.Paths)
        foreach (object item in tree.Branch(path)) Append(paramIndex, item, path);
      return true;
    }
  }
}

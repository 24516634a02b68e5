// Stand-in for the host's object model (Grasshopper.Kernel): document objects, active objects with
// runtime messages and expiry, and the interfaces the plug-ins program against.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel
{
  public enum GH_Exposure { hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32, senary = 64, septenary = 128 }
  public enum GH_ParamAccess { item, list, tree }
  public enum GH_ParamKind { unknown, floating, input, output }
  public enum GH_ParamWireDisplay { @default, faint, hidden }
  public enum GH_ParameterSide { Input, Output }
  public enum GH_ProcessStep { PreProcess, Process, PostProcess }
  public enum GH_RuntimeMessageLevel { Blank = 0, Remark = 1, Warning = 10, Error = 20 }
  public enum GH_SolutionPhase { Blank, Collecting, Computing, Computed, Failed }

  public interface IGH_InstanceDescription
  {
    string Name { get; set; }
    string NickName { get; set; }
    string Description { get; set; }
    string Category { get; set; }
    string SubCategory { get; set; }
  }

  public interface IGH_DocumentObject : IGH_InstanceDescription
  {
    Guid ComponentGuid { get; }
    IGH_Attributes Attributes { get; set; }
    GH_Exposure Exposure { get; }
    Bitmap Icon_24x24 { get; }
    void CreateAttributes();
    GH_Document OnPingDocument();
    void ExpireSolution(bool recompute);
    void OnDisplayExpired(bool redraw);
    bool IsolateObject();
    bool AppendMenuItems(ToolStripDropDown menu);
    bool Write(GH_IWriter writer);
    bool Read(GH_IReader reader);
  }

  public interface IGH_ActiveObject : IGH_DocumentObject
  {
    bool Locked { get; set; }
    GH_SolutionPhase Phase { get; set; }
    GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
    IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
    void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
    void ClearData();
    void CollectData();
    void ComputeData();
  }

  public interface IGH_Param : IGH_ActiveObject
  {
    GH_ParamKind Kind { get; }
    IList<IGH_Param> Sources { get; }
    IList<IGH_Param> Recipients { get; }
    int SourceCount { get; }
    GH_ParamAccess Access { get; set; }
    bool Optional { get; set; }
    bool MutableNickName { get; set; }
    GH_ParamWireDisplay WireDisplay { get; set; }
    IGH_Structure VolatileData { get; }
    int VolatileDataCount { get; }
    void AddSource(IGH_Param source);
    void RemoveSource(IGH_Param source);
  }

  public interface IGH_Component : IGH_ActiveObject
  {
    GH_ComponentParamServer Params { get; }
  }

  public interface IGH_VariableParameterComponent
  {
    bool CanInsertParameter(GH_ParameterSide side, int index);
    bool CanRemoveParameter(GH_ParameterSide side, int index);
    IGH_Param CreateParameter(GH_ParameterSide side, int index);
    bool DestroyParameter(GH_ParameterSide side, int index);
    void VariableParameterMaintenance();
  }

  public abstract class GH_InstanceDescription : IGH_InstanceDescription
  {
    protected GH_InstanceDescription() { }

    protected GH_InstanceDescription(string name, string nickname, string description, string category, string subCategory)
    {
      Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory;
    }

    public string Name { get; set; }
    public string NickName { get; set; }
    public string Description { get; set; }
    public string Category { get; set; }
    public string SubCategory { get; set; }
  }

  public abstract class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
  {
    protected IGH_Attributes m_attributes;
    internal GH_Document m_document;

    protected GH_DocumentObject() { }
    protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
      : base(name, nickname, description, category, subCategory) { }

    public abstract Guid ComponentGuid { get; }
    public virtual GH_Exposure Exposure { get { return GH_Exposure.primary; } }
    protected virtual Bitmap Icon { get { return null; } }
    public Bitmap Icon_24x24 { get { return Icon; } }

    /// <summary>Created on first use, as the canvas does when the object is placed.</summary>
    public IGH_Attributes Attributes
    {
      get
      {
        if (m_attributes == null) CreateAttributes();
        return m_attributes;
      }
      set { m_attributes = value; }
    }

    public abstract void CreateAttributes();

    /// <summary>Raised when the object asks the canvas to redraw it.</summary>
    public event EventHandler DisplayExpired;

    /// <summary>
    /// The redraw flag is ignored in this stub. The event is raised and no canvas is repainted,
    /// whereas the host repaints the canvas when redraw is true.
    /// </summary>
    public void OnDisplayExpired(bool redraw)
    {
      if (DisplayExpired != null) DisplayExpired(this, EventArgs.Empty);
    }

    public virtual GH_Document OnPingDocument() { return m_document; }

    public virtual void ExpireSolution(bool recompute) { }

    public virtual void AddedToDocument(GH_Document document) { }
    public virtual void RemovedFromDocument(GH_Document document) { }
    public virtual void MovedBetweenDocuments(GH_Document oldDocument, GH_Document newDocument) { }

    /// <summary>The stand-in keeps no undo history.</summary>
    public Guid RecordUndoEvent(string undoName) { return Guid.Empty; }

    public virtual bool IsolateObject() { return false; }

    public virtual bool AppendMenuItems(ToolStripDropDown menu)
    {
      AppendAdditionalMenuItems(menu);
      return true;
    }

    public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

    public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text)
    {
      return Menu_AppendItem(menu, text, null, null, true, false);
    }

    public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click)
    {
      return Menu_AppendItem(menu, text, click, null, true, false);
    }

    public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled)
    {
      return Menu_AppendItem(menu, text, click, null, enabled, false);
    }

    public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
    {
      return Menu_AppendItem(menu, text, click, null, enabled, @checked);
    }

    public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon)
    {
      return Menu_AppendItem(menu, text, click, icon, true, false);
    }

    public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon, bool enabled, bool @checked)
    {
      ToolStripMenuItem item = new ToolStripMenuItem(text, icon);
      if (click != null) item.Click += click;
      item.Enabled = enabled;
      item.Checked = @checked;
      menu.Items.Add(item);
      return item;
    }

    public static void Menu_AppendSeparator(ToolStrip menu)
    {
      menu.Items.Add(new ToolStripSeparator());
    }

    public static ToolStripTextBox Menu_AppendTextItem(ToolStripDropDown menu, string text, GH_MenuTextBox.KeyDownEventHandler keydown, GH_MenuTextBox.TextChangedEventHandler textchanged, bool lockOnFocus)
    {
      GH_MenuTextBox box = new GH_MenuTextBox(menu, text);
      if (keydown != null) box.KeyDown += keydown;
      if (textchanged != null) box.TextChanged += textchanged;
      return box.TextBoxItem;
    }

    /// <summary>
    /// Only the two names are written in this stub. The host also writes the object's instance id
    /// and its attributes.
    /// </summary>
    public virtual bool Write(GH_IWriter writer)
    {
      writer.SetString("Name", Name);
      writer.SetString("NickName", NickName);
      return true;
    }

    /// <summary>
    /// Nothing is read back here, so a NickName saved by Write is not restored. The host's Read
    /// restores it.
    /// </summary>
    public virtual bool Read(GH_IReader reader) { return true; }
  }

  public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
  {
    private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> m_messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

    protected GH_ActiveObject() { }
    protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
      : base(name, nickname, description, category, subCategory) { }

    public bool Locked { get; set; }
    public bool MutableNickName { get; set; } = true;
    public GH_SolutionPhase Phase { get; set; }

    public GH_RuntimeMessageLevel RuntimeMessageLevel
    {
      get { return m_messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : m_messages.Max(m => m.Key); }
    }

    public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
    {
      return m_messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
    }

    public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
    {
      m_messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
    }

    public void ClearRuntimeMessages() { m_messages.Clear(); }

    public virtual void ClearData() { }
    public virtual void CollectData() { }
    public virtual void ComputeData() { }

    /// <summary>Objects whose data depends on this one.</summary>
    internal abstract IEnumerable<GH_ActiveObject> Downstream { get; }

    /// <summary>Marks this object and everything downstream as needing a new solution.</summary>
    internal virtual void Expire()
    {
      if (Phase == GH_SolutionPhase.Blank) return;
      Phase = GH_SolutionPhase.Blank;
      if (m_attributes != null) m_attributes.ExpireLayout();
      ClearRuntimeMessages();
      ClearData();
      foreach (GH_ActiveObject obj in Downstream) obj.Expire();
    }

    public override void ExpireSolution(bool recompute)
    {
      Phase = GH_SolutionPhase.Computed;
      Expire();
      GH_Document doc = OnPingDocument();
      if (recompute && doc != null) doc.NewSolution(false);
    }
  }
}

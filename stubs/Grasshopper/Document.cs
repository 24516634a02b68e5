// Stand-in for the host's document (Grasshopper.Kernel.GH_Document) and document server: it holds
// objects, runs solutions upstream first, keeps scheduled-solution callbacks, and raises the events
// components subscribe to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel
{
  public class GH_DocObjectEventArgs : EventArgs
  {
    public GH_DocObjectEventArgs(GH_Document document, IEnumerable<IGH_DocumentObject> objects)
    {
      Document = document;
      Objects = objects.ToList();
    }

    public GH_Document Document { get; private set; }
    public IList<IGH_DocumentObject> Objects { get; private set; }
  }

  public class GH_SolutionEventArgs : EventArgs
  {
    public GH_SolutionEventArgs(GH_Document document) { Document = document; }
    public GH_Document Document { get; private set; }
  }

  public class GH_Document
  {
    public delegate void GH_ScheduleDelegate(GH_Document doc);
    public delegate void ObjectsDeletedEventHandler(object sender, GH_DocObjectEventArgs e);
    public delegate void SolutionStartEventHandler(object sender, GH_SolutionEventArgs e);

    private readonly List<IGH_DocumentObject> m_objects = new List<IGH_DocumentObject>();
    private readonly List<GH_ScheduleDelegate> m_callbacks = new List<GH_ScheduleDelegate>();
    private DateTime m_scheduleTime = DateTime.MaxValue;

    public event ObjectsDeletedEventHandler ObjectsDeleted;
    public event SolutionStartEventHandler SolutionStart;

    public IList<IGH_DocumentObject> Objects { get { return m_objects.AsReadOnly(); } }
    public GH_ProcessStep SolutionState { get; private set; }

    /// <summary>The next scheduled solution, or DateTime.MaxValue when none is waiting.</summary>
    public DateTime ScheduledTime { get { return m_scheduleTime; } }

    public bool AddObject(IGH_DocumentObject obj, bool update)
    {
      GH_DocumentObject docObject = (GH_DocumentObject)obj;
      m_objects.Add(obj);
      docObject.m_document = this;
      docObject.AddedToDocument(this);
      if (update) NewSolution(false);
      return true;
    }

    public bool RemoveObject(IGH_DocumentObject obj, bool update)
    {
      if (!m_objects.Remove(obj)) return false;
      obj.IsolateObject();
      if (ObjectsDeleted != null) ObjectsDeleted(this, new GH_DocObjectEventArgs(this, new[] { obj }));
      ((GH_DocumentObject)obj).RemovedFromDocument(this);
      ((GH_DocumentObject)obj).m_document = null;
      if (update) NewSolution(false);
      return true;
    }

    /// <summary>
    /// Solves every expired object, each after the objects it takes data from. A request made
    /// while a solution runs is ignored, as the host does.
    /// </summary>
    public void NewSolution(bool expireAllObjects)
    {
      if (SolutionState == GH_ProcessStep.Process) return;
      SolutionState = GH_ProcessStep.Process;
      try
      {
        if (expireAllObjects)
          foreach (GH_ActiveObject obj in m_objects.OfType<GH_ActiveObject>()) obj.ExpireSolution(false);
        if (SolutionStart != null) SolutionStart(this, new GH_SolutionEventArgs(this));
        foreach (GH_ActiveObject obj in m_objects.OfType<GH_ActiveObject>().ToList()) Solve(obj);
      }
      finally
      {
        SolutionState = GH_ProcessStep.PostProcess;
      }
    }

    private static GH_ActiveObject TopLevel(IGH_Param param)
    {
      IGH_Component owner = ((IGH_ParamData)param).Owner;
      return (GH_ActiveObject)(owner ?? (IGH_ActiveObject)param);
    }

    private void Solve(GH_ActiveObject obj)
    {
      if (obj.Phase != GH_SolutionPhase.Blank) return;
      obj.Phase = GH_SolutionPhase.Collecting;
      IEnumerable<IGH_Param> inputs = obj is IGH_Component ? ((IGH_Component)obj).Params.Input : new[] { (IGH_Param)obj };
      foreach (IGH_Param input in inputs.ToList())
        foreach (IGH_Param source in input.Sources) Solve(TopLevel(source));
      obj.CollectData();
      obj.Phase = GH_SolutionPhase.Computing;
      obj.ComputeData();
      obj.Phase = GH_SolutionPhase.Computed;
      if (obj is IGH_Component)
        foreach (IGH_Param p in ((IGH_Component)obj).Params) p.Phase = GH_SolutionPhase.Computed;
    }

    /// <summary>Asks for a solution after a delay, calling the callback just before it.</summary>
    public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
    {
      DateTime when = DateTime.Now.AddMilliseconds(delay);
      if (when < m_scheduleTime) m_scheduleTime = when;
      if (callback != null) m_callbacks.Add(callback);
    }

    /// <summary>
    /// Runs the scheduled solution when its time has come (the host's timer does this): calls the
    /// callbacks, then solves. Returns whether it ran.
    /// </summary>
    public bool RunScheduledSolution()
    {
      if (DateTime.Now < m_scheduleTime) return false;
      List<GH_ScheduleDelegate> callbacks = m_callbacks.ToList();
      m_callbacks.Clear();
      m_scheduleTime = DateTime.MaxValue;
      foreach (GH_ScheduleDelegate callback in callbacks) callback(this);
      NewSolution(false);
      return true;
    }
  }

  public class GH_DocumentServer
  {
    public delegate void DocumentRemovedEventHandler(GH_DocumentServer sender, GH_Document doc);

    private readonly List<GH_Document> m_documents = new List<GH_Document>();

    public event DocumentRemovedEventHandler DocumentRemoved;

    public void AddDocument(GH_Document document) { m_documents.Add(document); }

    public void RemoveDocument(GH_Document document)
    {
      if (!m_documents.Remove(document)) return;
      if (DocumentRemoved != null) DocumentRemoved(this, document);
    }
  }
}

namespace Grasshopper
{
  public static class Instances
  {
    public static Kernel.GH_DocumentServer DocumentServer { get; } = new Kernel.GH_DocumentServer();
  }
}

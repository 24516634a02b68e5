// Stand-in for the host's data trees (Grasshopper.Kernel.Data, Grasshopper.DataTree): branches of
// items keyed by paths such as {0;1}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
  public class GH_Path : IComparable<GH_Path>
  {
    public GH_Path() : this(0) { }
    public GH_Path(params int[] indices) { Indices = indices.Length == 0 ? new[] { 0 } : (int[])indices.Clone(); }

    public int[] Indices { get; private set; }
    public int Length { get { return Indices.Length; } }


    public int CompareTo(GH_Path other)
    {
      for (int i = 0; i < Math.Min(Length, other.Length); i++)
        if (Indices[i] != other.Indices[i]) return Indices[i].CompareTo(other.Indices[i]);
      return Length.CompareTo(other.Length);
    }

    public override bool Equals(object obj) { GH_Path p = obj as GH_Path; return p != null && CompareTo(p) == 0; }
    public override int GetHashCode() { return Indices.Aggregate(17, (h, i) => h * 31 + i); }
    public override string ToString() { return "{" + string.Join(";", Indices) + "}"; }
  }

  public interface IGH_Structure
  {
    int PathCount { get; }
    int DataCount { get; }
    IList<GH_Path> Paths { get; }
    IList get_Branch(int index);
    IEnumerable<IGH_Goo> AllData(bool skipNulls);
  }

  /// <summary>A tree that components hand to SetDataTree.</summary>
  public interface IGH_DataTree
  {
    IList<GH_Path> Paths { get; }
    IList Branch(GH_Path path);
  }

  public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
  {
    private readonly List<GH_Path> m_paths = new List<GH_Path>();
    private readonly List<List<T>> m_branches = new List<List<T>>();

    public IList<GH_Path> Paths { get { return m_paths; } }
    public IList<List<T>> Branches { get { return m_branches; } }
    public int PathCount { get { return m_paths.Count; } }
    public int DataCount { get { return m_branches.Sum(b => b.Count); } }

    /// <summary>The branch at the path, created (in path order) when missing.</summary>
    public List<T> EnsurePath(GH_Path path)
    {
      int i = m_paths.IndexOf(path);
      if (i >= 0) return m_branches[i];
      int at = m_paths.FindIndex(p => p.CompareTo(path) > 0);
      if (at < 0) at = m_paths.Count;
      m_paths.Insert(at, path);
      m_branches.Insert(at, new List<T>());
      return m_branches[at];
    }

    public void Append(T data, GH_Path path) { EnsurePath(path).Add(data); }

    public void Clear() { m_paths.Clear(); m_branches.Clear(); }

    public IList get_Branch(int index) { return m_branches[index]; }
    public List<T> get_DataList(int index) { return m_branches[index]; }

    public IEnumerable<IGH_Goo> AllData(bool skipNulls)
    {
      return m_branches.SelectMany(b => b).Where(g => !skipNulls || g != null).Cast<IGH_Goo>();
    }
  }
}

namespace Grasshopper
{
  using Grasshopper.Kernel.Data;

  public class DataTree<T> : IGH_DataTree
  {
    private readonly List<GH_Path> m_paths = new List<GH_Path>();
    private readonly Dictionary<GH_Path, List<T>> m_branches = new Dictionary<GH_Path, List<T>>();

    public IList<GH_Path> Paths { get { return m_paths; } }
    public int BranchCount { get { return m_paths.Count; } }
    public int DataCount { get { return m_branches.Values.Sum(b => b.Count); } }

    public List<T> Branch(GH_Path path)
    {
      List<T> branch;
      return m_branches.TryGetValue(path, out branch) ? branch : null;
    }

    IList IGH_DataTree.Branch(GH_Path path) { return Branch(path); }

    public void Add(T data, GH_Path path)
    {
      List<T> branch = Branch(path);
      if (branch == null)
      {
        branch = new List<T>();
        m_branches[path] = branch;
        // Paths keep the order in which their branches were first added, unlike the host's
        // DataTree, which keeps its paths sorted.
        m_paths.Add(path);
      }
      branch.Add(data);
    }

    public void Clear() { m_paths.Clear(); m_branches.Clear(); }
  }
}

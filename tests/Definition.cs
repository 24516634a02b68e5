using System.IO;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
  /// <summary>Runs definition lines on the start's host, as a user's definition file does.</summary>
  public static class Definition
  {
    public static Host Run(params string[] lines)
    {
      Host host = new Host(TextWriter.Null);
      foreach (string line in lines) host.Run(line);
      return host;
    }
  }
}

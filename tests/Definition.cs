using System.IO;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
  /// <summary>Runs definition lines on the start's host, as a user's definition file does.</summary>
  public static class Definition
  {
    /// <summary>A file the start's examples use (example/NAME in the checkout).</summary>
    public static string Example(string name)
    {
      string dir = System.AppDomain.CurrentDomain.BaseDirectory;
      while (!File.Exists(Path.Combine(dir, "Firefly.sln"))) dir = Path.GetDirectoryName(dir);
      return Path.Combine(dir, "example", name);
    }

    public static Host Run(params string[] lines)
    {
      Host host = new Host(TextWriter.Null);
      foreach (string line in lines) host.Run(line);
      return host;
    }
  }
}

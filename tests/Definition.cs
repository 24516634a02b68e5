using System.IO;
using System.Linq;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
  /// <summary>Runs definition lines on the start's host, as a user's definition file does.</summary>
  public static class Definition
  {
    /// <summary>
    /// The settings file the Arduino components read, in an application-data folder of the
    /// tests' own, pointing at the Arduino folder stand-in.
    /// </summary>
    static Definition()
    {
      string config = Path.Combine(Path.GetTempPath(), "firefly-config");
      System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
      Directory.CreateDirectory(Path.Combine(config, "Grasshopper", "Libraries"));
      File.WriteAllText(Path.Combine(config, "Grasshopper", "Libraries", "fireflysettings.xml"),
        File.ReadAllText(Root("Firefly_X", "fireflysettings.xml")).Replace("stubs/Arduino", Root("stubs", "Arduino")));
    }

    /// <summary>A path in the checkout.</summary>
    public static string Root(params string[] parts)
    {
      string dir = System.AppDomain.CurrentDomain.BaseDirectory;
      while (!File.Exists(Path.Combine(dir, "Firefly.sln"))) dir = Path.GetDirectoryName(dir);
      return Path.Combine(new[] { dir }.Concat(parts).ToArray());
    }

    /// <summary>A file the start's examples use (example/NAME in the checkout).</summary>
    public static string Example(string name)
    {
      return Root("example", name);
    }

    /// <summary>A new empty folder of the tests' own.</summary>
    public static string Folder()
    {
      string folder = Path.Combine(Path.GetTempPath(), "firefly-" + System.Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      return folder;
    }

    /// <summary>Runs the document's scheduled solutions until the condition holds (at most tries x 20 ms).</summary>
    public static void Until(Host h, System.Func<bool> done, int tries = 500)
    {
      for (int i = 0; i < tries && !done(); i++)
      {
        System.Threading.Thread.Sleep(20);
        h.Document.RunScheduledSolution();
      }
      Assert.True(done());
    }

    public static Host Run(params string[] lines)
    {
      Host host = new Host(TextWriter.Null);
      foreach (string line in lines) host.Run(line);
      return host;
    }

    /// <summary>A number where the bitmap goes: the component warns, and its solve does not fail.</summary>
    public static void NotABitmap(string component)
    {
      Host h = Run("add c " + component, "set c.Bmp 5", "solve");
      Assert.Contains("c Warning: Specified cast is not valid.", h.Print("c"));
    }
  }
}

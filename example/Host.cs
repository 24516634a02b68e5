/*
 * Drives a Grasshopper document from a text script, using the Firefly plug-ins. The kernel
 * assembly and the plug-in assemblies are loaded once, and one instance of each usable public
 * document-object type is created to serve as a lookup proxy. Main feeds each line of the
 * definition file to Host.Run, which splits the line into words and dispatches to methods that
 * place, set, wire, solve, print, click, drag, use menus and render. Objects are kept under their
 * script names, and Param resolves "NAME.PARAM" against that map, so an object must be added
 * before any line refers to it. An exception stops the script and is reported as file:line, and
 * the finally block removes the document from the server.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

namespace Example
{
  /// <summary>
  /// Does the host's part: loads the plug-ins (one proxy of each object, as the host does), and
  /// runs definitions one command a line against a document on a canvas.
  /// </summary>
  public class Host
  {
    /// <summary>
    /// Each name is passed to Assembly.Load the first time Proxies is read, so a name that cannot
    /// be loaded makes that first add throw.
    /// </summary>
    private static readonly string[] PlugIns = { "Firefly_X", "Firefly_Kinect", "Firefly_KinectV2" };
    /// <summary>
    /// This cache is static, so the scan and proxy creation happen once per process and every Host
    /// shares them.
    /// </summary>
    private static List<IGH_DocumentObject> s_proxies;

    /// <summary>
    /// Maps script names to placed objects; adding a name again replaces the entry, but the earlier
    /// object stays in the document.
    /// </summary>
    private readonly Dictionary<string, IGH_DocumentObject> m_objects = new Dictionary<string, IGH_DocumentObject>();
    /// <summary>
    /// Filled by Point; Set replaces "$KEY" in its values with the stored text.
    /// </summary>
    private readonly Dictionary<string, string> m_variables = new Dictionary<string, string>();
    /// <summary>
    /// Drawn on a 1x1 bitmap because it only receives the mouse events sent by Click and Drag.
    /// </summary>
    private readonly GH_Canvas m_canvas = new GH_Canvas(Graphics.FromImage(new Bitmap(1, 1)));
    private readonly TextWriter m_out;

    public Host(TextWriter output)
    {
      m_out = output;
      Document = new GH_Document();
      Instances.DocumentServer.AddDocument(Document);
    }

    public GH_Document Document { get; private set; }

    private static List<IGH_DocumentObject> Proxies
    {
      get
      {
        if (s_proxies != null) return s_proxies;
        List<Assembly> assemblies = new List<Assembly> { typeof(GH_Component).Assembly };
        foreach (string name in PlugIns) assemblies.Add(Assembly.Load(name));
        // Keeps non-abstract public types derived from GH_DocumentObject that have a parameterless
        // constructor, and creates one of each; a constructor that throws aborts the whole scan.
        s_proxies = assemblies.SelectMany(a => a.GetTypes())
          .Where(t => typeof(GH_DocumentObject).IsAssignableFrom(t) && !t.IsAbstract && t.IsPublic && t.GetConstructor(Type.EmptyTypes) != null)
          .Select(t => (IGH_DocumentObject)Activator.CreateInstance(t)).ToList();
        return s_proxies;
      }
    }

    /// <summary>Places a new object, found by its Name, NickName or class name (shown ones first).</summary>
    public IGH_DocumentObject Add(string name, string component)
    {
      // Candidates come in the order Name, NickName, class name, and OrderBy is stable, so shown
      // objects come first while each group keeps that order; a shown NickName match therefore
      // beats a hidden Name match.
      IGH_DocumentObject proxy = Proxies.Where(p => p.Name == component).Concat(Proxies.Where(p => p.NickName == component))
        .Concat(Proxies.Where(p => p.GetType().Name == component))
        .OrderBy(p => p.Exposure == GH_Exposure.hidden ? 1 : 0).FirstOrDefault();
      if (proxy == null) throw new ArgumentException("No component called " + component);
      // A fresh instance of the proxy's type is placed, so the proxies themselves never enter the
      // document.
      IGH_DocumentObject obj = (IGH_DocumentObject)Activator.CreateInstance(proxy.GetType());
      int index = m_objects.Count;
      // Lays objects out in rows of four: the sixth object (index 5) goes to column 1, row 1, with
      // its pivot at (320, 280).
      obj.Attributes.Pivot = new PointF(20 + 300 * (index % 4), 20 + 260 * (index / 4));
      // Layout runs now so that Bounds is valid for Render, Click and Drag.
      obj.Attributes.ExpireLayout();
      obj.Attributes.PerformLayout();
      m_objects[name] = obj;
      Document.AddObject(obj, false);
      return obj;
    }

    public IGH_DocumentObject this[string name] { get { return m_objects[name]; } }

    /// <summary>NAME is an object; NAME.PARAM one of its inputs (or, for sources, outputs) by NickName or Name.</summary>
    public IGH_Param Param(string path, bool output)
    {
      string[] parts = path.Split(new[] { '.' }, 2);
      IGH_DocumentObject obj = m_objects[parts[0]];
      // A bare NAME returns the object itself, which is meant for stand-alone parameters such as
      // sliders or panels; for a component this cast throws.
      if (parts.Length == 1) return (IGH_Param)obj;
      GH_ComponentParamServer server = ((IGH_Component)obj).Params;
      List<IGH_Param> list = output ? server.Output : server.Input;
      // NickName wins over Name, and the first match in list order is taken.
      IGH_Param param = list.FirstOrDefault(p => p.NickName == parts[1]) ?? list.FirstOrDefault(p => p.Name == parts[1]);
      if (param == null) throw new ArgumentException("No " + (output ? "output " : "input ") + path);
      return param;
    }

    /// <summary>
    /// Tries an invariant-culture number first, then a boolean: "1e3" becomes 1000.0, "True"
    /// becomes true, and anything else stays a string.
    /// </summary>
    private static object Guess(string text)
    {
      double d;
      bool b;
      if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
      if (bool.TryParse(text, out b)) return b;
      return text;
    }

    /// <summary>Sets an input's persistent data (';' separates items), or a value object's value.</summary>
    public void Set(string path, string value)
    {
      // Replacement is plain text, so the key "P" also matches the start of "$P2".
      foreach (KeyValuePair<string, string> v in m_variables) value = value.Replace("$" + v.Key, v.Value);
      IGH_Param param = Param(path, false);
      // Numbers are parsed with the invariant culture, so decimals must be written as "0.5", not
      // "0,5".
      if (param is GH_NumberSlider) ((GH_NumberSlider)param).SetSliderValue(decimal.Parse(value, CultureInfo.InvariantCulture));
      else if (param is GH_DialKnob) ((GH_DialKnob)param).Value = decimal.Parse(value, CultureInfo.InvariantCulture);
      else if (param is GH_Panel) ((GH_Panel)param).UserText = value;
      else if (param is GH_BooleanToggle) ((GH_BooleanToggle)param).Value = bool.Parse(value);
      else if (param is GH_ButtonObject) ((GH_ButtonObject)param).ButtonDown = bool.Parse(value);
      else
      {
        // Only generic-object inputs get typed items from Guess; other inputs receive strings. The
        // array goes to SetPersistentData through reflection, as a single argument.
        object[] items = value.Split(';').Select(s => param is Param_GenericObject ? Guess(s) : s).ToArray();
        param.GetType().GetMethod("SetPersistentData").Invoke(param, new object[] { items });
      }
      // Expiring marks this parameter and what depends on it for recomputation on the next solve.
      param.ExpireSolution(false);
    }

    public void Wire(string source, string target)
    {
      // The target is looked up among inputs and the source among outputs, so the command reads
      // "wire from.OUT to.IN".
      Param(target, false).AddSource(Param(source, true));
    }

    /// <summary>
    /// One solution of what is expired; or N solutions MS milliseconds apart, each one running
    /// what was scheduled and re-solving every object, as a timer on all of them would.
    /// </summary>
    public void Solve(int count = 0, int ms = 0)
    {
      // With no count, only the objects already expired are recomputed.
      if (count == 0) Document.NewSolution(false);
      for (int i = 0; i < count; i++)
      {
        if (i > 0) Thread.Sleep(ms);
        // Expiring every object makes each pass recompute the whole document.
        foreach (IGH_DocumentObject obj in Document.Objects) obj.ExpireSolution(false);
        // A new solution is started only when RunScheduledSolution returns false.
        if (!Document.RunScheduledSolution()) Document.NewSolution(false);
      }
    }

    /// <summary>Each output item as "NAME.OUTPUT {path} value", then the object's runtime messages.</summary>
    public List<string> Print(string name)
    {
      List<string> lines = new List<string>();
      IGH_DocumentObject obj = m_objects[name];
      // A stand-alone parameter prints its own data under its NickName.
      IEnumerable<IGH_Param> outputs = obj is IGH_Component ? ((IGH_Component)obj).Params.Output : new List<IGH_Param> { (IGH_Param)obj };
      foreach (IGH_Param p in outputs)
      {
        // Writes one line per item in each branch, for example "s.N {0} 5".
        for (int i = 0; i < p.VolatileData.PathCount; i++)
          foreach (object item in p.VolatileData.get_Branch(i))
            lines.Add(name + "." + p.NickName + " " + p.VolatileData.Paths[i] + " " + (item == null ? "<null>" : item.ToString()));
      }
      // The object must be an IGH_ActiveObject, or this cast throws.
      IGH_ActiveObject active = (IGH_ActiveObject)obj;
      foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Error })
        foreach (string message in active.RuntimeMessages(level)) lines.Add(name + " " + level + ": " + message);
      return lines;
    }

    /// <summary>The items of one output, as the component left them.</summary>
    public List<object> Output(string path)
    {
      IGH_Param p = Param(path, true);
      // ScriptVariable unwraps each goo to its plain value, and null items stay null.
      return p.VolatileData.AllData(false).Select(g => g == null ? null : g.ScriptVariable()).ToList();
    }

    public void Render(string file)
    {
      foreach (IGH_DocumentObject obj in m_objects.Values) obj.Attributes.PerformLayout();
      // Aggregate needs at least one placed object. The picture is the union of all bounds plus a
      // 40-pixel margin, measured from canvas origin 0,0.
      RectangleF all = m_objects.Values.Select(o => o.Attributes.Bounds).Aggregate(RectangleF.Union);
      using (Bitmap picture = new Bitmap((int)all.Right + 40, (int)all.Bottom + 40))
      using (Graphics g = Graphics.FromImage(picture))
      {
        g.Clear(Color.FromArgb(212, 208, 200));
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        new GH_Canvas(g).Render(Document);
        picture.Save(file, System.Drawing.Imaging.ImageFormat.Png);
      }
    }

    /// <summary>
    /// Offsets are measured from the bounds after layout: bounds at (320, 280) with x = 10, y = 5
    /// give (330, 285).
    /// </summary>
    private PointF At(IGH_Attributes a, float x, float y)
    {
      a.PerformLayout();
      return new PointF(a.Bounds.X + x, a.Bounds.Y + y);
    }

    /// <summary>A left click at x, y from the top-left corner of the object's bounds.</summary>
    public void Click(string name, float x, float y)
    {
      IGH_Attributes a = m_objects[name].Attributes;
      PointF p = At(a, x, y);
      // Down and up at the same point together count as a click.
      m_canvas.MouseDown(a, p, MouseButtons.Left);
      m_canvas.MouseUp(a, p, MouseButtons.Left);
    }

    public void Drag(string name, float x1, float y1, float x2, float y2)
    {
      IGH_Attributes a = m_objects[name].Attributes;
      PointF p1 = At(a, x1, y1), p2 = At(a, x2, y2);
      m_canvas.MouseDown(a, p1, MouseButtons.Left);
      // The drag is a single move straight from the start point to the end point.
      m_canvas.MouseMove(a, p2, MouseButtons.Left);
      m_canvas.MouseUp(a, p2, MouseButtons.Left);
    }

    /// <summary>
    /// Walks the menu depth first, yielding each parent before its submenu items.
    /// </summary>
    private static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items)
    {
      foreach (ToolStripItem item in items)
      {
        yield return item;
        ToolStripMenuItem menu = item as ToolStripMenuItem;
        if (menu != null)
          foreach (ToolStripItem sub in Items(menu.DropDownItems)) yield return sub;
      }
    }

    /// <summary>
    /// Picks the context-menu item with this text; with no such item the text is typed into the
    /// menu's text box and Return pressed.
    /// </summary>
    public void Menu(string path, string text)
    {
      IGH_DocumentObject obj = path.Contains(".") ? Param(path, false) : m_objects[path];
      using (ToolStripDropDownMenu menu = new ToolStripDropDownMenu())
      {
        obj.AppendMenuItems(menu);
        // Text boxes are skipped here, so matching text selects a real menu item.
        ToolStripItem item = Items(menu.Items).FirstOrDefault(i => i.Text == text && !(i is ToolStripTextBox));
        if (item != null)
        {
          item.PerformClick();
          return;
        }
        ToolStripTextBox box = Items(menu.Items).OfType<ToolStripTextBox>().FirstOrDefault();
        if (box == null) throw new ArgumentException("No menu item " + text + " on " + path);
        // The box's Tag is taken to be the GH_MenuTextBox that handles the Return key.
        box.Text = text;
        ((GH_MenuTextBox)box.Tag).PressKey(Keys.Return);
      }
    }

    [DllImport("User32.dll")]
    private static extern void SetKeyState(Keys key, bool down);

    public void Key(string key, bool down)
    {
      // Key names are matched case-insensitively against Keys, so "shift" gives Keys.Shift.
      SetKeyState((Keys)Enum.Parse(typeof(Keys), key, true), down);
    }

    /// <summary>Answers the next dialog box that opens with the given result, as a user would.</summary>
    public void Dialog(DialogResult result)
    {
      // The dialog command must come before the command that opens the box, because that call
      // blocks. This thread polls every 50 ms, 600 times (about 30 s), for a modal form, and sets
      // its DialogResult on the form's own thread, which closes the form.
      Thread answer = new Thread(() =>
      {
        for (int i = 0; i < 600; i++, Thread.Sleep(50))
        {
          Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
          if (box == null) continue;
          box.Invoke((Action)(() => box.DialogResult = result));
          return;
        }
      });
      answer.IsBackground = true;
      answer.Start();
    }

    /// <summary>Adds an input at an index of a component with variable inputs, as the host's + button does.</summary>
    public void Insert(string name, int index)
    {
      IGH_Component component = (IGH_Component)m_objects[name];
      IGH_VariableParameterComponent variable = (IGH_VariableParameterComponent)component;
      // Lets the component refuse an index before anything is registered.
      if (!variable.CanInsertParameter(GH_ParameterSide.Input, index)) throw new ArgumentException("No input can go at " + index);
      // The new input is registered, then the component renumbers its inputs, and only then are
      // listeners told of the change.
      component.Params.RegisterInputParam(variable.CreateParameter(GH_ParameterSide.Input, index), index);
      variable.VariableParameterMaintenance();
      component.Params.OnParametersChanged();
    }

    /// <summary>Adds a point to the CAD document; $VAR then stands for its id.</summary>
    public Guid Point(string variable, string location, bool selected)
    {
      // Expects "x,y,z" with no spaces, because the command line is split on spaces; fewer than
      // three numbers throws.
      double[] c = location.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
      Guid id = Rhino.RhinoDoc.ActiveDoc.Objects.AddPoint(new Rhino.Geometry.Point3d(c[0], c[1], c[2]));
      Rhino.RhinoDoc.ActiveDoc.Objects.Find(id).Selected = selected;
      // From here on, "$VARIABLE" in later set values is replaced by the point's id.
      m_variables[variable] = id.ToString();
      return id;
    }

    /// <summary>Runs one command line.</summary>
    public void Run(string line)
    {
      line = line.Trim();
      if (line.Length == 0 || line.StartsWith("#")) return;
      // The next lines expect single spaces between words. In "set p.A 1; 2", w[1] is "p.A", rest
      // is "p.A 1; 2" and tail keeps "1; 2" with its inner space.
      string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      string rest = line.Substring(line.IndexOf(' ') + 1);
      string tail = w.Length > 2 ? rest.Substring(rest.IndexOf(' ') + 1) : "";
      Func<int, float> f = i => float.Parse(w[i], CultureInfo.InvariantCulture);
      switch (w[0])
      {
        case "add": Add(w[1], tail); break;
        case "set": Set(w[1], tail); break;
        case "wire": Wire(w[1], w[2]); break;
        case "solve": Solve(w.Length > 1 ? int.Parse(w[1]) : 0, w.Length > 2 ? int.Parse(w[2]) : 0); break;
        case "print": foreach (string l in Print(w[1])) m_out.WriteLine(l); break;
        // Render takes all of rest, so the file path may contain spaces.
        case "render": Render(rest); break;
        case "click": Click(w[1], f(2), f(3)); break;
        case "drag": Drag(w[1], f(2), f(3), f(4), f(5)); break;
        case "menu": Menu(w[1], tail); break;
        // Any word other than "down" releases the key.
        case "key": Key(w[1], w[2] == "down"); break;
        case "dialog": Dialog((DialogResult)Enum.Parse(typeof(DialogResult), w[1], true)); break;
        case "insert": Insert(w[1], int.Parse(w[2])); break;
        case "point": Point(w[1], w[2], w.Length > 3 && w[3] == "selected"); break;
        // The object leaves the document but keeps its entry in m_objects.
        case "delete": Document.RemoveObject(this[w[1]], false); break;
        default: throw new ArgumentException("Unknown command: " + line);
      }
    }

    /// <summary>Closes the document, as the host does when it quits.</summary>
    public void Close()
    {
      Instances.DocumentServer.RemoveDocument(Document);
    }
  }

  public static class Program
  {
    public static int Main(string[] args)
    {
      if (args.Length != 1)
      {
        Console.Error.WriteLine("usage: Example.exe DEFINITION");
        // Exit code 2 means wrong usage, 1 means a failing line, and 0 means the script completed.
        return 2;
      }
      Host host = new Host(Console.Out);
      int number = 0;
      try
      {
        foreach (string line in File.ReadAllLines(args[0]))
        {
          // Blank lines and "#" lines are counted too, so the reported number is the line's place
          // in the file.
          number++;
          host.Run(line);
        }
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine(args[0] + ":" + number + ": " + ex.Message);
        return 1;
      }
      finally
      {
        host.Close();
      }
      return 0;
    }
  }
}

/*
 * Checks Arduino code generation end to end: a small definition built from Host commands is
 * solved, the sketch text and the files written beside it are compared, and g++ on this machine
 * must parse the sketch. CodeFunctions drives C_codefunctionmanager directly, assembling a C++
 * program from its bodies, set-up code and calls, then builds and runs it so the printed results,
 * including state kept across a simulated loop, are compared as one string.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Example;
using Firefly_X;
using Grasshopper.Kernel.Types;
using Xunit;

namespace Tests
{
  public class CodeGenTests
  {
    /// <summary>Compiles (and with run, runs) C++ on this machine against tests/data's Arduino.h.</summary>
    private static string Gpp(string file, bool run)
    {
      // Without run only a syntax check is made and an empty string comes back; with run the
      // binary goes to the file name plus .out, is started, and its stdout and stderr are returned
      // together. -x c++ lets g++ read .ino files as C++, and -include puts the test Arduino.h
      // ahead of the file's own code.
      string exe = file + ".out";
      string args = (run ? "" : "-fsyntax-only ") + "-Wall -Werror=return-type -I " + Definition.Root("tests", "data") +
        " -include Arduino.h -x c++ " + file + (run ? " -o " + exe : "");
      foreach (string command in run ? new[] { "g++ " + args, exe } : new[] { "g++ " + args })
      {
        // Each command is split at its first space into program and arguments; a nonzero exit
        // fails the test with the command and its output as the message.
        string[] parts = command.Split(new[] { ' ' }, 2);
        ProcessStartInfo start = new ProcessStartInfo(parts[0], parts.Length > 1 ? parts[1] : "")
        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        using (Process p = Process.Start(start))
        {
          string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
          p.WaitForExit();
          Assert.True(p.ExitCode == 0, command + "\n" + output);
          if (parts[0] == exe) return output;
        }
      }
      return "";
    }

    private static Host Sketch(string path)
    {
      // The slider's 128 reaches pin 9 through Smoothing Temporal as PWM and pin 10 through a
      // moving average of 4 as a servo, while the toggle and the text feed pins 13 and 12
      // directly.
      return Definition.Run("add w Uno Write", "add slider Number Slider", "set slider 128", "add t Boolean Toggle",
        "set t true", "add txt Text", "set txt HIGH", "add sm Smoothing Temporal", "wire slider sm.V",
        "wire sm.S w.DPin9~", "menu w.DPin9~ PWM", "wire t w.DPin13", "wire txt w.DPin12", "add avg Smoothing Moving Average",
        "set avg.N 4", "wire slider avg.V", "wire avg.S w.DPin10~", "menu w.DPin10~ Servo",
        "add cg Code Generator", "wire w.Out cg.Input", "set cg.Path " + path, "solve");
    }

    [Fact]
    public void CodeGenerator()
    {
      string folder = Definition.Folder();
      Host h = Sketch(Path.Combine(folder, "my sketch.txt"));
      string code = (string)h.Output("cg.Code")[0];
      Assert.Contains("analogWrite(9, Smoothing_Temporal(128,0.9, &", code);
      Assert.Contains("digitalWrite(13, true);", code);
      // Unwired text goes into the sketch as its text.
      Assert.Contains("digitalWrite(12, HIGH);", code);
      Assert.Contains("servo10.write(Smoothing_Moving_Average(128,4, smoothlist_0", code);
      Assert.Contains("double smoothlist_0[4];", code);
      Assert.Contains("pinMode(13, OUTPUT);", code);
      // Written into a folder of the sketch's name, with the header beside it.
      string sketch = Path.Combine(folder, "my_sketch", "my_sketch.ino");
      // The space in the name becomes an underscore in both folder and file, .txt is replaced by
      // .ino, and the file holds exactly the code on the output.
      Assert.Equal(code, File.ReadAllText(sketch));
      Assert.Contains("struct Interval", File.ReadAllText(Path.Combine(folder, "my_sketch", "FFCasts.h")));
      Gpp(sketch, false);
      // A culture with decimal commas still writes decimal points.
      CultureInfo culture = Thread.CurrentThread.CurrentCulture;
      // Under de-DE a culture-bound format would write 0,5, which would also split into two C
      // arguments; finally restores the thread's culture even when an assertion fails.
      Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
      try
      {
        h.Run("set slider 0.5");
        h.Run("solve");
        Assert.Contains("Smoothing_Temporal(0.5,0.9, &", (string)h.Output("cg.Code")[0]);
      }
      finally
      {
        Thread.CurrentThread.CurrentCulture = culture;
      }
    }

    [Fact]
    public void CodeEditor()
    {
      Host h = Sketch("");
      h.Run("menu cg Open in Firefly Code Editor");
      Assert.True(CodeGen.FFCodeEdit.Visible);
      Assert.Equal(h.Output("cg.Code")[0], CodeGen.FFCodeEdit.textEditorControl1.Text);
      Assert.Equal("Untitled.ino Firefly Code Editor", CodeGen.FFCodeEdit.Text);
      CodeGen.FFCodeEdit.Close();
    }

    private static void Call(C_codefunctionmanager m, ref string c, string name, int output, string args)
    {
      // %g prints every result, boolean or number, as a double plus a space; output picks which of
      // the function's outputs the call returns, and each flip-flop and Bang pair below expects
      // opposite values, 1 then 0.
      c += "  printf(\"%g \", (double)";
      m.StartFunctionCall(name, ref c, null, new GH_Integer(output));
      c += args;
      m.EndFunctionCall(ref c);
      c += ");\r\n";
    }

    /// <summary>A call of a function nested in a call of the same function.</summary>
    private static void Nest(C_codefunctionmanager m, ref string c, string name, string inner, string outer)
    {
      c += "  printf(\"%g \", ";
      m.StartFunctionCall(name, ref c);
      m.StartFunctionCall(name, ref c);
      c += inner;
      m.EndFunctionCall(ref c);
      c += outer;
      m.EndFunctionCall(ref c);
      c += ");\r\n";
    }

    [Fact]
    public void CodeFunctions()
    {
      C_codefunctionmanager m = new C_codefunctionmanager();
      // Calling ResetIncludedFlags after AddDefaultFunctions makes AddIncludedFunctionCode write
      // only the functions called below, each once, as the count of AND_Flip_Flop bodies checks.
      m.AddDefaultFunctions();
      m.ResetIncludedFlags();
      string calls = "";
      Call(m, ref calls, "Gate_Majority", 0, "true,true,false");
      Call(m, ref calls, "AND_Flip_Flop", 0, "true,true");
      Call(m, ref calls, "AND_Flip_Flop", 1, "true,true");
      Call(m, ref calls, "NOR_Flip_Flop", 0, "true,false");
      Call(m, ref calls, "NOR_Flip_Flop", 1, "true,false");
      Call(m, ref calls, "Bang", 0, "true");
      Call(m, ref calls, "Bang", 1, "true");
      // At 3 s past the start (0), a 1 s fade held for 1 s restarts at its minimum.
      Call(m, ref calls, "Fader_One_Way", 0, "10,20,1000,1000");
      Call(m, ref calls, "Fader_Two_Way", 0, "10,20,500,500,500,500");
      Call(m, ref calls, "Binary_Blink", 0, "1000,true,true");
      // A sketch's loop: a stop watch started at 3250 and 4300 ms and stopped at 3600 and 5000 adds
      // up its runs, and nested smoothing calls each keep their own state.
      string loop = "";
      Call(m, ref loop, "Stop_Watch", 0, "s,false");
      Nest(m, ref loop, "Smoothing_Temporal", "100,0.9", ",0.5");
      // The expected 25, 75, 100, 100 fit windows that start at zero: the inner average of 100
      // over 2 gives 50 then 100, and the outer averages of those give 25, 75, then 100.
      Nest(m, ref loop, "Smoothing_Moving_Average", "100,2", ",2");
      // A Smoothing component that has not solved yet takes its window from N as set.
      Smoothing unsolved = new Smoothing();
      ((Grasshopper.Kernel.Parameters.Param_Integer)unsolved.Params.Input[1]).SetPersistentData(3);
      string window = "";
      // This third moving-average call, after the two nested ones, gets buffer smoothlist_2, sized
      // 3 from the unsolved N.
      m.StartFunctionCall("Smoothing_Moving_Average", ref window, unsolved);
      m.EndFunctionCall(ref window);
      string c = "#include <stdio.h>\r\n#include \"FFCasts.h\"\r\n";
      m.AddIncludedFunctionCode(ref c);
      c += "int main() {\r\n";
      m.AddFunctionSetUpCode(ref c);
      // The single calls see now_ms 3000; in the loop s is true on passes 0 and 2 and false on 1
      // and 3, so the stop watch prints 0, 350, 350 and 1050 (350 + 700).
      c += "  now_ms = 3000;\r\n" + calls + "  unsigned long times[] = { 3250, 3600, 4300, 5000 };\r\n" +
        "  for (int i = 0; i < 4; i++) {\r\n  now_ms = times[i];\r\n  boolean s = i % 2 == 0;\r\n" + loop + "  }\r\n  return 0;\r\n}\r\n";
      // Each body once, however many calls.
      Assert.Equal(1, c.Split(new[] { "boolean AND_Flip_Flop(" }, StringSplitOptions.None).Length - 1);
      Assert.Contains("double smoothlist_2[3];", c);
      string folder = Definition.Folder(), file = Path.Combine(folder, "calls.cpp");
      File.WriteAllText(file, c);
      File.Copy(Definition.Root("Firefly_X", "src", "Resources", "FFCasts.h"), Path.Combine(folder, "FFCasts.h"));
      // The first ten numbers are the single calls in order; the rest come in threes per pass:
      // stop watch, nested temporal smoothing, nested moving average.
      Assert.Equal("1 1 0 1 0 1 0 10 10 1 0 5 25 350 12 75 350 19.55 100 1050 26.97 100 ", Gpp(file, true));
    }
  }
}

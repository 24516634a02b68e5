/*
 * Grasshopper component that turns an Arduino sketch file into a standalone C++ file plus a
 * Makefile, then runs make in that folder on a background thread. SolveInstance only records the
 * inputs: the sketch path, the COM port number and the board choice. It maps the board choice to
 * three strings (FFMCU, FFF_CPU and a #define line) kept in fields. BakeToBoard reads those fields
 * later, so it uses whatever the last solve stored. The Arduino root folder is a static value
 * shared by all instances, loaded from and saved to an XML settings file under the user's
 * application-data folder.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using Rhino.Geometry;

using System.IO;
using System.IO.Ports;
using System.Drawing;
using System.Diagnostics;
using System.Xml;

namespace Firefly_X
{
    public class ArduinoBake : GH_Component
    {
        /// <summary>
        /// True until the first instance finishes its constructor. The first construction loads the
        /// settings, and later ones check that arduino.exe exists.
        /// </summary>
        private static bool first = true;
        /// <summary>
        /// Arduino root folder, written with forward slashes. It prefixes the core and library
        /// folders written into the Makefile and is used for the arduino.exe existence check. It
        /// stays empty until it is loaded or chosen.
        /// </summary>
        public static string ArduinoExePath = "";
        public static string fireflypath = "";

        /// <summary>
        /// If the settings file exists, reads its first arduinoPath element into ArduinoExePath and
        /// converts backslashes to forward slashes to match the form used in the Makefile. A
        /// missing file or element leaves the current value unchanged.
        /// </summary>
        private static void LoadXMLSettings()
        {
            string fname = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Grasshopper\\Libraries\\fireflysettings.xml";

            if (File.Exists(fname))
            {
                XmlDocument doc = new XmlDocument();
                using (XmlReader reader = XmlReader.Create(fname))
                {
                    doc.Load(reader);
                }

                XmlNodeList nodes = doc.GetElementsByTagName("arduinoPath");

                if (nodes != null && nodes.Count > 0)
                {
                    ArduinoExePath = nodes[0].InnerText;
                    ArduinoExePath = ArduinoExePath.Replace('\\', '/');
                }
            }
        }

        /// <summary>
        /// Overwrites the settings file with a fireflySettings root holding one arduinoPath element
        /// that contains the current ArduinoExePath. Errors from creating or writing the file are
        /// shown in a message box rather than thrown.
        /// </summary>
        private static void SaveXMLSettings()
        {
            string fname = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Grasshopper\\Libraries\\fireflysettings.xml";


            XmlDocument doc = new XmlDocument();

            XmlElement root = doc.CreateElement("fireflySettings");
            doc.AppendChild(root);
            XmlNode txtnode;
            XmlNode dirnode = doc.CreateElement("arduinoPath");
            root.AppendChild(dirnode);
            txtnode = doc.CreateTextNode(ArduinoExePath);
            dirnode.AppendChild(txtnode);

            try
            {
                XmlWriter xwriter = XmlWriter.Create(fname);
                doc.WriteTo(xwriter);
                xwriter.Flush();
                xwriter.Close();
            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Sketch path from the last solve, or null when the Path input had no data; BakeToBoard
        /// generates no files while it is null.
        /// </summary>
        public string m_fpath;
        /// <summary>
        /// Whether the Port input supplied a value in the last solve; the board lookup runs only
        /// when it did. m_portnumber keeps its last value (8 at start) and forms the port name,
        /// e.g. 3 gives COM3.
        /// </summary>
        public bool m_gotport;
        public int m_portnumber = 8;
        /// <summary>
        /// Background thread that runs make; a new build starts only when this is null or has
        /// finished.
        /// </summary>
        public System.Threading.Thread procthread;


        /// <summary>
        /// Board settings written into the wrapper and the Makefile. They start as the atmega328p
        /// values and keep the last matched board when a solve selects none.
        /// </summary>
        public string FFF_CPU = "16000000";
        public string FFMCU = "atmega328p";
        public string FF_ioname = "#define __AVR_ATmega328P__";

        /// <summary>
        /// Shared start info for make.exe. BakeToBoard fills in the arguments and working folder
        /// before each build, and LaunchProccess starts it.
        /// </summary>
        ProcessStartInfo psi = new ProcessStartInfo("make.exe");

        /// <summary>
        /// Set while LaunchProccess is starting and waiting on make, so a second call during that
        /// time returns at once.
        /// </summary>
        private bool running = false;

        public ArduinoBake()
            : base("Upload To I/O Board", "Upload I/O",
                "Upload an Arduino sketch to an I/O board.  This component requires WinAVR to be installed on your computer " + "in order to properly upload a file to your board.  You can download the latest version of " + 
                "WinAVR at http://winavr.sourceforge.net/index.html",
                "Firefly", "Arduino & I/O Boards")
        {
            // Only the first construction resolves the assembly folder and loads the XML settings;
            // the static values then serve every later instance.
            if (first)
            {
                fireflypath = base.GetType().Assembly.CodeBase;
                fireflypath = Path.GetDirectoryName(fireflypath);
                LoadXMLSettings();
            }

            // The arduino.exe check is skipped during the first construction, because first is
            // still true here. Each later construction prompts again while the file is missing.
            if (!first && !File.Exists(ArduinoExePath + "/arduino.exe"))
            {
                if (MessageBox.Show("Woops!  Well, this is embarrassing.  It seems that we couldn't locate the arduino.exe file.  " +
                "The root Arduino folder must be provided in order to upload sketches to your board.  Would you like to locate it manually?", "arduino.exe not found", 
                MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    OpenFileDialog open = new OpenFileDialog();
                    open.Title = "Locate arduino.exe file";
                    open.Filter = "arduino files (arduino.exe)|arduino.exe";
                    open.FilterIndex = 1;

                    // Only the folder of the chosen arduino.exe is stored, as the Arduino root,
                    // and it is saved so that later sessions load it.
                    if (open.ShowDialog() == DialogResult.OK)
                    {
                        string fname = Path.GetFullPath(open.FileName);
                        string dir = Path.GetDirectoryName(fname);
                        ArduinoExePath = dir;
                        ArduinoExePath = ArduinoExePath.Replace('\\', '/');

                        SaveXMLSettings();
                    }
                }
            }

            first = false;
        }

        public override void CreateAttributes()
        {
            // Uses the Minibutton attributes in place of the default component look.
            m_attributes = new Minibutton(this);
        }

        /// <summary>
        /// Three inputs: sketch path (index 0), port number (1) and a Board_Select parameter (2)
        /// whose persistent data starts at 0.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("File Path", "Path", "File path to the Arduino code you would like to upload", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Port Number", "Port", "Port Number", GH_ParamAccess.item);

            Board_Select p3 = new Board_Select();
            p3.SetPersistentData(0);
            
            pManager.AddParameter(p3, "Arduino Board", "Board", "Right-click to select the Arduino board.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        /// <summary>
        /// Casts the board parameter to Board_Select and returns its Uno flag. A null parameter
        /// gives false, and any other parameter type throws InvalidCastException. Each Get...State
        /// method below follows the same pattern for its own flag.
        /// </summary>
        public bool GetUnoState(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.Uno)
                return b.Uno;
            return false;
        }

        public bool GetMega2560State(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.Mega2560)
                return b.Mega2560;
            return false;
        }

        public bool GetDuem328State(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.Duem328)
                return b.Duem328;
            return false;
        }

        public bool GetDuem168State(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.Duem168)
                return b.Duem168;
            return false;
        }

        public bool GetMega1280State(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.Mega1280)
                return b.Mega1280;
            return false;
        }

        public bool GetMiniState(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.Mini)
                return b.Mini;
            return false;
        }

        public bool GetFioState(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.Fio)
                return b.Fio;
            return false;
        }

        public bool GetBT328State(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.BT328)
                return b.BT328;
            return false;
        }

        public bool GetBT168State(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.BT168)
                return b.BT168;
            return false;
        }

        public bool GetLilyPad328State(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.LilyPad328)
                return b.LilyPad328;
            return false;
        }

        public bool GetLilyPad168State(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.LilyPad168)
                return b.LilyPad168;
            return false;
        }

        public bool GetPro5V328State(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.Pro5V328)
                return b.Pro5V328;
            return false;
        }

        public bool GetPro5V168State(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.Pro5V168)
                return b.Pro5V168;
            return false;
        }

        public bool GetPro3V328State(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.Pro3V328)
                return b.Pro3V328;
            return false;
        }

        public bool GetPro3V168State(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.Pro3V168)
                return b.Pro3V168;
            return false;
        }

        public bool GetNG168State(IGH_Param param)
        {
            if (param == null)
                return false;

            Board_Select b = (Board_Select)param;
            if (b.NG168)
                return b.NG168;
            return false;
        }

        /// <summary>
        /// Reads the path and port. Only when both arrived does it walk the board flags in a fixed
        /// order and copy the first matching board's values into the three fields. Example: with
        /// Fio set and Uno, Mega2560, Duem328, Duem168, Mega1280 and Mini clear, FFF_CPU becomes
        /// 8000000 and FFMCU becomes atmega328p. No match shows a message box and leaves the
        /// previous values.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_String path = new GH_String();
            GH_Integer gp = new GH_Integer();

            //Get input from Param_String
            if (DA.GetData<GH_String>(0, ref path))
                m_fpath = path.Value;
            else m_fpath = null;

            //Get input from Param_Integer
            if (DA.GetData<GH_Integer>(1, ref gp))
            {
                m_gotport = true;
                m_portnumber = gp.Value;
            }
            else
                m_gotport = false;

            // Without both a path and a port, the board fields are left as they were.
            if (m_fpath != null && m_gotport)
                if (GetUnoState(this.Params.Input[2]))
                {
                    FFF_CPU = "16000000";
                    FFMCU = "atmega328p";
                    FF_ioname = "#define __AVR_ATmega328P__";
                }
                else if (GetMega2560State(this.Params.Input[2]))
                {
                    FFF_CPU = "16000000";
                    FFMCU = "atmega2560";
                    FF_ioname = "#define __AVR_ATmega2560__";
                }
                else if (GetDuem328State(this.Params.Input[2]))
                {
                    FFF_CPU = "16000000";
                    FFMCU = "atmega328p";
                    FF_ioname = "#define __AVR_ATmega328P__";
                }
                else if (GetDuem168State(this.Params.Input[2]))
                {
                    FFF_CPU = "16000000";
                    FFMCU = "atmega168";
                    FF_ioname = "#define __AVR_ATmega168__";
                }
                else if (GetMega1280State(this.Params.Input[2]))
                {
                    FFF_CPU = "16000000";
                    FFMCU = "atmega1280";
                    FF_ioname = "#define __AVR_ATmega1280__";
                }
                else if (GetMiniState(this.Params.Input[2]))
                {
                    FFF_CPU = "16000000";
                    FFMCU = "atmega168";
                    FF_ioname = "#define __AVR_ATmega168__";
                }
                else if (GetFioState(this.Params.Input[2]))
                {
                    // Fio, both LilyPad boards and both Pro 3V boards use 8000000 for FFF_CPU;
                    // every other board here uses 16000000.
                    FFF_CPU = "8000000";
                    FFMCU = "atmega328p";
                    FF_ioname = "#define __AVR_ATmega328P__";
                }
                else if (GetBT328State(this.Params.Input[2]))
                {
                    FFF_CPU = "16000000";
                    FFMCU = "atmega328p";
                    FF_ioname = "#define __AVR_ATmega328P__";
                }
                else if (GetBT168State(this.Params.Input[2]))
                {
                    FFF_CPU = "16000000";
                    FFMCU = "atmega168";
                    FF_ioname = "#define __AVR_ATmega168__";
                }
                else if (GetLilyPad328State(this.Params.Input[2]))
                {
                    FFF_CPU = "8000000";
                    FFMCU = "atmega328p";
                    FF_ioname = "#define __AVR_ATmega328P__";
                }
                else if (GetLilyPad168State(this.Params.Input[2]))
                {
                    FFF_CPU = "8000000";
                    FFMCU = "atmega168";
                    FF_ioname = "#define __AVR_ATmega168__";
                }
                else if (GetPro5V328State(this.Params.Input[2]))
                {
                    FFF_CPU = "16000000";
                    FFMCU = "atmega328p";
                    FF_ioname = "#define __AVR_ATmega328P__";
                }
                else if (GetPro5V168State(this.Params.Input[2]))
                {
                    FFF_CPU = "16000000";
                    FFMCU = "atmega168";
                    FF_ioname = "#define __AVR_ATmega168__";
                }
                else if (GetPro3V328State(this.Params.Input[2]))
                {
                    FFF_CPU = "8000000";
                    FFMCU = "atmega328p";
                    FF_ioname = "#define __AVR_ATmega328P__";
                }
                else if (GetPro3V168State(this.Params.Input[2]))
                {
                    FFF_CPU = "8000000";
                    FFMCU = "atmega168";
                    FF_ioname = "#define __AVR_ATmega168__";
                }
                else if (GetNG168State(this.Params.Input[2]))
                {
                    FFF_CPU = "16000000";
                    FFMCU = "atmega168";
                    FF_ioname = "#define __AVR_ATmega168__";
                }
                else
                    MessageBox.Show("No Board Selected");

           
        }

        /// <summary>
        /// The port is closed so the upload can use it, then reopened at its old baud rate once make
        /// has finished, on the build thread; this method does not wait for the build.
        /// </summary>
        public void BakeToBoard()
        {
            // Looks the port up by name, e.g. m_portnumber 5 gives COM5. If no such port exists,
            // nothing is written or run.
            Firefly.SerialPortWrapper port = Firefly.Module1.GetAPort("COM" + m_portnumber);

            if (port == null)
                return;

            // When the port is open, its baud rate is saved and the port is closed. 57600 is only
            // used when the port was not open, and in that case the port is not reopened.
            bool reopen = false;
            int baudrate = 57600;
            if (port.IsOpen)
            {
                reopen = true;
                baudrate = port.theBaudrate;
                port.ClosePort();
            }

            if (m_fpath != null)
            {
                // Example: m_fpath C:\sketches\Blink Test.pde gives filename Blink Test and folder
                // C:\sketches.
                string name = Path.GetFullPath(m_fpath);
                string filename = Path.GetFileNameWithoutExtension(name);
                string folder = Path.GetDirectoryName(name);

                

                // Needs both a file name and a containing folder; otherwise nothing is generated,
                // though the port is still reopened below.
                if (filename.Length > 0 && folder != null && folder != String.Empty)
                {
                    // Spaces become underscores so the name used as FFTARGET and as the .cpp file
                    // name has none; Blink Test becomes Blink_Test.
                    filename = filename.Replace(' ', '_');

                    // Build files go into a folder named after the sketch, and a subfolder is
                    // created when the last folder piece differs. C:\sketches ends in sketches,
                    // not Blink_Test, so files go into C:\sketches\Blink_Test; a sketch already in
                    // C:\Blink_Test stays there. The comparison uses the underscored name.
                    string[] pieces = folder.Split(Path.DirectorySeparatorChar);

                    if (pieces != null && pieces.Length > 0)
                    {
                        //IF FOLDER DOES NOT EQUAL FILENAME
                        if (pieces[pieces.Length - 1] != filename)
                        {
                            folder = folder + "\\" + filename;
                            Directory.CreateDirectory(folder);
                        }
                    }

                    // The sketch is read line by line from its full path. A read failure is only
                    // logged to the console, leaving the list empty or partial, and the wrapper is
                    // still written.
                    List<string> filelines = new List<string>();

                    try
                    {
                        using (StreamReader sr = new StreamReader(name))
                        {
                            String line;

                            while ((line = sr.ReadLine()) != null)
                                filelines.Add(line);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("The file could not be read.");
                        Console.WriteLine(ex.Message);
                    }

                    // This file is overwritten on each call.
                    string cppfile = folder + "\\" + filename + ".cpp";

                    using (StreamWriter writer = new StreamWriter(cppfile))
                    {
                        // The board's #define comes first so it is in effect before Arduino.h is
                        // included. Then come a __cxa_pure_virtual stub, the include, the sketch
                        // text unchanged, and a main that calls init and setup once and loop
                        // forever.
                        writer.WriteLine(FF_ioname);
                        writer.WriteLine("extern \"C\" void __cxa_pure_virtual() { while (1); }");
                        writer.WriteLine("#include \"Arduino.h\"");

                        foreach (string s in filelines)
                            writer.WriteLine(s);

                        writer.WriteLine();
                        writer.WriteLine("int main(void)");
                        writer.WriteLine("{");
                        writer.WriteLine("\tinit();");
                        writer.WriteLine("\tsetup();");
                        writer.WriteLine("\tfor (;;)");
                        writer.WriteLine("\t\tloop();");
                        writer.WriteLine("\treturn 0;");
                        writer.WriteLine("}");
                    }

                    //CREATE MAKEFILE
                    string makefile = folder + "\\Makefile";

                    using (StreamWriter writer = new StreamWriter(makefile))
                    {
                        writer.WriteLine("FFARDUINOTYPE = arduino");
                        writer.WriteLine("FFCOMPORT = COM" + m_portnumber);
                        writer.WriteLine("FFMCU = " + FFMCU);
                        // These paths are built by plain string joining, so ArduinoExePath has to
                        // use forward slashes to match the / separators appended here.
                        writer.WriteLine("FFARDUINODIR = " + ArduinoExePath + "/hardware/arduino/cores/arduino");
                        writer.WriteLine("FFLIBDIR = " + ArduinoExePath + "/libraries");
                        writer.WriteLine("FFF_CPU = " + FFF_CPU);
                        writer.WriteLine("FFTARGET = " + filename);
                        writer.WriteLine("FFTARGETDEP = dep/proxies");
                        // FFSRC lists seven C sources, each under dep/proxies; the trailing
                        // backslashes join them into one make value.
                        writer.WriteLine("FFSRC = $(FFTARGETDEP)/wiring.c \\");
                        writer.WriteLine("$(FFTARGETDEP)/wiring_digital.c \\");
                        writer.WriteLine("$(FFTARGETDEP)/wiring_analog.c \\");
                        writer.WriteLine("$(FFTARGETDEP)/wiring_pulse.c \\");
                        writer.WriteLine("$(FFTARGETDEP)/WInterrupts.c \\");
                        writer.WriteLine("$(FFTARGETDEP)/wiring_shift.c \\");
                        writer.WriteLine("$(FFTARGETDEP)/pins_arduino.c");
                        // FFCPPSRC names the sketch's .cpp and five copied C++ sources, again
                        // joined by trailing backslashes.
                        writer.WriteLine("FFCPPSRC = $(FFTARGET).cpp\\");
                        writer.WriteLine("$(FFTARGETDEP)/Print.cpp \\");
                        writer.WriteLine("$(FFTARGETDEP)/WString.cpp \\");
                        writer.WriteLine("$(FFTARGETDEP)/WMath.cpp \\");
                        writer.WriteLine("$(FFTARGETDEP)/HardwareSerial.cpp \\");
                        writer.WriteLine("$(FFTARGETDEP)/Servo.cpp");
                        writer.WriteLine("FFPROGRAMMER = arduino");

                        writer.WriteLine();
                        //MAKEFILE TARGETS
                        writer.WriteLine("begin:");
                        // The begin target creates dep/proxies and copies each listed core source
                        // into it, plus Servo.cpp from the libraries folder, so the build compiles
                        // local copies.
                        writer.WriteLine("\t@echo");
                        writer.WriteLine("\t@echo $(MSG_BEGIN)");
                        writer.WriteLine("\t@mkdir -p dep");
                        writer.WriteLine("\t@mkdir -p $(FFTARGETDEP)");

                        writer.WriteLine("\tcp $(FFARDUINODIR)/wiring.c $(FFTARGETDEP)/wiring.c");
                        writer.WriteLine("\tcp $(FFARDUINODIR)/wiring_digital.c $(FFTARGETDEP)/wiring_digital.c");
                        writer.WriteLine("\tcp $(FFARDUINODIR)/wiring_analog.c $(FFTARGETDEP)/wiring_analog.c");
                        writer.WriteLine("\tcp $(FFARDUINODIR)/wiring_pulse.c $(FFTARGETDEP)/wiring_pulse.c");
                        writer.WriteLine("\tcp $(FFARDUINODIR)/WInterrupts.c $(FFTARGETDEP)/WInterrupts.c");
                        writer.WriteLine("\tcp $(FFARDUINODIR)/wiring_shift.c $(FFTARGETDEP)/wiring_shift.c");
                        writer.WriteLine("\tcp $(FFARDUINODIR)/pins_arduino.c $(FFTARGETDEP)/pins_arduino.c");
                        writer.WriteLine("\tcp $(FFLIBDIR)/Servo/Servo.cpp $(FFTARGETDEP)/Servo.cpp");
                        writer.WriteLine("\tcp $(FFARDUINODIR)/WMath.cpp $(FFTARGETDEP)/WMath.cpp");
                        writer.WriteLine("\tcp $(FFARDUINODIR)/Print.cpp $(FFTARGETDEP)/Print.cpp");
                        writer.WriteLine("\tcp $(FFARDUINODIR)/HardwareSerial.cpp $(FFTARGETDEP)/HardwareSerial.cpp");
                        writer.WriteLine("\tcp $(FFARDUINODIR)/WString.cpp $(FFTARGETDEP)/WString.cpp");


                        // The rest of the Makefile is appended from the makeproto resource text.
                        writer.Write(Properties.Resources.makeproto);

                    }

                    

                        // A build starts only when no earlier build thread is alive; otherwise
                        // this call writes the files but runs nothing.
                        if (procthread == null || !procthread.IsAlive)
                        {
                            // make runs with the all argument in the sketch folder, through the
                            // shell, in a normal visible window.
                            psi.Arguments = "all";
                            psi.RedirectStandardOutput = false;
                            psi.WindowStyle = ProcessWindowStyle.Normal;
                            psi.UseShellExecute = true;
                            psi.WorkingDirectory = folder;

                            // The port is reopened once the upload is over, so it does not compete with it.
                            procthread = new System.Threading.Thread(() => { LaunchProccess(); if (reopen) port.OpenSerialPort(baudrate); });
                            // Background thread, so it does not keep the process alive on exit.
                            procthread.IsBackground = true;
                            procthread.Start();

                        }

                    
                    
                }



            }

            // When no build thread is alive, the port is reopened here at its saved baud rate.
            // This includes the cases where nothing was generated. A thread started above instead
            // reopens the port itself after make returns.
            if (reopen && (procthread == null || !procthread.IsAlive))
                port.OpenSerialPort(baudrate);

        }

        /// <summary>
        /// Starts make from psi and waits up to 60000 ms (one minute), then returns whether or not
        /// make has exited. The running flag is cleared afterwards on both the success and the
        /// failure path.
        /// </summary>
        public void LaunchProccess()
        {
            if (running)
                return;

            running = true;
            try
            {
                Process p = Process.Start(psi);
                p.WaitForExit(60000);
            }
            catch (Exception e)
            {
                // make could not be started, e.g. it is not on the path.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
            running = false;
        }

        /// <summary>
        /// Hidden, so the component is not shown on the toolbar panels.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.Icon_Baker;
            }
        }
        
        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{eda6204b-2f82-4de8-9fd4-c475a9224124}"); }
        }
    }
}

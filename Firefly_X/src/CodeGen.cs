/*
 * Turns a Grasshopper definition into an Arduino sketch. SolveInstance starts from the source
 * wired to the first input and calls MakeCode, which walks upstream recursively. While it builds
 * the loop body, it records the input, output and servo pins it meets and the names of functions
 * it cannot resolve. Only after that walk are the header, includes, function definitions, servo
 * globals, setup() and loop() assembled around the body. A static function manager, the Arduino
 * folder path and the last generated code are shared by every instance. The result is output and
 * can also be written to a .ino file with FFCasts.h beside it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Firefly.Core;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;

using Firefly;

namespace Firefly_X
{
	public class CodeGen : GH_Component
	{

	#region PATH INSTANTIATION        
		/// <summary>
		/// Reads the first arduinoPath element from the settings file under the roaming application
		/// data folder and turns its backslashes into forward slashes. A missing file or a missing
		/// element leaves ArduinoExePath unchanged, which is "" on first load.
		/// </summary>
		private static void LoadXMLSettings() 
		{
			string fireflySettings = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Grasshopper\\Libraries\\fireflysettings.xml";
			if (!System.IO.File.Exists(fireflySettings)) { return; }
			XmlDocument doc = new XmlDocument();
			XmlReader reader = XmlReader.Create(fireflySettings);
			doc.Load(reader);
			XmlNodeList xmlnodes = doc.GetElementsByTagName("arduinoPath");
			if (xmlnodes == null || xmlnodes.Count == 0) return;
			ArduinoExePath = xmlnodes[0].InnerText;
			ArduinoExePath = ArduinoExePath.Replace('\\', '/');
		}

		/// <summary>
		/// Rewrites the whole settings file: a fireflySettings root with a single arduinoPath child
		/// holding the current ArduinoExePath. Any write error is shown in a message box instead of
		/// being thrown into Grasshopper.
		/// </summary>
		private static void SaveXMLSettings()
		{
			string fireflySettings = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Grasshopper\\Libraries\\fireflysettings.xml";
			XmlDocument doc = new XmlDocument();
			XmlElement nodeSettings = doc.CreateElement("fireflySettings");
			doc.AppendChild(nodeSettings);
			XmlNode nodePath = doc.CreateElement("arduinoPath");
			nodeSettings.AppendChild(nodePath);
			nodePath.AppendChild(doc.CreateTextNode(ArduinoExePath));
			try
			{
				XmlWriter writer = XmlWriter.Create(fireflySettings);
				doc.WriteTo(writer);
				writer.Flush();
				writer.Close();
			}
			catch (Exception ex) { System.Windows.Forms.MessageBox.Show(ex.Message); }
		}
	#endregion

	#region MEMBERS

		/// <summary>
		/// Names of functions the manager could not resolve during the current solve; they are
		/// listed in a warning line of the sketch header.
		/// </summary>
		List<String> warningsanderrors = new List<string>();
		/// <summary>
		/// Raw nicknames of write pins driven by digitalWrite or analogWrite, so they may still end
		/// in '~'. Duplicates are skipped.
		/// </summary>
		List<String> m_outputpins = new List<string>();
		/// <summary>
		/// Nicknames of read-component outputs, already passed through FixParamName, so they double
		/// as variable names in loop(). Duplicates are skipped.
		/// </summary>
		List<String> m_inputpins = new List<string>();
		/// <summary>
		/// Pin numbers driven through Servo objects, without duplicates; each one becomes a global
		/// "Servo servoN" and an attach call in setup().
		/// </summary>
		List<int> m_servopins = new List<int>();

		/// <summary>
		/// Last sketch generated by any instance; the code editor opens with this text.
		/// </summary>
		public static string codestr { get; set; }

		public static FFCodeEditor FFCodeEdit { get; set; }
	#endregion

	#region CONSTRUCTOR
		/// <summary>
		/// Initializes a new instance of the CodeGen class.
		/// </summary>
		public CodeGen() : base("Code Generator", "CodeGen", "This component will attempt to convert a Grasshopper\r\ndefinition into Arduino compatible code.  The code can be\r\nsimultaneously saved as a .ino file to be opened in the\r\nArduino IDE.", "Firefly", "Arduino & I/O Boards")
		{
			// Only the first construction records the plugin folder and loads the saved Arduino
			// path. Because first is static, the arduino.exe check below runs on the second and
			// later constructions.
			if (first)
			{
                fireflypath = GetType().Assembly.CodeBase;
                fireflypath = Path.GetDirectoryName(fireflypath);
				LoadXMLSettings();
			}
			// With ArduinoExePath "C:/Arduino", this tests for "C:/Arduino/arduino.exe"; an empty
			// path tests "/arduino.exe".
			if(!first && !System.IO.File.Exists(ArduinoExePath + "/arduino.exe"))
			{
				if (System.Windows.Forms.MessageBox.Show("Woops!  Well, this is embarrassing.  It seems that we couldn't locate the arduino.exe file.  The root Arduino folder must be provided in order to upload sketches to your board.  Would you like to locate it manually?", "arduino.exe not found", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					OpenFileDialog ofdArduinoExe = new OpenFileDialog();
					ofdArduinoExe.Title = "Locate arduino.exe file";
					ofdArduinoExe.Filter = "arduino files (arduino.exe)|arduino.exe";
					ofdArduinoExe.FilterIndex = 1;
					if (ofdArduinoExe.ShowDialog() == DialogResult.OK)
					{
						string file = System.IO.Path.GetFullPath(ofdArduinoExe.FileName);
						// Only the folder is kept, with forward slashes, and it is persisted at
						// once so later sessions load it in the constructor.
						ArduinoExePath = Path.GetDirectoryName(file);
						ArduinoExePath = ArduinoExePath.Replace('\\', '/');
						SaveXMLSettings();
					}
				}
			}
			first = false;
			// One manager with the default functions is created for the process and reused by
			// every instance and every solve.
			if (s_fman == null)
			{
				s_fman = new C_codefunctionmanager();
				s_fman.AddDefaultFunctions();
			}
		}
	#endregion

	#region INTERFACE
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddGenericParameter("Input", "Input", "Connect the 'out' message from one of the Uno/Mega Write components to generate the code.", GH_ParamAccess.item);
			pManager.AddTextParameter("File Path", "Path", "File path to save the code. Note: This component will save the code with the arduino file extension .ino", GH_ParamAccess.item);
			// The path is optional; without it the code is only sent to the output and to codestr.
			pManager[1].Optional = true;
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddTextParameter("Code", "Code", "Arduino Compatible Code", GH_ParamAccess.item);
		}
	#endregion

	#region MENUS AND COMPONENT EDITOR
		public override void CreateAttributes()
		{
			m_attributes = new CodeGenEditor(this);
		}

		protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
		{
			base.AppendAdditionalComponentMenuItems(menu);
			Menu_AppendItem(menu, "Open in Firefly Code Editor", Menu_LaunchEditor, Firefly_X.Properties.Resources.Icon_Notepad);
			Menu_AppendSeparator(menu);
		}

		public void Menu_LaunchEditor(Object sender, EventArgs e)
		{
			// A new editor is created only when none is open. If one is already open, nothing
			// happens, so its text is not refreshed with the newest code.
			if (FFCodeEdit == null || FFCodeEdit.IsDisposed)
			{
				FFCodeEdit = new FFCodeEditor();
				FFCodeEdit.textEditorControl1.Text = codestr;
				FFCodeEdit.titlename = "Untitled.ino Firefly Code Editor";
				FFCodeEdit.Text = FFCodeEdit.titlename;
				FFCodeEdit.Show(Rhino.RhinoApp.MainWindow());
			}
		}
	#endregion
	
	#region EMIT CODE
		private static bool first = true;
		public static String ArduinoExePath = "";
		public static String fireflypath = "";

		/// <summary>
		/// These four helpers append the fixed opening and closing text of setup() and loop().
		/// SolveInstance must call each Begin before its End, with the section contents appended in
		/// between.
		/// </summary>
		private void BeginSetUp(ref string _c)
		{
			_c = _c + "\r\nvoid setup() {\r\n";
		}

		private void EndSetUp(ref string _c)
		{
		   _c = _c + "}\r\n";
		}

		private void BeginLoop(ref string _c)
		{
			_c = _c + "\r\nvoid loop() {\r\n";
		}

		private void EndLoop(ref string _c)
		{
			_c = _c + "}\r\n";
		}
	
		protected override void SolveInstance(IGH_DataAccess DA)
		{
            // The manager is static and shared, so its included flags are reset before this walk
            // marks functions again.
            s_fman.ResetIncludedFlags();

			string code = "";
			string final = "";
			m_outputpins.Clear();
			m_inputpins.Clear();
			m_servopins.Clear();
			warningsanderrors.Clear();

			DateTime t0 = DateTime.Now;
			// With nothing wired to the input, code stays empty and the sketch still gets a
			// header, includes and empty setup()/loop() bodies.
			if (Params.Input[0].SourceCount > 0)
			{
				// This walk must come first: the pin lists and warnings it fills drive every
				// section appended below.
				MakeCode(Params.Input[0].Sources[0], ref code);
			}

			final += "/*\r\nFirefly Code Generator by Jordan Lee" + "\r\nCopyright 2011 All Rights Reserved\r\nCode Generated on " + t0 + "\r\nSpecial thanks to Chris Morgan.\r\nFor more information visit: www.codegen-project.example\r\n*/\r\n";

			// Missing names are joined with ", ", so ["A","B"] gives "A, B", with no separator
			// after the last.
			if(warningsanderrors.Count > 0)
			{
				int i = 0;
				final += "\r\n//WARNING: The following functions were not found: ";
				for (i = 0; i < warningsanderrors.Count; i++)
				{
					final += warningsanderrors[i];
					if (i < warningsanderrors.Count - 1)
					{
						final += ", ";
					}
				}
				final += "\r\n";
			}
			final += "\r\n";

			final += "#include \"FFCasts.h\"\r\n";

			// Servo.h is included only when at least one write pin was set to servo mode during
			// the walk.
			if (m_servopins.Count > 0) 
			{
				final += "#include <Servo.h>\r\n";
			}

			if(s_fman.AreThereAnyFunctions())
			{
				final += "\r\n//******************* Begin Function Definitions *******************\r\n";
                s_fman.AddIncludedFunctionCode(ref final);
				final += "\r\n//******************** End Function Definitions ********************\r\n";
			}

			// Servo objects are globals so both setup() and loop() can reach them; pin 9 gives
			// "Servo servo9;".
			if (m_servopins.Count > 0)
			{
				final += "\r\n";
				for (int q = 0; q < m_servopins.Count; q++)
				{
					final = final + "Servo servo" + m_servopins[q].ToString() + ";\r\n";
				}
			}

			BeginSetUp(ref final);

			// Function setup code comes before servo attaches and pinMode calls inside setup().
			s_fman.AddFunctionSetUpCode(ref final);

			if (m_servopins.Count > 0)
			{
				for (int q = 0; q < m_servopins.Count; q++)
				{
					final += "  servo" + m_servopins[q].ToString() + ".attach(" + m_servopins[q].ToString() + ");\r\n";
				}
			}

			DigitalPinIOSetup(ref final);

			EndSetUp(ref final);

			BeginLoop(ref final);

			//Because of the way Grasshopper (deSolution) works, the order of declaration of the
			//variables requires that we go through the vpins and rpins first
			AddReadPinLoopCode(ref final);

			// The body from MakeCode follows the pin reads, so every read variable is declared
			// before it is used.
			final += code;

			EndLoop(ref final);

			DA.SetData(0, final);

            codestr = final;

			GH_String path = new GH_String();
			bool gotpath = DA.GetData(1, ref path);

			if (gotpath)
			{
				if (path.Value.Length > 0)
				{
					// Example: "C:\work\my sketch.txt" gives fn "my_sketch" and fp "C:\work".
					string afp = System.IO.Path.GetFullPath(path.Value);
					// The user's extension is dropped; the file always gets ".ino".
					string fn = System.IO.Path.GetFileNameWithoutExtension(afp);
					string fp = System.IO.Path.GetDirectoryName(afp);

					if (fn.Length > 0 && fp != null && fp != string.Empty)
					{
						//replace spaces
						fn = fn.Replace(' ', '_');
						string[] splits = fp.Split(System.IO.Path.DirectorySeparatorChar);
						if (splits != null && splits.Length > 0)
						{
							// The Arduino IDE expects a sketch inside a folder of the same name,
							// so a subfolder named after the sketch is added unless the target
							// folder already has that name. With the example above, the files go
							// to "C:\work\my_sketch\".
							if (splits[splits.Length - 1] != fn)
							{
								fp = fp + "\\" + fn;
				
								System.IO.Directory.CreateDirectory(fp);
							}

							string filePath = fp + "\\" + fn + ".ino";
							StreamWriter writer = new StreamWriter(filePath);
							writer.Write(final);
							writer.Close();

							// The generated code includes "FFCasts.h", so the header is copied
							// next to the .ino file on every save, overwriting any earlier copy.
							string castFilePath = fp + "\\FFCasts.h";
							StreamWriter castWriter = new StreamWriter(castFilePath);
							castWriter.Write(Firefly_X.Properties.Resources.FFCasts);
							castWriter.Close();
						}
					}
				}
			}
		}

		/// <summary>
		/// Emits pinMode calls in setup(). Only pins whose name starts with 'D' get one, so analog
		/// reads get none. A name must be at least four characters long, or Remove throws. Whatever
		/// follows the first four characters must parse as an integer, or the pin is silently
		/// skipped.
		/// </summary>
		private void DigitalPinIOSetup(ref string _c)
		{
			int i = 0;
			int j = 0;

			//input pins
			while (i < m_inputpins.Count)
			{
				if (int.TryParse(m_inputpins[i].Remove(0, 4), out j))
				{
					if (m_inputpins[i][0] == 'D')
					{
						_c = _c + "  pinMode(" + j.ToString() + ", INPUT);\r\n";
					}
				}
				i = i + 1;
			}

			i = 0;

			//output pins
			while (i < m_outputpins.Count)
			{
				string vpin = m_outputpins[i];
				// Output nicknames are stored raw, so a trailing '~' is removed first; otherwise
				// the number would not parse and the pin would get no pinMode.
				if (vpin[vpin.Length - 1] == '~')
				{
					vpin = vpin.Remove(vpin.Length - 1);
				}
				if (int.TryParse(vpin.Remove(0, 4), out j))
				{
					if (vpin[0] == 'D')
					{
						_c = _c + "  pinMode(" + j.ToString() + ", OUTPUT);\r\n";
					}
				}
				i = i + 1;
			}
		}

		/// <summary>
		/// Declares one int per read pin at the top of loop(), named after the fixed nickname,
		/// using analogRead for 'A' names and digitalRead for 'D' names. Names with other first
		/// letters are referenced in the body but never declared.
		/// </summary>
		private void AddReadPinLoopCode(ref string _c)
		{
			for(int i = 0; i < m_inputpins.Count; i++)
			{
                int j = 0;
				if (int.TryParse(m_inputpins[i].Remove(0, 4), out j))
				{
					if (m_inputpins[i][0] == 'A')
					{
						_c += "  int " + m_inputpins[i] + " = analogRead(" + j.ToString() + ");\r\n";
					}
					else if (m_inputpins[i][0] == 'D')
					{
						_c += "  int " + m_inputpins[i] + " = digitalRead(" + j.ToString() + ");\r\n";
					}
				}
			}
		}

		/// <summary>
		/// Makes a name usable as a C identifier by turning spaces and '~' into '_'; "a b~" becomes
		/// "a_b_".
		/// </summary>
		private string FixParamName(string _s)
		{
			string v = _s.Replace(' ', '_');
			//Necessary specifically because of the way Arduino handles PWM pins
			v = v.Replace('~', '_');
			return v;
		}

		/// <summary>
		/// Asks the shared manager to open a call for the fixed name and may append text to _code.
		/// A null result means the name is unknown: it raises a Grasshopper warning and records the
		/// name for the sketch header. The caller still recurses and still calls EndFunctionCall.
		/// </summary>
		private C_codefunction StartFunctionCall(string _s, ref string _code, params object[] _p)
		{
			string vname = FixParamName(_s);
            C_codefunction codefunction = s_fman.StartFunctionCall(vname, ref _code, _p);

			if (codefunction == null)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "function not found : " + vname);
				warningsanderrors.Add(vname);
			}

            return codefunction;
		}

        private void EndFunctionCall(ref string _code)
		{
            s_fman.EndFunctionCall(ref _code);
		}

		/// <summary>
		/// Gets the pin number from a nickname by trimming trailing '~' and then dropping the first
		/// four characters. For "Dxyz9~" this gives "9", so 9. Text that is not numeric after that
		/// gives -1, and a nickname shorter than four characters makes Remove throw.
		/// </summary>
		private int GetPinNumber(string _s)
		{
            string v = _s.TrimEnd('~');
            v = v.Remove(0, 4);
            int num;
            if (int.TryParse(v, out num))
            {
                return num;
            }
            return -1;
		}

		/// <summary>
		/// Appends the Arduino expression for one parameter to _c and recurses through its sources.
		/// Free-standing parameters and component inputs become literals or casts. Read-component
		/// outputs become variable names. Write components become one statement per wired pin. Any
		/// other component becomes a function call whose arguments come from its inputs.
		/// </summary>
		private void MakeCode(IGH_Param _par, ref string _c)
		{
			if (_par == null)
			{
				return;
			}
			if (_par.Kind == GH_ParamKind.floating || _par.Kind == GH_ParamKind.input) // this is a parameter
			{	// GH_ParamKind{ unknown, floating, input, output, hidden, estranged}

				if (_par is Param_Boolean) 
				{
					Param_Boolean b = _par as Param_Boolean;
					// With no data, a default literal is emitted so the surrounding call still has
					// an argument.
					if (b.VolatileDataCount == 0)
					{
						_c += "false";
						return;
					};
					// A floating parameter fed by something is cast around its source's code, e.g.
					// "(boolean)(x)". The first item of the first branch is read only when it has
					// no source.
					if (_par.Kind == GH_ParamKind.floating && _par.SourceCount != 0)
					{
						_c += "(boolean)(";
						MakeCode(_par.Sources[0], ref _c);
						_c += ")";
						return;
					}
					GH_Boolean gb = b.VolatileData.get_Branch(0)[0] as GH_Boolean;
					if (gb.Value)
					{
						_c += "true";
						return;
					}
					_c += "false";
					return;
				}

				if (_par is GH_BooleanToggle) 
				{
					GH_BooleanToggle b = _par as GH_BooleanToggle;
					_c += b.Value ? "true" : "false";
					return;
				}

				if (_par is GH_ButtonObject) 
				{
					GH_ButtonObject b = _par as GH_ButtonObject;
					_c += b.ButtonDown ? "true" : "false";
					return;
				}

				if (_par is Param_Number) // the parameter is a number
				{
					Param_Number n = _par as Param_Number;
					if (n.VolatileDataCount == 0)
					{
						_c += "0.0";
						return;
					}
					if (_par.Kind == GH_ParamKind.floating && _par.SourceCount != 0)
					{
						_c += "(double)(";
						MakeCode(_par.Sources[0], ref _c);
						_c += ")";
						return;
					}
					// Invariant culture keeps '.' as the decimal mark, so 2.5 never becomes "2,5"
					// on a comma locale, which would split a C argument in two.
					_c = _c + ((GH_Number)n.VolatileData.get_Branch(0)[0]).Value.ToString(CultureInfo.InvariantCulture);
					return;
				}

				if (_par is GH_NumberSlider) // the parameter is a number
				{
					GH_NumberSlider n = _par as GH_NumberSlider;
					_c = _c + n.Slider.Value.ToString(CultureInfo.InvariantCulture);
					return;
				}

				if (_par is GH_DialKnob)
				{ // the parameter is a number
					GH_DialKnob n = _par as GH_DialKnob;
					_c = _c + n.Value.ToString(CultureInfo.InvariantCulture);
					return;
				}

				if (_par is Param_Integer) // the parameter is an integer
				{
					Param_Integer i = _par as Param_Integer;
					if (i.VolatileDataCount == 0)
					{
						_c += "0";
						return;
					}
					if (_par.Kind == GH_ParamKind.floating && _par.SourceCount != 0)
					{
						_c += "(int)(";
						MakeCode(_par.Sources[0], ref _c);
						_c += ")";
						return;
					}
					_c = _c + i.VolatileData.get_Branch(0)[0].ToString();
					return;
				}

				if (_par is Param_Interval) // the param is an interval
				{
					Param_Interval i = _par as Param_Interval;
					if (i.VolatileDataCount == 0)
					{
						// When empty, two comma-separated numbers are emitted bare, without the
						// Interval( wrapper used below.
						_c += "0.0,1.0"; // interval as seed parameters
						return;
					}
					if (_par.Kind == GH_ParamKind.floating && _par.SourceCount != 0)
					{
						_c += "Interval(";
						MakeCode(_par.Sources[0], ref _c);
						_c += ")";
						return;
					}
					else
					{
						GH_Interval iS = i.VolatileData.get_Branch(0)[0] as GH_Interval;
						_c += "Interval(" + iS.Value.T0.ToString(CultureInfo.InvariantCulture) + "," + iS.Value.T1.ToString(CultureInfo.InvariantCulture) + ")"; // "interval(from, to)"
						return;
					}
				}

				if (_par is Param_String) // the parameter is a string
				{
					Param_String s = _par as Param_String;
					// Strings use persistent data, not volatile data, so only text typed into the
					// parameter is used, and it is emitted without quotes.
					if (s.PersistentDataCount == 0)
					{
						_c += "0";
						return;
					}
					_c = _c + s.PersistentData.get_DataList(0)[0].ToString();
					return;
				}

				if (_par is GH_Panel) // the param is a panel
				{
					GH_Panel p = _par as GH_Panel;
					// An unconnected panel's user text is pasted verbatim as code; a connected
					// panel is skipped over, and its source's code is emitted instead.
					if (p.SourceCount == 0)
					{
						_c = _c + p.UserText.ToString(); // user text typed into the panel, nothing Else
						return;
					}
					if (p.SourceCount > 0)
					{
						MakeCode(p.Sources[0], ref _c);
					}
				}
				else if (_par is Param_GenericObject) // the param is a generic object
				{
					Param_GenericObject g = _par as Param_GenericObject;
					if (g.PersistentDataCount == 0)
					{
						_c += "0";
						return;
					}
					_c = _c + g.PersistentData.get_DataList(0)[0].ToString();
					return;
				}
				else // this is just a parameter, could be used to return the name of an input
				{
					// Unrecognised parameters emit their own fixed name, so a bare parameter can
					// stand for a variable.
					_c = _c + FixParamName(_par.Name);
					return;
				}
			}
			else if (((_par.Attributes.Parent).DocObject as Uno_Read) != null ||
				  ((_par.Attributes.Parent).DocObject as Mega_Read) != null)
			{
				string vp = FixParamName(_par.NickName);
				_c = _c + vp;
				// Read outputs emit their variable name and register the pin so AddReadPinLoopCode
				// and DigitalPinIOSetup declare and configure it.
				if (!m_inputpins.Contains(vp))
					m_inputpins.Add(vp);
			}
			else if (((_par.Attributes.Parent).DocObject as Uno_Write) != null)
			{
				Uno_Write uw = (_par.Attributes.Parent).DocObject as Uno_Write;
				// Inputs from index 1 up to but not including the last are visited, and only wired
				// ones produce a statement. A PWM-type input picks digitalWrite, analogWrite or a
				// servo write from its mode. A servo-type input picks digitalWrite or a servo
				// write. Any other input uses digitalWrite.
				for (int i = 1; i < uw.Params.Input.Count-1; i++)
				{
					if (uw.Params.Input[i].SourceCount > 0)
					{
						int num = GetPinNumber(uw.Params.Input[i].NickName);
						_c += "  ";
						if (uw.Params.Input[i] is IntegerParameter_PWM)
						{
							IntegerParameter_PWM ipwm = uw.Params.Input[i] as IntegerParameter_PWM;
							if (ipwm.Digital)
							{
								_c += "digitalWrite(" + num.ToString() + ", ";
							}
							else if (ipwm.PWM)
							{
								_c += "analogWrite(" + num.ToString() + ", ";
							}
							else if (ipwm.Servo)
							{
								if (!m_servopins.Contains(num))
									m_servopins.Add(num);
								_c += "servo" + num.ToString() + ".write(";
							}
							// Servo pins are kept out of the output list, so they get no pinMode;
							// the Servo attach in setup() covers them.
							if (!ipwm.Servo)
							{
								if (!m_outputpins.Contains(uw.Params.Input[i].NickName))
									m_outputpins.Add(uw.Params.Input[i].NickName);
							}
						}
						else if (uw.Params.Input[i] is IntegerParameter_Servo)
						{
							IntegerParameter_Servo ipwm = uw.Params.Input[i] as IntegerParameter_Servo;
							if (ipwm.Digital)
							{
								_c += "digitalWrite(" + num.ToString() + ", ";
							}
							else if (ipwm.Servo)
							{
								if (!m_servopins.Contains(num))
									m_servopins.Add(num);
								_c += "servo" + num.ToString() + ".write(";
							}
							if (!ipwm.Servo)
							{
								if (!m_outputpins.Contains(uw.Params.Input[i].NickName))
									m_outputpins.Add(uw.Params.Input[i].NickName);
							}
						}
						else
						{
							if (!m_outputpins.Contains(uw.Params.Input[i].NickName))
								m_outputpins.Add(uw.Params.Input[i].NickName);
							_c += "digitalWrite(" + num.ToString() + ", ";
						}

						// The wired source supplies the value argument; a servo on pin 9 fed by a
						// slider at 90 yields "  servo9.write(90);".
						MakeCode(uw.Params.Input[i].Sources[0], ref _c);

						_c += ");\r\n";
					}
				}
			}	
			else if ((_par.Attributes.Parent.DocObject as GH_Component) != null && (_par.Attributes.Parent.DocObject as Mega_Write) != null)
			{
				Mega_Write uw = (_par.Attributes.Parent.DocObject as Mega_Write);
				// Mirrors the Uno_Write branch exactly: the same index range, the same modes per
				// parameter type, and the same pin bookkeeping.
				for (int i = 1; i < uw.Params.Input.Count - 1; i++)
				{
					if (uw.Params.Input[i].SourceCount > 0)
					{
						int num = GetPinNumber(uw.Params.Input[i].NickName);
						_c += "  ";
						if (uw.Params.Input[i] is IntegerParameter_PWM)
						{
							IntegerParameter_PWM ipwm = uw.Params.Input[i] as IntegerParameter_PWM;
							if (ipwm.Digital)
							{
								_c += "digitalWrite(" + num.ToString() + ", ";
							}
							else if (ipwm.PWM)
							{
								_c += "analogWrite(" + num.ToString() + ", ";
							}
							else if (ipwm.Servo)
							{
								if (!m_servopins.Contains(num))
									m_servopins.Add(num);
								_c += "servo" + num.ToString() + ".write(";
							}
							if (!ipwm.Servo)
							{
								if (!m_outputpins.Contains(uw.Params.Input[i].NickName))
									m_outputpins.Add(uw.Params.Input[i].NickName);
							}
						}
						else if (uw.Params.Input[i] is IntegerParameter_Servo)
						{
							IntegerParameter_Servo ipwm = uw.Params.Input[i] as IntegerParameter_Servo;
							if (ipwm.Digital)
							{
								_c += "digitalWrite(" + num.ToString() + ", ";
							}
							else if (ipwm.Servo)
							{
								if (!m_servopins.Contains(num))
									m_servopins.Add(num);
								_c += "servo" + num.ToString() + ".write(";
							}
							if (!ipwm.Servo)
							{
								if (!m_outputpins.Contains(uw.Params.Input[i].NickName))
									m_outputpins.Add(uw.Params.Input[i].NickName);
							}
						}
						else
						{
							if (!m_outputpins.Contains(uw.Params.Input[i].NickName))
								m_outputpins.Add(uw.Params.Input[i].NickName);
							_c += "digitalWrite(" + num.ToString() + ", ";
						}
						MakeCode(uw.Params.Input[i].Sources[0], ref _c);
						_c += ");\r\n";
					}
				}
			}
			else // this is a component and the default case
			{				
				int index = 0;
				if ((_par.Attributes.Parent.DocObject as GH_Component) != null)
				{
					GH_Component c = _par.Attributes.Parent.DocObject as GH_Component;
					// The output's position is passed on so the manager can tell which output of a
					// multi-output component is wanted; for a non-component owner it stays 0.
					index = c.Params.Output.LastIndexOf(_par);
				}

                C_codefunction codefunction = StartFunctionCall(_par.Attributes.Parent.DocObject.Name, ref _c, _par.Attributes.Parent.DocObject, new GH_Integer(index));

                int actual_input_counter = 0;
                bool call_up_stream = true;
                if (codefunction != null)
                {
                    // When the manager finds no function, call_up_stream stays true, so the inputs
                    // are still walked as arguments.
                    call_up_stream = codefunction.m_moveupstream;
                }

				if (call_up_stream && _par.Attributes.Parent.DocObject as GH_Component != null)
				{
					GH_Component c = _par.Attributes.Parent.DocObject as GH_Component;
					actual_input_counter = 0;
                    for (; actual_input_counter < c.Params.Input.Count; actual_input_counter++)
					{
						if (c.Params.Input[actual_input_counter].SourceCount > 0)
						{
							// A panel with no source of its own makes the input parameter itself
							// emit its value. A panel with a source is skipped, and that source is
							// walked directly.
							if (c.Params.Input[actual_input_counter].Sources[0] is GH_Panel)
							{
								GH_Panel p = c.Params.Input[actual_input_counter].Sources[0] as GH_Panel;
								if (p.SourceCount == 0)
								{
									MakeCode(c.Params.Input[actual_input_counter], ref _c);
								}
								else
								{
									MakeCode(p.Sources[0], ref _c);
								}

							}
							else
							{
								MakeCode(c.Params.Input[actual_input_counter].Sources[0], ref _c);
							}
						}
						else
						{
							// An unwired input still yields an argument from its own data or
							// default, so argument positions stay aligned.
							MakeCode(c.Params.Input[actual_input_counter], ref _c);
						}

						// Commas separate arguments; none follows the last, so two inputs give
						// "a,b".
						if (actual_input_counter != c.Params.Input.Count - 1)
						{
							_c = _c + ",";
						}
					}
				}

                // The call is closed even when the function was unknown or its inputs were not
                // walked.
                EndFunctionCall(ref _c);
			}
		}
	#endregion
		public override GH_Exposure Exposure
		{
			// Places the component in the seventh group of its toolbar panel.
			get { return GH_Exposure.septenary; }
		}

		protected override System.Drawing.Bitmap Icon
		{
			get
			{
				return Firefly_X.Properties.Resources.Icon_CodeGen2;
			}
		}

		public override Guid ComponentGuid
		{
			// Grasshopper matches saved definitions to this component by this identifier, so
			// changing it would break existing files.
			get { return new Guid("{fcfb18f0-bd6d-4a7a-9924-987557c26ff6}"); }
		}
		
		/// <summary>
		/// Created once by the first constructor and shared by all instances; SolveInstance needs
		/// it to be non-null.
		/// </summary>
		private static C_codefunctionmanager s_fman = null;
	}
}

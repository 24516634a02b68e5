/*
 * Keeps a name-keyed registry of code functions, each holding a snippet of generated C++ source
 * text, and uses it to write function calls and the bodies of the functions that were used into a
 * code string passed by reference. StartFunctionCall and EndFunctionCall must be called in
 * matching pairs. Each start pushes the looked-up function, or null for an unknown name, onto
 * m_callstack, and each end pops the most recent entry to close that call, so nested calls close
 * innermost first. After generation, AreThereAnyFunctions, AddFunctionSetUpCode and
 * AddIncludedFunctionCode visit only the functions whose IsIncluded is true and emit their
 * global-variable setup and their bodies. ResetIncludedFlags prepares every registered function
 * for a new pass and empties the call stack, while AddDefaultFunctions fills the registry with the
 * built-in math, boolean, smoothing, timing and comparison snippets.
 */
using System;
using System.Collections.Generic;

namespace Firefly_X
{
    public class C_codefunctionmanager // Code Function Manager
    {
        //private vars
        private Dictionary<string, C_codefunction> m_functions = new Dictionary<string, C_codefunction>();
        /// <summary>
        /// Holds the open calls, most recent last. An entry is null when StartFunctionCall did not
        /// find the name, so the stack depth equals the number of calls started and not yet ended.
        /// ResetIncludedFlags empties it, but Clear does not.
        /// </summary>
        public LinkedList<C_codefunction> m_callstack = new LinkedList<C_codefunction>(); // The function call-stack

        /// <summary>
        /// Starts with an empty registry, and GetFunction finds nothing until AddDefaultFunctions
        /// or AddNewFunction registers entries.
        /// </summary>
        public C_codefunctionmanager()
        {
        }
        // Reset the m_included flag on all functions
        public void ResetIncludedFlags()
        {
            // Each registered function gets ResetFunction followed by Initialize, in that order,
            // so every function begins the next generation pass from its starting state.
            foreach(KeyValuePair<string, C_codefunction> _item in m_functions)
            {
                _item.Value.ResetFunction();   // Change the flags
                _item.Value.Initialize();
            }
            // Any calls left open by an earlier pass are dropped here, so the next EndFunctionCall
            // cannot close a call that belongs to old output.
            m_callstack.Clear();
        }
        public void Clear()
        {
            // Only the registry is emptied and m_callstack keeps its entries. After this, every
            // GetFunction returns null, so later calls are written as plain name-and-parenthesis
            // text.
            m_functions.Clear();
        }
        // Add a function call to the code 
        public C_codefunction StartFunctionCall(string _fname, ref string _c, params object[] _p)
        {
            // A null result means the name is not registered. The call is still written, just
            // without the function's own formatting.
            C_codefunction _function = GetFunction(_fname);
            if(_function != null) // We really found the function
            {
                // The found function writes its own opening text into _c, using the extra
                // arguments in _p.
                _function.StartFunctionCall(ref _c, _p);
            }
            else // Could not find the function, write a plain call with its name
            {
                // For example, with _c equal to "y = " and the unknown name "Foo", _c becomes "y =
                // Foo(" and the matching EndFunctionCall adds the ")".
                _c = _c + _fname + "(";
            }
            // The function is pushed even when it is null, so the null entry later tells
            // EndFunctionCall to close a plain call. Skipping the push would make the next end pop
            // and close the enclosing call instead.
            m_callstack.AddLast(_function); // Add the function to the function callstack.
            return _function;
        }
        public C_codefunction EndFunctionCall(ref string _c)
        {
            // An end without a matching start still appends ")" so the parentheses in _c stay
            // balanced, and it returns null because there is no function to report.
            if(m_callstack.Count == 0) //Error stack is holding no functions!
            {
                _c += ")"; // Finish the call anyway
                return null;
            }

            // The last entry is the innermost open call. For Start("Addition"), Start("Foo"), End,
            // End with Foo unknown, the first End pops null and writes ")", and the second pops
            // Addition and lets it close its own call.
            C_codefunction _func = m_callstack.Last.Value;
            m_callstack.RemoveLast();

            if(_func == null) // unable to find the function so we only close the plain call
            {
                _c = _c + ")";
                return null;
            }
            else
            {
                // The function writes its own closing text, which may be more than a bare
                // parenthesis, and it is returned so the caller can see which call was closed.
                _func.EndFunctionCall(ref _c);
            }
            return _func;
        }
        // Find a code function by name in the m_functions dictionary
        public C_codefunction GetFunction(string _fname)
        {
            C_codefunction _function = null;
            // TryGetValue reports a missing name without throwing, so unknown names yield null,
            // but a null _fname makes Dictionary throw ArgumentNullException. Keys use the default
            // ordinal string comparison, so "addition" does not find "Addition".
            if(m_functions.TryGetValue(_fname, out _function))
            {
                return _function;
            }
            return null;
        }
        // Add a new function to the function manager (dictionary holder)
        public C_codefunction AddNewFunction(string _fname)
        {
            // Always creates the base C_codefunction type. Functions that need a subclass are
            // constructed directly and registered through AddFunction, as AddDefaultFunctions
            // does.
            C_codefunction _fitem = new C_codefunction();
            _fitem.m_functioname = _fname;
            // If the name is already registered, the dictionary keeps the earlier object and the
            // one returned here is not stored, so changes made to it do not reach GetFunction.
            AddFunction(_fitem);
            return _fitem;
        }
        // Add a function to the dictionary
        private bool AddFunction(C_codefunction _f)
        {
            // If the function does not have a name or if the function already exist

            if(_f == null || _f.m_functioname == null)
            {
                // A null object or a null name is rejected because the name is the dictionary key.
                return false;
            }

            // A duplicate name is skipped without error and the method still returns true, so true
            // means the name is present, not that this object was stored.
            if(!m_functions.ContainsKey(_f.m_functioname))
            {
                m_functions.Add(_f.m_functioname, _f);
            }
            return true;
        }
        // Function to determine if we need to create a special function block
        public bool AreThereAnyFunctions()
        {
            // Returns on the first included function, so at most one pass over the registry is
            // made.
            foreach(KeyValuePair<string, C_codefunction> _item in m_functions)
            {
                if(_item.Value.IsIncluded)
                    return true;
            }
            return false;
        }
        public void AddIncludedFunctionCode(ref string _c)
        {
            // For each included function, its global variables are written immediately before its
            // body, in the dictionary's enumeration order, keeping each function's globals next to
            // its code.
            foreach(KeyValuePair<string, C_codefunction> _item in m_functions)
            {
                if(_item.Value.IsIncluded) // If included is true append the function
                {
                    _item.Value.WriteGlobalVariables(ref _c);
                    _item.Value.AppendFunctionCode(ref _c);
                }
            }
        }
        public void AddFunctionSetUpCode(ref string _c)
        {
            foreach(KeyValuePair<string, C_codefunction> _item in m_functions)
            {
                if(_item.Value.IsIncluded) // If included is true append the function
                {
                    // Only global-variable initialization is written here, not function bodies. It
                    // walks the same included set as AddIncludedFunctionCode, so both outputs
                    // cover the same functions.
                    _item.Value.InitializeGlobalVariables(ref _c);
                }
            }
        }
        // Add the default set of functions to the manager
        public void AddDefaultFunctions()
        {
            // Every snippet below follows the same pattern: m_code starts with m_functiondesc, so
            // the generated source carries the description as a // comment directly above the
            // function. The leading \r\n in each description leaves a blank line between appended
            // functions. The generated text relies on millis() and a boolean type supplied by the
            // target platform.
            C_codefunction _f;
            //######################################################################################################################
            //##                                                     MATH                                                         ##
            //######################################################################################################################

            //_________________________________Remap Numbers_________________________________//
            _f = AddNewFunction("Remap_Numbers");
            _f.m_functiondesc = "\r\n" + "//Remap Number Function: Remap a value into a new numeric domain." + "\r\n";
            // Maps linearly from _in to _out. Remap_Numbers(5, (0,10), (0,100)) gives
            // (5-0)*(100-0)/(10-0)+0 = 50, and an input interval whose t0 equals t1 divides by
            // zero.
            _f.m_code = _f.m_functiondesc + "double Remap_Numbers(double x, Interval _in, Interval _out) {\r\n  return (x - _in.t0) * (_out.t1 - _out.t0) / (_in.t1 - _in.t0) + _out.t0;\r\n}\r\n";

            //_________________________________Addition_________________________________//
            _f = AddNewFunction("Addition");
            _f.m_functiondesc = "\r\n" + "//Addition Function: Add two numbers together." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Addition(double _v1, double _v2){\r\n  return _v1 + _v2;\r\n}\r\n";

            //_________________________________Subtraction_________________________________//
            _f = AddNewFunction("Subtraction");
            _f.m_functiondesc = "\r\n" + "//Subtraction Function: Subtract one number from another." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Subtraction(double _v1, double _v2){\r\n  return _v1 - _v2;\r\n}\r\n";

            //_________________________________Integer_Division_________________________________//
             _f = AddNewFunction("Integer_Division");
             _f.m_functiondesc = "\r\n" + "//Integer_Division Function: Mathematical Integer Division" + "\r\n";
             // int(...) truncates toward zero, so Integer_Division(7, 2) returns 3 and
             // Integer_Division(-7, 2) returns -3.
             _f.m_code = _f.m_functiondesc + "inline int Integer_Division(double _v1, double _v2){\r\n  return int(_v1 / _v2);\r\n}\r\n";

            //_________________________________Division_________________________________//
            _f = AddNewFunction("Division");
            _f.m_functiondesc = "\r\n" + "//Division Function: Divide one number into another." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Division(double _v1, double _v2){\r\n  return double(_v1 / _v2);\r\n}\r\n";

            //_________________________________Multiplication_________________________________//
            _f = AddNewFunction("Multiplication");
            _f.m_functiondesc = "\r\n" + "//Multiplication Function: Multiply two numbers." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Multiplication(double _v1, double _v2){\r\n  return _v1 * _v2;\r\n}\r\n";

            //_________________________________Absolute_________________________________//
            _f = AddNewFunction("Absolute");
            _f.m_functiondesc = "\r\n"+"//Absolute Function: Compute the absolute of a value." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Absolute(double _v1){\r\n  return abs(_v1);\r\n}\r\n";

            //_________________________________Negative_________________________________//
            _f = AddNewFunction("Negative");
            _f.m_functiondesc = "\r\n" + "//Negative Function: Compute the negative of a value." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Negative(double _v1){\r\n  return (-1.0 * _v1);\r\n}\r\n";

            //_________________________________Modulus_________________________________//
            _f = AddNewFunction("Modulus");
            _f.m_functiondesc = "\r\n" + "//Modulus Function: Divides two numbers and returns on the remainder." + "\r\n";
            // The remainder is built from a truncated quotient, so its sign follows the dividend.
            // Modulus(7.5, 2) gives 7.5 - 3*2 = 1.5, and Modulus(-7.5, 2) gives -7.5 - (-3)*2 =
            // -1.5.
            _f.m_code = _f.m_functiondesc + "double Modulus(double _v1, double _v2){\r\n  int result = static_cast<int>(_v1 / _v2);\r\n  return _v1 - static_cast<double>(result) * _v2;\r\n}\r\n";

            //_________________________________Square_________________________________//
            _f = AddNewFunction("Square");
            _f.m_functiondesc = "\r\n" + "//Square Function: Compute the square of a value." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Square(double _v1){\r\n  return (_v1 *_v1);\r\n}\r\n";

            //_________________________________Square_Root_________________________________//
            _f = AddNewFunction("Square_Root");
            _f.m_functiondesc = "\r\n" + "//Square Root Function: Compute the square root of a value." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Square_Root(double _v1){\r\n  return sqrt(_v1);\r\n}\r\n";

            //_________________________________Cube_________________________________//
            _f = AddNewFunction("Cube");
            _f.m_functiondesc = "\r\n" + "//Cube Function: Compute the cube of a value." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Cube(double _v1){\r\n  return (_v1 *_v1 * _v1);\r\n}\r\n";

            //_________________________________Cube_Root_________________________________//
            _f = AddNewFunction("Cube_Root");
            _f.m_functiondesc = "\r\n" + "//Cube_Root Function: Compute the cube root of a value." + "\r\n";
            // The root is taken as pow(x, 1/3), so for example Cube_Root(27) returns 3, up to
            // rounding.
            _f.m_code = _f.m_functiondesc + "inline double Cube_Root(double _v1){\r\n  double power = 1.0/3.0;\r\n  return pow(_v1, power);\r\n}\r\n";

            //_________________________________Logarithm_________________________________//
            _f = AddNewFunction("Logarithm");
            _f.m_functiondesc = "\r\n" + "//Logarithm Function: Compute the Base-10 logarithm of a value." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Logarithm(double _v1){\r\n  return log10(_v1);\r\n}\r\n";

            //_________________________________One_Over_X_________________________________//
            _f = AddNewFunction("One_Over_X");
            _f.m_functiondesc = "\r\n" + "//One_Over_X Function: Compute one over x." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double One_Over_X(double _v1){\r\n  return double(1.0/_v1);\r\n}\r\n";

            //_________________________________Degrees_________________________________//
            _f = AddNewFunction("Degrees");
            _f.m_functiondesc = "\r\n" + "//Degrees Function: Convert an angle specified in radians to degrees." + "\r\n";
            // The constant is pi to double precision, so Degrees(3.1415926535897931) returns 180
            // and Radians(180) below returns pi.
            _f.m_code = _f.m_functiondesc + "inline double Degrees(double _v1){\r\n  return _v1*(180.0/3.1415926535897931);\r\n}\r\n";

            //_________________________________Radians_________________________________//
            _f = AddNewFunction("Radians");
            _f.m_functiondesc = "\r\n" + "//Radians Function: Convert an angle specified in degrees to radians." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Radians(double _v1){\r\n  return _v1*(3.1415926535897931/180.0);\r\n}\r\n";

            //_________________________________Natural logarithm_________________________________//
            _f = AddNewFunction("Natural_logarithm");
            _f.m_functiondesc = "\r\n" + "//Natural Logarithm Function: Compute the natural logarithm of a value." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Natural_logarithm(double _v1){\r\n  return log(_v1);\r\n}\r\n";

            //_________________________________Power_________________________________//
            _f = AddNewFunction("Power");
            _f.m_functiondesc = "\r\n" + "//Power Function: Raise a value to a power." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Power(double _v1, double _v2){\r\n  return pow(_v1, _v2);\r\n}\r\n";

            //_________________________________Power of 10_________________________________//
            _f = AddNewFunction("Power_of_10");
            _f.m_functiondesc = "\r\n" + "//Power of 10 Function: Raise 10 to the power of N." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Power_of_10(double _v1){\r\n  return pow(10, _v1);\r\n}\r\n";

            //_________________________________Power of 2_________________________________//
            _f = AddNewFunction("Power_of_2");
            _f.m_functiondesc = "\r\n" + "//Power of 2 Function: Raise 2 to the power of N." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Power_of_2(double _v1){\r\n  return pow(2, _v1);\r\n}\r\n";

            //_________________________________Power of E_________________________________//
            _f = AddNewFunction("Power_of_E");
            _f.m_functiondesc = "\r\n" + "//Power of E Function: Raise E to the power of N." + "\r\n";
            // E is written as a double literal, so Power_of_E(1) returns e itself and
            // Power_of_E(0) returns 1.
            _f.m_code = _f.m_functiondesc + "inline double Power_of_E(double _v1){\r\n  return pow(2.7182818284590451, _v1);\r\n}\r\n";

            //_________________________________Factorial_________________________________//
            _f = AddNewFunction("Factorial");
            _f.m_functiondesc = "\r\n" + "//Factorial Function: Returns the factorial of an integer." + "\r\n";
            // The product is built in an unsigned long. An input of 0 or any negative value skips
            // the loop and returns 1, while Factorial(5) returns 1*2*3*4*5 = 120.
            _f.m_code = _f.m_functiondesc + "unsigned long Factorial(int _v1){\r\n  unsigned long result = 1;\r\n  for (int i=1; i<= _v1; i++) result *= i;\r\n  return result;\r\n}\r\n";

            //_________________________________Sine_________________________________//
            _f = AddNewFunction("Sine");
            _f.m_functiondesc = "\r\n" + "//Sine Function: Compute the sine of a value." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Sine(double _v1){\r\n  return sin(_v1);\r\n}\r\n";

            //_________________________________Cosine_________________________________//
            _f = AddNewFunction("Cosine");
            _f.m_functiondesc = "\r\n" + "//Cosine Function: Compute the cosine of a value." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Cosine(double _v1){\r\n  return cos(_v1);\r\n}\r\n";
 
            //_________________________________Tangent_________________________________//
            _f = AddNewFunction("Tangent");
            _f.m_functiondesc = "\r\n" + "//Tangent Function: Compute the tangent of a value." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double Tangent(double _v1){\r\n  return tan(_v1);\r\n}\r\n";
 
            //_________________________________Sinc_________________________________//
            _f = AddNewFunction("Sinc");
            _f.m_functiondesc = "\r\n" + "//Sinc Function: Compute the sinc (Sinus Cardinalis) of a value." + "\r\n";
            // Inputs with magnitude below 1E-32 return the limit value 1 instead of dividing
            // sin(0) by 0.
            _f.m_code = _f.m_functiondesc +  "double Sinc(double _v1){\r\n  if (abs(_v1) < 1E-32){\r\n    return 1;\r\n  }\r\n  return sin(_v1)/_v1;\r\n}\r\n";

            //_________________________________ArcCosine_________________________________//
            _f = AddNewFunction("ArcCosine");
            _f.m_functiondesc = "\r\n" + "//ArcCosine Function: Compute the angle whose cosine is the specified value." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double ArcCosine(double _v1){\r\n  return acos(_v1);\r\n}\r\n";

            //_________________________________ArcSine_________________________________//
            _f = AddNewFunction("ArcSine");
            _f.m_functiondesc = "\r\n" + "//ArcSine Function: Compute the angle whose sine is the specified value." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double ArcSine(double _v1){\r\n  return asin(_v1);\r\n}\r\n";

            //_________________________________ArcTangent_________________________________//
            _f = AddNewFunction("ArcTangent");
            _f.m_functiondesc = "\r\n" + "//ArcTangent Function: Compute the angle whose tangent is the specified value." + "\r\n";
            _f.m_code = _f.m_functiondesc + "inline double ArcTangent(double _v1){\r\n  return atan(_v1);\r\n}\r\n";

            //_________________________________Domain_________________________________//
            _f = AddNewFunction("Domain");
            _f.m_functiondesc = "\r\n" + "//Domain Function: Create a numeric domain from two numeric extremes." + "\r\n";
            // Builds an Interval from the two ends as given, without ordering them; Constrain
            // further down orders the ends itself.
            _f.m_code = _f.m_functiondesc + "Interval Domain(double _v1, double _v2){\r\n  return Interval(_v1, _v2);\r\n}\r\n";

            //_________________________________Minimum_________________________________//
            _f = AddNewFunction("Minimum");
            _f.m_functiondesc = "\r\n" + "//Minimum Function: Return the lesser of two items." + "\r\n";
            // On a tie the first argument is returned. Maximum below returns the second on a tie,
            // which is the same value.
            _f.m_code = _f.m_functiondesc + "double Minimum(double _v1, double _v2){\r\n  double result;\r\n  if (_v1 <= _v2){\r\n    result = _v1;\r\n  }else{\r\n    result = _v2;\r\n  }\r\n  return result;\r\n}\r\n";

           //_________________________________Maximum_________________________________//
            _f = AddNewFunction("Maximum");
            _f.m_functiondesc = "\r\n" + "//Maximum Function: Return the greater of two items." + "\r\n";
            _f.m_code = _f.m_functiondesc + "double Maximum(double _v1, double _v2){\r\n  double result;\r\n  if (_v1 <= _v2){\r\n    result = _v2;\r\n  }else{\r\n    result = _v1;\r\n  }\r\n  return result;\r\n}\r\n";

            //_________________________________Pi_________________________________//
            _f = AddNewFunction("Pi");
            _f.m_functiondesc = "\r\n" + "//Pi Function: Returns a factor of Pi." + "\r\n";
            // Returns the argument times pi, so Pi(2) is about 6.2832 and Pi(1) is pi itself.
            _f.m_code = _f.m_functiondesc + "inline double Pi(double _v1){\r\n  return (_v1 * 3.1415926535897931);\r\n}\r\n";

            //_________________________________Golden Ratio_________________________________//
            _f = AddNewFunction("Golden_Ratio");
            _f.m_functiondesc = "\r\n" + "//Golden Ratio Function: Returns a factor of the golden ratio (Phi)." + "\r\n";
            // (1 + sqrt(5)) / 2 is phi, so Golden_Ratio(1) is about 1.618 and Golden_Ratio(2)
            // about 3.236.
            _f.m_code = _f.m_functiondesc + "inline double Golden_Ratio(double _v1){\r\n  return ((_v1 * 0.5) * (1 + sqrt(5)));\r\n}\r\n";

            //######################################################################################################################
            //##                                                    BOOLEAN                                                       ##
            //######################################################################################################################

            //_________________________________Gate_And_________________________________//
            _f = AddNewFunction("Gate_And");
            _f.m_functiondesc = "\r\n" + "//Gate_And Function: Perform boolean conjunction (AND gate). Both inputs need to be True for the result to be True." + "\r\n";
            // The boolean gates spell out their truth tables with explicit branches into a local
            // result rather than returning the expression directly.
            _f.m_code = _f.m_functiondesc + "boolean Gate_And(boolean _v1, boolean _v2){\r\n  boolean result;\r\n  if (_v1 == true && _v2 == true){\r\n    result = true;\r\n  }else{\r\n    result = false;\r\n  }return result;\r\n}\r\n";

            //_________________________________Gate_Not_________________________________//
            _f = AddNewFunction("Gate_Not");
            _f.m_functiondesc = "\r\n" + "//Gate_Not Function: Perform boolean negation (NOT gate)." + "\r\n";
            _f.m_code = _f.m_functiondesc + "boolean Gate_Not(boolean _v1){\r\n  boolean result;\r\n  if (_v1 == true) result = false;\r\n  if (_v1 == false) result = true;\r\n  return result;\r\n}\r\n";

            //_________________________________Gate_Or_________________________________//
            _f = AddNewFunction("Gate_Or");
            _f.m_functiondesc = "\r\n" + "//Gate_Or Function: Perform boolean disjunction (OR gate). Only a single input has to be True for the result to be True." + "\r\n";
            _f.m_code = _f.m_functiondesc + "boolean Gate_Or(boolean _v1, boolean _v2){\r\n  boolean result;\r\n  if (_v1 == true || _v2 == true){\r\n    result = true;\r\n  }else{\r\n    result = false;\r\n  }return result;\r\n}\r\n";

            //_________________________________Gate_Xor_________________________________//
            _f = AddNewFunction("Gate_Xor");
            _f.m_functiondesc = "\r\n" + "//Gate_Xor Function: Perform boolean exclusive disjunction (XOR gate)." + "\r\n" + "//One and only one input must be True for the result to be True." + "\r\n";
            // Xor is written as inequality of the two inputs: true and false differ, so the result
            // is true, and two equal inputs give false.
            _f.m_code = _f.m_functiondesc + "boolean Gate_Xor(boolean _v1, boolean _v2){\r\n  boolean result;\r\n  if (_v1 == _v2){\r\n    result = false;\r\n  }else{\r\n    result = true;\r\n  }return result;\r\n}\r\n";

            //######################################################################################################################
            //##                                                  BOOLEAN GATES                                                   ##
            //######################################################################################################################

            //_________________________________Gate_And_Ternary_________________________________//
            _f = AddNewFunction("Gate_And_Ternary");
            _f.m_functiondesc = "\r\n" + "//Gate_And_Ternary Function: Perform ternary boolean conjunction (AND gate)." + "\r\n" + "//All inputs need to be True for the result to be True." + "\r\n";
            _f.m_code = _f.m_functiondesc + "boolean Gate_And_Ternary(boolean _v1, boolean _v2, boolean _v3){\r\n  boolean result;\r\n  if (_v1 == true && _v2 == true && _v3 == true){\r\n    result = true;\r\n  }else{\r\n    result = false;\r\n  }return result;\r\n}\r\n";

            //_________________________________Gate_Majority_________________________________//
             _f = AddNewFunction("Gate_Majority");
             _f.m_functiondesc = "\r\n" + "//Gate_Majority Function: Calculates the majority vote among three booleans." + "\r\n";
             // Booleans add as 0 or 1, so the average exceeds 0.5 exactly when at least two inputs
             // are true. Two trues give 2/3, about 0.667, and one gives 1/3, about 0.333.
             _f.m_code = _f.m_functiondesc + "boolean Gate_Majority(boolean _v1, boolean _v2, boolean _v3){\r\n  boolean result;\r\n  if ((_v1+_v2+_v3)/3.0 > 0.5){\r\n    result = true;\r\n  }else{\r\n    result = false;\r\n  }return result;\r\n}\r\n";

            //_________________________________Gate_Nand_________________________________//
            _f = AddNewFunction("Gate_Nand");
            _f.m_functiondesc = "\r\n" + "//Gate_Nand Function: Perform boolean alternative denial (NAND gate). This is an inverse AND gate." + "\r\n";
            _f.m_code = _f.m_functiondesc + "boolean Gate_Nand(boolean _v1, boolean _v2){\r\n  boolean result;\r\n  if (_v1 == true && _v2 == true){\r\n    result = false;\r\n  }else{\r\n    result = true;\r\n  }return result;\r\n}\r\n";

            //_________________________________Gate_Nor_________________________________//
             _f = AddNewFunction("Gate_Nor");
             _f.m_functiondesc = "\r\n" + "//Gate_Nor Function: Perform boolean joint denial (NOR gate). This is an inverse OR gate." + "\r\n";
             // Nor is the Or branch with its results swapped, so only two false inputs give true.
             _f.m_code = _f.m_functiondesc + "boolean Gate_Nor(boolean _v1, boolean _v2){\r\n  boolean result;\r\n  if (_v1 == true || _v2 == true){\r\n    result = false;\r\n  }else{\r\n    result = true;\r\n  }return result;\r\n}\r\n";

            //_________________________________Gate_Or_Ternary_________________________________//
             _f = AddNewFunction("Gate_Or_Ternary");
             _f.m_functiondesc = "\r\n" + "//Gate_Or_Ternary Function: Perform ternary boolean disjunction (Or gate)." + "\r\n";
             _f.m_code = _f.m_functiondesc + "boolean Gate_Or_Ternary(boolean _v1, boolean _v2, boolean _v3){\r\n  boolean result;\r\n  if (_v1 == true || _v2 == true || _v3 == true){\r\n    result = true;\r\n  }else{\r\n    result = false;\r\n  }return result;\r\n}\r\n";

            //_________________________________Gate_Xnor_________________________________//
            _f = AddNewFunction("Gate_Xnor");
            _f.m_functiondesc = "\r\n" + "//Perform boolean biconditional (XNOR gate)." + "\r\n" + "//Both inputs must be identical for the result to be True. Xnor is an inverse XOR gate." + "\r\n";
            _f.m_code = _f.m_functiondesc + "boolean Gate_Xnor(boolean _v1, boolean _v2){\r\n  boolean result;\r\n  if (_v1 == _v2){\r\n    result = true;\r\n  }else{\r\n    result = false;\r\n  }return result;\r\n}\r\n";

            //######################################################################################################################
            //##                                             DATA - DICTIONARY                                                    ##
            //######################################################################################################################

            //_________________________________Constrain_________________________________//
            _f = AddNewFunction("Constrain");
            _f.m_functiondesc = "\r\n" + "//Constrain Function: Constrains a number to a specific numeric range." + "\r\n";
            // The interval ends are ordered first, so a reversed interval works too. Constrain(15,
            // (10, 0)) sets _min to 0 and _max to 10 and returns 10, and Constrain(4, (10, 0))
            // returns 4.
            _f.m_code = _f.m_functiondesc + "double Constrain(double _v1, Interval _in){\r\n  double _min, _max, result;\r\n  if (_in.t0 < _in.t1){\r\n    _min = _in.t0;\r\n    _max = _in.t1;\r\n  }else{\r\n    _min = _in.t1;\r\n    _max = _in.t0;\r\n  }\r\n  if (_v1 < _min){\r\n    result = _min;\r\n  }else if (_v1 > _max){\r\n    result = _max;\r\n  }else{\r\n    result = _v1;\r\n  }return result;\r\n}\r\n";

            //_________________________________Smoothing_Moving_Average_________________________________//
            _f = new C_smoothcodefunction();
            // The name must be set before AddFunction because it is the dictionary key and a null
            // name is rejected.
            _f.m_functioname = "Smoothing_Moving_Average";
            AddFunction(_f);
            _f.m_functiondesc = "\r\n" + "//Smoothing Function: Smooth (or average) an incoming value based on (N) number of samples." + "\r\n";
            // Works as a circular buffer of _n samples: the oldest sample at *_index leaves the
            // running total, the new value enters it and takes that slot, and the index wraps to 0
            // at _n. The total is always divided by _n, so with _n = 4 and a zeroed list and
            // total, a first value of 8 returns 8/4 = 2. The list, index and total are passed by
            // pointer and persist between calls.
            _f.m_code = _f.m_functiondesc + "double Smoothing_Moving_Average(double _v1, int _n, double *_list, int *_index, double *_total){\r\n  *_total -= _list[*_index];\r\n  *_total += _v1;\r\n  _list[*_index] = _v1;\r\n  (*_index)++;\r\n  if (*_index >= _n) *_index = 0;\r\n  return *_total/(double)_n;\r\n}\r\n";

            //_________________________________Smoothing_Temporal_________________________________//
            _f = new C_smoothtempfunction();
            _f.m_functioname = "Smoothing_Temporal";
            AddFunction(_f);
            _f.m_functiondesc = "\r\n" + "//Smoothing Function: Returns a smoothed value that is the sum of the weighted average of the previous observations and the current value." + "\r\n";
            // Applies exponential smoothing: the new result is *_pval*_sf + _v1*(1-_sf), stored
            // back in *_pval. With _sf = 0.5, a previous 10 and an input of 20, the result is 5 +
            // 10 = 15, and an _sf near 1 follows the input slowly.
            _f.m_code = _f.m_functiondesc + "double Smoothing_Temporal(double _v1, double _sf, double *_pval){\r\n  *_pval *= _sf;\r\n  return *_pval += _v1 *(double)(1.0 - _sf);\r\n}\r\n";

            //_________________________________Counter_________________________________//
            _f = new C_Counter();
            _f.m_functioname = "Counter";
            AddFunction(_f);
            _f.m_functiondesc = "\r\n" + "//Counter Function: Count upwards and downwards." + "\r\n";
            // The count changes only while _s is true. It then steps by abs(_dt), upward when _dir
            // is true, is clamped to the interval ends t0 and t1, and is set to 0.0 when _r is
            // true, after the clamp. With interval (0, 10), count 9, _dir true and _dt -2, the
            // step gives 11 and the clamp returns 10. While _s is false, the stored count is
            // returned unchanged and _r has no effect.
            _f.m_code = _f.m_functiondesc + "double Counter(boolean _dir, double _dt, boolean _s, boolean _r, Interval _in, double *_cnt){\r\n  if(_s){\r\n    if(_dir) *_cnt = *_cnt + abs(_dt);\r\n    else if(!_dir) *_cnt = *_cnt - abs(_dt);\r\n    if(*_cnt >= _in.t1) *_cnt = _in.t1;\r\n    else if (*_cnt <= _in.t0) *_cnt = _in.t0;\r\n    if(_r) *_cnt = 0.0;\r\n  }\r\n  return *_cnt;\r\n}\r\n";

            //_________________________________Stop_Watch_________________________________//
            _f = new C_Stop_Watch();
            _f.m_functioname = "Stop_Watch";
            AddFunction(_f);
            // For example, started when millis() is 1000 and stopped at 1500, *_et becomes 0 +
            // 1500 - 1000 = 500. Starting again at 2000 and stopping at 2300 raises it to 800.
            _f.m_functiondesc = "\r\n" + "//Stop_Watch Function: Elapsed time in milliseconds since the stop watch was started." + "\r\n";
            // Times are only taken on a change of _s compared with the stored *_p: a start keeps
            // the time in *_t0 and a stop adds the run to *_et, as the Stop Watch component does.
            // *_p is updated last, so the next call compares against this one. _r zeroes the
            // elapsed value whatever _s is.
            _f.m_code = _f.m_functiondesc + "unsigned long Stop_Watch(boolean _s, boolean _r, unsigned long *_t, boolean *_p, unsigned long *_t0, unsigned long *_et){\r\n  if(_s != *_p){\r\n    if (_s){\r\n      *_t0 = millis();\r\n    }else if(!_s){\r\n      *_et = *_et + millis() - *_t0;\r\n    }\r\n  }\r\n  if (_r) *_et = 0;\r\n  *_p = _s;\r\n  return *_et;\r\n}\r\n";

            //_________________________________fade1function_________________________________//
            _f = new C_fade1function();
            _f.m_functioname = "Fader_One_Way";
            AddFunction(_f);
            _f.m_functiondesc = "\r\n" + "//Fader One Way: Fade between one value to another based on a time interval (ms)." + "\r\n";
            // Elapsed time since *_t0 drives three phases: a linear ramp from _min to _max over _t
            // ms, a hold at _max for _d ms, and then a restart that resets *_t0 and returns _min.
            // With _min 0, _max 255 and _t 1000, an elapsed 500 ms gives 500*255/1000 + 0 = 127.5.
            _f.m_code = _f.m_functiondesc +  "double Fader_One_Way(int _min, int _max, unsigned long _t, unsigned long _d, unsigned long *_t0) {\r\n  unsigned long et = millis() - *_t0;\r\n  if (et < _t)\r\n  {\r\n    return (double)(et)*(double)(_max - _min)/(double)_t + _min;\r\n  }\r\n  else if (et >= _t && et < _t + _d)\r\n  {\r\n    return _max;\r\n  }\r\n  else\r\n  {\r\n    *_t0 = millis();\r\n    return _min;\r\n  }\r\n}\r\n";

            //_________________________________fade2function_________________________________//
            _f = new C_fade2function();
            _f.m_functioname = "Fader_Two_Way";
            AddFunction(_f);
            _f.m_functiondesc = "\r\n" + "//Fader Two Way: Fade between a minimum and maximum value based on the fade in and fade out time interval (ms)." + "\r\n";
            // Runs four phases in a cycle: ramp up over _t1, hold _max for _d1, ramp down over
            // _t2, hold _min for _d2, then reset *_t0. The ramp-down expression reduces to _max
            // minus the ramp progress. With _min 0, _max 100, _t1 1000, _d1 500 and _t2 1000, an
            // elapsed 2000 ms is 500 ms into the ramp down and gives 100 - 50 = 50.
            _f.m_code = _f.m_functiondesc +  "double Fader_Two_Way(int _min, int _max, unsigned long _t1, unsigned long _t2, unsigned long _d1, unsigned long _d2, unsigned long *_t0) {\r\n  unsigned long et = millis() - *_t0;\r\n  if (et < _t1)\r\n  {\r\n    return (double)(et)*(double)(_max - _min)/(double)_t1 + _min;\r\n  }\r\n  else if (et >= _t1 && et < _t1 + _d1)\r\n  {\r\n    return _max;\r\n  }\r\n  else if (et >= _t1 + _d1 && et < _t1 + _d1 + _t2)\r\n  {\r\n    return _max - ((double)(et -_t1 - _d1)*(double)(_max - _min)/(double)_t2 + _min) + _min;\r\n  }\r\n  else if (et >= _t1 + _d1 + _t2 && et < _t1 + _d1 + _t2 + _d2)\r\n  {\r\n    return _min;\r\n  }\r\n  else\r\n  {\r\n    *_t0 = millis();\r\n    return _min;\r\n  }\r\n}\r\n";

            //_________________________________blinkfunction_________________________________//
            _f = new C_blinkfunction();
            _f.m_functioname = "Binary_Blink";
            AddFunction(_f);
            _f.m_functiondesc = "\r\n" + "//Binary Blink: Oscillates 0's and 1's based on an incoming pattern of integers." + "\r\n";
            // The output is 1 for the first _t ms after *_t0 and 0 for the next _t ms. Past that,
            // the timer restarts and the output returns to 1 only when _r is true; otherwise it
            // stays 0.
            _f.m_code = _f.m_functiondesc  + "int Binary_Blink(int _t, boolean _s, boolean _r, unsigned long *_t0) {\r\n  unsigned long et = millis() - *_t0;\r\n  if (et < _t)\r\n  {\r\n    return 1;\r\n  }\r\n  else if (et >= _t && et < _t * 2)\r\n  {\r\n    return 0;\r\n  }\r\n  else if (et > _t * 2 && _r == true)\r\n  {\r\n    *_t0 = millis();\r\n    return 1;\r\n  }\r\n  else\r\n  {\r\n    return 0;\r\n  }\r\n}\r\n";

            //######################################################################################################################
            //##                                             INTERFACE FUNCTIONS                                                  ##
            //######################################################################################################################

            //_________________________________State_Detection_________________________________//
            _f = new C_State_Detection();
            _f.m_functioname = "State_Detection";
            AddFunction(_f);
            _f.m_functiondesc = "\r\n" + "//State Detection Function: Used when you want to detect when something has switched from LOW to HIGH (0 or 1) or vice versa." + "\r\n";
            // A change of _val to 1 from a different stored value adds one to *_cnt, and *_pval is
            // updated on every call so each change is counted once. When *_cnt is a multiple of
            // _m, the result is true and the count restarts at 0. With _m = 3, the result is true
            // on the call that counts the third rising change.
            _f.m_code = _f.m_functiondesc + "boolean State_Detection(int _val, int _m, int *_cnt, int *_pval){\r\n  boolean result;\r\n  if (_val != *_pval)\r\n  {\r\n    if (_val == 1)\r\n    {\r\n      *_cnt += 1;\r\n    }\r\n  }\r\n  *_pval = _val;\r\n  if (*_cnt % _m == 0)\r\n  {\r\n    result = true;\r\n    *_cnt = 0;\r\n  }else{\r\n    result = false;\r\n  }\r\n  return result;\r\n}\r\n";

            //_________________________________Frame_Rate_________________________________//
            C_function2outputs _ftwo = new C_Frame_Rate();
            _ftwo.m_functioname = "Frame_Rate";
            AddFunction(_ftwo);
            _ftwo.fnd[0].m_functioname = "Frame_Rate_T";
            _ftwo.fnd[0].m_functiondesc = "\r\n" + "//Frame_Rate_T: Time in milliseconds since the data was updated." + "\r\n";
            // The elapsed time is added back into *_t0, which moves the stored start to the
            // current millis() reading, so each call measures only the interval since the previous
            // call.
            _ftwo.fnd[0].m_code = _ftwo.fnd[0].m_functiondesc + "unsigned long Frame_Rate_T(unsigned long *_t0) {\r\n  unsigned long et = millis() - *_t0;\r\n  *_t0 = *_t0 + et;\r\n  return et;\r\n}\r\n";

            _ftwo.fnd[1].m_functioname = "Frame_Rate_FPS";
            _ftwo.fnd[1].m_functiondesc = "\r\n" + "//Frame_Rate_FPS: Time in milliseconds since the data was updated." + "\r\n";
            // Turns the same measurement into a rate, so an interval of 20 ms gives 1000.0/20 = 50
            // updates per second.
            _ftwo.fnd[1].m_code = _ftwo.fnd[1].m_functiondesc + "double Frame_Rate_FPS(unsigned long *_t0) {\r\n  unsigned long et = millis() - *_t0;\r\n  *_t0 = *_t0 + et;\r\n  return 1000.0/et;\r\n}\r\n";

            //_________________________________Larger_Than_________________________________//
             _ftwo = new C_function2outputs();
             _ftwo.m_functioname = "Larger_Than";
             AddFunction(_ftwo);
            // fnd[0] reuses the registered name, and fnd[1] carries the inclusive variant of the
            // comparison.
            _ftwo.fnd[0].m_functioname = "Larger_Than";
            _ftwo.fnd[0].m_functiondesc = "\r\n"+ "//Larger_Than: Tests if A is larger than B." + "\r\n";
             _ftwo.fnd[0].m_code = _ftwo.fnd[0].m_functiondesc + "boolean Larger_Than(double _v1, double _v2) {\r\n  boolean result;\r\n  if(_v1 > _v2) result = true;\r\n  else result = false;\r\n  return result;\r\n}\r\n";

             _ftwo.fnd[1].m_functioname = "Larger_Than_Or_Equal";
             _ftwo.fnd[1].m_functiondesc = "\r\n" + "//Larger_Than_Or_Equal: Tests if A is larger than or equal to B." + "\r\n";
             _ftwo.fnd[1].m_code = _ftwo.fnd[1].m_functiondesc + "boolean Larger_Than_Or_Equal(double _v1, double _v2) {\r\n  boolean result;\r\n  if(_v1 >= _v2) result = true;\r\n  else result = false;\r\n  return result;\r\n}\r\n";

            //_________________________________Smaller_Than_________________________________//
            _ftwo = new C_function2outputs();
            _ftwo.m_functioname = "Smaller_Than";
            AddFunction(_ftwo);

            _ftwo.fnd[0].m_functioname = "Smaller_Than";
            _ftwo.fnd[0].m_functiondesc = "\r\n" + "//Smaller_Than: Tests if A is smaller than B." + "\r\n";
            _ftwo.fnd[0].m_code = _ftwo.fnd[0].m_functiondesc + "boolean Smaller_Than(double _v1, double _v2) {\r\n  boolean result;\r\n  if(_v1 < _v2) result = true;\r\n  else result = false;\r\n  return result;\r\n}\r\n";

            _ftwo.fnd[1].m_functioname = "Smaller_Than_Or_Equal";
            _ftwo.fnd[1].m_functiondesc = "\r\n" + "//Smaller_Than_Or_Equal: Tests if A is smaller than or equal to B." + "\r\n";
            _ftwo.fnd[1].m_code = _ftwo.fnd[1].m_functiondesc + "boolean Smaller_Than_Or_Equal(double _v1, double _v2) {\r\n  boolean result;\r\n  if(_v1 <= _v2) result = true;\r\n  else result = false;\r\n  return result;\r\n}\r\n";

            //_________________________________Equality_________________________________//
            _ftwo = new C_function2outputs();
            _ftwo.m_functioname = "Equality";
            AddFunction(_ftwo);
        
            _ftwo.fnd[0].m_functioname = "Equality";
            _ftwo.fnd[0].m_functiondesc = "\r\n" + "//Equality: Tests if A is equal to B." + "\r\n";
            _ftwo.fnd[0].m_code = _ftwo.fnd[0].m_functiondesc + "boolean Equality(double _v1, double _v2) {\r\n  boolean result;\r\n  if(_v1 == _v2) result = true;\r\n  else result = false;\r\n  return result;\r\n}\r\n";

            _ftwo.fnd[1].m_functioname = "Inequality";
            _ftwo.fnd[1].m_functiondesc = "\r\n" + "//Inequality: Tests if A is not equal to B." + "\r\n";
            _ftwo.fnd[1].m_code = _ftwo.fnd[1].m_functiondesc + "boolean Inequality(double _v1, double _v2) {\r\n  boolean result;\r\n  if(_v1 != _v2) result = true;\r\n  else result = false;\r\n  return result;\r\n}\r\n";

            //_________________________________AND_Flip_Flop_________________________________//
            _ftwo = new C_AND_Flip_Flop();
            _ftwo.m_functioname = "AND_Flip_Flop";
            AddFunction(_ftwo);

            _ftwo.fnd[0].m_functioname = "AND_Flip_Flop";
            _ftwo.fnd[0].m_functiondesc = "\r\n" + "//AND_Flip_Flop: The output will toggle to its complement only if both inputs are set to true." + "\r\n";
            // The stored output *_o flips only when _s and _r are both true on the same call and
            // otherwise holds. The inverse variant applies the same update but returns the
            // complement.
            _ftwo.fnd[0].m_code = _ftwo.fnd[0].m_functiondesc + "boolean AND_Flip_Flop(boolean _s, boolean _r, boolean *_o) {\r\n  if(_s && _r) *_o = !*_o;\r\n  return *_o;\r\n}\r\n";

            _ftwo.fnd[1].m_functioname = "AND_Flip_Flop_Inverse";
            _ftwo.fnd[1].m_functiondesc = "\r\n" + "//AND_Flip_Flop: The output will toggle to its complement only if both inputs are set to true." + "\r\n";
            _ftwo.fnd[1].m_code = _ftwo.fnd[1].m_functiondesc + "boolean AND_Flip_Flop_Inverse(boolean _s, boolean _r, boolean *_o) {\r\n  if(_s && _r) *_o = !*_o;\r\n  return !*_o;\r\n}\r\n";

            //_________________________________NOR_Flip_Flop_________________________________//
            _ftwo = new C_NOR_Flip_Flop();
            _ftwo.m_functioname = "NOR_Flip_Flop";
            AddFunction(_ftwo);

            _ftwo.fnd[0].m_functioname = "NOR_Flip_Flop";
            _ftwo.fnd[0].m_functiondesc = "\r\n" + "//NOR_Flip_Flop: The output will toggle to false when R=true and S=false, while it will toggle to true if S=true and R=false." + "\r\n";
            // _r is applied after _s, so when both are true the output ends false, and with both
            // false it keeps its stored value. The inverse variant returns the complement of the
            // same state.
            _ftwo.fnd[0].m_code = _ftwo.fnd[0].m_functiondesc + "boolean NOR_Flip_Flop(boolean _s, boolean _r, boolean *_o) {\r\n  if(_s) *_o = true;\r\n  if(_r) *_o = false;\r\n  return *_o;\r\n}\r\n";

            _ftwo.fnd[1].m_functioname = "NOR_Flip_Flop_Inverse";
            _ftwo.fnd[1].m_functiondesc = "\r\n" + "//NOR_Flip_Flop: The output will toggle to false when R=true and S=false, while it will toggle to true if S=true and R=false." + "\r\n";
            _ftwo.fnd[1].m_code = _ftwo.fnd[1].m_functiondesc + "boolean NOR_Flip_Flop_Inverse(boolean _s, boolean _r, boolean *_o) {\r\n  if(_s) *_o = true;\r\n  if(_r) *_o = false;\r\n  return !*_o;\r\n}\r\n";

            //_________________________________Bang_________________________________//
            _ftwo = new C_Bang();
            _ftwo.m_functioname = "Bang";
            AddFunction(_ftwo);

            _ftwo.fnd[0].m_functioname = "Bang";
            _ftwo.fnd[0].m_functiondesc = "\r\n"+ "//Bang_True: Returns a momentary True value when it detects the input boolean has switched to True." + "\r\n";
            // *_bangset remembers the last input level, and Bang returns true only on the call
            // where _b goes from false to true. For inputs false, true, true, false, starting from
            // a false *_bangset, it returns false, true, false, false.
            _ftwo.fnd[0].m_code = _ftwo.fnd[0].m_functiondesc + "boolean Bang(boolean _b, boolean *_bangset) {\r\n  boolean UpEdge = false;\r\n  boolean DownEdge = false;\r\n  if(_b && !*_bangset){\r\n    *_bangset = true;\r\n    UpEdge = true;\r\n  }else if(!_b && *_bangset){\r\n    *_bangset = false;\r\n    DownEdge = true;\r\n  }\r\n  return UpEdge;\r\n}\r\n";

            _ftwo.fnd[1].m_functioname = "Bang_False";
            _ftwo.fnd[1].m_functiondesc = "\r\n" + "//Bang_False: Returns a momentary True value when it detects the input boolean has switched to False." + "\r\n";
            // Uses the same edge tracking to report the falling edge, so for inputs false, true,
            // true, false it returns false, false, false, true.
            _ftwo.fnd[1].m_code = _ftwo.fnd[1].m_functiondesc + "boolean Bang_False(boolean _b, boolean *_bangset) {\r\n  boolean UpEdge = false;\r\n  boolean DownEdge = false;\r\n  if(_b && !*_bangset){\r\n    *_bangset = true;\r\n    UpEdge = true;\r\n  }else if(!_b && *_bangset){\r\n    *_bangset = false;\r\n    DownEdge = true;\r\n  }\r\n  return DownEdge;\r\n}\r\n";
        }




    }
}

/*
 * Generates the state for each smooth call: an array, an index and a running total, numbered in
 * call order. The array length for each call is read from the Smoothing component's second input
 * when the call starts. It is stored in the static list s_valnum, which both global writers read,
 * so they must run after every call. Because the list is static, Initialize on any instance clears
 * it for all.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Firefly;
using Firefly.Property;

namespace Firefly_X{
    public class C_smoothcodefunction : C_codefunction{ 
        //represents the function 'smooth' that is added to the code when the "smooth" function is being used

        public static List<int> s_valnum = new List<int>(); //one for each smooth component (internally keep track of things)
        public override void Initialize(){
            base.Initialize();
            s_valnum.Clear();
        }
        public override void WriteGlobalVariables(ref string _c){
            _c = _c + "\r\n";
            for(int i=0; i<s_valnum.Count; ++i){
                _c = _c + "double smoothlist_" + i + "[" + s_valnum[i] + "];\r\n";
                _c = _c + "int smoothindex_" + i + " = 0;\r\n";
                _c = _c + "double smoothtotal_" + i + " = 0.0;\r\n";
            }
        }
        public override void StartFunctionCall(ref string _c, params object[] _p){
            base.StartFunctionCall(ref _c, _p);

            // This length is used when no Smoothing component is passed or its second input holds
            // no data.
            int temp_i = 2;
            if(_p.Length > 0){
                if(_p[0] is Smoothing){
                    Smoothing smoothcomp = _p[0] as Smoothing;
                    Grasshopper.Kernel.Parameters.Param_Integer temp_ip = smoothcomp.Params.Input[1] as Grasshopper.Kernel.Parameters.Param_Integer;
                    // Computed values are preferred over stored ones; either way the last integer
                    // wins, so inputs 3 then 8 give 8.
                    if(temp_ip.VolatileDataCount > 0){
                        temp_i = (temp_ip.VolatileData.AllData(false).Last() as GH_Integer).Value;
                    }else if(temp_ip.PersistentDataCount > 0){
                        temp_i = (temp_ip.PersistentData.AllData(false).Last() as GH_Integer).Value;
                    }
                }
            }
            m_calls.Push(s_valnum.Count);
            s_valnum.Add(temp_i);
        }
        public override void EndFunctionCall(ref string _c){
            int counter1 = m_calls.Pop();
            // The array name is passed without & because a C array already converts to a pointer.
            _c = _c + ", smoothlist_" + counter1 + ", &smoothindex_" + counter1 + ", &smoothtotal_" + counter1;
            base.EndFunctionCall(ref _c);
        }

        public override void InitializeGlobalVariables(ref string _c) {
            string vname = "smi";
            // Declares one loop variable in setup and reuses it for every array's zeroing loop.
            _c = _c + "  int " + vname + ";\r\n";
            for (int i = 0; i < s_valnum.Count; ++i) {
                _c = _c + "  for(" + vname + " = 0; " + vname + " < " + s_valnum[i] + "; ++" + vname + ") {\r\n";
                _c = _c + "    smoothlist_" + i + "[" + vname + "] = 0.0;\r\n";
                _c = _c + "  }\r\n";

            }
        }

    }
}

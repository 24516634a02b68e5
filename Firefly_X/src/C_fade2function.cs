/*
 * Same scheme as Fader1, but with separately numbered Fader2_StartTime globals. Each call gets the
 * address of its own start time before the closing parenthesis. Declarations start at 0, and the
 * emitted setup overwrites them with millis(). Initialize must run before a new generation so that
 * numbering restarts at 0.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Firefly;
using Firefly.Property;

namespace Firefly_X{
    public class C_fade2function:C_codefunction{
        int counter = 0;
        public override void Initialize(){
            base.Initialize();
            counter = 0;
        }
        public override void WriteGlobalVariables(ref string _c){
            _c = _c + "\r\n";
            for(int i=0; i<counter; ++i){
                _c = _c + "unsigned long Fader2_StartTime_" + i + " = 0;\r\n";
            }
        }
        public override void StartFunctionCall(ref string _c, params object[] _p){
            base.StartFunctionCall(ref _c, _p);
            m_calls.Push(counter++);
        }
        public override void EndFunctionCall(ref string _c){
            string counter1 = m_calls.Pop() + "";
            _c = _c + ", &Fader2_StartTime_" + counter1;
            base.EndFunctionCall(ref _c);
        }
        public override void InitializeGlobalVariables(ref string _c) {

            for (int i = 0; i < counter; ++i) {
                _c = _c + "  Fader2_StartTime_" + i + " = millis();\r\n";
            }

        }

    }
}

/*
 * Generates a start-time global for each Fader1 call. Each call claims the next index and receives
 * a pointer to Fader1_StartTime_N as its last argument. The emitted setup then stamps every start
 * time with millis(), replacing the 0 given at declaration. Both global writers loop up to the
 * counter, so they belong after all calls.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Firefly;
using Firefly.Property;

namespace Firefly_X{
    public class C_fade1function:C_codefunction{
        int counter = 0;
        public override void Initialize(){
            base.Initialize();
            counter = 0;
        }
        public override void WriteGlobalVariables(ref string _c){
            _c = _c + "\r\n";
            for(int i=0; i<counter; ++i){
                _c = _c + "unsigned long Fader1_StartTime_" + i + " = 0;\r\n";
            }
        }
        public override void StartFunctionCall(ref string _c, params object[] _p){
            base.StartFunctionCall(ref _c, _p);
            m_calls.Push(counter++);
        }
        public override void EndFunctionCall(ref string _c){
            string counter1 = m_calls.Pop() + "";
            _c = _c + ", &Fader1_StartTime_" + counter1;
            base.EndFunctionCall(ref _c);
        }
        public override void InitializeGlobalVariables(ref string _c) {

            for (int i = 0; i < counter; ++i) {
                _c = _c + "  Fader1_StartTime_" + i + " = millis();\r\n";
            }

        }

    }
}

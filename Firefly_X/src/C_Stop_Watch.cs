/*
 * Builds four globals for each Stop Watch call: an initial time, a start time, an elapsed time and
 * a previous boolean. The declarations carry no values; the emitted setup sets the initial time to
 * millis() and clears the rest. Each call's index is pushed when it starts and popped when it
 * ends, where the four addresses are appended.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Firefly;
using Firefly.Property;

namespace Firefly_X{
    public class C_Stop_Watch :C_codefunction{
        int counter = 0;
        public C_Stop_Watch() {
        }
        public override void Initialize(){
            base.Initialize();
            counter = 0;
        }
        public override void WriteGlobalVariables(ref string _c){
            _c = _c + "\r\n";
            for(int i=0; i<counter; ++i){
                _c = _c + "unsigned long StopWatch_InitialTime_" + i + ";\r\n";
                _c = _c + "unsigned long StopWatch_StartTime_" + i + ";\r\n";
                _c = _c + "unsigned long StopWatch_ElapsedTime_" + i + ";\r\n";
                _c = _c + "boolean StopWatch_Previous_" + i + ";\r\n";
                _c = _c + "\r\n";
            }
        }
        public override void StartFunctionCall(ref string _c, params object[] _p){
            base.StartFunctionCall(ref _c, _p);
            m_calls.Push(counter++);
        }
        public override void EndFunctionCall(ref string _c){
            string counter1 = m_calls.Pop() + "";
            // The argument order is initial, previous, start, elapsed, which differs from the
            // declaration order above.
            _c = _c + ", &StopWatch_InitialTime_" + counter1 + ", &StopWatch_Previous_" + counter1 
                    + ", &StopWatch_StartTime_" + counter1 + ", &StopWatch_ElapsedTime_" + counter1;
            base.EndFunctionCall(ref _c);
        }
        public override void InitializeGlobalVariables(ref string _c) {
            // Runs once for each counted call, so, like WriteGlobalVariables, it has to follow all
            // calls.
            for (int i = 0; i < counter; ++i) {
                _c = _c + "  StopWatch_InitialTime_" + i + " = millis();\r\n";
                _c = _c + "  StopWatch_StartTime_" + i + " = 0;\r\n";
                _c = _c + "  StopWatch_ElapsedTime_" + i + " = 0;\r\n";
                _c = _c + "  StopWatch_Previous_" + i + " = false;\r\n";
            }
        }
    }

}

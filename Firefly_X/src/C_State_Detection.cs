/*
 * Allocates a count int and a previous-state int for each State Detection call in the generated
 * code. Both are declared without a value and set to 0 in the emitted setup. A call's index is
 * pushed when it starts, and when it ends both addresses are passed, count first and previous
 * second.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Firefly;
using Firefly.Property;

namespace Firefly_X{
    public class C_State_Detection :C_codefunction{
        int counter = 0;
        public C_State_Detection() {
        }
        public override void Initialize(){
            base.Initialize();
            counter = 0;
        }
        public override void WriteGlobalVariables(ref string _c){
            _c = _c + "\r\n";
            for(int i=0; i<counter; ++i){
                _c = _c + "int StateCount_" + i + ";\r\n";
                _c = _c + "int StatePrevious_" + i + ";\r\n";
                _c = _c + "\r\n";
            }
        }
        public override void StartFunctionCall(ref string _c, params object[] _p){
            base.StartFunctionCall(ref _c, _p);
            m_calls.Push(counter++);
        }
        public override void EndFunctionCall(ref string _c){
            string counter1 = m_calls.Pop() + "";
            // Example: the third call (index 2) gets ", &StateCount_2,&StatePrevious_2" before its
            // closing parenthesis.
            _c = _c + ", &StateCount_" + counter1 + ",&StatePrevious_" + counter1;
            base.EndFunctionCall(ref _c);
        }
        public override void InitializeGlobalVariables(ref string _c) {
            for (int i = 0; i < counter; ++i) {
                _c = _c + "  StateCount_" + i + " = 0;\r\n";
                _c = _c + "  StatePrevious_" + i + " = 0;\r\n";
            }
        }

    }

}

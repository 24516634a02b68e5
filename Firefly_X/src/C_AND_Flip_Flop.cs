/*
 * Gives each AND flip-flop call in the generated code its own boolean global. WriteGlobalVariables
 * declares one global for each call counted since Initialize, so it must run after every call has
 * been written.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Firefly;
using Firefly.Property;

namespace Firefly_X{
    public class C_AND_Flip_Flop : C_function2outputs {
        int counter = 0;
        public C_AND_Flip_Flop() : base() {
        }
        public override void Initialize() {
            base.Initialize();
            counter = 0;
        }
        public override void WriteGlobalVariables(ref string _c) {
            _c = _c + "\r\n";
            for (int i = 0; i < counter; ++i) {
                _c = _c + "boolean AND_FlipFlop_CurrentVal_" + i + " = false;\r\n";
            }
        }
        public override void StartFunctionCall(ref string _c, params object[] _p) {
            base.StartFunctionCall(ref _c, _p);
            m_calls.Push(counter++);
        }
        public override void EndFunctionCall(ref string _c) {
            // Pops the index claimed by the matching start. With nesting, the outer call gets 0
            // and the inner call 1, and the inner one ends first.
            string counter1 = m_calls.Pop() + "";
            _c = _c + ", &AND_FlipFlop_CurrentVal_" + counter1;
            base.EndFunctionCall(ref _c);
        }
    }
}

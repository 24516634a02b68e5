/*
 * Keeps one boolean global for each NOR flip-flop call, so each instance in the generated code
 * holds its own current value. Starting a call claims an index from the counter, and ending it
 * appends that global's address before the closing parenthesis.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Firefly;
using Firefly.Property;

namespace Firefly_X{
    public class C_NOR_Flip_Flop : C_function2outputs {
        int counter = 0;
        public C_NOR_Flip_Flop() : base() {
        }
        public override void Initialize() {
            base.Initialize();
            // Zeroed so that numbering restarts at 0 for each generation.
            counter = 0;
        }
        public override void WriteGlobalVariables(ref string _c) {
            _c = _c + "\r\n";
            for (int i = 0; i < counter; ++i) {
                _c = _c + "boolean NOR_FlipFlop_CurrentVal_" + i + " = false;\r\n";
            }
        }
        public override void StartFunctionCall(ref string _c, params object[] _p) {
            base.StartFunctionCall(ref _c, _p);
            m_calls.Push(counter++);
        }
        public override void EndFunctionCall(ref string _c) {
            string counter1 = m_calls.Pop() + "";
            _c = _c + ", &NOR_FlipFlop_CurrentVal_" + counter1;
            base.EndFunctionCall(ref _c);
        }
    }
}

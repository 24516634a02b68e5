/*
 * Emits a separate boolean BangSet global for every Bang call, so each call keeps its own state
 * between passes. The index is claimed when a call starts, and its address is added just before
 * the closing parenthesis.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Firefly;
using Firefly.Property;

namespace Firefly_X{
    public class C_Bang : C_function2outputs {
        int counter = 0;
        public C_Bang() : base() {
        }
        public override void Initialize() {
            base.Initialize();
            counter = 0;
        }
        public override void WriteGlobalVariables(ref string _c) {
            _c = _c + "\r\n";
            for (int i = 0; i < counter; ++i) {
                _c = _c + "boolean BangSet_" + i + " = false;\r\n";
            }
        }
        public override void StartFunctionCall(ref string _c, params object[] _p) {
            base.StartFunctionCall(ref _c, _p);
            // Post-increment: the first call gets index 0.
            m_calls.Push(counter++);
        }
        public override void EndFunctionCall(ref string _c) {
            string counter1 = m_calls.Pop() + "";
            _c = _c + ", &BangSet_" + counter1;
            base.EndFunctionCall(ref _c);
        }
    }
}

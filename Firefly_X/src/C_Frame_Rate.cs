/*
 * Generates Frame Rate calls that each receive a pointer to their own unsigned long start time.
 * Each start time is declared as 0 and then set to millis() in the emitted setup code. Both global
 * writers loop up to the counter, so they belong after all calls.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Firefly;
using Firefly.Property;

namespace Firefly_X{
    public class C_Frame_Rate : C_function2outputs {
        int counter = 0;
        public C_Frame_Rate() : base() {
            // Clears the flag that the base class sets to true by default.
            m_moveupstream = false;
        }
        public override void Initialize() {
            base.Initialize();
            counter = 0;
        }
        public override void WriteGlobalVariables(ref string _c) {
            _c = _c + "\r\n";
            for (int i = 0; i < counter; ++i) {
                _c = _c + "unsigned long FrameRate_StartTime_" + i + " = 0;\r\n";
            }
        }
        public override void StartFunctionCall(ref string _c, params object[] _p) {
            base.StartFunctionCall(ref _c, _p);
            m_calls.Push(counter++);
        }
        public override void EndFunctionCall(ref string _c) {
            string counter1 = m_calls.Pop() + "";
            // No leading comma is written here, so the pointer follows directly after whatever
            // text precedes the end of the call.
            _c = _c + "&FrameRate_StartTime_" + counter1;
            base.EndFunctionCall(ref _c);
        }
        public override void InitializeGlobalVariables(ref string _c) {
            for (int i = 0; i < counter; ++i) {
                _c = _c + "  FrameRate_StartTime_" + i + " = millis();\r\n";
            }
        }

    }
}

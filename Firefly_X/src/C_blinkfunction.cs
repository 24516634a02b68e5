/*
 * Emits per-call timing state for a blink function in generated board code. Start pushes the next
 * index and End pops it, appending that start time's address before the closing parenthesis, so
 * Start and End must pair, innermost first. Initialize must run before each generation, or the
 * numbering carries on from the last one.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Firefly;
using Firefly.Property;

namespace Firefly_X{
    /// <summary>
    /// Each blink call gets its own start time global, numbered in call order.
    /// </summary>
    public class C_blinkfunction:C_codefunction{
        int counter=0;
        public override void Initialize(){
            base.Initialize();
            counter = 0;
        }
        public override void WriteGlobalVariables(ref string _c){
            _c = _c + "\r\n";
            for(int i=0; i<counter; ++i){
                _c = _c + "unsigned long Blink_StartTime_" + i + " = 0;\r\n";
            }
        }
        public override void StartFunctionCall(ref string _c, params object[] _p){
            base.StartFunctionCall(ref _c, _p);
            m_calls.Push(counter++);
        }
        public override void EndFunctionCall(ref string _c){
            // Popping, rather than reading counter, keeps the right index when a blink call is
            // nested inside another blink call's arguments.
            string counter1 = m_calls.Pop() + "";
            _c = _c + ", &Blink_StartTime_" + counter1;
            base.EndFunctionCall(ref _c);
        }
        public override void InitializeGlobalVariables(ref string _c) {
            for (int i = 0; i < counter; ++i) {
                // Setup replaces the declared 0 with millis() when it runs.
                _c = _c + "  Blink_StartTime_" + i + " = millis();\r\n";
            }

        }

    }
}

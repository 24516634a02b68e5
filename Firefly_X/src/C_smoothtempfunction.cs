/*
 * Gives each smoothing call its own double Smoothing_pval global, declared as 0. The start of a
 * call claims an index, and its end appends that global's address.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Firefly;
using Firefly.Property;

namespace Firefly_X{
    public class C_smoothtempfunction:C_codefunction{
        int counter = 0;
        public override void Initialize(){
            base.Initialize();
            counter = 0;
        }
        public override void WriteGlobalVariables(ref string _c){
            _c = _c + "\r\n";
            for(int i=0; i<counter; ++i){
                _c = _c + "double Smoothing_pval_" + i + " = 0;\r\n";
            }
        }
        public override void StartFunctionCall(ref string _c, params object[] _p){
            base.StartFunctionCall(ref _c, _p);
            m_calls.Push(counter++);
        }
        public override void EndFunctionCall(ref string _c){
            string counter1 = m_calls.Pop() + "";
            _c = _c + ", &Smoothing_pval_" + counter1;
            base.EndFunctionCall(ref _c);
        }

        /// <summary>
        /// Emits nothing, so the values stay at their declared 0 and setup adds no reset for them.
        /// </summary>
        public override void InitializeGlobalVariables(ref string _c) {}

    }
}

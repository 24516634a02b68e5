/*
 * Lets one function slot write either its own name or the name of one of two sub-functions, chosen
 * per call by the second parameter. Only sub-functions that were actually called contribute code,
 * and resetting clears all three inclusion flags.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Firefly;
using Firefly.Property;

namespace Firefly_X{
    public class C_function2outputs : C_codefunction{ 
        //gemeral class for a function that has two outputs like "AND" or "AND_FlipFlop" etc.

        public C_codefunction[] fnd = new C_codefunction[2] { new C_codefunction() , new C_codefunction() };
        public C_function2outputs() : base() {
        }
        public override void Initialize() {
            base.Initialize();
        }
        public override void ResetFunction() {
            base.ResetFunction();
            fnd[0].ResetFunction();
            fnd[1].ResetFunction();
        }

        public override void AppendFunctionCode(ref string _c) {
            // The slot's own m_code is not appended here; only the code of included sub-functions
            // is.
            if (fnd[0].IsIncluded) { fnd[0].AppendFunctionCode(ref _c); }
            if (fnd[1].IsIncluded) { fnd[1].AppendFunctionCode(ref _c); }
        }
        public override void StartFunctionCall(ref string _c, params object[] _p) {
            m_isincluded = true;
            // Example: a GH_Integer of 1 in _p[1] writes fnd[1]'s name. A value of 2 or -1, a
            // non-integer, or fewer than two parameters falls back to this slot's own name.
            if (_p != null && _p.Length > 1 && _p[1] is GH_Integer && (_p[1] as GH_Integer).Value < 2 && (_p[1] as GH_Integer).Value >= 0) {
                fnd[(_p[1] as GH_Integer).Value].StartFunctionCall(ref _c, _p);
            } else {
                base.StartFunctionCall(ref _c, _p);
            }
        }
    }
}

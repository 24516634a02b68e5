using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Firefly;
using Firefly.Property;

namespace Firefly_X{
    public class C_codefunction{ //represents a generic function that is added to the code when a function like 'smooth' is being used
        
        public string m_functioname = "_"; //name of function
        public string m_code = "";
        public string m_functiondesc = "";
        public bool m_moveupstream = true;

        protected bool m_isincluded = false;
        /// <summary>
        /// The index each open call was given when it started, innermost on top, so that a call
        /// nested in a call of the same function keeps its own globals.
        /// </summary>
        protected System.Collections.Generic.Stack<int> m_calls = new System.Collections.Generic.Stack<int>();
        public virtual bool IsIncluded{
            get { return m_isincluded; }
        }

        /// <summary>
        /// Clears the included flag so a new code generation starts with no function marked as
        /// used.
        /// </summary>
        public virtual void ResetFunction(){
            m_isincluded = false;
        }
        public virtual void Initialize(){}
        /// <summary>
        /// Appends the function body as it stands; callers decide whether to call this only for
        /// included functions.
        /// </summary>
        public virtual void AppendFunctionCode(ref string _c){_c = _c + m_code;}
        public virtual void WriteGlobalVariables(ref string _c){}
        public virtual void InitializeGlobalVariables(ref string _c){}

        /// <summary>
        /// Marks the function as used and opens the call; subclasses append their state arguments
        /// before EndFunctionCall closes it.
        /// </summary>
        public virtual void StartFunctionCall(ref string _c, params object[] _p){
            m_isincluded = true;
            _c = _c + m_functioname + "("; //eg: "smooth("
        }
        public virtual void EndFunctionCall(ref string _c){
            _c = _c + ")";
        }
    }
}

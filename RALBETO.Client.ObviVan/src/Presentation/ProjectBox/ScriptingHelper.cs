/*
 * Exposes a ProjectTestRunner through a COM-visible class, so COM callers can reach its public
 * members. Each working method forwards its arguments or result to the runner that was given at
 * construction.
 */
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace RALBETO.Client.ObviVan.Presentation.ProjectBox
{
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ScriptingHelper
    {
        /// <summary>
        /// This is set once in the constructor and then read by every forwarding method.
        /// </summary>
        private readonly ProjectTestRunner _qInstruction;

    
             
        public ScriptingHelper(ProjectTestRunner window)
        {          
            _qInstruction = window;
        }

        public ProjectTestRunner QInstruction
        {
            get { return _qInstruction; }
        }

        public object GetSavedValues()
        {
        
            return _qInstruction.GetSavedValues();
 
        }

        public void LaunchInWindow(string uri)
        {
    
            _qInstruction.LaunchInWindow(uri);
        
        }

        /// <summary>
        /// The object is passed through untouched, so the runner decides how to read it.
        /// </summary>
        public void SetSavedValues(object checkboxListString)
        {
               _qInstruction.SetSavedValues(checkboxListString);
  
        }

        public void ShowMessage(string message)
        {
        }

      
    }
}

using System;
using System.Collections.Generic;
using System.Data;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// TagGen engine interface API
    /// To get tagGen to work, the app need to do the following steps:
    /// (1) Instance a Engine object
    /// (2) Call SetProgressCallBack to set the notify callback if any
    /// (3) Set log level and file  (4) Run the tagGen
    /// By design, the Run function only run it once and the caller it self handle the wrap up logic 
    /// to loop through others processing modes or complie templates list, etc 
    /// </summary>
    public interface IEngine : IDisposable
    {
        /// <summary>
        /// Public engine API; create it, set the progress callback and logging, then call Run once
        /// per processing mode.
        /// </summary>
        string      DataPath  {get;set;}        
        /// <summary>
        /// Holds the text of the most recent failure; the bool methods return false to signal it.
        /// </summary>
        string      LastErrorMessage {get;}        
        bool        ValidateTemplate(string aTemplate);
        ElementInfo GetTemplateInfo();
        ElementInfo GetInputInfo();
        List<ElementInfo> GetOutputInfo();
        List<ElementInfo> GetParameterInfo();
        bool        SetParameter(string aName, string aValue);
        /// <summary>
        /// SetLogInfo sets both file and level, while SetLogLevel returns a LogLevel value.
        /// </summary>
        bool        SetLogInfo(string aLogFile, LogLevel aLogLevel);
        LogLevel    SetLogLevel(LogLevel aLogLevel);    
        // we provide a flushless public log function so that the caller can save the content to the disk when they want        
        void        Log(LogLevel logLevel , string message);
        bool        SaveTemplate(string aTemplate);
        
        // We do not want to expose the int 64 to 32 bit interface and cause 64 compile issue for the client app      
        bool        SetProgressCallBack(nint aCallback, nint aCookie);
        
        
        
        /// <summary>
        /// Run processes a single mode only; to apply several modes, call Run once per mode.
        /// </summary>
        bool        Run(ProcessMode aMode);
        bool        Run(string aTemplateFilename, ProcessMode aMode);
        bool        MatchTemplates(string aTemplate1, string aTemplate2);
        /// <summary>
        /// Returns the generated rows for the named output section after a run.
        /// </summary>
        DataTable   GetOutputData(string sectionName);
    }
}

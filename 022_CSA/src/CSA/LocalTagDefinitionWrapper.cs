/*
 * Reads local variable definitions one record at a time from a runtime database table opened as
 * "_LOCVAR", filling a caller-supplied LocalTagDefinition through BuildRecordData. Callers call
 * Open, then GetFirstRecord, then GetNextRecord until it returns false, then Close. The
 * constructor also builds a map from type keywords to .NET type names, reads the
 * DefaultSliderScale setting and creates a ScaleWrapper.
 */
using CSA;
using Torleren.Platform.PSI;
using Torleren.PelnoVik.RuntimeConfiguration;
using System;
using System.Collections.Generic;
using Torleren.Platform;

namespace CSA
{
    #region helper class
    public partial class LocalTagDefinitionWrapper : IDisposable 
    {
        #region methods
        protected LocalTagDefinitionWrapper()
        {
            _localVarsRDB = new RuntimeDatabaseWrapper("_LOCVAR");
            _typeStringsDictionary = new Dictionary<string, string>();
            // Keys are type keywords and values are .NET type names. BCD shares Int16 with INT and
            // LONGBCD shares Int32 with LONG. Dictionary.Add throws on a repeated key, so each
            // keyword may appear only once.
            _typeStringsDictionary.Add("DIGITAL", "Boolean");
            _typeStringsDictionary.Add("INT", "Int16");
            _typeStringsDictionary.Add("REAL", "Double");
            _typeStringsDictionary.Add("BCD", "Int16");
            _typeStringsDictionary.Add("LONG", "Int32");
            _typeStringsDictionary.Add("LONGBCD", "Int32");
            _typeStringsDictionary.Add("STRING", "String");
            _typeStringsDictionary.Add("BYTE", "Byte");
            _typeStringsDictionary.Add("UINT", "UInt16");
            _typeStringsDictionary.Add("ULONG", "UInt32");
            // An empty keyword maps to Int16, the same result as INT.
            _typeStringsDictionary.Add("", "Int16");
            // Read once, from section "General", with false passed as the default.
            _bDefaultSliderScale = TorlerenParameterWrapper.GetEnvBoolean("General", "DefaultSliderScale", false);
            _scaleWrapper = new ScaleWrapper();
        }
        
        protected bool Open()
        {
            return _localVarsRDB.Open();
        }

        protected bool Close()
        {
            return _localVarsRDB.Close();
        }

        protected unsafe bool GetFirstRecord(LocalTagDefinition* tagDefinition)     
        {         
            // The struct is filled only after the cursor moves successfully. On false,
            // *tagDefinition is left as it was, and the pointer must be valid whenever a record
            // exists.
            if (!_localVarsRDB.GetFirstRecord())             
                return false;         
            BuildRecordData(tagDefinition);         
            return true;     
        }         
        protected unsafe bool GetNextRecord(LocalTagDefinition* tagDefinition)    
        {         
            //Read next record in local variables table         
            if (_localVarsRDB.GetNextRecord() == -1)             
                return false;         
            BuildRecordData(tagDefinition);         
            return true;     
        }

        protected virtual void Dispose(bool bDisposing)
        {
            // Only drops the reference and never calls Close, so callers close the table first.
            // After this, Open, Close and the record methods cannot be used.
            if (bDisposing)
                _localVarsRDB = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region members
        private RuntimeDatabaseWrapper _localVarsRDB;
        private Dictionary<string, string> _typeStringsDictionary;
        private bool _bDefaultSliderScale;
        private ScaleWrapper _scaleWrapper;
        #endregion
    }
    #endregion 
}

/*
 * Declares a contract for a store of DataRow records: Open, Close and IsOpen, Select by group key,
 * Read with GetCurrentRecord, and insert, update and delete calls, the bulk ones returning int.
 */
using System.Data;

namespace Torleren.PelnoVik.TagGen
{
    internal interface IDataAccessor
    {
        void   Open();
        void   Close();
        bool   IsOpen();
        bool   Select(string groupKey);
        bool   Read();
        DataRow GetCurrentRecord();
        void   Insert(DataRow dataRow);
        void   Update(DataRow dataRow);
        int    UpdateAll(DataColumnCollection fields);
        void   Delete();
        int    DeleteAll();
        int    NrRecords { get; }
        DataColumnCollection RelevantFields { get; }
        string DataSource { get; }
    }    
}

using System;

namespace Torleren.PelnoVik.Dbf
{
    // Delegate
    public delegate void VoidEvent();
    /// <summary>Interface for database tables</summary>
    public interface IDbfTable
    {
        /// <summary>Updates the specified column in the supplied row object</summary>
        /// <param name="row">The row to be updated</param>
        /// <param name="columnName">The name of the column to update</param>
        /// <param name="value">The new value</param>
        bool UpdateColumn(DbfRow row, string columnName, string value);

        /// <summary />
        string TableDisplayName { get; }

    }//eo interface IDbfTable

}//eo namespace Torleren.PelnoVik.Dbf

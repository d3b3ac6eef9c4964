using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;
using System.Text;

using SocialExplorer.IO.FastDBF;

namespace Torleren.PelnoVik.TagGen
{
	/// <summary>
	/// A DataSource (such as a dBase table or similar) that can be loaded into 
	/// memory and accessed row by row. Edits can be made and the data source
	/// can be saved to the backing storage.
	/// </summary>
	internal interface IDataSource
	{
		/// <summary>
		/// Name of the data source, normally the filename with extension.
		/// </summary>
		string Name 
		{
			get;
		}

		/// <summary>
		/// Gets the number of rows of the data source.
		/// </summary>
		int Rows
		{
			get;
		}

		/// <summary>
		/// Gets the underlying data storage.
		/// </summary>
		DataTable Storage
		{
			get;
		}

		/// <summary>
		/// Same as calling LoadData() followed by Sort().
		/// </summary>
		void Load();

		/// <summary>
		/// Same as calling Sort() followed by Save().
		/// </summary>
		void Store();

		/// <summary>
		/// Would load the data into rData from a non-permanent storage. If used as part of Load() it 
		/// now acts as a setup function for loading. Otherwise it behaves as before.
		/// </summary>
		/// <param name="rData">The DataTable to load the data into.</param>
		void LoadData(ref DataTable rData);

		/// <summary>
		/// Sorts in place the data contained in aData.
		/// </summary>
		/// <param name="aData"></param>
		void Sort(DataTable aData);

		/// <summary>
		/// Stores the data contained in aData in the nonvolatile storage.
		/// </summary>
		/// <param name="aData"></param>
		void SaveData(DataTable aData);

		/// <summary>
		/// Write the data source contents to the specified stream. 
		/// </summary>
		/// <param name="aStream"></param>
		void Dump(StreamWriter aStream);

		/// <summary>
		/// Gets a non-editable copy of the data source.
		/// </summary>
		/// <returns>A copy of the DataTable that is not editable.</returns>
		DataTable GetReadOnlyDataCopy();

		/// <summary>
		/// Gets an editable copy of the data source.
		/// </summary>
		/// <returns>A copy of the DataTable that can be edited.</returns>
		DataTable GetEditableDataCopy();

		/// <summary>
		/// Merge the edited data back int the data source.
		/// </summary>
		/// <param name="aData"></param>
		/// <param name="anAcceptChanges"></param>
		void MergeEditableDataCopy(DataTable aData, bool anAcceptChanges);

		/// <summary>
		/// Calculate and return a string containing a MD5 ckecksum for the DataTable,
		/// or and empty string on errors or if nothing can be calculated.
		/// This function uses the global thread CultureInfo.CurrentCulture.
		/// </summary>
		/// <param name="aData"></param>
		/// <returns>The MD5 ckecksum.</returns>
		string CalculateHashSignatureForData(DataTable aData);

		/// <summary>
		/// Calculate and return an array containing MD5 ckecksums, one for each row contained in aData, 
		/// or and empty array on errors or if nothing can be calculated.
		/// This function uses the global thread CultureInfo.CurrentCulture.
		/// </summary>
		/// <param name="aData"></param>
		/// <returns>An arrayof ckecksums.</returns>
		string[] CalculateHashSignaturesForRows(DataTable aData);

		//
		// Key interface
		//

		/// <summary>
		/// Sets the column name that uniquely identifies a row, normally the name of the field/section in the export 
		/// that the content is based on. This is a value used in the key information comment. It is basically the 
		/// default sort column, which is used when importing the tagging data and is initially the 1st column in 
		/// the DataTable.
		/// </summary>
		/// <param name="aKeyColumn">Name of key column.</param>
		void SetKeyColumn(string aKeyColumn);

		/// <summary>
		/// Returns the name of the column that uniquely identifies a row, normally the name of the field/section in the export 
		/// that the content is based on. This is a value used in the key information comment. It is basically the 
		/// default sort column, which is used when importing the tagging data and is initially the 1st column in 
		/// the DataTable.
		/// </summary>
		/// <returns>Name of key column.</returns>
		string GetKeyColumn();

		/// <summary>
		/// Sets a flag that tells what algorithm should be used for locating rows when comparing against data
		/// imported from Torleren Hardware Manager. Normally it uses the key of the row. But when this flag is true
		/// it uses the 0:th column of the row which is "tag" contained in the export from Torleren Hardware Manager.
		/// </summary>
		/// <param name="aProperty">Flag.</param>
		void SetLocalCompareProperty(bool aProperty);

		/// <summary>
		/// Returns a flag that tells what algorithm should be used for locating rows when comparing against data
		/// imported from Torleren Hardware Manager. Normally it uses the key of the row. But when this flag is true
		/// it uses the 0:th column of the row which is "tag" contained in the export from Torleren Hardware Manager.
		/// </summary>
		/// <returns>Flag.</returns>
		bool GetLocalCompareProperty();

		//
		// Data association interface
		//

		/// <summary>
		/// Locates a row or rows in the source that mathes the aTemplateValue under the 
		/// conditions set up by the locate flags.
		/// </summary>
		/// <param name="aTemplateValue">The value to look for.</param>
		/// <param name="anIgnoreCaseFlag">Match ignoring case.</param>
		/// <param name="anExactMatchFlag">Requires exact match of value.</param>
		/// <param name="aMatchAllOccurrancesFlag">Matches all occurrences.</param>
		/// <returns>The rows matching, one or more depending aMatchAllOccurrancesFlag.</returns>
		DataRow[] Locate(string aTemplateValue, bool anIgnoreCaseFlag, bool anExactMatchFlag, bool aMatchAllOccurrancesFlag);

		//
		// Utilities 
		//

		/// <summary>
		/// Convenience function. Gets the content of a file as UT8 encoded string.
		/// </summary>
		/// <param name="aFilePath">Path to the file.</param>
		/// <returns>Content of file.</returns>
		string GetPrintableContentOf(string aFilePath);


		/// <summary>
		/// Number of differences found when last issuing CompareData.
		/// </summary>
		int NumberOfDifferences 
		{
			get;
		}

		/// <summary>
		/// Summary of differences found when last issuing CompareData.
		/// </summary>
		string SummaryOfDifferences 
		{
			get;
		}

		/// <summary>
		/// Get a two-dimensional array containing all differnces found when last issuing CompareData.
		/// </summary>
		/// <returns>All differences.</returns>
		string[,] GetArrayOfDifferences();

		/// <summary>
		/// Compares the placed in this instance against the contents of the data source.
		/// The <see cref="NumberOfDifferences"/> and the <see cref="SummaryOfDifferences"/> can be used 
		/// to get more information.
		/// 
		/// Options to be set and are used are:
		///		theOptions.IgnoreCase - for case insensitive comparison
		///		theOptions.IgnoreWhitespace - for ignoring whitespace in the comparison
		/// 
		/// </summary>
		/// <param name="anIterator"></param>
		/// <returns>Whether any differences were found.</returns>
		bool CompareData(IIterator<Result> anIterator);
	}


	/// <summary>
	/// Counters for the number of updated, inserted and deleted rows.
	/// </summary>
	internal class UpdateStatistics
	{
		/// <summary>
		/// Plain public counters with no synchronisation; they start at zero and are incremented by
		/// the code performing the changes.
		/// </summary>
		public int mNrUpdates;
		public int mNrInserts;
		public int mNrDeletes;
	}


	/// <summary>
	/// A utility class that helps displaying a DataTable making use of String.Format.
	/// </summary>
	internal class DataRowFormatter
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aColumns">The DataColumn collection of the DataTable you want to format.</param>
		public DataRowFormatter(DataColumnCollection aColumns)
		{
			mColumns = aColumns;

			// Number of maximum of characters needed for the RecordStatus according to language.
			// This since the status comes in the first colunmn in formatted strings.
			int len = 10;
			len = Math.Max(len, Resources.Localised.RecordStatus.Length);
			len = Math.Max(len, Resources.Localised.RecordAdded.Length);
			len = Math.Max(len, Resources.Localised.RecordDeleted.Length);
			len = Math.Max(len, Resources.Localised.RecordUpdated.Length);
			// Braces are passed as arguments to avoid escaping; with a length of 12 this builds
			// "{0,-12}", left-aligned and padded to 12 characters.
			mStatusFormat = string.Format("{0}0,-{1}{2}", '{' , len, '}');
		}

		/// <summary>
		/// Formats the contents of a row as a printable string.
		/// </summary>
		/// <param name="aRecordStatus">The status of the row.</param>
		/// <param name="aDataRow">The row.</param>
		/// <returns>The string.</returns>
		public string GetDataRowString(string aRecordStatus, DataRow aDataRow)
		{
			// The builder is shared and cleared on each call, so one formatter must not be used
			// from several threads at once.
			mStringBuilder.Remove(0, mStringBuilder.Length);

			// An empty status leaves out the status column entirely, so the row then lines up with
			// a header built without status.
			if (string.Empty != aRecordStatus)
			{
				mStringBuilder.AppendFormat(mStatusFormat, aRecordStatus);
			}

			foreach (DataColumn column in mColumns)
			{
				// Columns without a usable MaxLength (-1 for unlimited, or 255 and above) fall
				// back to 15 characters; for example MaxLength 8 gives "{0,-8}".
				int width = 0 < column.MaxLength && column.MaxLength < 255 ? column.MaxLength : 15;
				string format = string.Format("{0}0,-{1}{2}", '{' , width, '}');
				// Row values are looked up by lower-cased column name; DataRow lookup by name
				// falls back to a case-insensitive match when no exact match exists.
				string columnName = column.ColumnName.ToLowerInvariant();

				// Values longer than the width are not cut, so an oversized value shifts the
				// following columns to the right.
				mStringBuilder.AppendFormat(format, aDataRow[columnName]);
			}

			return mStringBuilder.ToString();
		}

		/// <summary>
		/// Formats the column names of a DataTable as a printable string.
		/// </summary>
		/// <param name="aWithStatus">Whether to include the RecordStatus column header.</param>
		/// <returns>The string.</returns>
		public string GetHeaderString(bool aWithStatus)
		{
			mStringBuilder.Remove(0, mStringBuilder.Length);

			if (aWithStatus)
			{
				mStringBuilder.AppendFormat(mStatusFormat, Resources.Localised.RecordStatus);
			}

			string format = string.Empty;

			foreach (DataColumn column in mColumns)
			{
				int width = 0 < column.MaxLength && column.MaxLength < 255 ? column.MaxLength : 15;
				format = string.Format("{0}0,-{1}{2}", '{' , width, '}');
				string columnName = column.ColumnName.ToLowerInvariant();

				mStringBuilder.AppendFormat(format, columnName);
			}

			return mStringBuilder.ToString();
		}

		//
		// Internals 
		//

		DataColumnCollection mColumns;
		System.Text.StringBuilder mStringBuilder = new StringBuilder();
		string mStatusFormat = "{0, -10}";
	}
}

/*
 * Converts the numeric field values of a module's reporting points from text in a legacy culture
 * to invariant round-trip text. It reads the module's sample and field tables in one GetData call,
 * matches samples to points by full name and fields to samples by set id, and rewrites each value
 * that parses, leaving the rest as they are.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common.Data;

namespace Torleren.Vellelia.General.Server.Upgrade.Globalization
{
	/// <summary>
	/// Rewrites the stored numbers of reporting points, once written in the server's culture,
	/// in the invariant culture.
	/// </summary>
	public class NumericsUpgradeManager
	{
		readonly DataRepository dataRepository;
		readonly CultureInfo legacyCulture;

		public NumericsUpgradeManager(DataRepository dataRepository, DbConnection connection, CultureInfo legacyCulture)
		{
			this.dataRepository = dataRepository;
			this.legacyCulture = legacyCulture;
		}

		/// <summary>
		/// Rewrites the values of the numeric fields of the module's points.
		/// </summary>
		public void PerformUpgrade(ModuleDescriptor module, AllItemsByTypeCollection reportingPoints)
		{
			// Read once with no transaction, then rescanned for every point and sample, so the
			// work grows with points times samples times fields.
			DataSet data = dataRepository.ExecuteDataSet(null, module.Name + "_" + DataManager.ProcedureCall.GetData);
			foreach (ReportingPoint point in reportingPoints)
			{
				foreach (DataRow sample in data.Tables[TableName.Sample].Select())
				{
					if (!Equals(sample["ObjectId"], point.FullName))
					{
						continue;
					}
					foreach (DataRow field in data.Tables[TableName.Field].Select())
					{
						FieldDefinition definition = point.FieldsFolder == null ? null : point.FieldsFolder.Items[(string)field["Field"]] as FieldDefinition;
						double number;
						// Only string values of accumulator-capable field definitions qualify:
						// with a German legacy culture "1.234,5" parses to 1234.5 and is written
						// back as "1234.5".
						if (Equals(field["SetId"], sample["SetId"]) && definition != null && definition.IsPossibleAccumulator()
							&& field["DataValue"] is string
							&& double.TryParse((string)field["DataValue"], NumberStyles.Float | NumberStyles.AllowThousands, legacyCulture, out number))
						{
							// Status, comment and raw value go back unchanged, with DBNull turned
							// to null, and the trailing null fills the last, audit-handle
							// position.
							dataRepository.ExecuteNonQuery(null, module.Name + "_" + DataManager.ProcedureCall.UpdateDataFieldByName, field["SetId"], field["Field"],
								number.ToString("R", CultureInfo.InvariantCulture), field["Status"], nullable(field["Comment"]), nullable(field["RawValue"]), null);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives the procedure call a plain null for an empty column.
		/// </summary>
		static object nullable(object value)
		{
			return value == DBNull.Value ? null : value;
		}
	}
}

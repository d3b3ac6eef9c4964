// Stand-in of the product's SQL Server database and the modules' stored procedures, which are
// another program: an in-memory data set per repository, with each module's sample, field and
// audit tables, and the procedures written in C# over those tables. Transactions commit by
// accepting and roll back by rejecting the data set's changes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;

namespace Torleren.Vellelia.General.Server
{
	/// <summary>
	/// The in-memory stand-in of the product database (see the top of the file).
	/// </summary>
	public sealed class VelleliaDatabase
	{
		/// <summary>
		/// Holds every module's tables; rows changed since the last AcceptChanges are what a
		/// rollback undoes.
		/// </summary>
		readonly DataSet dataSet = new DataSet("Vellelia");
		/// <summary>
		/// Lets one transaction or standalone call use the data at a time; it is not reentrant, so
		/// a thread that holds a transaction and calls Execute without it waits forever.
		/// </summary>
		readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

		/// <summary>
		/// Starts a transaction; it holds the database until it is disposed.
		/// </summary>
		public IDbTransaction BeginTransaction()
		{
			// The gate is released only by the transaction's Dispose, so the caller must dispose
			// it.
			gate.Wait();
			return new Transaction(this);
		}

		/// <summary>
		/// Runs the procedure "Module_Operation" with its arguments in order, in the transaction
		/// or, without one, on its own.
		/// </summary>
		public object Execute(IDbTransaction transaction, string procedureName, object[] args)
		{
			// With a transaction the caller already holds the gate, and committing is left to the
			// transaction.
			if (transaction == null)
			{
				gate.Wait();
			}
			try
			{
				object result = run(procedureName, args);
				if (transaction == null)
				{
					dataSet.AcceptChanges();
				}
				return result;
			}
			catch
			{
				if (transaction == null)
				{
					// A failed standalone call undoes its partial changes; inside a transaction
					// they stay pending until Rollback or Dispose.
					dataSet.RejectChanges();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					gate.Release();
				}
			}
		}

		object run(string procedureName, object[] args)
		{
			// The name splits at the first underscore: "Planning_GetData" gives module "Planning"
			// and operation "GetData"; a name without one makes Substring throw.
			int split = procedureName.IndexOf('_');
			string module = procedureName.Substring(0, split);
			string operation = procedureName.Substring(split + 1);
			// Planning samples have their own columns and are matched by planned start time
			// instead of sample time; all three tables are created on first use.
			object[] moduleSampleColumns = module == "Planning" ? planningSampleColumns : sampleColumns;
			DataTable samples = table(module + "Sample", moduleSampleColumns, "SetId");
			string timeColumn = module == "Planning" ? "PlannedStartDateTime" : "SampleDateTime";
			DataTable fields = table(module + "Field", fieldColumns, "DataId");
			DataTable audits = table(module + "AuditSet", auditColumns, "AuditLogHandle");
			switch (operation)
			{
				case "InsertSample":
					// The arguments are the sample's columns after the set id, in order.
					object[] values = new object[(moduleSampleColumns.Length / 2 - 2) * 2];
					for (int i = 0; i < values.Length / 2; i++)
					{
						values[2 * i] = moduleSampleColumns[2 * (i + 1)];
						values[2 * i + 1] = arg(args, i);
					}
					return add(samples, values)["SetId"];
				case "InsertDataField":
					// Refuses a set id with no sample; the comment stays empty here, while the
					// next variant stores a comment and no raw value.
					return add(fields, "SetId", existingSet(samples, arg(args, 0)), "Field", arg(args, 1), "DataValue", arg(args, 2),
						"Status", arg(args, 3), "RawValue", arg(args, 4))["DataId"];
				case "InsertDataFieldWithComment":
					return add(fields, "SetId", existingSet(samples, arg(args, 0)), "Field", arg(args, 1), "DataValue", arg(args, 2),
						"Status", arg(args, 3), "Comment", arg(args, 4))["DataId"];
				case "UpdateDataFieldByName":
					// Every row of that set and field name is updated, duplicates included; none
					// is created, so an unknown field returns 0.
					int updated = 0;
					foreach (DataRow row in fieldRows(fields, arg(args, 0), arg(args, 1)))
					{
						row["DataValue"] = arg(args, 2) ?? DBNull.Value;
						row["Status"] = arg(args, 3) ?? DBNull.Value;
						row["Comment"] = arg(args, 4) ?? DBNull.Value;
						// Six arguments carry no raw value: the audit handle comes last.
						row["RawValue"] = (args.Length > 6 ? arg(args, 5) : null) ?? DBNull.Value;
						row["AuditLogHandle"] = arg(args, args.Length - 1) ?? DBNull.Value;
						updated++;
					}
					return updated;
				case "GetDataFieldId":
					// One row per sample with that object id and exact time, carrying the first
					// matching field's DataId or DBNull when the field is absent.
					DataTable found = new DataTable("DataFieldId");
					found.Columns.Add("SetId", typeof(int));
					found.Columns.Add("DataId", typeof(int));
					foreach (DataRow sample in samples.Rows)
					{
						if (Equals(sample["ObjectId"], arg(args, 0)) && Equals(sample[timeColumn], arg(args, 1)))
						{
							List<DataRow> field = fieldRows(fields, sample["SetId"], arg(args, 2));
							found.Rows.Add(sample["SetId"], field.Count > 0 ? field[0]["DataId"] : DBNull.Value);
						}
					}
					DataSet result = new DataSet();
					result.Tables.Add(found);
					return result;
				case "UpdateSample":
					// Arguments are set id, column name, value and audit handle; an unknown set or
					// a key column changes nothing and returns 0.
					string column = (string)arg(args, 1);
					DataRow set = samples.Rows.Find(arg(args, 0));
					if (set == null || column == "SetId" || column == "Id")
					{
						return 0;
					}
					if (!samples.Columns.Contains(column))
					{
						// A name that is no sample column is the set's field of that name.
						List<DataRow> named = fieldRows(fields, set["SetId"], column);
						// A missing field is added first, so the count returned is at least 1.
						if (named.Count == 0)
						{
							named.Add(add(fields, "SetId", set["SetId"], "Field", column));
						}
						foreach (DataRow row in named)
						{
							row["DataValue"] = DataManager.FormatValueForStorage(arg(args, 2)) ?? DBNull.Value;
							row["AuditLogHandle"] = arg(args, 3) ?? DBNull.Value;
						}
						return named.Count;
					}
					// A sample column takes the value as given, and the sample row's audit handle
					// is replaced.
					set[column] = arg(args, 2) ?? DBNull.Value;
					set["AuditLogHandle"] = arg(args, 3) ?? DBNull.Value;
					return 1;
				case "CreateAuditSet":
					return add(audits, "UserName", arg(args, 0), "Comment", arg(args, 1), "Created", DateTime.UtcNow)["AuditLogHandle"];
				case "GetData":
					DataSet data = new DataSet();
					// Copies, renamed "Sample" and "Field", so changes to the returned set do not
					// reach the stored tables.
					DataTable sampleCopy = samples.Copy();
					sampleCopy.TableName = "Sample";
					DataTable fieldCopy = fields.Copy();
					fieldCopy.TableName = "Field";
					data.Tables.Add(sampleCopy);
					data.Tables.Add(fieldCopy);
					return data;
				default:
					throw new InvalidOperationException("Unknown stored procedure " + procedureName);
			}
		}

		/// <summary>
		/// Name and type pairs; the first pair of each list is the table's auto-increment key.
		/// </summary>
		static readonly object[] sampleColumns = { "SetId", typeof(int), "ObjectId", typeof(string), "SampleDateTime", typeof(DateTime),
			"Manual", typeof(bool), "CreatedBy", typeof(string), "CreatedDateTime", typeof(DateTime), "Duration", typeof(int), "AuditLogHandle", typeof(int) };
		static readonly object[] planningSampleColumns = { "SetId", typeof(int), "ObjectId", typeof(string), "ActivityId", typeof(string),
			"PlannedStartDateTime", typeof(DateTime), "PlannedEndDateTime", typeof(DateTime), "ActualStartDateTime", typeof(DateTime),
			"ActualEndDateTime", typeof(DateTime), "State", typeof(string), "StateChangedBy", typeof(string), "StateChangedDateTime", typeof(DateTime),
			"IsManual", typeof(bool), "IsDeleted", typeof(bool), "CreatedBy", typeof(string), "CreatedDateTime", typeof(DateTime), "AuditLogHandle", typeof(int) };
		static readonly object[] fieldColumns = { "DataId", typeof(int), "SetId", typeof(int), "Field", typeof(string), "DataValue", typeof(string),
			"Status", typeof(int), "Comment", typeof(string), "RawValue", typeof(object), "AuditLogHandle", typeof(int) };
		static readonly object[] auditColumns = { "AuditLogHandle", typeof(int), "UserName", typeof(string), "Comment", typeof(string), "Created", typeof(DateTime) };

		DataTable table(string name, object[] columns, string key)
		{
			DataTable table = dataSet.Tables[name];
			if (table == null)
			{
				table = new DataTable(name);
				// The key counts up from 1 and becomes the primary key that Rows.Find searches.
				for (int i = 0; i < columns.Length; i += 2)
				{
					table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
				}
				table.Columns[key].AutoIncrement = true;
				table.Columns[key].AutoIncrementSeed = 1;
				table.PrimaryKey = new[] { table.Columns[key] };
				dataSet.Tables.Add(table);
				dataSet.AcceptChanges();
			}
			return table;
		}

		/// <summary>
		/// Values come as column name and value pairs; null is stored as DBNull, and unnamed
		/// columns keep their defaults, the key its next number.
		/// </summary>
		static DataRow add(DataTable table, params object[] values)
		{
			DataRow row = table.NewRow();
			for (int i = 0; i < values.Length; i += 2)
			{
				row[(string)values[i]] = values[i + 1] ?? DBNull.Value;
			}
			table.Rows.Add(row);
			return row;
		}

		static object existingSet(DataTable samples, object setId)
		{
			if (samples.Rows.Find(setId) == null)
			{
				throw new InvalidConstraintException("No sample with SetId " + setId);
			}
			return setId;
		}

		/// <summary>
		/// Missing trailing arguments read as null, so callers may pass shorter lists.
		/// </summary>
		static object arg(object[] args, int index)
		{
			return index < args.Length ? args[index] : null;
		}

		static List<DataRow> fieldRows(DataTable fields, object setId, object name)
		{
			// Compared as an int, so an id passed as a long or numeric string also matches; a null
			// id becomes 0, which no key starting at 1 reaches.
			int set = Convert.ToInt32(setId, CultureInfo.InvariantCulture);
			List<DataRow> rows = new List<DataRow>();
			foreach (DataRow row in fields.Rows)
			{
				if ((int)row["SetId"] == set && Equals(row["Field"], name))
				{
					rows.Add(row);
				}
			}
			return rows;
		}

		/// <summary>
		/// Owns the gate from BeginTransaction until Dispose; Commit accepts changes but does not
		/// release it.
		/// </summary>
		sealed class Transaction : IDbTransaction
		{
			VelleliaDatabase database;

			public Transaction(VelleliaDatabase database)
			{
				this.database = database;
			}

			public IDbConnection Connection { get { return null; } }

			/// <summary>
			/// Reports serializable because the gate lets only one transaction run at a time.
			/// </summary>
			public IsolationLevel IsolationLevel { get { return IsolationLevel.Serializable; } }

			public void Commit()
			{
				database.dataSet.AcceptChanges();
			}

			public void Rollback()
			{
				database.dataSet.RejectChanges();
			}

			/// <summary>
			/// Rejects anything not committed, releases the gate once and ignores later calls;
			/// after Commit the rejection has nothing left to undo.
			/// </summary>
			public void Dispose()
			{
				if (database != null)
				{
					database.dataSet.RejectChanges();
					database.gate.Release();
					database = null;
				}
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Torleren.Vellelia.Framework;

namespace Torleren.Vellelia.General.Server
{
	/// <summary>
	/// The data store of a project: runs the modules' stored procedures and hands out the
	/// modules' data managers as services. The stored procedures run in
	/// <see cref="VelleliaDatabase"/>, the stand-in of the product's SQL Server database.
	/// </summary>
	public class DataRepository : IServiceProvider
	{
		static readonly Dictionary<Project, DataRepository> repositories = new Dictionary<Project, DataRepository>();
		readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
		readonly VelleliaDatabase database = new VelleliaDatabase();

		DataRepository(Project project)
		{
			Project = project;
		}

		/// <summary>
		/// Gets the project's repository, creating it on first use.
		/// </summary>
		public static DataRepository GetDataRepository(Project project)
		{
			lock (repositories)
			{
				DataRepository repository;
				if (!repositories.TryGetValue(project, out repository))
				{
					repository = new DataRepository(project);
					repositories.Add(project, repository);
				}
				return repository;
			}
		}

		public Project Project { get; private set; }

		/// <summary>
		/// Gets the connection to the database; the in-memory stand-in has none.
		/// </summary>
		public DbConnection Connection { get { return null; } }

		/// <summary>
		/// Gets a module's data manager by its type; null for any other type.
		/// </summary>
		public object GetService(Type serviceType)
		{
			if (!typeof(DataManager).IsAssignableFrom(serviceType) || serviceType.IsAbstract)
			{
				return null;
			}
			lock (services)
			{
				object service;
				if (!services.TryGetValue(serviceType, out service))
				{
					service = Activator.CreateInstance(serviceType, this);
					services.Add(serviceType, service);
				}
				return service;
			}
		}

		/// <summary>
		/// Gets the data manager of a module assembly.
		/// </summary>
		public DataManager GetDataManager(Assembly moduleAssembly)
		{
			Type type = moduleAssembly.GetTypes().First(t => typeof(DataManager).IsAssignableFrom(t) && !t.IsAbstract);
			return (DataManager)GetService(type);
		}

		/// <summary>
		/// Starts a transaction; one runs at a time.
		/// </summary>
		public IDbTransaction BeginTransaction()
		{
			return database.BeginTransaction();
		}

		/// <summary>
		/// Runs a stored procedure with its arguments in order; returns its result value.
		/// </summary>
		public object ExecuteNonQuery(IDbTransaction transaction, string procedureName, params object[] args)
		{
			return database.Execute(transaction, procedureName, args);
		}

		/// <summary>
		/// Runs a stored procedure with its arguments in order; returns the tables it selects.
		/// </summary>
		public DataSet ExecuteDataSet(IDbTransaction transaction, string procedureName, params object[] args)
		{
			return (DataSet)database.Execute(transaction, procedureName, args);
		}

		/// <summary>
		/// Runs the contents upgraders of a module assembly on the stored data.
		/// </summary>
		public void UpgradeContents(Assembly moduleAssembly, CultureInfo legacyCulture)
		{
			foreach (Type type in moduleAssembly.GetTypes().Where(t => typeof(DataRepositoryContentsUpgrader).IsAssignableFrom(t) && !t.IsAbstract))
			{
				DataRepositoryContentsUpgrader upgrader = (DataRepositoryContentsUpgrader)Activator.CreateInstance(type);
				upgrader.LegacyCulture = legacyCulture;
				upgrader.Update(this, Connection);
			}
		}

		/// <summary>
		/// Converts stored data written by an older version.
		/// </summary>
		public abstract class DataRepositoryContentsUpgrader
		{
			/// <summary>
			/// Gets or sets the culture the older version wrote numbers in.
			/// </summary>
			public CultureInfo LegacyCulture { get; set; }

			public abstract void Update(DataRepository dataRepository, DbConnection connection);
		}
	}
}

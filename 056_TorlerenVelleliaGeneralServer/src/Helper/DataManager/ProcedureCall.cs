namespace Torleren.Vellelia.General.Server.Helper.DataManager
{
	/// <summary>
	/// The stored procedures of a module's data tables; <see cref="Server.DataManager.GetCodeName"/>
	/// gives the module's name of each.
	/// </summary>
	public enum ProcedureCall
	{
		InsertSample,
		InsertDataField,
		InsertDataFieldWithComment,
		UpdateDataFieldByName,
		GetDataFieldId,
		UpdateSample,
		CreateAuditSet,
		GetData
	}
}

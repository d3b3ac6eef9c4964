using System;
using System.Data;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.Data;

namespace Torleren.Vellelia.Knowledge.Server.Helper
{
  /// <summary>
  /// A partial interface of unit test only methods.
  /// </summary>
  public interface IKnowledgeDataManagerTest
  {
    /// <summary>
    /// Unit test only: Method to test inserting knowledge data.
    /// </summary>
    /// <param name="idbTrans">Database Transaction</param>
    /// <param name="objectId">Object (knowledge reporting point) id</param>
    /// <param name="sampleTime">Knowledge sample date and time</param>
    /// <param name="createdBy">Alias that submitted the sample</param>
    /// <param name="duration">Time taken for Activity</param>
    /// <returns>Rows affected, should only be 1, if not throw an error!</returns>
    int insertKnowledgeSample(IDbTransaction idbTrans, string objectId, DateTime sampleTime, bool isManual, object createdBy, TimeSpan duration);

    /// <summary>
    /// Method to test the update of knowledge data.
    /// </summary>
    /// <param name="idbTrans">Database Transaction</param>
    /// <param name="data">Change data</param>
    /// <param name="auditLogHandle">Audit Log Handle</param>
    bool updateKnowledgeSample(IDbTransaction idbTrans, EditedDataDescriptor data, Object auditLogHandle);
  }
}

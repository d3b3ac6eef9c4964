/*
 * Holds planning data for one object as a serializable submission: activity, planned and actual
 * start and end times, state, who changed the state and when, creation data, and deleted and
 * manual flags. It extends ReportingPointDataSubmission, and the base receives the object id from
 * every constructor. Each property is a plain get/set over its private field. CreateHeader takes
 * the base header and appends one labelled name/value entry per property.
 */
using System;
using System.Text;
using Torleren.Vellelia.General.Server.DataDelivery;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Planning.Server.DataDelivery
{
   [Serializable]
   public class PlanningDataSubmission : ReportingPointDataSubmission
   {
      /// <summary>
      /// Only the object id is set; activityId keeps its resource default and the planned start
      /// keeps the construction-time UtcNow value.
      /// </summary>
      public PlanningDataSubmission( string objectId )
         : base( objectId )
      {
      }

      /// <summary>
      /// activityId still comes from its field initializer here; only the planned start is
      /// overwritten.
      /// </summary>
      public PlanningDataSubmission( string objectId, DateTime plannedStartDateTime )
         : base( objectId )
      {
         this.plannedStartDateTime = plannedStartDateTime;
      }

      public PlanningDataSubmission( string objectId, string activityId, DateTime plannedStartDateTime )
         : base( objectId )
      {
         this.activityId = activityId;
         this.plannedStartDateTime = plannedStartDateTime;
      }

      public string ActivityId
      {
         set { activityId = value; }
         get { return activityId; }
      }

      public DateTime ActualEndDateTime
      {
         set { actualEndDateTime = value; }
         get { return actualEndDateTime; }
      }

      public DateTime ActualStartDateTime
      {
         set { actualStartDateTime = value; }
         get { return actualStartDateTime; }
      }

      public string CreatedBy
      {
         set { createdBy = value; }
         get { return createdBy; }
      }

      public DateTime CreatedDateTime
      {
         set { createdDateTime = value; }
         get { return createdDateTime; }
      }

      public bool IsDeleted
      {
         set { isDeleted = value; }
         get { return isDeleted; }
      }

      public bool IsManual
      {
         set { isManual = value; }
         get { return isManual; }
      }

      public DateTime PlannedEndDateTime
      {
         set { plannedEndDateTime = value; }
         get { return plannedEndDateTime; }
      }

      public DateTime PlannedStartDateTime
      {
         set { plannedStartDateTime = value; }
         get { return plannedStartDateTime; }
      }

      public string State
      {
         set { state = value; }
         get { return state; }
      }

      public string StateChangedBy
      {
         set { stateChangedBy = value; }
         get { return stateChangedBy; }
      }

      public DateTime StateChangedDateTime
      {
         set { stateChangedDateTime = value; }
         get { return stateChangedDateTime; }
      }

      /// <summary>
      /// Entries follow the base header in the order of the Append calls, so reordering them
      /// reorders the output. Unset times appear as DateTime.MinValue, and unset strings are passed
      /// as null. The builder is turned into a string with the invariant display format.
      /// </summary>
      protected override string CreateHeader( IFormatProvider formatProvider )
      {
         StringBuilder result = new StringBuilder( base.CreateHeader( formatProvider ) );
         result.Append( FormatNameValue( "Planned Start DateTime", PlannedStartDateTime, formatProvider ) );
         result.Append( FormatNameValue( "Planned End DateTime", PlannedEndDateTime, formatProvider ) );
         result.Append( FormatNameValue( "Actual Start DateTime", ActualStartDateTime, formatProvider ) );
         result.Append( FormatNameValue( "Actual End DateTime", ActualEndDateTime, formatProvider ) );
         result.Append( FormatNameValue( "State", State, formatProvider ) );
         result.Append( FormatNameValue( "State Changed By", StateChangedBy, formatProvider ) );
         result.Append( FormatNameValue( "State Changed DateTime", StateChangedDateTime, formatProvider ) );
         result.Append( FormatNameValue( "Created By", CreatedBy, formatProvider ) );
         result.Append( FormatNameValue( "Created DateTime", CreatedDateTime, formatProvider ) );
         result.Append( FormatNameValue( "Is Deleted", IsDeleted, formatProvider ) );
         result.Append( FormatNameValue( "Is Manual", IsManual, formatProvider ) );
         return Convert.ToString( result, DisplayFormatInfo.InvariantDisplayFormat ); 
      }

      # region Private Data

      /// <summary>
      /// The default is looked up in the assembly's localized resources when each instance is
      /// built, so the value starts as that resource text rather than null.
      /// </summary>
      private string activityId = AssemblyResources.GetString( "Torleren.Vellelia.Planning.Server.MultiLangString.2", new object[0] );
      /// <summary>
      /// Times other than the planned start stay at DateTime.MinValue until a setter or constructor
      /// assigns them.
      /// </summary>
      private DateTime actualEndDateTime = DateTime.MinValue;
      private DateTime actualStartDateTime = DateTime.MinValue;
      /// <summary>
      /// createdBy, state and stateChangedBy start as null.
      /// </summary>
      private string createdBy;
      private DateTime createdDateTime = DateTime.MinValue;
      private bool isDeleted;
      private bool isManual;
      private DateTime plannedEndDateTime = DateTime.MinValue;
      /// <summary>
      /// The default is the UTC moment the object is constructed. The two- and three-argument
      /// constructors replace it with their argument.
      /// </summary>
      private DateTime plannedStartDateTime = DateTime.UtcNow;
      private string state;
      private string stateChangedBy;
      private DateTime stateChangedDateTime = DateTime.MinValue;

      #endregion
   }
}

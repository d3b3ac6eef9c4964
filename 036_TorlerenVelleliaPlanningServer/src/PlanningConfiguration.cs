/*
 * Manages the project's single module configuration named "Planning" and the record-state setup
 * stored beneath it. GetStandardItem looks up that configuration through
 * ModuleConfiguration.GetModuleConfiguration and also calls RecipeConfiguration.GetStandardItem
 * for the project. GetRecordStateManager finds or adds the record state manager under it and seeds
 * four states with their allowed transitions. OnAdding turns an add under any other name into a
 * cancelled add plus a call to GetStandardItem. OnCreated adds standard field definitions outside
 * unit testing and then ensures the state manager. The static constructor initializes
 * PlanningReportingPoint's property mask sets before the type is first used.
 */
using System.ComponentModel;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.General.Server.RecordStates;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Planning.Recipe.Server;

namespace Torleren.Vellelia.Planning.Server
{
   [ParentAllowed( typeof( PlanningConfiguration ) )]
   [ParentDenied( typeof( PlanningConfiguration ) )]
   [NoItemDisplay]
   public class PlanningConfiguration : ModuleConfiguration
   {
      # region Constant Fields

      /// <summary>
      /// These names are also the item names under the record state manager, so each addDefault
      /// helper finds or creates its state by them.
      /// </summary>
      const string activeStateName = "Active";
      const string availableStateName = "Available";
      const string closedStateName = "Closed";
      const string errorStateName = "Error";

      # endregion

      /// <summary>
      /// A static constructor runs once, before the first instance or static member of this type is
      /// used. The mask sets therefore exist before OnCreated or GetRecordStateManager touch the
      /// reporting point.
      /// </summary>
      static PlanningConfiguration()
      {
         PlanningReportingPoint.InitializePropertyMaskSets();
      }

      protected PlanningConfiguration( Project project, ItemRow itemDataRow )
         : base( project, itemDataRow )
      {
      }

      internal static string ActiveStateName
      {
         get { return activeStateName; }
      }

      # region Configuration Properties

      const string maximizeFormOnDownloadPropertyName = "MaximizeFormOnDownload";
      
      [ConfigProperty]
      [Description( "PlanningConfiguration.MaximizeFormOnDownload.Description" )]
      [Category( "PlanningConfiguration.Recipe.Category" )]
      [DefaultValue( false )]
      public bool MaximizeFormOnDownload
      {
         get
         {
            // The cast unboxes the stored entry, so it must already hold a boolean. An entry of
            // another type throws InvalidCastException.
            return (bool)( ConfigProperties[maximizeFormOnDownloadPropertyName] );
         }
         set
         {
            ConfigProperties[maximizeFormOnDownloadPropertyName] = value;
         }
      }

      /// <summary>
      /// The base entries are added first, and then the MaximizeFormOnDownload value under its
      /// ConfigurationName key.
      /// </summary>
      protected override void FillConfigurationDescriptor( ConfigurationDescriptor configurationDescriptor )
      {
         base.FillConfigurationDescriptor( configurationDescriptor );

         configurationDescriptor.Add(
            ConfigurationName.MaximizeFormOnDownload, MaximizeFormOnDownload );
      }
      
      #endregion

      # region Server Module Configuration Overrides

      const string defaultName = "Planning";

      /// <summary>
      /// Only an item named "Planning" goes ahead. For any other name, the standard item is
      /// retrieved or set up and this add is cancelled. The base handler is still called with the
      /// args, possibly already cancelled.
      /// </summary>
      protected override void OnAdding( System.ComponentModel.CancelEventArgs args )
      {
         if ( this.Name != defaultName )
         {
            GetStandardItem( this.Project );

            args.Cancel = true;
         }

         base.OnAdding( args );
      }

      /// <summary>
      /// The base runs first. Standard fields are skipped while UserSettings.UnitTesting is set.
      /// GetRecordStateManager is called only for its effect of adding the manager and default
      /// states, and its result is discarded.
      /// </summary>
      protected override void OnCreated()
      {
         base.OnCreated();

         // Create the standard fields
         if ( !UserSettings.UnitTesting )
         {
            var standardFieldsFolder = GetStandardFieldsFolder();
            PlanningReportingPoint.AddStandardPlanningFieldDefinitions( standardFieldsFolder );
         }

         GetRecordStateManager( Project );
      }

      #endregion

      #region Static Methods

      
      // This method ensures that there is a standard Planning Configuration item for the specified
      // project.
      public static PlanningConfiguration GetStandardItem( Project project )
      {
         // A direct cast, so a returned item of another type throws InvalidCastException instead
         // of yielding null.
         var result = (PlanningConfiguration)
            ModuleConfiguration.GetModuleConfiguration( project, typeof( PlanningConfiguration ), defaultName );

         // Make sure RecipeConfiguration exists.
         RecipeConfiguration recipeConfiguration = RecipeConfiguration.GetStandardItem( project );

         return result;
      }

      public static RecordStateManager GetRecordStateManager( Project project )
      {
         PlanningConfiguration configuration = GetStandardItem( project );

         // The "as" cast gives null both when no item has the default name and when it is not a
         // RecordStateManager. In either case a new manager is added and seeded.
         var recordStateManager =
                  (configuration.Items[RecordStateManager.DefaultName] as RecordStateManager);
         if ( recordStateManager == null )
         {
            recordStateManager =
               configuration.AddNew<RecordStateManager>( RecordStateManager.DefaultName, ChangeContext.Internal );
                createDefaultStates(recordStateManager);
            recordStateManager.DisplayOrderGroup = 0;
            recordStateManager.PropertyMaskSets =
               PropertyMaskSet.Add( recordStateManager.PropertyMaskSets, "General.SystemConfiguration" );
         }
         return recordStateManager;
      }

      /// <summary>
      /// All four definitions must exist before each one refreshes its transitions against the full
      /// array. Only then are the destinations set: Available to Active, Active to Closed, and
      /// Error to Available. Each helper reuses a state that already exists by name, so calling
      /// this again adds no duplicates.
      /// </summary>
      private static void createDefaultStates( RecordStateManager manager )
      {
         RecordStateDefinition available = addDefaultAvailableState(manager);
         RecordStateDefinition active = addDefaultActiveState(manager);
         RecordStateDefinition closed = addDefaultClosedState(manager);
         RecordStateDefinition error = addDefaultErrorState(manager);

         // refresh the available state transitions of state definitions:
         RecordStateDefinition[] states = manager.GetRecordStateDefinitions();
         foreach (RecordStateDefinition state in states)
         {
            state.RefreshStateTransitions(states);
         }

         // Configure the state transitions
         available.SetValidDestinationState(active);
         active.SetValidDestinationState(closed);
         error.SetValidDestinationState(available);
      }

      /// <summary>
      /// The cast throws if an item with this name exists but is not a RecordStateDefinition; a
      /// missing item gives null. Settings are applied only to a newly added definition. Active
      /// allows at most one record, a limit marked read-only, and it is placed at index 1 of
      /// display group 3.
      /// </summary>
      static RecordStateDefinition addDefaultActiveState(RecordStateManager manager)
      {
         RecordStateDefinition result =
            (RecordStateDefinition)manager.Items[activeStateName];

         if (result == null)
         {
            result = manager.AddNew<RecordStateDefinition>(activeStateName, ChangeContext.Internal);

            result.LimitNumberRecords = true;
            result.MaximumRecordCount = 1;
            result.MaximumRecordCountReadOnly = true;

            result.DisplayOrderGroup = 3;
            result.DisplayOrderIndex = 1;
            result.DisplayBackColor = System.Drawing.Color.LimeGreen;
            result.PropertyMaskSets = "General.RecordStateManager.SpecialState";
            result.StateChangeInitiation = StateChangeMode.Manual;
            result.StateTransitionMenuText = "Activate Record";
         }
         return result;
      }

      /// <summary>
      /// Available is placed at index 0 of group 3, before Active and Closed. It sets
      /// MaximumRecordCount to 0 without enabling LimitNumberRecords, unlike Active.
      /// </summary>
      static RecordStateDefinition addDefaultAvailableState(RecordStateManager manager)
      {
         RecordStateDefinition result =(RecordStateDefinition)manager.Items[availableStateName];
         if (result == null)
         {
            result = manager.AddNew<RecordStateDefinition>(availableStateName, ChangeContext.Internal);
            result.MaximumRecordCount = 0;
            result.DisplayOrderGroup = 3;
            result.DisplayOrderIndex = 0;
            result.DisplayBackColor = System.Drawing.Color.LightSkyBlue;
            result.PropertyMaskSets = "General.RecordStateManager.SpecialState";
            result.StateChangeInitiation = StateChangeMode.Manual;
         }
         return result;
      }

      /// <summary>
      /// Closed is placed at index 2 of group 3 and gets menu text. It is assigned no
      /// PropertyMaskSets, unlike the other three states.
      /// </summary>
      static RecordStateDefinition addDefaultClosedState(RecordStateManager manager)
      {
         RecordStateDefinition result =
            (RecordStateDefinition)manager.Items[closedStateName];

         if (result == null)
         {
            result = manager.AddNew<RecordStateDefinition>(closedStateName, ChangeContext.Internal);

            result.MaximumRecordCount = 0;
            result.DisplayOrderGroup = 3;
            result.DisplayOrderIndex = 2;
            result.DisplayBackColor = System.Drawing.Color.Beige;
            result.StateChangeInitiation = StateChangeMode.Manual;
            result.StateTransitionMenuText = "Close Record";
         }
         return result;
      }

      /// <summary>
      /// Error is alone in display group 4 and flagged as an internal state. It sets no
      /// StateChangeInitiation, unlike the other three states.
      /// </summary>
      static RecordStateDefinition addDefaultErrorState(RecordStateManager manager)
      {
         RecordStateDefinition result =
               (RecordStateDefinition)manager.Items[errorStateName];

         if (result == null)
         {
            result = manager.AddNew<RecordStateDefinition>(errorStateName, ChangeContext.Internal);
            result.MaximumRecordCount = 0;
            result.DisplayOrderGroup = 4;
            result.DisplayOrderIndex = 0;
            result.DisplayBackColor = System.Drawing.Color.Red;
            result.IsInternalState = true;
            result.PropertyMaskSets = "General.RecordStateManager.SpecialState";
         }
         return result;
      }

      # endregion
   }
}

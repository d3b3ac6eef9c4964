/*
 * Declares an application item that allows no children, is hidden from item display and can never
 * be renamed. Its allowed and denied parent attributes both name this same type. The protected
 * constructor only forwards the project and data row to the base class.
 */
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Server;


namespace Torleren.Vellelia.Planning.Server
{
   [NoChildrenAllowed]
   [ParentAllowed(typeof(RecipeDownloadGroupMapper))]
   [ParentDenied(typeof(RecipeDownloadGroupMapper))]
   [NoItemDisplay]
   public class RecipeDownloadGroupMapper : ApplicationsItem
   {
      protected RecipeDownloadGroupMapper(Project project, ItemRow itemDataRow)
         : base(project, itemDataRow)
      {
      }

      /// <summary>
      /// Always false, so the name given at creation stays fixed.
      /// </summary>
      public override bool CanRename
      {
         get { return false; }
      }
   }
}

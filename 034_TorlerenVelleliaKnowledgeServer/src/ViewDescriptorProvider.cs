using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.General.Server.ViewDescriptors;
using System.Collections.Generic;
using System.Globalization;

namespace Torleren.Vellelia.Knowledge.Server
{
   /// <summary>
   /// Definitions for the <b>Knowledge</b> module's standard <see cref="ViewDescriptor">view descriptors</see>.
   /// </summary>
   public class ViewDescriptorProvider : Torleren.Vellelia.General.Server.ViewDescriptorProvider,
       IViewDescriptorProviderTest
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ViewDescriptorProvider"/> class with the specified module.
        /// </summary>
        /// <param name="module">The type to use to identify the module.</param>
        public ViewDescriptorProvider(ModuleDescriptor module)
            : base(module)
        { }
        #region Overrides of ViewDescriptorProvider

        /// <summary>
        /// Gets the name of the standard ViewDescriptor.
        /// </summary>
        /// <value>The name of the standard ViewDescriptor.</value>
        public override string StandardViewName
        {
            // The name of the diary view that is offered as the standard view.
            get { return "Knowledge.DiaryView"; }
        }

        /// <summary>
        /// Gets the name of the data view to show when the data view is activated.
        /// </summary>
        /// <value>The name of the data view.</value>
        public override string DataViewName
        {
            get { return "Torleren.Vellelia.Knowledge.Client.DiaryView"; }
        }

        /// <summary>
        /// Fills the view descriptors. Adds standard and document view descriptors.
        /// </summary>
        /// <param name="providerContext">The <see cref="ViewDescriptorProviderContext"/> being used.</param>
        /// <param name="descriptors">The List of ViewDescriptors to fill.</param>
        public override void FillViewDescriptors(
            ViewDescriptorProviderContext providerContext, List<ViewDescriptor> descriptors)
        {
            // The base descriptors are added before the document views, so the document views come
            // after them in the list.
            base.FillViewDescriptors(providerContext, descriptors);
            addDocumentViewDescriptors(providerContext.Location, descriptors);
        }

        #endregion

        #region IViewDescriptorProviderTest Members

        /// <summary>
        /// Determines whether the specified item has a standard view.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// <c>true</c> if the specified item has standard view; otherwise, <c>false</c>.
        /// </returns>
        bool IViewDescriptorProviderTest.hasStandardView(Framework.Item item)
        {
            // The interface check always runs in Live mode, so it also requires the point and its
            // diary to be running.
            return hasStandardView(item, ViewDescriptorProviderMode.Live);
        }

        #endregion

        #region Overrides of ViewDescriptorProvider
        /// <summary>
        /// Determines whether the specified item is a knowledge reporting point and has a diary item in the library.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <param name="viewDescriptorProviderMode">The <see cref="ViewDescriptorProviderMode">mode</see> that the provider is running with.</param>
        /// <returns><c>true</c> if the specified item meets the conditions; otherwise, <c>false</c>.</returns>
        protected override bool IsValidPoint(Framework.Item item, ViewDescriptorProviderMode viewDescriptorProviderMode)
        {
            return hasStandardView(item, viewDescriptorProviderMode);
        }

        /// <summary>
        /// Determines whether the specified item has standard view.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="viewDescriptorProviderMode">The <see cref="ViewDescriptorProviderMode">mode</see> that the provider is running with.</param>
        /// <returns>
        /// <c>true</c> if the specified item has standard view; otherwise, <c>false</c>.
        /// </returns>
        private static bool hasStandardView(Framework.Item item, ViewDescriptorProviderMode viewDescriptorProviderMode)
        {
            // Items that are not knowledge reporting points never have a standard view.
            KnowledgeReportingPoint point = item as KnowledgeReportingPoint;
            if (point != null)
            {
                // In DefinitionData mode the running state is not checked; in any other mode the
                // point must be running.
                if (viewDescriptorProviderMode == ViewDescriptorProviderMode.DefinitionData ||
                    ApplicationsItem.IsItemRunning(point))
                {
                    // The user needs View Item on the point, and the point's Library child must be
                    // a Library.
                    if (point.Authorize("View Item") && (point.Items["Library"] is Library))
                    {
                        ChildItemsCollection diary = point.Items["Library"].GetItemsByType(typeof(Diary));
                        // Only the first diary in the library is used; with no diary the item has
                        // no standard view.
                        Diary diaryObject = diary.Count > 0 ? diary[0] as Diary : null;
                        // The diary must be running unless the mode is DefinitionData, and the
                        // user needs View Item on it as well.
                        if (diaryObject != null &&
                            (viewDescriptorProviderMode == ViewDescriptorProviderMode.DefinitionData ||
                             ApplicationsItem.IsItemRunning(diaryObject)))
                            return diaryObject.Authorize("View Item");
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the diary view descriptors.
        /// </summary>
        private void addDocumentViewDescriptors(Item item, List<ViewDescriptor> descriptors)
        {
            // Only the direct children of the location are searched, in sorted order, so the
            // document views keep a steady order.
            foreach (Item foundItem in General.Server.Helper.ItemSorter.Sort(item.Items))
            {
                if (foundItem is KnowledgeReportingPoint && (foundItem.Items["Library"] is Library))
                {
                    foreach (Item doc in General.Server.Helper.ItemSorter.Sort((foundItem.Items["Library"]).Items))
                    {
                        // A library child that is not a Document yields null here and is
                        // skipped.
                        Document document = doc as Document;
                        if (document != null
                            && !(document is Diary)
                            && document.IsRunning
                            && doc.Authorize("View Item"))
                        {
                            ViewDescriptor descriptor =
                                new DocumentViewDescriptor(
                                    base.Module,
                                    doc.FullName,
                                    (document).DisplayName[CultureInfo.InvariantCulture],
                                    document.URL,
                                    "Torleren.Vellelia.Knowledge.Client.DocumentView",
                                    doc.DisplayOrderPersistenceValue,
                                    document.AppendSessionId)
                                {DisplayActivator = true};
                            descriptors.Add(descriptor);
                        }
                    }
                }
            }
        }
        #endregion
    }
}

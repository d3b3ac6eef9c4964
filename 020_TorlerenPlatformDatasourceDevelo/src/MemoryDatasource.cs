namespace Torleren.Platform.DatasourceDevelopmentKit
{
    using System;

    using Torleren.Platform.PluginFramework;
    using Torleren.Platform.PSI;
    using Torleren.Platform.Threading;

    /// <summary>
    /// Represents a memory datasource.
    /// </summary>
    [ServiceImplementer, ImplementsService(typeof(IDatasource))]
    public class MemoryDatasource : Datasource<MemoryTag>
    {
        /// <summary>
        /// Name of the TagExistsCheckers property.
        /// </summary>
        private const string tagExistsCheckersNameProperty = "TagExistsCheckers";

        /// <summary>
        /// Name of the TagResolvers property.
        /// </summary>
        private const string tagResolversNameProperty = "TagResolvers";

        /// <summary>
        /// Name of the TagValueStorer property.
        /// </summary>
        private const string tagValueStorerNameProperty = "TagValueStorer";

        /// <summary>
        /// Initializes a new instance of the MemoryDatasource class.
        /// </summary>
        public MemoryDatasource()
        {
            // Reports the tag status as available right away, at the datasource's own priority,
            // since memory tags have no external connection that could be down.
            this.updateTagStatus(new StatusChangedEventArgs(true, this.Priority));
        }

        /// <summary>
        /// Sets the service names and priorities of the objects implementing ITagExistsChecker.
        /// </summary>
        [ServiceProperty(MemoryDatasource.tagExistsCheckersNameProperty, IsRequired = true)]
        public string TagExistsCheckers
        {
            set
            {
                // Expected format is "name,priority" entries joined by colons, for example
                // "CheckerA,1:CheckerB,2". An empty string yields one entry that has no comma, so
                // nothing is added.
                string[] tagExistCheckersList = value.Split(':');
                
                foreach (string existsChecker in tagExistCheckersList)
                {
                    string[] part = existsChecker.Split(',') ;
                    
                    // Entries without exactly one comma are skipped silently, as are names that
                    // resolve to no service.
                    if (part.Length == 2) 
                    {
                        // check to see if it is in fact a combined tag exists checker and resolver
                        ITagExistsChecker tagExistsChecker = PluginHost.Instance.GetServiceByName<ITagExistsCheckerAndResolver>(part[0]) ;
                        
                        // The combined interface is looked up first, so that a service registered
                        // as both checker and resolver is found under that registration.
                        if (tagExistsChecker == null)
                        {
                            // try to grab it as an ITagExistsChecker
                            tagExistsChecker = PluginHost.Instance.GetServiceByName<ITagExistsChecker>(part[0]) ;
                        }
                        
                        if (tagExistsChecker != null) 
                        {
                            // Convert.ToInt16 throws on a priority that is not numeric or lies
                            // outside -32768 to 32767, which aborts the remaining entries.
                            // Checkers added before the failure stay registered.
                            this.AddTagExistsChecker(tagExistsChecker, Convert.ToInt16(part[1])) ;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the service names and priorities of the objects implementing ITagDefinitionResolver.
        /// </summary>
        [ServiceProperty(MemoryDatasource.tagResolversNameProperty, IsRequired = true)]
        public string TagResolvers
        {
            set
            {
                // Same "name,priority:name,priority" format and skipping rules as
                // TagExistsCheckers.
                string[] tagResolversList = value.Split(':') ;
                
                foreach (string tagResolver in tagResolversList)
                {
                    string[] part = tagResolver.Split(',') ;
                    
                    if (part.Length == 2) 
                    {
                        // check to see if it is in fact a combined tag definition resolver and tag exists checker
                        ITagDefinitionResolver tagDefinitionResolver = PluginHost.Instance.GetServiceByName<ITagExistsCheckerAndResolver>(part[0]);

                        if (tagDefinitionResolver == null)
                        {
                            // try to grab it as an ITagDefinitionResolver
                            tagDefinitionResolver = PluginHost.Instance.GetServiceByName<ITagDefinitionResolver>(part[0]);
                        }

                        if (tagDefinitionResolver != null)
                        {
                            // A priority that is not numeric or is out of the Int16 range throws
                            // here and stops the loop partway through.
                            this.AddTagResolver(tagDefinitionResolver, Convert.ToInt16(part[1])) ;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the service name for the object implementing ITagValueStorer and the persist mode.
        /// </summary>
        [ServiceProperty(MemoryDatasource.tagValueStorerNameProperty, IsRequired = true)]
        public string ValueStorer
        {
            set
            {
                // Expected format is "name,flag", for example "Storer,Y". Any value other than
                // exactly "Y", including "y", turns persistence off.
                string[] m_part = value.Split(',');

                if (m_part.Length == 2)
                {
                    ITagValueStorer tagValueStorer = PluginHost.Instance.GetServiceByName<ITagValueStorer>(m_part[0]);

                    // When the name resolves to no service, neither the storer nor PersistMode is
                    // changed, so earlier settings remain in effect.
                    if (tagValueStorer != null) {
                        this.TagValueStorer = tagValueStorer ;

                        if (m_part[1] == "Y") { this.PersistMode = true ; }
                        else { this.PersistMode = false ; }
                    }
                }
            }
        }
    }
}

/*
 * Tests the in-memory datasource through the plug-in host. Each test runs its job in a domain of
 * its own, with plug-in entries for this assembly's definition source and value store and one
 * entry per datasource properties string. The jobs define the Level tag first. They then check tag
 * existence and resolution, reads and writes in engineering and raw units, property reads,
 * subscription deadband and scaling, and status on shutdown. They also check how checker, resolver
 * and storer settings change what each datasource does. Level's raw span of 0..4095 maps to
 * 0..100, and the expected numbers below follow that mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetSession;
using Torleren.Platform.DatasourceDevelopmentKit;
using Torleren.Platform.Logging;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.PSI;
using Torleren.Platform.Threading;
using Xunit;

namespace Datasources
{
    /// <summary>
    /// The datasource kit (004) through its in-memory datasource (020), configured with the
    /// job's own definition source and value store, as the runtime's plug-in configuration does.
    /// </summary>
    public class DatasourceTests
    {
        private static string[] Entries(params string[] datasources)
        {
            List<string> entries = new List<string>
            {
                Domain.Entry("Defs", typeof(ITagExistsCheckerAndResolver), "Datasources.Tests.dll", ""),
                Domain.Entry("Store", typeof(ITagValueStorer), "Datasources.Tests.dll", ""),
            };
            // The entry's name is the first quoted value of the properties: splitting Memory on
            // quotes gives DatasourceName=, Mem, and so on, so that entry is named Mem.
            foreach (string properties in datasources)
                entries.Add(Domain.Entry(properties.Split('"')[1], typeof(IDatasource), "Torleren.Platform.DatasourceDevelopmentKit.MemoryDatasource.dll", properties));
            return entries.ToArray();
        }

        /// <summary>
        /// Checkers and resolvers name Defs at priority 1, and Store,Y makes Mem keep values in the
        /// store, as Configure shows against Plain's Store,N.
        /// </summary>
        private const string Memory = "DatasourceName=\"Mem\" TagExistsCheckers=\"Defs,1\" TagResolvers=\"Defs,1\" TagValueStorer=\"Store,Y\"";

        private static TagValue Read(ITag tag, params PSIAttribute[] attributes)
        {
            // Each Begin call is ended at once, so the read or write has completed by the time the
            // helper returns.
            return tag.EndRead(tag.BeginRead(attributes.ToList(), null));
        }

        private static TagWriteStatus Write(ITag tag, double value)
        {
            return tag.EndWrite(tag.BeginWrite(new PSIValue<double>(value), null, null, null, null));
        }

        private static readonly PSIAttribute RawMode = new PSIAttribute(AttributeId.PSI_ATTR_SCALING_MODE, new PSIValue<byte>((byte)ScalingMode.PSI_SCALING_USE_RAW), true);

        [Fact]
        public void CachesResolvesReadsWritesAndReadsPropertiesWithScaling()
        {
            Host.Run(ReadAndWrite, Entries(Memory));
        }

        private static void ReadAndWrite()
        {
            // Definitions live in a static dictionary, so each job defines Level in its own domain
            // before the datasource resolves it.
            DefinitionSource.DefineLevel();
            IDatasource datasource = PluginHost.Instance.GetServiceByName<IDatasource>("Mem");
            Assert.Equal("Mem", datasource.Name);
            Assert.True(datasource.OnlineStatus);
            // The lowercase name exists because definitions are looked up without regard to case
            // and without the cluster.
            Assert.True(datasource.TagExists(new TagReference("Cluster1", "level")));
            Assert.False(datasource.TagExists(new TagReference("Missing")));
            Assert.Null(datasource.ResolveTag(new TagReference("Missing")));

            ITag tag = datasource.ResolveTag(new TagReference("Level"));
            // A second resolution, with the cluster named, returns the same cached tag.
            Assert.Same(tag, datasource.ResolveTag(new TagReference("Cluster1", "Level")));
            Assert.Equal(QualityGeneral.Good, Read(tag).Quality.GeneralStatus);

            // Written in engineering units, kept (and stored) raw.
            Assert.Equal((OperationStatus)OperationOutcome.PSL_S_OK, Write(tag, 50).GeneralStatus);
            // 50 in engineering units is 50 × 4095 / 100 = 2047.5 raw, which is also the value the
            // store holds under Mem/Level.
            Assert.Equal(50, Read(tag).Value.ToDouble(null), 6);
            Assert.Equal(2047.5, Read(tag, RawMode).Value.ToDouble(null), 6);
            Assert.Equal(2047.5, ValueStore.Values["Mem/Level"].Value.ToDouble(null), 6);
            // 150 is beyond the engineering high of 100, so the write fails and the value stays at
            // 50.
            Assert.Equal((OperationStatus)OperationOutcome.PSL_E_LIMIT_FAIL, Write(tag, 150).GeneralStatus);
            Assert.Equal(50, Read(tag).Value.ToDouble(null), 6);
            // A scalar tag takes an empty index array as no index, as the PSI write request sends it.
            Assert.Equal((OperationStatus)OperationOutcome.PSL_S_OK, tag.EndWrite(tag.BeginWrite(new PSIValue<double>(60), new int[0], null, null, null)).GeneralStatus);
            Assert.Equal(60, Read(tag).Value.ToDouble(null), 6);

            Quality quality;
            // Only the scaling high comes back, since Level defines no Comment property.
            IList<TagProperty> properties = tag.EndReadProperties(tag.BeginReadProperties(new[] { PropertyId.PSI_PROP_SCALING_ENG_HIGH, PropertyId.Comment }, null), out quality);
            Assert.Equal(100, properties.Single().Value.ToDouble(null));
        }

        [Fact]
        public void SubscriptionsFollowTheDeadbandAndScalingAndTheStatus()
        {
            Host.Run(Subscribe, Entries(Memory));
        }

        private static void Subscribe()
        {
            DefinitionSource.DefineLevel();
            IDatasource datasource = PluginHost.Instance.GetServiceByName<IDatasource>("Mem");
            List<bool> status = new List<bool>();
            datasource.OnStatusChanged += (s, e) => status.Add(e.Online);
            Tag tag = (Tag)datasource.ResolveTag(new TagReference("Level"));
            // Raw 1000 is the starting value, set before any subscription exists.
            tag.UpdateTagValue(new TagValue(new PSIValue<double>(1000), Quality.GoodGeneral, 1), SubscriptionUpdateMode.Normal);

            List<TagValue> scaled = new List<TagValue>(), raw = new List<TagValue>();
            ISubscription subscription = tag.Subscribe(null, true);
            subscription.OnValueChanged += (s, e) => scaled.Add(e.Value);
            // Subscribed with false, this one stays inactive, yet it can still read the current
            // value below.
            ISubscription second = tag.Subscribe(null, false);
            ISubscription rawSubscription = tag.Subscribe(new List<PSIAttribute> { RawMode }, true);
            rawSubscription.OnValueChanged += (s, e) => raw.Add(e.Value);
            Assert.Equal(SubscriptionState.Inactive, second.State);

            // 1 % of 0..4095 is 40.95 raw: smaller moves are not sent.
            tag.UpdateTagValue(new TagValue(new PSIValue<double>(1040), Quality.GoodGeneral, 2), SubscriptionUpdateMode.Normal);
            Assert.Empty(scaled);
            tag.UpdateTagValue(new TagValue(new PSIValue<double>(1050), Quality.GoodGeneral, 3), SubscriptionUpdateMode.Normal);
            // A move of 50 raw passes the deadband: 1050 × 100 / 4095 ≈ 25.64 goes to the scaled
            // subscriber and 1050 to the raw one, and neither heard the earlier 1000 or 1040.
            Assert.Equal(1050 * 100 / 4095.0, scaled.Single().Value.ToDouble(null), 3);
            Assert.Equal(1050, raw.Single().Value.ToDouble(null));
            TagValue current = new TagValue();
            second.ReadValue(ref current);
            Assert.Equal(1050 * 100 / 4095.0, current.Value.ToDouble(null), 3);

            // Beyond the engineering range: the limit is flagged.
            tag.UpdateTagValue(new TagValue(new PSIValue<double>(5000), Quality.GoodGeneral, 4), SubscriptionUpdateMode.Normal);
            // 5000 raw is past the raw high of 4095, so the scaled value's quality carries the
            // upper limit.
            Assert.Equal(QualityLimit.UpperLimit, scaled.Last().Quality.LimitStatus);

            // A write is sent; a deactivated subscriber hears nothing.
            rawSubscription.Deactivate();
            Assert.Equal((OperationStatus)OperationOutcome.PSL_S_OK, Write(tag, 25).GeneralStatus);
            Assert.Equal(25, scaled.Last().Value.ToDouble(null), 6);
            // The scaled subscriber got 1050, 5000 and the write of 25, while the raw one stopped
            // at two values once it was deactivated.
            Assert.Equal(3, scaled.Count);
            Assert.Equal(2, raw.Count);

            datasource.Shutdown(DatasourceShutdownMode.WaitForCompletion);
            // Shutdown raises one status change, to offline, and leaves the active subscriber with
            // bad quality.
            Assert.Equal(new[] { false }, status);
            Assert.Equal(QualityGeneral.Bad, scaled.Last().Quality.GeneralStatus);
            Assert.Equal(SubscriptionQualityGeneral.Bad, subscription.Quality.General);
        }
    

        [Fact]
        public void ConfiguredStorerAndDefinitionSourcesDriveTheTags()
        {
            Host.Run(Configure, Entries(Memory, "DatasourceName=\"Plain\" TagExistsCheckers=\"Defs\" TagResolvers=\"Defs,2:Missing,1\" TagValueStorer=\"Store,N\""));
        }

        private static void Configure()
        {
            DefinitionSource.DefineLevel();
            DefinitionSource.Define("Name", TypeCode.String);
            // The 4095 raw stored under Mem/Level reads back from Mem as 100 in engineering units.
            ValueStore.Values["Mem/Level"] = new TagValue(new PSIValue<double>(4095), Quality.GoodGeneral, 1);

            // Persisted: the stored value comes back; not persisted: the default, and nothing is stored.
            IDatasource memory = PluginHost.Instance.GetServiceByName<IDatasource>("Mem");
            Assert.Equal(100, Read(memory.ResolveTag(new TagReference("Level"))).Value.ToDouble(null), 6);
            IDatasource plain = PluginHost.Instance.GetServiceByName<IDatasource>("Plain");
            ITag level = plain.ResolveTag(new TagReference("Level"));
            // Plain's storer setting is N, so Level starts at 0 and the write of 10 leaves no
            // Plain/Level key.
            Assert.Equal(0, Read(level).Value.ToDouble(null));
            Write(level, 10);
            Assert.DoesNotContain("Plain/Level", ValueStore.Values.Keys);

            // A checker named without a priority is not taken; the resolver still is.
            Assert.False(plain.TagExists(new TagReference("Name")));
            ITag name = plain.ResolveTag(new TagReference("Name"));
            Assert.NotNull(name);

            // A definition that goes takes the tag with it; its subscribers hear of it.
            List<TagValue> values = new List<TagValue>();
            ISubscription subscription = name.Subscribe(null, true);
            subscription.OnValueChanged += (s, e) => values.Add(e.Value);
            DefinitionSource.Definitions.Remove("Name");
            ((DefinitionSource)PluginHost.Instance.GetServiceByName<ITagExistsCheckerAndResolver>("Defs")).Change("Name", true);
            Assert.Equal(QualityGeneral.Bad, values.Single().Quality.GeneralStatus);
            Assert.Null(plain.ResolveTag(new TagReference("Name")));
        }
    }
}

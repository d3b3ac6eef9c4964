using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Torleren.Vellelia.WebServiceClients.RuntimeData
{
    /// <summary>The runtime data service: writes samples of item properties.</summary>
    [ServiceContract(Namespace = "http://www.torleren.com/Vellelia/WebServices/RuntimeData")]
    public interface IRuntimeData
    {
        [OperationContract]
        WriteSamplesResponse WriteSamples(WriteSamplesRequest request);
    }

    /// <summary>A client of the runtime data service; Proxy makes the calls.</summary>
    public class RuntimeDataClient : ClientBase<IRuntimeData>, IDisposable
    {
        public RuntimeDataClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public IRuntimeData Proxy
        {
            get { return Channel; }
        }

        /// <summary>A request with its credentials and lists created.</summary>
        public static WriteSamplesRequest CreateWriteSamplesRequest()
        {
            return new WriteSamplesRequest
            {
                Credentials = new Credentials(),
                ItemPropertyNames = new List<ItemPropertyName>(),
                SampleCollections = new List<SampleCollection>()
            };
        }

        public void Dispose()
        {
            if (State == CommunicationState.Faulted) Abort(); else Close();
        }
    }

    public class WriteSamplesRequest
    {
        public Credentials Credentials { get; set; }
        /// <summary>The item properties written, in the order of SampleCollections.</summary>
        public List<ItemPropertyName> ItemPropertyNames { get; set; }
        public List<SampleCollection> SampleCollections { get; set; }
    }

    public class WriteSamplesResponse
    {
    }

    public class ItemPropertyName
    {
        public string ItemFullName { get; set; }
        public string PropertyName { get; set; }
    }

    /// <summary>The kinds of samples that a property holds.</summary>
    public enum SampleTypeCode
    {
        Actual,
        Forecast,
        Target
    }

    /// <summary>Samples of one item property up to End (exclusive), which replace those stored in that range.</summary>
    public class SampleCollection
    {
        public DateTime End { get; set; }
        public SampleTypeCode SampleTypeCode { get; set; }
        public Sample[] Samples { get; set; }
    }

    public enum Quality
    {
        Bad,
        Uncertain,
        Good
    }

    public class Sample
    {
        public DateTime TimeStamp { get; set; }
        public string Value { get; set; }
        public Quality Quality { get; set; }
    }
}

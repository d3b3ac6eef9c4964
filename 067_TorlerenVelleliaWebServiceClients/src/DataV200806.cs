using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace Torleren.Vellelia.WebServiceClients.DataV200806
{
    /// <summary>The data service (June 2008 version): the views of a location, their records, and record submission.</summary>
    [ServiceContract(Namespace = "http://www.torleren.com/Vellelia/WebServices/DataV200806")]
    public interface IDataV200806
    {
        [OperationContract]
        GetViewsResponse GetViews(GetViewsRequest request);

        [OperationContract]
        GetDataResponse GetData(GetDataRequest request);

        [OperationContract]
        SubmitDataResponse SubmitData(SubmitDataRequest request);
    }

    /// <summary>A client of the data service; Proxy makes the calls.</summary>
    public class DataV200806Client : ClientBase<IDataV200806>, IDisposable
    {
        public DataV200806Client(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public IDataV200806 Proxy
        {
            get { return Channel; }
        }

        public static GetViewsRequest CreateGetViewsRequest()
        {
            return new GetViewsRequest();
        }

        /// <summary>A request with its view and an empty filter created.</summary>
        public static GetDataRequest CreateGetDataRequest()
        {
            return new GetDataRequest { View = new ViewSelector(), Filter = new Filter { Criteria = new FilterEntry[0] } };
        }

        public static SubmitDataRequest CreateSubmitDataRequest()
        {
            return new SubmitDataRequest();
        }

        public void Dispose()
        {
            if (State == CommunicationState.Faulted) Abort(); else Close();
        }
    }

    /// <summary>The modules whose records the service holds.</summary>
    public enum VelleliaModules
    {
        Knowledge,
        Planning
    }

    /// <summary>Where views are asked for.</summary>
    public enum NavigationContext
    {
        Application
    }

    public enum NavigationMode
    {
        Default
    }

    public class GetViewsRequest
    {
        public Credentials Credentials { get; set; }
        public NavigationContext Context { get; set; }
        public NavigationMode Mode { get; set; }
        public VelleliaModules Module { get; set; }
        /// <summary>The location whose views are wanted.</summary>
        public string ViewPoint { get; set; }
    }

    public class GetViewsResponse
    {
        public View[] Views { get; set; }
    }

    public class View
    {
        public string name { get; set; }
        public ViewField[] Fields { get; set; }
    }

    public class ViewField
    {
        public string displayName { get; set; }
        public bool readOnly { get; set; }
    }

    /// <summary>The view whose records are read.</summary>
    public class ViewSelector
    {
        public NavigationContext Context { get; set; }
        public NavigationMode Mode { get; set; }
        public VelleliaModules Module { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Which records are read: those of a location, of a sample period (ISO 8601) and whose fields hold the criteria's values.</summary>
    public class Filter
    {
        public string Location { get; set; }
        public string SamplePeriod { get; set; }
        public FilterEntry[] Criteria { get; set; }
    }

    public class FilterEntry
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class GetDataRequest
    {
        public Credentials Credentials { get; set; }
        public ViewSelector View { get; set; }
        public Filter Filter { get; set; }
    }

    public class GetDataResponse
    {
        public RowSet[] RowSets { get; set; }
    }

    public class RowSet
    {
        public Row[] Rows { get; set; }
    }

    /// <summary>A record: its set id, and one element a field, named after the field (XML-encoded), holding its value.</summary>
    public class Row
    {
        public string id { get; set; }
        public XmlElement[] Any { get; set; }
    }

    public class SubmitDataRequest
    {
        public Credentials Credentials { get; set; }
        public SubmitDataRecord[] SubmitDataRecords { get; set; }
    }

    /// <summary>A record to insert at a location, or, with merge criteria, the fields to change in an existing record.</summary>
    public class SubmitDataRecord
    {
        public VelleliaModules Module { get; set; }
        public string Location { get; set; }
        public MergeCriteria MergeCriteria { get; set; }
        public Field[] Fields { get; set; }
    }

    public class MergeCriteria
    {
        public long SetId { get; set; }
    }

    public class Field
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class SubmitDataResponse
    {
        public DataSubmissionResult[] DataSubmissionResults { get; set; }
    }

    public class DataSubmissionResult
    {
        public long SetId { get; set; }
    }
}

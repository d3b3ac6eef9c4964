/*
 * Builds and sends a request that writes time-stamped samples for one item property.
 * GenerateWriteSamples turns each row's date, quality and value columns, named by fieldMappings,
 * into Sample objects. It gathers them into a single SampleCollection tagged with the stream's
 * sample type and wraps that, with the credentials and item property name, in a
 * WriteSamplesRequest. SubmitRuntimeData sends a request through a client created for localhost.
 * Rows that fail conversion are logged and left out, so the request can hold fewer samples than
 * the table has rows.
 */
using System;
using System.Data;
using System.Globalization;
using Torleren.Vellelia.Plant2Business.Common.Interfaces;
using Torleren.Vellelia.WebServiceClients.RuntimeData;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.Workflow.Diagnostics;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
    public class SubmitRuntimeDataService : ISubmitRuntimeDataService
    {
        #region ISubmitRuntimeDataService Members

        public WriteSamplesRequest GenerateWriteSamples(string username, string password, DataTable inputDataTable,
                                                        IRuntimeDataFieldMappings fieldMappings,
                                                        DateTime databaseTimeHorizonUtc, ISampleStream sampleStream)
        {

            WriteSamplesRequest request = RuntimeDataClient.CreateWriteSamplesRequest();

            request.Credentials.Username = username;
            request.Credentials.Password = password;

            // End starts at the database time horizon and is replaced for each accepted row; with
            // no accepted rows it stays at the horizon. The sample type is converted by name, and
            // this runs outside the row try block, so a name missing from SampleTypeCode fails the
            // whole call.
            SampleCollection sampleCollection = new SampleCollection
                                                    {
                                                        End = databaseTimeHorizonUtc,
                                                        
                                                        SampleTypeCode =
                                                            (SampleTypeCode)Enum.Parse(typeof(SampleTypeCode), sampleStream.SampleTypeCode.ToString())
                                                    };

            ItemPropertyName itemPropertyName = new ItemPropertyName
                                                    {
                                                        ItemFullName = sampleStream.ItemFullName,
                                                        PropertyName = sampleStream.ItemPropertyName
                                                    };
            request.ItemPropertyNames.Add(itemPropertyName);
            
            var samples = new System.Collections.Generic.List<Sample>();

            // Columns returns null for unknown names; only a missing quality column has its own
            // handling, which gives every sample Quality.Bad.
            DataColumn dateColumn = inputDataTable.Columns[fieldMappings.DateTimeColumn];
            DataColumn qualityColumn = inputDataTable.Columns[fieldMappings.QualityColumn];
            DataColumn valueColumn = inputDataTable.Columns[fieldMappings.ValueColumn];
            foreach (DataRow row in inputDataTable.Rows)
            {
                try
                {
                    // The timestamp is read with the invariant culture and then converted to UTC.
                    // Quality text must parse as a Quality member such as Bad, and the value is
                    // stored as invariant text.
                    var sample = new Sample
                                     {
                                         TimeStamp = Convert.ToDateTime(row[dateColumn], CultureInfo.InvariantCulture).ToUniversalTime(),
                                         Quality = qualityColumn == null ? Quality.Bad : (Quality)Enum.Parse(typeof(Quality), Convert.ToString(row[qualityColumn], CultureInfo.InvariantCulture)),
                                         Value = Convert.ToString(row[valueColumn], CultureInfo.InvariantCulture)
                                     };

                    Log.Verbose("Processing Row", string.Format("Sample Date: {0}, Value: {1}, Quality: {2}", sample.TimeStamp, sample.Value, sample.Quality), "Activity.Data");

                    samples.Add(sample);

                    // End moves to one tick after the last accepted row. For example, a last
                    // timestamp of 10:00:00.0000000 gives 10:00:00.0000001. This follows row
                    // order, not the latest time.
                    sampleCollection.End = sample.TimeStamp.AddTicks(1);
                }
                catch (Exception exception)
                {
                    // The log shows the raw cell values and Quality.Bad, not a converted sample.
                    Log.Error("Error Processing Row", string.Format("Sample Date: {0}, Value: {1}, Quality: {2}.  The following Exception occured {3}", 
                        row[dateColumn], row[valueColumn], Quality.Bad, exception), "Activity.Data");
                }
            }

            sampleCollection.Samples = samples.ToArray();

            request.SampleCollections.Add(sampleCollection);
            
            return request;
        }

        /// <summary>
        /// Callable only through the interface; the using block disposes the client even if
        /// WriteSamples throws.
        /// </summary>
        void ISubmitRuntimeDataService.SubmitRuntimeData(WriteSamplesRequest samplesToWrite)
        {
            using (var client = Torleren.Vellelia.WebServiceClients.WebServiceClientFactory.GetRuntimeDataClient("localhost"))
            {
                client.Proxy.WriteSamples(samplesToWrite);   
            }
        }

        #endregion
    }
}

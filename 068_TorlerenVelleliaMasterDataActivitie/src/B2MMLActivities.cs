/*
 * Three workflow activities that bring B2MML XML into the workflow. One loads the host's file, one
 * asks the Vellelia web service of the model's server for the site's configuration, and one passes
 * a document through a chain of XSLT style sheets. Each activity exchanges data through dependency
 * properties, so a workflow binds one activity's output to the next one's input. Each activity
 * completes inside Execute and returns Closed.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Workflow.ComponentModel;
using System.Xml;
using System.Xml.Xsl;
using Torleren.Vellelia.MasterData.Common;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.MasterData.Activities
{
    /// <summary>Reads the host system's B2MML file.</summary>
    public class FileB2MMLActivity : VelleliaActivity
    {
        /// <summary>
        /// Dependency properties let the workflow bind these values to other activities'
        /// properties.
        /// </summary>
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(Model), typeof(FileB2MMLActivity));
        public static DependencyProperty HostB2MMLFilePathProperty = DependencyProperty.Register("HostB2MMLFilePath", typeof(string), typeof(FileB2MMLActivity));
        public static DependencyProperty FileCultureProperty = DependencyProperty.Register("FileCulture", typeof(string), typeof(FileB2MMLActivity));
        /// <summary>
        /// This is the output: Execute replaces any bound value with the loaded document.
        /// </summary>
        public static DependencyProperty HostB2MMLConfigurationProperty = DependencyProperty.Register("HostB2MMLConfiguration", typeof(XmlDocument), typeof(FileB2MMLActivity));

        public Model Model { get { return (Model)GetValue(ModelProperty); } set { SetValue(ModelProperty, value); } }
        public string HostB2MMLFilePath { get { return (string)GetValue(HostB2MMLFilePathProperty); } set { SetValue(HostB2MMLFilePathProperty, value); } }
        public string FileCulture { get { return (string)GetValue(FileCultureProperty); } set { SetValue(FileCultureProperty, value); } }
        public XmlDocument HostB2MMLConfiguration { get { return (XmlDocument)GetValue(HostB2MMLConfigurationProperty); } set { SetValue(HostB2MMLConfigurationProperty, value); } }

        /// <summary>A missing file fails with FileNotFoundException, a malformed one with XmlException.</summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // The check runs before loading, so a missing file fails with an error that carries
            // the path.
            if (!File.Exists(HostB2MMLFilePath)) throw new FileNotFoundException("The host B2MML file does not exist.", HostB2MMLFilePath);
            XmlDocument document = new XmlDocument();
            // Load throws on malformed XML. The property is assigned only after a successful load,
            // so a failure leaves the earlier value in place.
            document.Load(HostB2MMLFilePath);
            HostB2MMLConfiguration = document;
            Log.Information("Read the host B2MML file {0}.", HostB2MMLFilePath);
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>Gets the site's configuration in B2MML from the Vellelia web service of the model's server.</summary>
    public class VelleliaB2MMLActivity : VelleliaActivity
    {
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(Model), typeof(VelleliaB2MMLActivity));
        public static DependencyProperty VelleliaB2MMLConfigurationProperty = DependencyProperty.Register("VelleliaB2MMLConfiguration", typeof(XmlDocument), typeof(VelleliaB2MMLActivity));

        public Model Model { get { return (Model)GetValue(ModelProperty); } set { SetValue(ModelProperty, value); } }
        public XmlDocument VelleliaB2MMLConfiguration { get { return (XmlDocument)GetValue(VelleliaB2MMLConfigurationProperty); } set { SetValue(VelleliaB2MMLConfigurationProperty, value); } }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // The using block disposes the service after the call, even when GetB2MMLConfiguration
            // throws.
            using (VelleliaWebService service = new VelleliaWebService(Model.ServerName))
            {
                XmlNode configuration = service.GetB2MMLConfiguration(Model.SiteName);
                XmlDocument document = new XmlDocument();
                // ImportNode with deep set to true copies the returned node and all its
                // descendants into the new document. Without the copy, a node owned by another
                // document could not be appended.
                document.AppendChild(document.ImportNode(configuration, true));
                VelleliaB2MMLConfiguration = document;
            }
            Log.Information("Read the B2MML configuration of site {0}.", Model.SiteName);
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>Transforms XMLDocument in place with the style sheets listed in XMLStyleSheetUri (separated by ';'), in order.</summary>
    public class XslTransformActivity : VelleliaActivity
    {
        public static DependencyProperty XMLDocumentProperty = DependencyProperty.Register("XMLDocument", typeof(XmlDocument), typeof(XslTransformActivity));
        public static DependencyProperty XMLStyleSheetUriProperty = DependencyProperty.Register("XMLStyleSheetUri", typeof(string), typeof(XslTransformActivity));

        public XmlDocument XMLDocument { get { return (XmlDocument)GetValue(XMLDocumentProperty); } set { SetValue(XMLDocumentProperty, value); } }
        public string XMLStyleSheetUri { get { return (string)GetValue(XMLStyleSheetUriProperty); } set { SetValue(XMLStyleSheetUriProperty, value); } }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            XmlDocument document = XMLDocument;
            // A null or empty list skips the loop, and XMLDocument is written back unchanged.
            // Empty entries are dropped, so "a.xsl;;b.xsl;" applies two sheets.
            foreach (string uri in (XMLStyleSheetUri ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                XslCompiledTransform transform = new XslCompiledTransform();
                // A new compiled transform is loaded for each entry. Surrounding spaces are
                // trimmed, so "a.xsl; b.xsl" also works.
                transform.Load(uri.Trim());
                XmlDocument result = new XmlDocument();
                // The writer appends the output into the empty result document. The nodes are
                // complete only once the writer is disposed, which is why document is reassigned
                // after the using block.
                using (XmlWriter writer = result.CreateNavigator().AppendChild())
                {
                    // Each sheet's output becomes the next sheet's input, so "a.xsl;b.xsl" gives b
                    // applied to the output of a.
                    transform.Transform(document, writer);
                }
                document = result;
            }
            // The property is set once, at the end. If any sheet fails to load or transform,
            // XMLDocument keeps its input value.
            XMLDocument = document;
            return ActivityExecutionStatus.Closed;
        }
    }
}

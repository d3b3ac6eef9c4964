/*
 * Exercises four XML helpers. The first is a schema-checked storer that writes and reads a
 * serialized object through a task queue. The others are a document that indexes elements by an id
 * attribute, a tree cache addressed by dotted paths, and a reader that refuses document type
 * definitions. Each test instance owns a task manager and a fresh temporary folder, and Dispose
 * releases both. Storer builds a new storer over that folder for each file name, so storers share
 * nothing but the manager and the files they write.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Torleren.Platform.Tasks;
using Torleren.Platform.Xml;
using Xunit;

namespace Xml.Tests
{
    /// <summary>
    /// The namespace must match the schema's target namespace, or serialized files would fail
    /// validation.
    /// </summary>
    [XmlRoot("Plant", Namespace = "urn:test:plant")]
    public class Plant
    {
        [XmlAttribute] public string Name;
        /// <summary>
        /// Each array item is serialized as its own Line element, which is the repeated element the
        /// schema allows.
        /// </summary>
        [XmlElement("Line")] public string[] Lines;
    }

    public class XmlTests : IDisposable
    {
        /// <summary>
        /// Requires a Name attribute and one or more qualified Line elements in urn:test:plant; any
        /// other child makes a file invalid.
        /// </summary>
        const string Schema =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:test:plant' xmlns='urn:test:plant' elementFormDefault='qualified'>" +
            "<xs:element name='Plant'><xs:complexType><xs:sequence>" +
            "<xs:element name='Line' type='xs:string' maxOccurs='unbounded'/>" +
            "</xs:sequence><xs:attribute name='Name' type='xs:string' use='required'/></xs:complexType></xs:element></xs:schema>";

        readonly TaskManager _manager = new TaskManager();
        /// <summary>
        /// A GUID in the folder name keeps separate test instances from sharing files.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "xmltests-" + Guid.NewGuid().ToString("N"));

        public XmlTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The manager is disposed first, then the folder and everything the test wrote into it
            // are removed recursively.
            _manager.Dispose();
            Directory.Delete(_dir, true);
        }

        XmlStorer<Plant> Storer(string file)
        {
            var schema = XmlSchema.Read(new StringReader(Schema), null);
            // All storers of one test share the manager, each on a queue created with the name
            // xml.
            return new XmlStorer<Plant>(_manager.CreateQueue("xml"), schema, Path.Combine(_dir, file));
        }

        [Fact]
        public void XmlStorerPersistsAndReloadsAgainstItsSchema()
        {
            var storer = Storer("plant.xml");
            // Persist returns a task; EnqueueAndWait blocks until it has run, so the following
            // Read sees the written file.
            storer.Persist(new Plant { Name = "North", Lines = new[] { "L1", "L2" } }).EnqueueAndWait();

            // Read returns a task whose result lands in Prop1 once it has run.
            var read = storer.Read(null);
            read.EnqueueAndWait();

            Assert.Equal("North", read.Prop1.Name);
            Assert.Equal(new[] { "L1", "L2" }, read.Prop1.Lines);
        }

        [Fact]
        public void XmlStorerRefusesAFileThatBreaksTheSchemaOrIsMissing()
        {
            // Belt is not declared in the schema, so the file parses as XML but fails validation.
            File.WriteAllText(Path.Combine(_dir, "bad.xml"), "<Plant xmlns='urn:test:plant' Name='South'><Belt>B1</Belt></Plant>");
            var read = Storer("bad.xml").Read(new Plant());
            read.EnqueueAndWait();
            // Even though an object was passed into Read, the test expects no result for an
            // invalid file.
            Assert.Null(read.Prop1);

            // A file that does not exist is expected to yield null rather than throw.
            var missing = Storer("missing.xml").Read(null);
            missing.EnqueueAndWait();
            Assert.Null(missing.Prop1);
        }

        [Fact]
        public void IndexedXmlDocumentFindsElementsById()
        {
            // Indexes service elements by their name attribute; other element names are expected
            // to be ignored even when they carry that attribute.
            var doc = new IndexedXmlDocument("service", "name");
            doc.LoadXml("<services><service name='a'>1</service><other name='x'/><service name='b'>2</service></services>");
            var fragment = doc.CreateDocumentFragment();
            fragment.InnerXml = "<service name='c'>3</service>";
            // Appending after loading checks that nodes inserted later are indexed too, not only
            // those parsed by LoadXml.
            doc.DocumentElement.AppendChild(fragment);

            Assert.Equal("1", doc.GetElementByIdAttribute("a").InnerText);
            Assert.Equal("2", doc.GetElementByIdAttribute("b").InnerText);
            Assert.Equal("3", doc.GetElementByIdAttribute("c").InnerText);
            // The other element carries name x but is not a service element, so the lookup fails
            // with KeyNotFoundException rather than returning null.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => doc.GetElementByIdAttribute("x"));

            // Clear must empty the index as well as the nodes, so the entry for a is gone
            // afterwards.
            doc.Clear();
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => doc.GetElementByIdAttribute("a"));
        }

        [Fact]
        public void TreeCacheMapsBranchesAndLeavesByPathAndRoundTrips()
        {
            // Nested Branch names join with dots into paths. Speed inside Pump inside Area is
            // reached as Area.Pump.Speed, while Status directly under Root is just Status.
            var xml =
                "<Root xmlns='http://www.zallanex-electric.com/Platform/Xml/TreeCache/v1/'>" +
                "<Branch Name='Area'><Branch Name='Pump'><Leaf Name='Speed' Type='float'><Property Name='Units'><Value>rpm</Value></Property></Leaf></Branch></Branch>" +
                "<Leaf Name='Status' Type='int'/></Root>";
            var cache = new TreeCache();
            cache.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)));

            Assert.Equal("Pump", cache.GetBranch("Area.Pump").Name);
            Assert.Equal("rpm", cache.GetLeaf("Area.Pump.Speed").Property[0].Value);
            // Leaves holds each leaf under its full path; ordering the keys makes the check
            // independent of storage order.
            Assert.Equal(new[] { "Area.Pump.Speed", "Status" }, cache.Leaves.Select(l => l.Key).OrderBy(k => k));
            // The empty path resolves to the root branch itself.
            Assert.Same(cache.Root, cache.GetBranch(""));

            var stream = new MemoryStream();
            cache.Persist(stream);
            var copy = new TreeCache();
            copy.Load(new MemoryStream(stream.ToArray()));
            // Reloading what Persist wrote must keep leaf attributes such as Type.
            Assert.Equal("float", copy.GetLeaf("Area.Pump.Speed").Type);
        }

        [Fact]
        public void SecuredXmlReaderSkipsTheDocumentTypeDefinitionAndExpandsNoEntity()
        {
            var secret = Path.Combine(_dir, "secret.txt");
            File.WriteAllText(secret, "SECRET");
            // Declares an internal entity and an external one pointing at a local file, so an
            // expanding reader would put EXPANDED or SECRET into the text.
            var dtd = "<!DOCTYPE r [<!ENTITY e 'EXPANDED'><!ENTITY x SYSTEM '" + new Uri(secret).AbsoluteUri + "'>]>";
            var plain = Path.Combine(_dir, "plain.xml");
            File.WriteAllText(plain, dtd + "<r>ok</r>");
            var entities = Path.Combine(_dir, "entities.xml");
            File.WriteAllText(entities, dtd + "<r>&e;&x;</r>");

            // With null settings the reader must still skip the DOCTYPE and read the element
            // content.
            using (var reader = SecuredXmlReader.Create(plain, null))
            {
                reader.MoveToContent();
                Assert.Equal("ok", reader.ReadElementContentAsString());
            }

            using (var reader = SecuredXmlReader.Create(entities, new XmlReaderSettings()))
            {
                var text = "";
                // Referencing an entity the reader did not take in must fail; text gathers
                // whatever was read before the failure.
                Assert.Throws<XmlException>(() => { while (reader.Read()) text += reader.Value; });
                Assert.DoesNotContain("EXPANDED", text);
                // Neither the internal replacement text nor the external file content may appear
                // in the values read.
                Assert.DoesNotContain("SECRET", text);
            }
        }
    }
}

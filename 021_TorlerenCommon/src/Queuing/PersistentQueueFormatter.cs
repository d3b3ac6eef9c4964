/*
 * Serializes object graphs for a persistent queue as SOAP XML or binary, and reads back either
 * format. The format used for writing is fixed at construction and defaults to SOAP. Reading
 * ignores that setting: it peeks at the first five characters of the stream, then rewinds.
 * Context, Binder and SurrogateSelector are shared state, copied into a fresh SoapFormatter or
 * BinaryFormatter on every call. Before SOAP input is parsed, control characters other than
 * whitespace are rewritten as XML character references.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;

namespace Torleren.Common.Queuing
{
    public class PersistentQueueFormatter : IFormatter
    {
        #region PersistenceFormat enum

        public enum PersistenceFormat
        {
            Soap,
            Binary
        }

        #endregion PersistenceFormat enum

        private readonly PersistenceFormat format;

        private static readonly PersistenceFormat defaultFormat = PersistenceFormat.Soap;

        /// <summary>
        /// Marks serialization as for persistence unless the Context setter replaces it.
        /// </summary>
        private StreamingContext context = new StreamingContext(StreamingContextStates.Persistence);

        private ISurrogateSelector surrogateSelector;

        private SerializationBinder binder;

        public PersistentQueueFormatter() : this(defaultFormat)
        {
        }

        public PersistentQueueFormatter(PersistenceFormat format)
        {
            this.format = format;
        }

        private static PersistenceFormat determinePersistenceFormat(Stream stream)
        {
            var buffer = new char[5];
            var reader = new StreamReader(stream);
            reader.ReadBlock(buffer, 0, 5);
            // The stream is rewound to position 0, not to where it started, so the graph must
            // begin at the stream's start. Rewinding is also needed because the reader may have
            // buffered past the five characters peeked.
            stream.Seek(0, SeekOrigin.Begin);

            string start = new string(buffer);
            // A stream shorter than five characters leaves zero chars in the buffer, so it never
            // matches "<SOAP" and is read as binary.
            switch (start)
            {
                case "<SOAP":
                    return PersistenceFormat.Soap;
                default:
                    return PersistenceFormat.Binary;
            }
        }

        private void serializeSoap(Stream stream, object graph)
        {
            // Simple assembly format writes assembly names without version information.
            IFormatter innerFormatter = new SoapFormatter
            {
                Context = this.Context,
                Binder = this.Binder,
                SurrogateSelector = this.SurrogateSelector,
                AssemblyFormat = FormatterAssemblyStyle.Simple
            };
            innerFormatter.Serialize(stream, graph);
        }

        private object deserializeSoap(Stream stream)
        {
            IFormatter innerFormatter = new SoapFormatter
            {
                Context = this.Context,
                Binder = this.Binder,
                SurrogateSelector = this.SurrogateSelector
            };

            // SOAP input always passes through the escaping copy first, so the inner formatter
            // reads a new in-memory stream rather than the caller's.
            var inputStream = ensureSpecialCharactersAreEscaped(stream);
            return innerFormatter.Deserialize(inputStream);
        }

        private void serializeBinary(Stream stream, object graph)
        {
            IFormatter innerFormatter = new BinaryFormatter(this.SurrogateSelector, this.Context) { Binder = this.Binder };
            innerFormatter.Serialize(stream, graph);
        }

        private object deserializeBinary(Stream stream)
        {
            IFormatter innerFormatter = new BinaryFormatter(this.SurrogateSelector, this.Context) { Binder = this.Binder };
            return innerFormatter.Deserialize(stream);
        }

        /// <summary>
        /// Converts any characters in the input stream that require an escape sequence into
        /// their escaped forms
        /// </summary>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        private static Stream ensureSpecialCharactersAreEscaped(Stream inputStream)
        {
            var result = new MemoryStream();
            var inputReader = new StreamReader(inputStream);
            var outputwriter = new StreamWriter(result);
            // The whole input is read into memory as text before any escaping.
            var inputTemp = inputReader.ReadToEnd();

            // Empty input skips writing and leaves an empty result stream.
            if(inputTemp!=null && inputTemp.Length >  0 )
            {
                for(int i = 0; i < inputTemp.Length; i++)
                {
                    var character = inputTemp[i];
                    // Only control characters that are not whitespace are escaped, so tab, CR and
                    // LF stay as they are.
                    if (characterRequiresEscaping(character))
                    {
                        //escape the special character if the XmlReader is going
                        //to have problems reading it
                        string escapedControlCharacter = string.Format("&#x{0:X};", (int)character);
                        // For example, U+0001 becomes the five characters &#x1;, and the index
                        // then moves forward four places so the next check lands after the
                        // inserted text instead of re-examining it.
                        inputTemp = inputTemp.Remove(i, 1);
                        inputTemp = inputTemp.Insert(i, escapedControlCharacter);
                        //increment forward as we just made the string longer
                        i += escapedControlCharacter.Length - 1;
                    }
                }

                outputwriter.Write(inputTemp);
                outputwriter.Flush();
            }

            // Rewound so the inner formatter reads the escaped text from its start.
            result.Seek(0, SeekOrigin.Begin);
            return result;
        }

        /// <summary>
        /// Determines if the specified character requires escaping when writing it to a
        /// format that uses an XmlWriter
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        private static bool characterRequiresEscaping(char character)
        {
            return char.IsControl(character) && !char.IsWhiteSpace(character);
        }

        #region IFormatter Members

        public object Deserialize(Stream serializationStream)
        {
            ArgumentCheck.IsNotNull(serializationStream, "serializationStream");
            // Empty streams are rejected here, so format detection never sees one.
            ArgumentCheck.IsFalse(serializationStream.Length == 0, "serializationStream",
                                  "Attempting to Deserialize an empty stream");

            PersistenceFormat stateFormat = determinePersistenceFormat(serializationStream);

            switch (stateFormat)
            {
                case PersistenceFormat.Soap:
                    return deserializeSoap(serializationStream);
                case PersistenceFormat.Binary:
                    return deserializeBinary(serializationStream);
                default:
                    throw new InvalidOperationException("Unable to determine persistence format");
            }
        }

        public void Serialize(Stream serializationStream, object graph)
        {
            ArgumentCheck.IsNotNull(serializationStream, "serializationStream");

            // Writes in the format given to the constructor; Binary and any other enum value take
            // the binary path.
            switch (format)
            {
                case PersistenceFormat.Soap:
                    {
                        serializeSoap(serializationStream, graph);
                        break;
                    }
                case PersistenceFormat.Binary:
                default:
                    {
                        serializeBinary(serializationStream, graph);
                        break;
                    }
            }
        }

        public ISurrogateSelector SurrogateSelector
        {
            get { return surrogateSelector; }
            set { surrogateSelector = value; }
        }

        public SerializationBinder Binder
        {
            get { return binder; }
            set { binder = value; }
        }

        public StreamingContext Context
        {
            get { return context; }
            set { context = value; }
        }

        #endregion IFormatter Members
    }
}

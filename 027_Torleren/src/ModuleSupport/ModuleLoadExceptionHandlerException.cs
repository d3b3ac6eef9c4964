/*
 * Extends the module-load exception with a second, nested exception beside the usual inner one,
 * and carries it through serialization and text output. GetObjectData stores it under the key
 * "NestedException" and the serialization constructor reads it back under that same key, so the
 * two strings must stay matched. ToString lays out the type, message, inner exception and nested
 * exception in that order through formatString.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization;
using System.Security;

namespace ModuleSupport
{
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		private const string formatString =
			"\n{0}: {1}" +
			"\n--- Start of primary exception ---" +
			"\n{2}" +
			"\n--- End of primary exception ---" +
			"\n\n--- Start of nested exception ---" +
			"\n{3}" +
			"\n--- End of nested exception ---\n";

		private Exception nestedException;

		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			nestedException = (Exception) info.GetValue("NestedException", typeof (Exception));
		}

		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
			: base(message, innerException)
		{
			NestedException = nestedException;
		}

		public Exception NestedException
		{
			get { return nestedException; }
			set { nestedException = value; }
		}

		public override string ToString()
		{
			string innerExceptionString = InnerException != null ? InnerException.ToString() : string.Empty;
			string nestedExceptionString = NestedException != null ? NestedException.ToString() : string.Empty;

			// A null inner or nested exception prints as an empty section between its start and
			// end markers.
			return string.Format(formatString, GetType(), Message ?? string.Empty, innerExceptionString, nestedExceptionString);
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("NestedException", NestedException, typeof (Exception));
		}
	}
}

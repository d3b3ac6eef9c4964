/*
 * Serializable exception type whose three constructors only forward a message, an inner exception
 * or serialized state to Exception; Nested is fixed text for a failure that follows the first one.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization;

namespace ModuleSupport
{
	[Serializable]
	internal class ModuleLoadException : Exception
	{
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public ModuleLoadException(string message) : base(message)
		{
		}
	}
}

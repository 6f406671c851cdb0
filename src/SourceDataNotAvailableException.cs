/*
 * An exception type for a modification that cannot be used, with constructors that build the
 * message from the modification or take a caller's message, an inner exception or serialized data.
 */
using System;
using System.Runtime.Serialization;
namespace EditVoicepack
{
	class SourceDataNotAvailableException : ApplicationException
	{
		/// <summary>
		/// Builds the message from the modification's IdentifierName, so m must not be null.
		/// </summary>
		public SourceDataNotAvailableException(Modification m):base("The following custom modification is not valid for this version of Flight Simulator, and it should be deleted: " + m.IdentifierName)
		{
		}
		public SourceDataNotAvailableException(string message):base(message)
		{
		}
		/// <summary>
		/// Rebuilds the exception from serialized data.
		/// </summary>
		public SourceDataNotAvailableException(SerializationInfo info, StreamingContext context):base(info, context)
		{
		}
		public SourceDataNotAvailableException(string message, Exception innerException):base(message, innerException)
		{
		}
	}
}

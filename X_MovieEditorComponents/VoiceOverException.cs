/*
 * Internal ApplicationException type that carries only a message and an optional inner exception,
 * with the usual four constructors including the serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	internal class VoiceOverException : ApplicationException
	{
        public VoiceOverException()
        {
        }
        public VoiceOverException(string message) : base(message)
        {
        }
        public VoiceOverException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        /// <summary>
        /// Used during deserialization, so the exception can be rebuilt from serialized data.
        /// </summary>
        protected VoiceOverException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}

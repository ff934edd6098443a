using System;
using System.Runtime.Serialization;


namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// The exception that is thrown when an library is not supported on local machine.
    /// </summary>
    [Serializable]
    public class EngineNotSupportedException : NotSupportedException
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="EngineNotSupportedException"/> class.
    /// </summary>
    public EngineNotSupportedException() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="EngineNotSupportedException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The message.</param>
    public EngineNotSupportedException(string message) : base(message) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="EngineNotSupportedException"/> class with a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="inner">The inner.</param>
    public EngineNotSupportedException(string message, Exception inner) : base(message, inner) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="EngineNotSupportedException"/> class with serialized data.
    /// </summary>
    /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
    /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected EngineNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}

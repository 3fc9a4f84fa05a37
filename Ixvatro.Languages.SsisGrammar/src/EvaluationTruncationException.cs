#region Namespaces

using System;
using System.Globalization;
using System.Runtime.Serialization;

#endregion Namespaces

namespace Ixvatro.Languages.SsisGrammar
{
    /// <summary>
    /// Exception thrown for evaluation truncation.
    /// </summary>
    [Serializable]
    public class EvaluationTruncationException : Exception
    {
        #region Constructors


        /// <summary>
        /// Constructor for EvaluationTruncationException.
        /// </summary>
        public EvaluationTruncationException()
        {
        }

        /// <summary>
        /// Constructor for EvaluationTruncationException that takes a string message parameter.
        /// </summary>
        /// <param name="message"></param>
        public EvaluationTruncationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor for EvaluationTruncationException that takes string message and exception parameters.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public EvaluationTruncationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Constructor for EvaluationTruncationException that takes inner exception, string format message
        /// and variable parameter input.
        /// </summary>
        public EvaluationTruncationException(Exception innerException, string message, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, message, args), innerException)
        {
        }

        /// <summary>
        /// Constructor for EvaluationTruncationException that takes an error message and variable parameter input.
        /// </summary>
        public EvaluationTruncationException(string message, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, message, args))
        {
        }

        /// <summary>
        /// Constructor for EvaluationTruncationException.
        /// </summary>
        /// <param name="serializationInfo"></param>
        /// <param name="context"></param>
        protected EvaluationTruncationException(SerializationInfo serializationInfo, StreamingContext context)
            : base(serializationInfo, context)
        {
        }

        #endregion Constructors
    }
}

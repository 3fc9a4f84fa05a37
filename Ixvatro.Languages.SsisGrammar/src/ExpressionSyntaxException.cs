using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Ixvatro.Languages.SsisGrammar
{
    /// <summary>
    /// Exception thrown for expression syntax errors.
    /// </summary>
    [Serializable]
    public class ExpressionSyntaxException : Exception
    {
        #region Constructors


        /// <summary>
        /// Constructor for ExpressionSyntaxException.
        /// </summary>
        public ExpressionSyntaxException()
        {
        }

        /// <summary>
        /// Constructor for ExpressionSyntaxException that takes a string message parameter.
        /// </summary>
        /// <param name="message"></param>
        public ExpressionSyntaxException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor for ExpressionSyntaxException that takes string message and exception parameters.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public ExpressionSyntaxException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Constructor for ExpressionSyntaxException that takes inner exception, string format message
        /// and variable parameter input.
        /// </summary>
        public ExpressionSyntaxException(Exception innerException, string message, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, message, args), innerException)
        {
        }

        /// <summary>
        /// Constructor for ExpressionSyntaxException that takes an error message and variable parameter input.
        /// </summary>
        public ExpressionSyntaxException(string message, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, message, args))
        {
        }

        /// <summary>
        /// Constructor for ExpressionSyntaxException.
        /// </summary>
        /// <param name="serializationInfo"></param>
        /// <param name="context"></param>
        protected ExpressionSyntaxException(SerializationInfo serializationInfo, StreamingContext context)
            : base(serializationInfo, context)
        {
        }

        #endregion Constructors
    }
}

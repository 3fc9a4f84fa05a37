/*
 * Holds one import error as an object name and a message, with equality and hashing that ignore
 * case in both strings.
 */
using System;
using System.Globalization;

namespace Ixvatro.Biml.CoreLowerer.SchemaManagement
{
    public struct ImportError
    {
        private readonly string _objectName;
        private readonly string _errorMessage;

        public ImportError(string objectName, string errorMessage)
        {
            _objectName = objectName;
            _errorMessage = errorMessage;
        }
        
        public string ObjectName => _objectName;
        
        public string ErrorMessage => _errorMessage;

        public override bool Equals(object obj)
        {
            if (obj is null || GetType() != obj.GetType())
            {
                return false;
            }

            var schemaError = (ImportError)obj;
            // Both strings compare ordinally ignoring case, so ("dbo.T", "Bad type") equals
            // ("DBO.T", "BAD TYPE").
            return ObjectName.Equals(schemaError.ObjectName, StringComparison.OrdinalIgnoreCase) &&
                   ErrorMessage.Equals(schemaError.ErrorMessage, StringComparison.OrdinalIgnoreCase);
        }

        public static bool operator ==(ImportError schemaError1, ImportError schemaError2)
        {
            return schemaError1.Equals(schemaError2);
        }

        public static bool operator !=(ImportError schemaError1, ImportError schemaError2)
        {
            return !schemaError1.Equals(schemaError2);
        }

        public override int GetHashCode()
        {
            // Upper-casing both strings before hashing gives values that Equals treats as equal,
            // like the pair above, the same hash code.
            return ObjectName.ToUpperInvariant().GetHashCode() ^ ErrorMessage.ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            // Formats as "name: message", e.g. ": Login failed" when the object name is empty.
            return string.Format(CultureInfo.InvariantCulture, "{0}: {1}", ObjectName, ErrorMessage);
        }
    }
}

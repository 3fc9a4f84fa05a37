/*
 * Names a variable by Name and an optional Namespace and gives it value equality, so separate
 * Identifier objects with the same text act as one key in the dictionaries and sets that track
 * definitions and uses.
 */
using System;
using System.Globalization;

namespace Ixvatro.Flow.FlowFramework.Dataflow.Tuples
{
    public class Identifier
    {
        #region Properties

        public string Namespace { get; set; }
        public string Name { get; set; }

        #endregion
        #region Constructor(s)

        public Identifier(string name)
            : this(name, null)
        {
        }

        public Identifier(string name, string ns)
        {
            // Name is required because equality and hashing read it; a null Namespace is allowed
            // and means no namespace.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            Name = name;
            Namespace = ns;
        }

        #endregion
        #region Methods

        public override string ToString()
        {
            if (Namespace != null)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Namespace, Name);
            }

            return Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Identifier);
        }

        public bool Equals(Identifier identifier)
        {
            // Both parts use ordinal string equality, and a null Namespace equals only another
            // null Namespace.
            return identifier != null && identifier.Name == Name && identifier.Namespace == Namespace;
        }

        public override int GetHashCode()
        {
            // Sums the hashes of both parts and skips a null Namespace, so equal identifiers
            // always hash alike.
            int hashCode = Name.GetHashCode();
            if (Namespace != null)
            {
                hashCode += Namespace.GetHashCode();
            }

            return hashCode;
        }

        #endregion
    }
}

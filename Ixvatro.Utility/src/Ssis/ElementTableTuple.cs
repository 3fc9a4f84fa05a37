using System.Data;
using System.Xml;
using System.Xml.Schema;

namespace Ixvatro.Utility.Ssis
{
    /// <summary>
    /// This is the element table tuple.
    /// </summary>
    class ElementTableTuple
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementTableTuple" /> class.
        /// </summary>
        /// <param name="qualifiedName">This is the qualified name.</param>
        /// <param name="table">This is the table.</param>
        /// <param name="parentTable">This is the parent table.</param>
        /// <param name="particle">This is the particle.</param>
        public ElementTableTuple(XmlQualifiedName qualifiedName, DataTable table, ElementTableTuple parentTable, XmlSchemaParticle particle)
        {
            // A null parentTable marks this tuple as a root.
            this.QualifiedName = qualifiedName;
            this.Table = table;
            this.ParentTable = parentTable;
            this.XmlSchemaParticle = particle;
        }
        #endregion Constructors

        /// <summary>
        /// Gets the xml schema particle.
        /// </summary>
        public XmlSchemaParticle XmlSchemaParticle { get; private set; }

        /// <summary>
        /// Gets the element.
        /// </summary>
        public XmlSchemaElement Element
        {
            // This is null when the particle is not an element, such as a sequence, choice or any.
            get { return this.XmlSchemaParticle as XmlSchemaElement; }
        }

        /// <summary>
        /// This is the to string method.
        /// </summary>
        /// <returns>This is the return value.</returns>
        public override string ToString()
        {
            if (this.Table == null)
            {
                // This gives an empty string when no table is attached, and never null.
                return string.Empty;
            }

            return this.Table.TableName;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is root.
        /// </summary>
        public bool IsRoot
        {
            get { return this.ParentTable == null; }
        }

        /// <summary>
        /// Gets a value indicating whether [references global element].
        /// </summary>
        public bool ReferencesGlobalElement
        {
            // This is true only for an element particle declared with ref; RefName is
            // XmlQualifiedName.Empty otherwise.
            get { return (this.Element != null && this.Element.RefName != XmlQualifiedName.Empty); }
        }

        /// <summary>
        /// Gets the qualified name.
        /// </summary>
        public XmlQualifiedName QualifiedName { get; private set; }

        /// <summary>
        /// Gets the table.
        /// </summary>
        public DataTable Table { get; private set; }

        /// <summary>
        /// Gets the parent table.
        /// </summary>
        public ElementTableTuple ParentTable { get; private set; }
    }
}

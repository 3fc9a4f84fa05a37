using System;
using System.Data;
using System.IO;
using System.Xml;
using Ixvatro.Languages.Biml.Task;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstXmlSourceNode
    {
        /// <summary>
        /// The tables and columns of the XML schema definition, once LoadXmlSchemaDefinitions has
        /// read them; null before that, or when the schema could not be read.
        /// </summary>
        public DataSet XmlSchemaDataSet { get; private set; }

        /// <summary>
        /// Reads the XSD file that the XmlSchemaDefinition file resource names into
        /// XmlSchemaDataSet. A schema that is no file resource, or a file that cannot be read as
        /// a schema, leaves XmlSchemaDataSet null.
        /// </summary>
        public void LoadXmlSchemaDefinitions()
        {
            XmlSchemaDataSet = null;
            var fileResource = XmlSchemaDefinition as AstFileResourceNode;
            if (fileResource == null || fileResource.FileConnection == null)
            {
                return;
            }

            try
            {
                var dataSet = new DataSet();
                dataSet.ReadXmlSchema(fileResource.FileConnection.FilePath);
                XmlSchemaDataSet = dataSet;
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException || e is ArgumentException)
            {
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;

namespace Ixvatro.Flow.FlowFramework.Engine.IR
{
    /// <summary>
    /// The compiler's first stage: the XML documents of a build (sources, includes and templates),
    /// the schema they are written against and the compiler settings.
    /// </summary>
    public class XmlIR : IIR
    {
        public XmlIR(RunnableContext runnableContext, string xsdPath)
        {
            RunnableContext = runnableContext;
            XsdPath = xsdPath;
            CacheDocuments = true;
            BimlFiles = new List<BimlFile>();
            CompilerSettings = new Dictionary<string, object>();
        }

        /// <summary>
        /// The copy shares the documents and the settings of the original.
        /// </summary>
        public XmlIR(XmlIR xmlIR)
        {
            RunnableContext = xmlIR.RunnableContext;
            XsdPath = xmlIR.XsdPath;
            CacheDocuments = xmlIR.CacheDocuments;
            DefaultXmlNamespace = xmlIR.DefaultXmlNamespace;
            BimlFiles = xmlIR.BimlFiles;
            CompilerSettings = xmlIR.CompilerSettings;
        }

        public virtual string Name
        {
            get { return "XMLIR"; }
        }

        public RunnableContext RunnableContext { get; private set; }

        public string XsdPath { get; private set; }

        /// <summary>
        /// When false, documents are read from disk each time they are used instead of being kept
        /// in memory.
        /// </summary>
        public bool CacheDocuments { get; set; }

        public string DefaultXmlNamespace { get; set; }

        public List<BimlFile> BimlFiles { get; private set; }

        public IDictionary<string, object> CompilerSettings { get; set; }

        /// <summary>
        /// The file's template directives are read as for a file given its text, so a
        /// <c>global</c> directive makes it a global include.
        /// </summary>
        public void AddXml(string path, XmlIRDocumentType documentType, bool cacheDocument)
        {
            var bimlFile = cacheDocument
                ? new BimlFile(documentType, path, true, XDocument.Load(path, LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo))
                : new BimlFile(documentType, path, true, false, true, true);
            bimlFile.ComputeTemplateProperties(bimlFile.Text);
            AddXml(bimlFile);
        }

        public void AddXml(BimlFile bimlFile)
        {
            BimlFiles.Add(bimlFile);
        }

        public virtual object Clone()
        {
            return new XmlIR(this);
        }
    }
}

/*
 * Locates an XML element in a flow file's XDocument through an XPath and caches the element it
 * finds. A mapping gets its XPath in one of two ways. Built from an element, it stores a chain of
 * positional steps from the root. Belonging to a mapping provider, it appends its element or
 * property name to the XPath of the provider's parent mapping, which may itself be computed the
 * same way. The two GetXObject overloads evaluate that XPath against a given document or the
 * effective flow file's document, reuse the cached element while it still belongs to that
 * document, and annotate the document with the mapping.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Ixvatro.Utility.Files;

namespace Ixvatro.Utility.Xml
{
    public class XmlMapping : MarshalByRefObject
    {
        #region Fields (5) 

        /// <summary>
        /// The element last found by a GetXObject overload. It is reused only while it belongs to
        /// the document being queried, and is dropped when the XPath changes or ClearCache is
        /// called.
        /// </summary>
        private XObject _cachedXObject = null;
        private string _xpath = null;
        private string _propertyName;

        private readonly int _lineNumber = -1;
        private readonly int _linePosition = -1;

        #endregion Fields 

        #region Properties (12) 

        public Ixvatro.Utility.Files.IFlowFile FlowFile { get; set; }

        /// <summary>
        /// The mapping's own flow file first, then the provider's, otherwise null.
        /// </summary>
        public Ixvatro.Utility.Files.IFlowFile EffectiveFlowFile
        {
            get
            {
                if (FlowFile != null)
                {
                    return FlowFile;
                }

                if (MappingProvider != null)
                {
                    return MappingProvider.FlowFile;
                }

                return null;
            }
        }

        public string XPath
        {
            get
            {
                // A mapping made from an element keeps the absolute path it was given; one made
                // for a provider follows its parent's path.
                return MappingProvider == null ? _xpath : ComputedXPath;
            }
            // When a provider is set, the getter returns ComputedXPath instead, but setting a new
            // value still clears the cached element.
            set
            {
                if (_xpath != value)
                {
                    _xpath = value;
                    _cachedXObject = null;
                }
            }
        }

        public string ComputedXPath
        {
            get
            {
                string parentXPath;

                if (MappingProvider != null 
                    && MappingProvider.ParentXObjectMappingProvider != null 
                    && MappingProvider.ParentXObjectMappingProvider.XmlMapping != null 
                    && MappingProvider.ParentXObjectMappingProvider.XmlMapping.XPath != null)
                {
                    parentXPath = MappingProvider.ParentXObjectMappingProvider.XmlMapping.XPath;
                }
                else
                {
                    // With no parent mapping XPath available, the mapping resolves to the document
                    // element.
                    return "/*[1]";
                }

                if (Index < 0)
                {
                    return string.Format("{0}/*[local-name()='{1}']", parentXPath, XmlElementName ?? PropertyName);
                }
                else
                {
                    return string.Format("{0}/*[local-name()='{1}']/*[{2}]", parentXPath, XmlElementName ?? PropertyName, Index + 1);
                }
            }
        }

        /// <summary>
        /// Becomes true once a non-null PropertyName has been assigned.
        /// </summary>
        public bool IsMappingComplete { get; private set; }

        public IXObjectMappingProvider MappingProvider { get; set; }

        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
            set
            {
                _propertyName = value;
                IsMappingComplete = (_propertyName != null);
            }
        }

        public string XmlElementName { get; set; }

        public Int32 Index { get; set; }

        public Int32 LineNumber { get { return _lineNumber; } }

        public Int32 LinePosition { get { return _linePosition; } }

        /// <summary>
        /// Reports false even when the constructor captured line numbers.
        /// </summary>
        public Boolean HasLineInfo { get { return false; } }
        #endregion Properties 

        #region Constructors (2) 

        /// <summary>
        /// Line info is captured whatever the flow file. An absolute XPath is stored only for a
        /// flow file that supports incremental XML emission and has no template. Otherwise XPath
        /// stays null and GetXObject finds nothing.
        /// </summary>
        public XmlMapping(XObject xmlObject, string propertyName, IFlowFile flowFile)
        {
            System.Xml.IXmlLineInfo xmlLineInfo = xmlObject;

            if (xmlLineInfo != null && xmlLineInfo.HasLineInfo())
            {
                _lineNumber = xmlLineInfo.LineNumber;
                _linePosition = xmlLineInfo.LinePosition;
            }

            this.FlowFile = flowFile;

            if (this.FlowFile != null && this.FlowFile.SupportIncrementalXmlEmission && !this.FlowFile.HasTemplate)
            {
                XPath = GetAbsoluteXPath(xmlObject);
            }

            this.PropertyName = propertyName;
        }

        public XmlMapping(IXObjectMappingProvider mappingProvider, string propertyName, int index)
        {
            MappingProvider = mappingProvider;
            PropertyName = propertyName;
            Index = index;
        }

        #endregion Constructors 

        #region Methods (5) 

        // Public Methods (5) 

        public void ClearCache()
        {
            _cachedXObject = null;
        }

        public static string GetAbsoluteXPath(XObject xObject)
        {
            if (xObject == null)
            {
                throw new ArgumentNullException("xObject");
            }

            var e = xObject as XElement;            
            if (e != null)
            {
                Func<XElement, string> relativeXPath = (XElement element) =>
                {
                    var index = IndexPosition(element);

                    return index != -1 && index != -2  ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "/*[{0}]", index.ToString()) : "/*[1]";
                };

                return string.Concat(e.Ancestors().Select(a => relativeXPath(a)).Reverse().ToArray())
                    + relativeXPath(e);
            }

            return null;
        }

        /// <summary>
        /// Counts only element siblings, starting at 1, which matches how * numbers nodes in XPath.
        /// -1 means the element has no parent element.
        /// </summary>
        public static int IndexPosition(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            if (element.Parent == null)
            {
                return -1;
            }

            int i = 1;

            foreach (XElement sibling in element.Parent.Elements())
            {
                if (sibling == element)
                {
                    return i;
                }
                i++;
            }

            throw new InvalidOperationException("element has been removed from its parent.");
        }

        /// <summary>
        /// Given an XDocument instance, attempts to locate the referenced XObject from the XPath provided in the map.
        /// </summary>
        /// <param name="document">An XDocument instance for the parent container.</param>
        /// <returns>The XObject passed in to the XmlMapping or null.</returns>
        public XObject GetXObject(XDocument document)
        {
            if (_cachedXObject != null && _cachedXObject.Document == document)
            {                
                return _cachedXObject;
            }

            if (XPath != null && document != null)
            {
                // XPathSelectElement returns the first match or null. A null result never passes
                // the cache check, so the next call queries again.
                _cachedXObject = document.XPathSelectElement(XPath);
                // Attaches this mapping to the document as an annotation on every query that
                // misses the cache.
                document.AddAnnotation(this);
                return _cachedXObject;
            }

            return null;
        }

        /// <summary>
        /// Resolves the XObject based on the EffectiveFlowFile.  This call will result in the FlowFile being fully loaded if the
        /// FlowFile object was loaded lazily.
        /// </summary>
        /// <returns>The XObject corresponding to this mapping, or null.</returns>
        public XObject GetXObject()
        {
            IFlowFile file = EffectiveFlowFile;

            // A file not yet loaded for editing is loaded before its XDocument is compared or
            // queried.
            if (file != null && file.IsUnloadedForEditing)
            {
                file.LoadForEditing();
            }

            // With no effective file, any cached element is returned as is. With a file, only an
            // element from that file's current XDocument is returned.
            if (_cachedXObject != null)
            {
                if (file == null)
                {
                    return _cachedXObject;
                }
                else if (file != null && _cachedXObject.Document == file.XDocument)
                {
                    return _cachedXObject;
                }
            }

            if (XPath != null && file != null)
            {
                XDocument xDocument = file.XDocument;

                if (xDocument != null)
                {
                    _cachedXObject = xDocument.XPathSelectElement(XPath);
                    xDocument.AddAnnotation(this);
                    return _cachedXObject;
                }
            }

            return null;
        }
        #endregion Methods 
    }
}

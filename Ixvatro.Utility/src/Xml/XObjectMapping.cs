/*
 * Records where an XML node sits in its source, by line and position, together with a property
 * name, and can optionally keep the node itself. Line info is captured at construction. Later
 * reads prefer the kept node's live line info and fall back to the captured values, which stay -1
 * when none was available.
 */
using System.Xml.Linq;
using System;
using System.Xml;

namespace Ixvatro.Utility.Xml
{
    public class XObjectMapping : MarshalByRefObject
    {
        #region Fields (2) 

        /// <summary>
        /// -1 means no line info was available when the mapping was built.
        /// </summary>
        private readonly int _lineNumber = -1;
        private readonly int _linePosition = -1;

        #endregion Fields 

        #region Properties (7) 

        public XObject XObject { get; set; }

        public int LineNumber
        {
            get
            {
                if (XObject == null)
                {
                    return _lineNumber;
                }

                if (HasLineInfo)
                {
                    return (XObject as IXmlLineInfo).LineNumber;
                }

                return _lineNumber;
            }
        }

        public int LinePosition
        {
            get
            {
                if (XObject == null)
                {
                    return _linePosition;
                }

                if (HasLineInfo)
                {
                    return (XObject as IXmlLineInfo).LinePosition;
                }

                return _linePosition;
            }
        }

        public bool HasLineInfo
        {
            get
            {
                // XObject implements IXmlLineInfo, so the cast succeeds whenever XObject is set.
                return XObject != null && (XObject as IXmlLineInfo).HasLineInfo();
            }
        }

        public string PropertyName { get; set; }

        public bool IsXAttribute
        {
            get { return XObject is XAttribute; }
        }

        public bool IsXElement
        {
            get { return XObject is XElement; }
        }
        #endregion Properties 

        #region Constructors (2) 

        public XObjectMapping(XObject xmlObject, string propertyName, bool cachingXObject)
        {
            IXmlLineInfo xmlLineInfo = xmlObject;

            if (xmlLineInfo != null && xmlLineInfo.HasLineInfo())
            {
                _lineNumber = xmlLineInfo.LineNumber;
                _linePosition = xmlLineInfo.LinePosition;
            }

            // Without caching, XObject stays null. HasLineInfo, IsXAttribute and IsXElement are
            // then false, and only the captured line numbers remain.
            if (cachingXObject)
            {
                this.XObject = xmlObject;
            }

            this.PropertyName = propertyName;
        }

        public XObjectMapping(XObject xmlObject, string propertyName) : this(xmlObject, propertyName, true) 
        {
        }

        #endregion Constructors 
    }
}

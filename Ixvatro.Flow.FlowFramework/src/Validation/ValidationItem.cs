/*
 * Describes one validation finding: its severity, code, message and recommendation, and where it
 * sits, as a file name, path, line and offset. The location comes from one of three sources: a
 * framework item, whose XML mapping and BimlFile supply file and position; a .NET CompilerError;
 * or values passed in directly. Equals compares every field except Exception, and GetHashCode sums
 * a subset of those fields, so a HashSet of items, as ValidationReporter keeps, stores a repeated
 * finding once. ToString renders the item as a single line.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.TextTemplating;

namespace Ixvatro.Flow.FlowFramework.Validation
{
    public class ValidationItem : MarshalByRefObject
    {
        /// <summary>
        /// When true, ToString appends the exception's type and message.
        /// </summary>
        private bool showDebug;

        private IFrameworkItem invalidItem;

        public IFrameworkItem InvalidItem
        {
            get { return invalidItem; }
            // Only an item with an XmlMapping overwrites FileName, FilePath, Line and Offset; null
            // or an unmapped item leaves those four as they were, so the default constructor's
            // null assignment changes nothing else.
            set
            {
                invalidItem = value;
                if (invalidItem != null && invalidItem.XmlMapping != null)
                {
                    // Name and path come from the nearest item, walking up ParentItem, that has a
                    // BimlFile; both are empty strings if none does.
                    FileName = GetBimlFileName(invalidItem);
                    FilePath = GetBimlFilePath(invalidItem);
                    Line = invalidItem.XmlMapping.LineNumber;
                    Offset = invalidItem.XmlMapping.LinePosition;
                }
            }
        }

        public string PropertyName { get; set; }

        public string SchemaName { get; set; }

        public string Message { get; set; }

        public string Recommendation { get; set; }

        public Severity Severity { get; set; }

        public ValidationCode ValidationCode { get; set; }
        
        public string PhaseName { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        /// <summary>
        /// -1 means unknown; ToString leaves out a line or offset of zero or below.
        /// </summary>
        public int Line { get; set; }

        public int Offset { get; set; }

        public Exception Exception { get; set; }

        /// <summary>
        /// The CompilerError constructor sets this; ValidationReporter.HasDotNetCompilerErrors
        /// looks only at items with it set.
        /// </summary>
        public bool IsDotNetCompilerError { get; set; }

        public ValidationItem()
        {
            // Defaults describe an error with the generic error code and no location, with line
            // and offset at -1.
            Severity = Severity.Error;
            ValidationCode = ValidationCode.ErrorGeneric;
            PhaseName = null;
            FilePath = null;
            FileName = null;
            Line = -1;
            Offset = -1;
            PropertyName = null;
            Message = null;
            Recommendation = null;
            InvalidItem = null;
            Exception = null;
        }

        public ValidationItem(System.CodeDom.Compiler.CompilerError compilerError)
            : this()
        {
            // CompilerError carries one file field, so FileName and FilePath both take it; a
            // warning maps to Severity.Warning and anything else to Error.
            FileName = compilerError.FileName;
            FilePath = compilerError.FileName;
            Line = compilerError.Line;
            Offset = compilerError.Column;
            Severity = compilerError.IsWarning ? Severity.Warning : Severity.Error;
            Message = compilerError.ErrorText;
            IsDotNetCompilerError = true;
        }

        /// <summary>
        /// Used for findings with a raw file position and no framework item; no ValidationCode is
        /// passed, so it stays ErrorGeneric.
        /// </summary>
        public ValidationItem(string phaseName, string fileName, string filePath, int line, int offset, Severity severity, Exception exception, string message, string recommendation) : this()
        {
            PhaseName = phaseName;
            FileName = fileName;
            FilePath = filePath;
            Line = line;
            Offset = offset;
            Severity = severity;
            Exception = exception;
            Message = message;
            Recommendation = recommendation;
        }

        /// <summary>
        /// Order matters: the InvalidItem setter fills the location first, the BimlFile lookup then
        /// replaces file name and path, and the attribute or mapping lookup refines the position
        /// before it is converted.
        /// </summary>
        public ValidationItem(string phaseName, IFrameworkItem invalidItem, string propertyName, Severity severity, ValidationCode validationCode, string message, string recommendation) : this()
        {
            PhaseName = phaseName;
            InvalidItem = invalidItem;
            PropertyName = propertyName;
            Severity = severity;
            ValidationCode = validationCode;
            Message = message;
            Recommendation = recommendation;

            // This applies even when the item has no XmlMapping, which the InvalidItem setter
            // requires. The file is the one the item's mapping reads from (the template's, for a
            // node that took a template's node), else the item's own.
            var bimlFile = invalidItem?.XmlMapping?.EffectiveFlowFile as Files.BimlFile ?? invalidItem?.BimlFile;
            if (bimlFile != null)
            {
                FileName = bimlFile.Name;
                FilePath = bimlFile.FilePath;
            }

            if (invalidItem != null && invalidItem.XmlMapping != null)
            {
                // With a property named and an element mapped, that attribute's own position wins,
                // e.g. an error on Name points at the Name attribute rather than the element
                // start; if the attribute is missing or has no line info, the setter's position
                // stays.
                XElement xElement = invalidItem.XmlMapping.GetXObject() as XElement;
                if (xElement != null && !String.IsNullOrEmpty(propertyName))
                {
                    IXmlLineInfo xLineInfo = xElement.Attribute(PropertyName);

                    if (xLineInfo != null && xLineInfo.HasLineInfo())
                    {
                        Line = xLineInfo.LineNumber;
                        Offset = xLineInfo.LinePosition;
                    }
                }
                else
                {
                    // A non-element node or an empty property name falls back to the mapping's own
                    // position.
                    Line = invalidItem.XmlMapping.LineNumber;
                    Offset = invalidItem.XmlMapping.LinePosition;
                }

                // The position found so far is passed through the file's
                // SourceToTransformedMappings, and both Line and Offset are replaced by the
                // returned position.
                if (bimlFile != null && bimlFile.SourceToTransformedMappings != null)
                {
                    TextPosition textPosition = bimlFile.SourceToTransformedMappings.GetTextPosition(Line, Offset);
                    Line = textPosition.Line;
                    Offset = textPosition.Offset;
                }
            }
        }

        /// <summary>
        /// Same as the seven-argument constructor plus SchemaName, which Equals compares but
        /// GetHashCode does not use.
        /// </summary>
        public ValidationItem(string phaseName, IFrameworkItem invalidItem, string propertyName, string schemaName, Severity severity, ValidationCode validationCode, string message, string recommendation) :
            this(phaseName, invalidItem, propertyName, severity, validationCode, message, recommendation)
        {
            SchemaName = schemaName;
        }
        
        public override bool Equals(object obj)
        {
            ValidationItem validationItem = obj as ValidationItem;
            return validationItem != null && Equals(validationItem);
        }

        /// <summary>
        /// Strings compare by value and InvalidItem by reference; Exception is not compared, so two
        /// reports of the same problem on the same node are equal even with different exceptions.
        /// </summary>
        public bool Equals(ValidationItem validationItem)
        {
            bool phaseName = PhaseName == validationItem.PhaseName;
            bool propertyName = PropertyName == validationItem.PropertyName;
            bool schemaName = SchemaName == validationItem.SchemaName;
            bool severity = Severity == validationItem.Severity;
            bool validationCode = ValidationCode == validationItem.ValidationCode;
            bool message = Message == validationItem.Message;
            bool recommendation = Recommendation == validationItem.Recommendation;
            bool invalidItemXml = InvalidItem == validationItem.InvalidItem;
            bool fileName = FileName == validationItem.FileName;
            bool filePath = FilePath == validationItem.FilePath;
            bool line = Line == validationItem.Line;
            bool offset = Offset == validationItem.Offset;
            bool isDotNetError = IsDotNetCompilerError == validationItem.IsDotNetCompilerError;

            return phaseName && propertyName && schemaName && severity && validationCode && message && recommendation && invalidItemXml && fileName && filePath && line && offset && isDotNetError;
        }

        public string ToString(bool showFileInformation)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0}:{1}{2}:{3}{4}{5}{6}{7}{8}{9}{10}", 
                Severity,               // 0
                ValidationCode == 0 ? string.Empty : ValidationCode + " : ", // 1
                InvalidItem != null ? "Node: " + InvalidItem : string.Empty,     // 2
                string.IsNullOrWhiteSpace(FilePath) || !showFileInformation ? string.Empty : " " + FilePath, // 3
                Line > 0 && showFileInformation ? " Line:" + Line : string.Empty,         // 4
                Offset > 0 && showFileInformation ? " Offset:" + Offset : string.Empty,    // 5
                InvalidItem == null ? string.Empty : " " + InvalidItem.GetSchemaLocalName(),  // 6
                string.IsNullOrWhiteSpace(PropertyName) ? string.Empty : " Property:" + PropertyName, // 7
                string.IsNullOrWhiteSpace(Message) ? string.Empty : " " + Message,        // 8
                string.IsNullOrWhiteSpace(Recommendation) ? string.Empty : " " + Recommendation, // 9
                showDebug && Exception != null ? " " + Exception.GetType() + ":" + Exception.Message : string.Empty); // 10
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This class will have a lot of properties")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This class will have a lot of properties")]
        public override int GetHashCode()
        {
            // Sums the hashes of severity, code and whichever of file name (with line and offset),
            // item, property, message and recommendation are non-null; each of these is also
            // compared by Equals, so equal items hash alike.
            int hashCode = ((int)Severity).GetHashCode() + ((int)ValidationCode).GetHashCode();

            if (FileName != null)
            {
                hashCode += FileName.GetHashCode() + Line.GetHashCode() + Offset.GetHashCode();
            }
            if (InvalidItem != null)
            {
                hashCode += InvalidItem.GetHashCode();
            }
            if (PropertyName != null)
            {
                hashCode += PropertyName.GetHashCode();
            }
            if (Message != null)
            {
                hashCode += Message.GetHashCode();
            }
            if (Recommendation != null)
            {
                hashCode += Recommendation.GetHashCode();
            }

            return hashCode;
        }

        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// Returns the name from the first BimlFile found walking up ParentItem from the item, or
        /// an empty string if none has one; GetBimlFilePath does the same walk for the path.
        /// </summary>
        private static string GetBimlFileName(IFrameworkItem item)
        {
            string bimlFileName = String.Empty;

            for (IFrameworkItem fi = item; fi != null; fi = fi.ParentItem)
            {
                if (fi.BimlFile != null)
                {
                    bimlFileName = fi.BimlFile.Name;
                    break;
                }
            }

            return bimlFileName;
        }

        private static string GetBimlFilePath(IFrameworkItem item)
        {
            string bimlFilePath = String.Empty;

            for (IFrameworkItem fi = item; fi != null; fi = fi.ParentItem)
            {
                if (fi.BimlFile != null)
                {
                    bimlFilePath = fi.BimlFile.FilePath;
                    break;
                }
            }

            return bimlFilePath;
        }
    }
}

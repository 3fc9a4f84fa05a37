/*
 * Validates Biml XML against a schema set and reports parse and schema problems to a
 * ValidationReporter. A validator is built either around a BimlFile or around raw content with its
 * own name, path and optional position mappings, and Validate takes the path for whichever was
 * given. Both paths parse with line information and then run schema validation through a
 * reflectively created XNodeValidator, whose events come back to ValidationEventHandler. That
 * handler remaps positions, rewrites a few known schema messages into plainer ones and drops
 * errors already reported.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.TextTemplating;
using Ixvatro.Utility.TextTemplating.Hosts;

namespace Ixvatro.Flow.FlowFramework.Validation
{
    public class BimlFileValidator
    {
        readonly BimlFile _bimlFile;
        readonly string _bimlFileContent;
        readonly string _bimlFileName;
        readonly string _bimlFilePath;
        readonly ValidationReporter _validationReporter;

        /// <summary>
        /// Schema set given to the node validator for every document this instance checks.
        /// </summary>
        readonly XmlSchemaSet _schemaSet;
        readonly TranslatedTextMappings _sourceToTransformedMappings;

        /// <summary>
        /// These three properties read from the BimlFile when one was given and from the separate
        /// fields otherwise, so the event handler works the same way in both modes.
        /// </summary>
        string BimlFileName { get { return _bimlFile != null ? _bimlFile.Name : _bimlFileName; } }
        string BimlFilePath { get { return _bimlFile != null ? _bimlFile.FilePath : _bimlFilePath; } }

        TranslatedTextMappings SourceToTransformedMappings { get { return _bimlFile != null ? _bimlFile.SourceToTransformedMappings : _sourceToTransformedMappings; } }

        /// <summary>
        /// File mode never yields a document, so this overload returns nothing.
        /// </summary>
        public static void Validate(ValidationReporter validationReporter, BimlFile bimlFile, XmlSchemaSet schemaSet)
        {
            var validator = new BimlFileValidator(validationReporter, bimlFile, schemaSet);
            validator.Validate();
        }

        /// <summary>
        /// Returns the parsed document, or null when the content is not well-formed XML. A document
        /// with schema errors is still returned.
        /// </summary>
        public static XDocument Validate(ValidationReporter validationReporter, string bimlFileName, string bimlFilePath, string bimlFileContent, TranslatedTextMappings sourceToTransformedMappings, XmlSchemaSet schemaSet)
        {
            var validator = new BimlFileValidator(validationReporter, bimlFileName, bimlFilePath, bimlFileContent, sourceToTransformedMappings, schemaSet);
            return validator.Validate();
        }

        /// <summary>
        /// Quick check to see if the specified BIML file has errors.
        /// </summary>
        /// <param name="bimlFile">The BIML file.</param>
        /// <param name="schemaSet">The schema set.</param>
        /// <returns>True if the file has errors, false otherwise</returns>
        public static bool HasErrors(BimlFile bimlFile, XmlSchemaSet schemaSet)
        {
            // A fresh reporter keeps the check independent: errors recorded elsewhere don't count,
            // and the new ones are not kept.
            var validationReporter = new ValidationReporter();
            var validator = new BimlFileValidator(validationReporter, bimlFile, schemaSet);
            validator.Validate();

            return validationReporter.HasErrors;
        }

        public BimlFileValidator(ValidationReporter validationReporter, string bimlFileName, string bimlFilePath, string bimlFileContent, TranslatedTextMappings sourceToTransformedMappings, XmlSchemaSet schemaSet)
        {
            _validationReporter = validationReporter;
            _bimlFileName = bimlFileName;
            _bimlFilePath = bimlFilePath;
            _bimlFileContent = bimlFileContent;
            _sourceToTransformedMappings = sourceToTransformedMappings;
            _schemaSet = schemaSet;
        }

        /// <summary>
        /// Leaves the content field null, so Validate always takes the BimlFile path for this
        /// instance.
        /// </summary>
        public BimlFileValidator(ValidationReporter validationReporter, BimlFile bimlFile, XmlSchemaSet schemaSet)
        {
            _bimlFile = bimlFile;
            _validationReporter = validationReporter;
            _schemaSet = schemaSet;
        }

        /// <summary>
        /// A BimlFile takes precedence. With neither a file nor content, nothing is checked and
        /// null is returned.
        /// </summary>
        public XDocument Validate()
        {
            if (_bimlFile != null)
            {
                return ValidateBimlFile();
            }
            else if (_bimlFileContent != null)
            {
                return ValidateBimlFileContent();
            }
            return null;
        }

        XDocument ValidateBimlFile()
        {
            // Files without text or with a template are skipped without any report. This path
            // always returns null.
            if (_bimlFile.Text != null && !_bimlFile.HasTemplate)
            {
                // When the file's document is not loadable, the text is parsed again here, so a
                // parse failure is reported with the line and column from the XmlException.
                if (!_bimlFile.IsXDocumentLoadable)
                {
                    try
                    {
                        // SetLineInfo gives each node the IXmlLineInfo that the event handler
                        // reads, and PreserveWhitespace keeps node positions tied to the original
                        // text.
                        ValidateXDocument(XDocument.Load(new StringReader(_bimlFile.Text),
                                                         LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo));
                    }
                    catch (XmlException xe)
                    {
                        _validationReporter.Report(_bimlFile.Name, _bimlFile.FilePath, xe.LineNumber,
                                                   xe.LinePosition,
                                                   Severity.Error, xe, xe.Message, null);
                    }
                    catch (Exception e)
                    {
                        // Exceptions other than parse errors, including those thrown during schema
                        // validation, have no position and are reported at line and column -1.
                        _validationReporter.Report(_bimlFile.Name, _bimlFile.FilePath, -1, -1, Severity.Error, e,
                                                   e.Message, null);
                    }
                }
                else
                {
                    try
                    {
                        ValidateXDocument(_bimlFile.XDocument);
                    }
                    catch (Exception e)
                    {
                        _validationReporter.Report(_bimlFile.Name, _bimlFile.FilePath, -1, -1, Severity.Error, e,
                                                   e.Message, null);
                    }
                }
            }
           
            return null;
        }

        XDocument ValidateBimlFileContent()
        {
            bool isLoadable = false;
            XDocument document = null;
            try
            {
                document = XDocument.Load(new StringReader(_bimlFileContent),
                                          LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo);
                isLoadable = true;
            }
            catch (XmlException xe)
            {
                int line = xe.LineNumber;
                int offset = xe.LinePosition;
                // The parse error position is converted through the mappings before reporting.
                // Unlike the event handler, the mapped line and offset are used even when they are
                // not positive.
                if (SourceToTransformedMappings != null)
                {
                    TextPosition position = SourceToTransformedMappings.GetTextPosition(line, offset);
                    line = position.Line;
                    offset = position.Offset;
                }
                _validationReporter.Report(_bimlFileName, _bimlFilePath, line, offset, Severity.Error, xe, xe.Message, null);
            }

            // Schema validation runs only on a document that parsed. The document is returned
            // either way, and it is null after a parse failure.
            if (isLoadable)
            {
                try
                {
                    ValidateXDocument(document);
                }
                catch (Exception e)
                {
                    _validationReporter.Report(_bimlFileName, _bimlFilePath, -1, -1, Severity.Error, e, e.Message, null);
                }
            }

            return document;
        }

        /// <summary>
        /// Creates the node validator type by name from the XDocument assembly, passing the schema
        /// set and this instance's handler, then invokes its public Validate method with the
        /// document, null and false. A null document is ignored. If the type is not found,
        /// Activator throws and the caller reports the exception; if no Validate method is found,
        /// nothing is validated or reported.
        /// </summary>
        void ValidateXDocument(XDocument document)
        {
            if (document != null)
            {
                var nodeValidatorType =
                    typeof(XDocument).Assembly.GetType("System.Xml.Schema.XNodeValidator");

                var validator = Activator.CreateInstance(nodeValidatorType, _schemaSet,
                                                         new ValidationEventHandler(ValidationEventHandler));
                var xDocumentValidateMethod = validator.GetType().GetMethod("Validate",
                                                                            BindingFlags.Public | BindingFlags.Instance);
                if (xDocumentValidateMethod != null)
                {
                    xDocumentValidateMethod.Invoke(validator, new object[] { document, null, false });
                }

                // Clear the text buffer after validation happens 
                // in order to improve performance and reduce memory consumption
                var fieldInfo = validator.GetType().GetField("validator", BindingFlags.NonPublic | BindingFlags.Instance);
                // Each reflected field is checked for null, so if the validator's internals differ
                // the buffer is simply left alone.
                if (fieldInfo != null)
                {
                    object innerValidator = fieldInfo.GetValue(validator);
                    if(innerValidator!= null)
                    {
                        var textValueFieldInfo = innerValidator.GetType().GetField("textValue", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (textValueFieldInfo != null)
                        {
                            var text = textValueFieldInfo.GetValue(innerValidator) as System.Text.StringBuilder;
                            if (text != null)
                            {
                                text.Clear();
                            }
                        }
                    }
                }
            }
        }

        void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // A sender carrying both an IFrameworkItem and a string annotation is reported against
            // that item with generic codes. It skips the position mapping, message rewriting and
            // duplicate checks below.
            if (sender is XObject)
            {
                var obj = sender as XObject;

                var fi = obj.Annotation<IFrameworkItem>();
                var source = obj.Annotation<string>();
                if (fi != null && source != null)
                {
                    switch (e.Severity)
                    {
                        case XmlSeverityType.Error:
                            _validationReporter.Report(fi, source,
                                                       Severity.Error, ValidationCode.ErrorGeneric, e.Message, null);
                            break;
                        case XmlSeverityType.Warning:
                            _validationReporter.Report(fi, source,
                                                       Severity.Warning, ValidationCode.WarningGeneric, e.Message, null);
                            break;
                    }
                    return;
                }
            }

            // Without line info the position stays at -1,-1.
            var lineInfo = sender as IXmlLineInfo;
            int line = -1;
            int offset = -1;
            if (lineInfo != null)
            {
                line = lineInfo.LineNumber;
                offset = lineInfo.LinePosition;
            }

            // Attempt to adjust the line position if transformation has occurred
            string fileName = BimlFileName;
            string filePath = BimlFilePath;
            if (SourceToTransformedMappings != null)
            {
                var position = SourceToTransformedMappings.GetTextPosition(line, offset);

                // A mapped line or offset replaces the raw one only when positive, so an unmapped
                // position keeps its value from the XML.
                if (position.Line > 0)
                {
                    line = position.Line;
                }
                if (position.Offset > 0)
                {
                    offset = position.Offset;
                }
            }

            switch (e.Severity)
            {
                case XmlSeverityType.Error:
                    const string requiredAttributeOpening = "The required attribute '";
                    const string requiredAttributeClosing = "' is missing.";
                    const string allOpening = "Element 'http://schemas.ixvatro.com/biml.xsd:";
                    const string allClosing = "' cannot appear more than once if content model type is \"all\".";

                    var xAttribute = sender as XAttribute;
                    // An undeclared attribute on an XAttribute sender is rewritten to name the
                    // attribute and its parent element, with a hint to remove it.
                    var index = e.Message.IndexOf("' attribute is not declared.", StringComparison.Ordinal);
                    string errorMessage;
                    if (index > 0 && xAttribute != null)
                    {
                        errorMessage =
                            string.Format(CultureInfo.InvariantCulture,
                                          "The '{0}' attribute is not valid for the '{1}' element.", xAttribute.Name.LocalName,
                                          xAttribute.Parent == null ? string.Empty : xAttribute.Parent.Name.LocalName);
                        _validationReporter.Report(fileName, filePath, line, offset, Severity.Error, e.Exception,
                                                   errorMessage, "Remove the invalid attribute.");

                        break;
                    }

                    int requiredAttributeIndex = e.Message.IndexOf(requiredAttributeOpening, StringComparison.Ordinal);
                    index = e.Message.IndexOf(requiredAttributeClosing, StringComparison.Ordinal);
                    if (requiredAttributeIndex > -1 && index > 0)
                    {
                        // The attribute name is cut from the message. "The required attribute
                        // 'Name' is missing." is 41 characters, so Substring(24, 41 - 24 - 13)
                        // gives "Name".
                        string schemaName = e.Message.Substring(requiredAttributeIndex + requiredAttributeOpening.Length,
                                                                e.Message.Length - requiredAttributeOpening.Length - requiredAttributeClosing.Length);
                        // The schema error is dropped when an ErrorRequiredPropertyNotSpecified
                        // error for the same name and position was already recorded. Otherwise it
                        // falls through to the generic report.
                        if (_validationReporter.Errors.Any(  error => 
                            error.ValidationCode == ValidationCode.ErrorRequiredPropertyNotSpecified &&
                            line == error.Line &&
                            offset == error.Offset &&
                            error.SchemaName == schemaName))
                        {
                            break;
                        }
                    }
                    else
                    {
                        index = e.Message.IndexOf(allClosing, StringComparison.OrdinalIgnoreCase);
                        if (index > 0)
                        {
                            // For a repeated child in an "all" content model, the element name is
                            // cut out between the namespaced prefix and the closing text, for
                            // example "Columns", and reported with a hint to combine the elements.
                            string elementName = e.Message.Substring(allOpening.Length,
                                                                      e.Message.Length -
                                                                      allOpening.Length -
                                                                      allClosing.Length);

                            errorMessage =
                                string.Format(CultureInfo.InvariantCulture, "The child element '{0}' cannot appear more than once.",
                                    elementName);
                            _validationReporter.Report(fileName, filePath, line, offset, Severity.Error, e.Exception, errorMessage,
                                                            "Combine the multiple child elements into a single child element.");
                            break;
                        }
                    }

                    // Any other error is dropped if an identical error with the same file, path
                    // and position was already reported, and is otherwise reported with the raw
                    // message.
                    if (_validationReporter.Errors.Any(i =>
                            i.FileName == fileName &&
                            i.FilePath == filePath &&
                            i.Line == line &&
                            i.Offset == offset &&
                            i.Severity == Severity.Error &&
                            i.Message == e.Message))
                    {
                        break;
                    }

                    _validationReporter.Report(fileName, filePath, line, offset, Severity.Error, e.Exception, e.Message, null);

                    break;

                case XmlSeverityType.Warning:
                    // Warnings are reported as is, without the duplicate check.
                    _validationReporter.Report(fileName, filePath, line, offset, Severity.Warning, e.Exception, e.Message, null);
                    break;
                // Other severities are ignored.
                default:
                    break;
            }
        }

    }
}

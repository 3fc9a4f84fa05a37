/*
 * Supplies hover tooltips for a Biml script editor, choosing the content by the lexical scope
 * under the hover position. Code regions get a file-path hyperlink tooltip or are handed to a
 * translated C# quick-info provider. Directive regions get directive help, and everything else is
 * treated as Biml XML. For XML, the element or attribute path is resolved through reflection to a
 * property or type, turned into an XML documentation ID, looked up in Biml.xml and wrapped in HTML
 * with headings and colors. The injected enhancer, replaceable through UpdateRootItem, supplies
 * both the language assembly and the path-to-reflection delegate these lookups share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Languages.DotNet;
using ActiproSoftware.Text.Languages.Xml;
using ActiproSoftware.Text.Utility;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Languages.Biml;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Documentation;
using Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.FilePaths;
using CommonImage = ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.CommonImage;
using SyntaxEditorCompletionItem = ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.CompletionItem;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    /// <summary>
    /// Quick-info provider consulted for XML and .NET contexts; apart from the enhancer reference
    /// it keeps no state between requests, building each tooltip from the current snapshot and
    /// parse data.
    /// </summary>
    public class BimlScriptQuickInfoProvider : QuickInfoProviderBase, IRootItemUpdateable
    {
        /// <summary>
        /// Provides the language assembly used to resolve template target types and the delegate
        /// that maps an XML parse path to reflection info; it is read on every request, so
        /// replacing it changes later tooltips at once.
        /// </summary>
        private IIntellipromptEnhancer _intellipromptEnhancer;

        /// <summary>
        /// Registers under the key "BimlScriptQuickInfoProvider", ordered before the provider keyed
        /// "SquiggleTag"; the enhancer is stored through UpdateRootItem so construction and later
        /// updates share one assignment.
        /// </summary>
        public BimlScriptQuickInfoProvider(IIntellipromptEnhancer intellipromptEnhancer) :
            base("BimlScriptQuickInfoProvider", new Ordering("SquiggleTag", OrderPlacement.Before))
        {
            UpdateRootItem(intellipromptEnhancer);
        }

        /// <summary>
        /// Restricts the base class to calling this provider for XML and .NET contexts; other
        /// context kinds never reach RequestSession.
        /// </summary>
        protected override IEnumerable<Type> ContextTypes => new[] { typeof(IXmlContext), typeof(IDotNetContext) };

        /// <summary>
        /// The context is always built as an XML context at the hover offset, even inside code
        /// blocks; RequestSession then checks the lexical scope to learn whether the text is really
        /// code.
        /// </summary>
        public override object GetContext(IEditorView view, int offset)
        {
            return BimlScriptCompletionProvider.GetXmlContext(new TextSnapshotOffset(view.CurrentSnapshot, offset));
        }

        /// <summary>
        /// Order matters: the lexical scope is checked first so code and directive regions never
        /// fall through to the Biml element lookup. A non-XML context goes straight to
        /// RequestBimlSession, which returns false because it needs an XML context.
        /// </summary>
        protected override bool RequestSession(IEditorView view, object context)
        {
            var xmlContext = context as IXmlContext;
            if (xmlContext != null)
            {
                // Reads the scope at the hover position of the document's current snapshot, which
                // tells embedded code, directive and plain Biml text apart.
                var lexicalScope =
                    BimlScriptSyntaxLanguage.GetBimlScriptLexicalScope(
                        view.SyntaxEditor.Document.CurrentSnapshot.GetReader(xmlContext.SnapshotOffset.Position));
                if (lexicalScope == BimlScriptLexicalScope.DotNet)
                {
                    // A file path hyperlink inside code takes priority; only when no tooltip text
                    // comes back is the request passed to the C# provider.
                    var tooltip =
                            FilePathHyperlinkTag.GetQuickInfo(view, xmlContext.SnapshotOffset.Position);
                    if (!string.IsNullOrEmpty(tooltip))
                    {
                        QuickInfoSession session = new QuickInfoSession { Context = context, Content = new HtmlContentProvider(tooltip).GetContent() };
                        // Opens on a zero-length range at the hover offset, so the tooltip anchors
                        // to that point rather than to a word span.
                        session.Open(view, new TextRange(xmlContext.SnapshotOffset.Offset));
                        return true;
                    }

                    // A new provider is created per request and given a context translated from
                    // the Biml offset into the generated C#; its boolean result becomes this
                    // request's result.
                    return
                        new TranslatedCSharpQuickInfoProvider().RequestSession(view,
                            TranslatedCSharpQuickInfoProvider.CreateTranslatedDotNetContext(view, xmlContext.SnapshotOffset),
                            true);
                }

                if (lexicalScope == BimlScriptLexicalScope.Directive)
                {
                    return RequestDirectiveSession(view, xmlContext);
                }
            }

            // Everything not claimed above, including a context that is not XML, is handled as
            // Biml.
            return RequestBimlSession(view, context);
        }

        /// <summary>
        /// Builds Biml element or attribute help and returns true only when content exists and the
        /// context carries an initialization range to anchor the tooltip; otherwise no tooltip
        /// opens.
        /// </summary>
        private bool RequestBimlSession(IEditorView view, object context)
        {
            QuickInfoSession session = new QuickInfoSession { Context = context };
            var xmlContext = context as IXmlContext;
            if (xmlContext != null)
            {
                string text;
                // Template settings from the last parse, when present, supply a target type and a
                // designer path so fragments not rooted at Biml can still be resolved; without
                // them the path is taken as a normal Biml document.
                var parseData = view.SyntaxEditor.Document.ParseData as BimlScriptParseData;
                if (parseData != null && parseData.TemplateSettings != null)
                {
                    // Resolved by name from the enhancer's language assembly; a null result is
                    // handled by GetDocumentationText like the no-settings case.
                    Type targetType = BulkTransformer.GetTargetType(_intellipromptEnhancer.LanguageAssembly,
                            parseData.TemplateSettings.TargetTypeName);
                    text = BuildContentProviderText(xmlContext, targetType, parseData.TemplateSettings.DesignerBimlPath);
                }
                else
                {
                    text = BuildContentProviderText(xmlContext, null, null);
                }

                // Content is set whenever the context is XML, even if the built text is empty.
                session.Content = new HtmlContentProvider(text).GetContent();
            }

            if (session.Content != null && xmlContext != null)
            {
                // The tooltip spans the initialization range of the element or attribute; with no
                // such range the method returns false although content was built.
                if (xmlContext.InitializationSnapshotRange != null)
                {
                    TextSnapshotRange range = xmlContext.InitializationSnapshotRange.Value;
                    session.Open(view, range);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Computes the directive path from a reader at the hover position and passes it with the
        /// context to the directive helper; a null result means no tooltip and a false return.
        /// </summary>
        private static bool RequestDirectiveSession(IEditorView view, IXmlContext xmlContext)
        {
            QuickInfoSession session = new QuickInfoSession { Context = xmlContext };

            string directivePath = BimlScriptDirectiveIntelliprompt.GetDirectiveIntellipromptPath(view.SyntaxEditor.Document.CurrentSnapshot.GetReader(xmlContext.SnapshotOffset.Position), true);
            var content = BimlScriptDirectiveIntelliprompt.GetQuickInfo(view, xmlContext, directivePath);

            if (content != null)
            {
                session.Content = new HtmlContentProvider(content).GetContent();
            }

            if (session.Content != null)
            {
                session.Open(view, new TextRange(xmlContext.SnapshotOffset.Offset));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Produces the HTML body of a Biml tooltip. Attributes get an Attribute or Value heading,
        /// the documentation and the parent element name; elements get an Element heading (skipped
        /// for the root), the documentation and the ancestor hierarchy. If the context targets
        /// neither, the result is an empty string. Missing documentation is replaced by an error
        /// line in the error color.
        /// </summary>
        private string BuildContentProviderText(IXmlContext xmlContext, Type targetType, string designerBimlPath)
        {
            string text = string.Empty;
            bool isAttributeValueDocumentation;
            bool isExternalEnumValueDocumentation;
            const string errorColor = "#800000";
            const string successColor = "#008000";
            // Starts as the success color and switches only when no documentation was found.
            string color = successColor;

            bool isRootItem;
            if (xmlContext.TargetAttribute != null)
            {
                // The out flags say what the documentation describes and pick one of the three
                // layouts below.
                string documentation = GetDocumentationText(xmlContext, targetType, designerBimlPath, out isRootItem, out isAttributeValueDocumentation, out isExternalEnumValueDocumentation);
                if (documentation == null)
                {
                    documentation = "<b>Invalid attribute for this element!</b>";
                    color = errorColor;
                }

                // Snippets from the built-in DbType and TypeCode tables already carry their own
                // Value heading and color, so they are appended without another wrapper.
                if (isExternalEnumValueDocumentation)
                {
                    text += string.Format(CultureInfo.CurrentCulture, documentation + "<br /><br />");
                }
                else if (isAttributeValueDocumentation)
                {
                    // Reading the range's Value is possible here because the value flag is only
                    // set when InitializationSnapshotRange is non-null.
                    text += string.Format(CultureInfo.CurrentCulture, "<span style=\"color: #0000ff;\">Value</span> <b>{0}</b><br />", xmlContext.InitializationSnapshotRange.Value.Text);
                    text += string.Format(CultureInfo.CurrentCulture, "<span style=\"color: {0};\">{1}</span><br />", color, documentation);
                    // The blank line before the parent line is added only when documentation text
                    // exists, so an empty lookup leaves no gap.
                    if (!string.IsNullOrWhiteSpace(documentation))
                    {
                        text += string.Format(CultureInfo.CurrentCulture, "<br />");
                    }
                }
                else
                {
                    // The attribute name is shown in bold, followed by the documentation in the
                    // chosen color.
                    text += string.Format(CultureInfo.CurrentCulture, "<span style=\"color: #0000ff;\">Attribute</span> <b>{0}</b><br />", xmlContext.TargetAttribute.Name);
                    text += string.Format(CultureInfo.CurrentCulture, "<span style=\"color: {0};\">{1}</span><br />", color, documentation);
                    if (!string.IsNullOrWhiteSpace(documentation))
                    {
                        text += string.Format(CultureInfo.CurrentCulture, "<br />");
                    }
                }

                // Every attribute tooltip ends with the name of the element that owns the
                // attribute.
                text += string.Format(CultureInfo.CurrentCulture,
                    "<span style=\"color: #000000;\">Parent element:</span> <span style=\"color: #800000;\">{0}</span>",
                    xmlContext.TargetAttribute.Element.Name);
            }
            else if (xmlContext.TargetElement != null)
            {
                // Joins the ancestor element names with " / ", so Biml, Packages and Package
                // become "Biml / Packages / Package".
                string parsePath = string.Empty;
                for (int i = 0; i < xmlContext.ElementHierarchy.Count; i++)
                {
                    parsePath += xmlContext.ElementHierarchy[i].Name;
                    if (i + 1 < xmlContext.ElementHierarchy.Count)
                    {
                        parsePath += " / ";
                    }
                }

                if (!string.IsNullOrWhiteSpace(designerBimlPath))
                {
                    // A designer path is prefixed in the same spaced style: "Biml/Connections"
                    // with parse path "Connection" gives "Biml / Connections / Connection", and
                    // with an empty parse path just "Biml / Connections".
                    parsePath = designerBimlPath.Replace("/", " / ") + (string.IsNullOrWhiteSpace(parsePath) ? parsePath : " / " + parsePath);
                }

                string documentation = GetDocumentationText(xmlContext, targetType, designerBimlPath, out isRootItem, out isAttributeValueDocumentation, out isExternalEnumValueDocumentation);
                // The root item gets no Element heading and no invalid-child warning; only its
                // hierarchy line appears.
                if (!isRootItem)
                {
                    if (documentation == null)
                    {
                        documentation = "<b>Invalid child element!</b>";
                        color = errorColor;
                    }

                    text += string.Format(CultureInfo.CurrentCulture, "<span style=\"color: #0000ff;\">Element</span> <b>{0}</b><br />", xmlContext.TargetElement.Name);
                    // Here {1} is the color and {0} the documentation, the reverse argument order
                    // of the attribute branch, yet the markup produced is the same.
                    text += string.Format(CultureInfo.CurrentCulture, "<span style=\"color: {1};\">{0}</span><br />", documentation, color);
                    if (!string.IsNullOrWhiteSpace(documentation))
                    {
                        text += string.Format(CultureInfo.CurrentCulture, "<br />");
                    }
                }

                // The hierarchy line is shown for root and non-root items alike whenever a path
                // exists.
                if (!string.IsNullOrWhiteSpace(parsePath))
                {
                    text += string.Format(CultureInfo.CurrentCulture, "Ancestor element hierarchy:<br />");
                    text += string.Format(CultureInfo.CurrentCulture,
                        "    <span style=\"color: #800000;\">{0}</span>", parsePath);
                }
            }

            return text;
        }

        /// <summary>
        /// Resolves documentation for the element, attribute or attribute value under the caret.
        /// The parse path is resolved to a reflection member, turned into a documentation ID of the
        /// form T:, P: or F:, and read from Biml.xml in the plugin directory. Returns null when no
        /// member is found, which callers show as invalid. The out flags report whether the path is
        /// a single root segment and whether the text documents an enum value.
        /// </summary>
        private string GetDocumentationText(IXmlContext xmlContext, Type targetType, string designerBimlPath, out bool isRootItem, out bool isAttributeValueDocumentation, out bool isExternalEnumValueDocumentation)
        {
            string parsePath = BimlScriptCompletionProvider.GetParsePath(xmlContext, "/", string.Empty);
            // Designer path "Biml/Packages" with parse path "Package/Tasks" gives
            // "Biml/Packages/Package/Tasks"; with no designer path the parse path is used alone.
            string fullParsePath = string.IsNullOrWhiteSpace(designerBimlPath) ? parsePath : designerBimlPath + "/" + parsePath;
            // A path is root when it is non-blank and has no separator, as "Biml"; "Biml/Packages"
            // is not root.
            isRootItem = !string.IsNullOrWhiteSpace(fullParsePath) && !fullParsePath.Contains("/");

            ICustomAttributeProvider reflectionInfo = null;
            isAttributeValueDocumentation = false;
            isExternalEnumValueDocumentation = false;
            if (targetType == null)
            {
                // The namespace attribute of the root has no reflection member, so its text is
                // returned directly.
                if (fullParsePath == "Biml/xmlns")
                {
                    return
                        "Defines the namespace of the Biml document.";
                }

                // With no target type, the enhancer delegate alone resolves the full path.
                reflectionInfo = _intellipromptEnhancer.GetReflectionInfoFromXmlParsePathDelegate.Invoke(fullParsePath);
            }
            else
            {
                // The fallbacks below run only if the target type exposes a public
                // GetReflectionInfoFromXmlParsePath method; without it reflectionInfo stays null
                // and the method returns null.
                MethodInfo getReflectionInfoFromXmlParsePathMethod =
                    targetType.GetMethod("GetReflectionInfoFromXmlParsePath");
                if (getReflectionInfoFromXmlParsePathMethod != null)
                {
                    // The enhancer's lookup is tried first on the full path; the target type's own
                    // lookup is used only when it finds nothing.
                    reflectionInfo = _intellipromptEnhancer.GetReflectionInfoFromXmlParsePathDelegate.Invoke(fullParsePath);
                    if (reflectionInfo == null)
                    {
                        string prefix = string.Empty;

                        // Splits off the first segment: "Packages/Package/Tasks" gives prefix
                        // "Packages" and path "Package/Tasks". With no separator, or one at index
                        // 0, the prefix stays empty and the path is unchanged.
                        int firstForwardSlash = fullParsePath.IndexOf("/", StringComparison.Ordinal);
                        if (firstForwardSlash > 0)
                        {
                            prefix = fullParsePath.Substring(0, firstForwardSlash);
                            fullParsePath = fullParsePath.Substring(firstForwardSlash + 1);
                        }

                        // Invoked with a null target, so the lookup is a static method on the
                        // target type, given the stripped path.
                        reflectionInfo =
                            getReflectionInfoFromXmlParsePathMethod.Invoke(null, new[] { fullParsePath }) as
                                ICustomAttributeProvider;

                        // Translate collection types to singleton
                        if (reflectionInfo == null)
                        {
                            // The two translations run in turn; the base-type one is reached only
                            // when the collection one also returns null, and it needs the stripped
                            // prefix to match a binding name.
                            reflectionInfo = TranslateCollectionTypeToSingletonType(targetType, fullParsePath);
                        }

                        // Translate base type to singleton
                        if (reflectionInfo == null)
                        {
                            reflectionInfo = TranslateTypeToSingletonBaseType(targetType, fullParsePath, prefix);
                        }
                    }
                }
            }

            string reflectionPath = string.Empty;

            // A property may describe either an attribute or an attribute value; the next branch
            // decides which.
            var property = reflectionInfo as PropertyInfo;
            if (property != null)
            {
                // Value-level help applies only when hovering an attribute value whose property is
                // an enum and whose range can be read; otherwise the property itself is
                // documented.
                if (property.PropertyType.IsEnum && xmlContext.Type == XmlContextType.AttributeValue && xmlContext.InitializationSnapshotRange != null)
                {
                    isAttributeValueDocumentation = true;

                    // Handle DbType and TypeCode attributes specially because they are based on external types (System.Data.DbType and System.Typecode)
                    if (property.PropertyType == typeof(DbType))
                    {
                        isExternalEnumValueDocumentation = true;
                        // DbType and TypeCode values are answered from the tables below instead of
                        // Biml.xml; an unknown value yields an empty string, not null, so no
                        // invalid message appears.
                        return GetDbTypeDocumentation(xmlContext.InitializationSnapshotRange.Value.Text);
                    }
                    else if (property.PropertyType == typeof(TypeCode))
                    {
                        isExternalEnumValueDocumentation = true;
                        return GetTypeCodeDocumentation(xmlContext.InitializationSnapshotRange.Value.Text);
                    }

                    // Builds a field ID from the enum type and the typed value: enum type A.Color
                    // with value "Red" gives "F:A.Color.Red". The text is used as typed, so a
                    // misspelt value finds no documentation.
                    reflectionPath = "F:" + property.PropertyType.FullName + "." +
                                     xmlContext.InitializationSnapshotRange.Value.Text;
                }
                else
                {
                    // Non-enum properties, or enum properties hovered outside a value, are
                    // documented by declaring type and name, as "P:A.Table.Name".
                    reflectionPath = "P:" + property.DeclaringType.FullName + "." + property.Name;
                }
            }

            var type = reflectionInfo as Type;
            if (type != null)
            {
                // A resolved type, such as an element's type, is documented by its full name, as
                // "T:A.Table".
                reflectionPath = "T:" + type.FullName;
            }

            // Nothing was resolved, or the member was neither a property nor a type.
            if (string.IsNullOrWhiteSpace(reflectionPath))
            {
                return null;
            }

            // The text is trimmed and HTML-escaped before callers wrap it in their own markup.
            return
                HtmlContentProvider.Escape(DocumentationProvider.GetXmlDocumentationText(reflectionPath,
                    Ixvatro.Flow.FlowFramework.Engine.Utility.PluginDirectory, "Biml.xml").Trim());
        }

        /// <summary>
        /// Translates a Biml collection type to its singleton type, if there is a PotentialParenetProperty
        /// Note: Used in IntelliPrompt only
        /// </summary>
        public static ICustomAttributeProvider TranslateCollectionTypeToSingletonType(Type targetType, string parsePath)
        {
            // Calls the target type's static GetPotentialParentProperties, then asks each
            // property's declaring type to resolve "PropertyName/parsePath"; property Columns with
            // path "Column" is looked up as "Columns/Column". The first non-null result wins, and
            // null is returned when none match.
            ICustomAttributeProvider reflectionInfo = null;

            // Check if there is a property corresponding to a collection needed by the element
            var possibleParentProperties = targetType.GetMethod("GetPotentialParentProperties").Invoke(null, null) as IEnumerable;

            foreach (PropertyInfo possibleParentProperty in possibleParentProperties)
            {
                var getReflectionInfoFromXmlParsePathMethod = possibleParentProperty.DeclaringType.GetMethod("GetReflectionInfoFromXmlParsePath");
                // The property name supplies the parent segment that the stripped path lacks.
                reflectionInfo = getReflectionInfoFromXmlParsePathMethod.Invoke(null, new[] { possibleParentProperty.Name + "/" + parsePath }) as ICustomAttributeProvider;

                if (reflectionInfo != null)
                {
                    break;
                }
            }

            return reflectionInfo;
        }

        /// <summary>
        /// Translates a Biml collection type to its singleton type, if there is a SubtypeOverrideAttribute
        /// Note: Used in IntelliPrompt only
        /// </summary>
        public static ICustomAttributeProvider TranslateTypeToSingletonBaseType(Type targetType, string parsePath, string firstParsePathItem)
        {
            // Searches the same potential parent properties for an AstXNameBindingAttribute,
            // inherited ones included, whose Name equals the first segment split off by the
            // caller; when that binding names a subtype override, the override type's static
            // lookup resolves the remaining path. The first non-null result wins, otherwise null.
            ICustomAttributeProvider reflectionInfo = null;

            // Check if the collection is for a property on the targetType and if that collection type uses a SubtypeOverrideAttribute (to represent a base type of objects)
            var possibleParentProperties = targetType.GetMethod("GetPotentialParentProperties").Invoke(null, null) as IEnumerable;

            foreach (PropertyInfo possibleParentProperty in possibleParentProperties)
            {
                var bindingAttribute = CustomAttributeProvider.Global.GetAttribute<AstXNameBindingAttribute>(possibleParentProperty, true).FirstOrDefault(item => item.Name == firstParsePathItem);
                // Bindings with no subtype override are skipped, so only bindings that map the
                // name to a specific type are tried.
                if (bindingAttribute != null && bindingAttribute.SubtypeOverride != null)
                {
                    var getReflectionInfoFromXmlParsePathMethod = bindingAttribute.SubtypeOverride.GetMethod("GetReflectionInfoFromXmlParsePath");
                    reflectionInfo = getReflectionInfoFromXmlParsePathMethod.Invoke(null, new[] { parsePath }) as ICustomAttributeProvider;
                    if (reflectionInfo != null)
                    {
                        break;
                    }
                }
            }

            return reflectionInfo;
        }

        /// <summary>
        /// Replaces the enhancer used by later requests; the constructor uses this too.
        /// </summary>
        public void UpdateRootItem(IIntellipromptEnhancer intellipromptEnhancer)
        {
            _intellipromptEnhancer = intellipromptEnhancer;
        }

        /// <summary>
        /// Returns the HTML snippet for a DbType value name, or an empty string when the name is
        /// absent. The table is rebuilt on each call and searched in order with a case-sensitive
        /// exact match, so "Int32" is found and "int32" is not.
        /// </summary>
        private static string GetDbTypeDocumentation(string enumValue)
        {
            List<SyntaxEditorCompletionItem> dbTypeItems = new List<SyntaxEditorCompletionItem>()
            {
                new SyntaxEditorCompletionItem("AnsiString", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>AnsiString</b><br/><span style=\"color: #008000;\">A variable-length stream of non-Unicode characters ranging between 1 and 8,000 characters.</span>")),
                new SyntaxEditorCompletionItem("Binary", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Binary</b><br/><span style=\"color: #008000;\">A variable-length stream of binary data ranging between 1 and 8,000 bytes.</span>")),
                new SyntaxEditorCompletionItem("Byte", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Byte</b><br/><span style=\"color: #008000;\">An 8-bit unsigned integer ranging in value from 0 to 255.</span>")),
                new SyntaxEditorCompletionItem("Boolean", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Boolean</b><br/><span style=\"color: #008000;\">A simple type representing Boolean values of true or false.</span>")),
                new SyntaxEditorCompletionItem("Currency", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Currency</b><br/><span style=\"color: #008000;\">A currency value ranging from -2 63 (or -922,337,203,685,477.5808) to 2 63 -1 (or +922,337,203,685,477.5807) with an accuracy to a ten-thousandth of a currency unit.</span>")),
                new SyntaxEditorCompletionItem("Date", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Date</b><br/><span style=\"color: #008000;\">A type representing a date value.</span>")),
                new SyntaxEditorCompletionItem("DateTime", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>DateTime</b><br/><span style=\"color: #008000;\">A type representing a date and time value.</span>")),
                new SyntaxEditorCompletionItem("Decimal", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Decimal</b><br/><span style=\"color: #008000;\">A simple type representing values ranging from 1.0 x 10 -28 to approximately 7.9 x 10 28 with 28-29 significant digits.</span>")),
                new SyntaxEditorCompletionItem("Double", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Double</b><br/><span style=\"color: #008000;\">A floating point type representing values ranging from approximately 5.0 x 10 -324 to 1.7 x 10 308 with a precision of 15-16 digits.</span>")),
                new SyntaxEditorCompletionItem("Guid", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Guid</b><br/><span style=\"color: #008000;\">A globally unique identifier (or GUID).</span>")),
                new SyntaxEditorCompletionItem("Int16", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Int16</b><br/><span style=\"color: #008000;\">An integral type representing signed 16-bit integers with values between -32768 and 32767.</span>")),
                new SyntaxEditorCompletionItem("Int32", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Int32</b><br/><span style=\"color: #008000;\">An integral type representing signed 32-bit integers with values between -2147483648 and 2147483647.</span>")),
                new SyntaxEditorCompletionItem("Int64", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Int64</b><br/><span style=\"color: #008000;\">An integral type representing signed 64-bit integers with values between -9223372036854775808 and 9223372036854775807.</span>")),
                new SyntaxEditorCompletionItem("Object", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Object</b><br/><span style=\"color: #008000;\">A general type representing any reference or value type not explicitly represented by another DbType value.</span>")),
                new SyntaxEditorCompletionItem("SByte", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>SByte</b><br/><span style=\"color: #008000;\">An integral type representing signed 8-bit integers with values between -128 and 127.</span>")),
                new SyntaxEditorCompletionItem("Single", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Single</b><br/><span style=\"color: #008000;\">A floating point type representing values ranging from approximately 1.5 x 10 -45 to 3.4 x 10 38 with a precision of 7 digits.</span>")),
                new SyntaxEditorCompletionItem("String", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>String</b><br/><span style=\"color: #008000;\">A type representing Unicode character strings.</span>")),
                new SyntaxEditorCompletionItem("Time", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Time</b><br/><span style=\"color: #008000;\">A type representing a SQL Server DateTime value. If you want to use a SQL Server time value, use .</span>")),
                new SyntaxEditorCompletionItem("UInt16", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>UInt16</b><br/><span style=\"color: #008000;\">An integral type representing unsigned 16-bit integers with values between 0 and 65535.</span>")),
                new SyntaxEditorCompletionItem("UInt32", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>UInt32</b><br/><span style=\"color: #008000;\">An integral type representing unsigned 32-bit integers with values between 0 and 4294967295.</span>")),
                new SyntaxEditorCompletionItem("UInt64", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>UInt64</b><br/><span style=\"color: #008000;\">An integral type representing unsigned 64-bit integers with values between 0 and 18446744073709551615.</span>")),
                new SyntaxEditorCompletionItem("VarNumeric", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>VarNumeric</b><br/><span style=\"color: #008000;\">A variable-length numeric value.</span>")),
                new SyntaxEditorCompletionItem("AnsiStringFixedLength", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>AnsiStringFixedLength</b><br/><span style=\"color: #008000;\">A fixed-length stream of non-Unicode characters.</span>")),
                new SyntaxEditorCompletionItem("StringFixedLength", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>StringFixedLength</b><br/><span style=\"color: #008000;\">A fixed-length string of Unicode characters.</span>")),
                new SyntaxEditorCompletionItem("Xml", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Xml</b><br/><span style=\"color: #008000;\">A parsed representation of an XML document or fragment.</span>")),
                new SyntaxEditorCompletionItem("DateTime2", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>DateTime2</b><br/><span style=\"color: #008000;\">Date and time data. Date value range is from January 1,1 AD through December 31, 9999 AD. Time value range is 00:00:00 through 23:59:59.9999999 with an accuracy of 100 nanoseconds.</span>")),
                new SyntaxEditorCompletionItem("DateTimeOffset", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>DateTimeOffset</b><br/><span style=\"color: #008000;\">Date and time data with time zone awareness. Date value range is from January 1,1 AD through December 31, 9999 AD. Time value range is 00:00:00 through 23:59:59.9999999 with an accuracy of 100 nanoseconds. Time zone value range is -14:00 through +14:00. </span>")),
            };

            foreach (var item in dbTypeItems)
            {
                if (item.Text == enumValue)
                {
                    // Only the description provider's HTML is returned; the item's image is not
                    // used here.
                    if (item.DescriptionProvider is HtmlContentProvider htmlContentProvider)
                    {
                        return htmlContentProvider.HtmlSnippet;
                    }
                }
            }

            // Reached for any name not in the table, including null or empty input.
            return string.Empty;
        }

        /// <summary>
        /// Same lookup as GetDbTypeDocumentation, over TypeCode value names.
        /// </summary>
        private static string GetTypeCodeDocumentation(string enumValue)
        {
            List<SyntaxEditorCompletionItem> dbTypeItems = new List<SyntaxEditorCompletionItem>()
            {
                new SyntaxEditorCompletionItem("Empty", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Empty</b><br/><span style=\"color: #008000;\">A null reference.</span>")),
                new SyntaxEditorCompletionItem("Object", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Object</b><br/><span style=\"color: #008000;\">A general type representing any reference or value type not explicitly represented by another TypeCode.</span>")),
                new SyntaxEditorCompletionItem("DBNull", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>DBNull</b><br/><span style=\"color: #008000;\">A database null (column) value.</span>")),
                new SyntaxEditorCompletionItem("Boolean", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Boolean</b><br/><span style=\"color: #008000;\">A simple type representing Boolean values of true or false.</span>")),
                new SyntaxEditorCompletionItem("Char", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Char</b><br/><span style=\"color: #008000;\">An integral type representing unsigned 16-bit integers with values between 0 and 65535. The set of possible values for the  type corresponds to the Unicode character set.</span>")),
                new SyntaxEditorCompletionItem("SByte", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>SByte</b><br/><span style=\"color: #008000;\">An integral type representing signed 8-bit integers with values between -128 and 127.</span>")),
                new SyntaxEditorCompletionItem("Byte", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Byte</b><br/><span style=\"color: #008000;\">An integral type representing unsigned 8-bit integers with values between 0 and 255.</span>")),
                new SyntaxEditorCompletionItem("Int16", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Int16</b><br/><span style=\"color: #008000;\">An integral type representing signed 16-bit integers with values between -32768 and 32767.</span>")),
                new SyntaxEditorCompletionItem("UInt16", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>UInt16</b><br/><span style=\"color: #008000;\">An integral type representing unsigned 16-bit integers with values between 0 and 65535.</span>")),
                new SyntaxEditorCompletionItem("Int32", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Int32</b><br/><span style=\"color: #008000;\">An integral type representing signed 32-bit integers with values between -2147483648 and 2147483647.</span>")),
                new SyntaxEditorCompletionItem("UInt32", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>UInt32</b><br/><span style=\"color: #008000;\">An integral type representing unsigned 32-bit integers with values between 0 and 4294967295.</span>")),
                new SyntaxEditorCompletionItem("Int64", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Int64</b><br/><span style=\"color: #008000;\">An integral type representing signed 64-bit integers with values between -9223372036854775808 and 9223372036854775807.</span>")),
                new SyntaxEditorCompletionItem("UInt64", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>UInt64</b><br/><span style=\"color: #008000;\">An integral type representing unsigned 64-bit integers with values between 0 and 18446744073709551615.</span>")),
                new SyntaxEditorCompletionItem("Single", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Single</b><br/><span style=\"color: #008000;\">A floating point type representing values ranging from approximately 1.5 x 10 -45 to 3.4 x 10 38 with a precision of 7 digits.</span>")),
                new SyntaxEditorCompletionItem("Double", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Double</b><br/><span style=\"color: #008000;\">A floating point type representing values ranging from approximately 5.0 x 10 -324 to 1.7 x 10 308 with a precision of 15-16 digits.</span>")),
                new SyntaxEditorCompletionItem("Decimal", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>Decimal</b><br/><span style=\"color: #008000;\">A simple type representing values ranging from 1.0 x 10 -28 to approximately 7.9 x 10 28 with 28-29 significant digits.</span>")),
                new SyntaxEditorCompletionItem("DateTime", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>DateTime</b><br/><span style=\"color: #008000;\">A type representing a date and time value.</span>")),
                new SyntaxEditorCompletionItem("String", new CommonImageSourceProvider(CommonImage.Enumeration), new HtmlContentProvider("<span style=\"color: #0000ff;\">Value</span> <b>String</b><br/><span style=\"color: #008000;\">A sealed class type representing Unicode character strings.</span>")),
            };

            foreach (var item in dbTypeItems)
            {
                if (item.Text == enumValue)
                {
                    if (item.DescriptionProvider is HtmlContentProvider htmlContentProvider)
                    {
                        return htmlContentProvider.HtmlSnippet;
                    }
                }
            }

            // With this empty result the external-enum branch shows only its line breaks and the
            // parent element name.
            return string.Empty;
        }
    }
}

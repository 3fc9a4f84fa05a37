/*
 * Turns XML markup into trees of framework items. ParseDocument and ParseElement parse an already
 * loaded file or element into a given item through a ParserContext. The Parse overloads start from
 * strings: they wrap each string in an in-memory BimlFile, optionally validate it against a
 * schema, and call the root item's Parse. The UnboundReferences collection is passed through and
 * filled by parsing. The two overloads that create it themselves resolve it against the root's
 * symbol table afterwards.
 */
namespace Ixvatro.Flow.FlowFramework.Engine
{ 
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Xml.Linq;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Utility;
    using Ixvatro.Utility.Extensions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Files;
    using Ixvatro.Utility.Xml;
    using System.Xml.Schema;
    using Ixvatro.Flow.FlowFramework.Validation;

    public static class AstParser
    {
        public static UnboundReferences ParseDocument(BimlFile bimlFile, IFrameworkItem frameworkItem, UnboundReferences unboundReferences, LanguageSettings languageSettings)
        {
            bimlFile.IsParseable = true;

            // An unloaded file is loaded only for this call, and the flag lets the method unload
            // it again at the end, so the file ends in the state it started in.
            var wasLoadedForEditing = false;
            if (bimlFile.IsUnloadedForEditing)
            {
                wasLoadedForEditing = true;
                bimlFile.LoadForEditing();
            }

            // With no XDocument, or an item that is not an IRootItem, nothing is parsed and the
            // collection comes back unchanged.
            if (bimlFile.XDocument != null)
            {
                var rootItem = frameworkItem as IRootItem;
                if (rootItem != null)
                {
                    var xElement = bimlFile.XDocument.Root;
                    // Passes false and null where ParseElement passes its rebinding flag and
                    // context parameter.
                    var parserContext = new ParserContext(xElement, rootItem, bimlFile, unboundReferences, languageSettings, false, null);
                    rootItem.Parse(parserContext);
                }
            }

            if (wasLoadedForEditing)
            {
                bimlFile.UnloadForEditing();
            }

            return unboundReferences;
        }

        public static UnboundReferences ParseElement(XElement element, IFrameworkItem frameworkItem, BimlFile bimlFile, UnboundReferences unboundReferences, LanguageSettings languageSettings, bool disableXObjectRebinding)
        {
            // Forwards with a null context parameter.
            return ParseElement(element, frameworkItem, bimlFile, unboundReferences, languageSettings, disableXObjectRebinding, null);
        }

        public static UnboundReferences ParseElement(XElement element, IFrameworkItem frameworkItem, BimlFile bimlFile, UnboundReferences unboundReferences, LanguageSettings languageSettings, bool disableXObjectRebinding, object contextParameter)
        {
            // A mapping is only created when none exists, so an item that already has one keeps
            // it.
            if(frameworkItem.XmlMapping == null)
            {
                frameworkItem.XmlMapping = new XmlMapping(element, null, bimlFile);
            }
            var parserContext = new ParserContext(element, frameworkItem, bimlFile, unboundReferences, languageSettings, disableXObjectRebinding, contextParameter);
            // ParseInto fills the given item from the element, and unresolved references are added
            // to the caller's collection.
            frameworkItem.ParseInto(parserContext);
            return unboundReferences;
        }

        public static IRootItem Parse(string input, string defaultNamespace, Type rootType, bool forceDisableIncrementalChangeTracking)
        {
            var unboundReferences = new UnboundReferences();
            // A null file makes the called overload create an in-memory one holding the input;
            // null schema and reporter mean the text goes straight to XElement.Parse without
            // validation.
            var rootItem = Parse(null, input, defaultNamespace, rootType, unboundReferences, forceDisableIncrementalChangeTracking, null, null);
            // Resolution runs only after the whole input is parsed, so a reference to an item
            // defined later can still bind; any reference left over makes the method throw.
            unboundReferences.ResolveAll(rootItem.SymbolTable);

            if(unboundReferences.Count > 0)
            {
                throw new InvalidOperationException("Unresolved references parsing xelement");
            }

            return rootItem;
        }

        public static IRootItem Parse(IEnumerable<string> inputs, string defaultNamespace, Type rootType)
        {
            var unboundReferences = new UnboundReferences();
            var rootItem = Parse(inputs, defaultNamespace, rootType, unboundReferences, false, null, null);
            // As for a single input: all inputs are parsed before binding, and anything left
            // unresolved fails the parse.
            unboundReferences.ResolveAll(rootItem.SymbolTable);

            if (unboundReferences.Count > 0)
            {
                throw new InvalidOperationException("Unresolved references parsing xelement");
            }

            return rootItem;
        }

        public static IRootItem Parse(IEnumerable<string> inputs, string defaultNamespace, Type rootType, UnboundReferences unboundReferences, bool forceDisableIncrementalChangeTracking, XmlSchemaSet schemaSet, ValidationReporter validationReporter)
        {
            // A single root item, created with no file, receives the content of every input in
            // turn.
            var rootItem = Utility.CreateFrameworkItemInstance(null, null, rootType, forceDisableIncrementalChangeTracking) as IRootItem;
            foreach(var input in inputs)
            {
                // Each input gets its own in-memory file, so items from different strings carry
                // different files while sharing one root.
                var bimlFile = new BimlFile(XmlIRDocumentType.Source, "Unknown", false, false, true, true)
                {
                    IsInMemoryOnly = true,
                    StaticText = input
                };
                // The returned value is the same rootItem, so it is not kept.
                Parse(rootItem, bimlFile, input, defaultNamespace, rootType, unboundReferences, forceDisableIncrementalChangeTracking, schemaSet, validationReporter);
            }
            return rootItem;
        }


        public static IRootItem Parse(BimlFile bimlFile, string input, string defaultNamespace, Type rootType, UnboundReferences unboundReferences, bool forceDisableIncrementalChangeTracking, XmlSchemaSet schemaSet, ValidationReporter validationReporter)
        {
            if(bimlFile == null)
            { 
                // The in-memory file holds the input as its text, so the parsed items can find
                // their markup without reading a file.
                bimlFile = new BimlFile(XmlIRDocumentType.Source, "Unknown", false, false, true, true) 
                {
                    IsInMemoryOnly = true,
                    StaticText = input
                };
            }

            // Unlike the multi-input overload, the root item here is created bound to the file.
            var boundItem = Utility.CreateFrameworkItemInstance(null, bimlFile, rootType, forceDisableIncrementalChangeTracking) as IRootItem;

            return Parse(boundItem, bimlFile, input, defaultNamespace, rootType, unboundReferences, forceDisableIncrementalChangeTracking, schemaSet, validationReporter);
        }

        public static IRootItem Parse(IRootItem boundItem, BimlFile bimlFile, string input, string defaultNamespace, Type rootType, UnboundReferences unboundReferences, bool forceDisableIncrementalChangeTracking, XmlSchemaSet schemaSet, ValidationReporter validationReporter)
        {
            if(bimlFile == null)
            {
                // This fallback file gets no StaticText, unlike the ones the other overloads
                // create.
                bimlFile = new BimlFile(XmlIRDocumentType.Source, "Unknown", false, false, true, true)
                {
                    IsInMemoryOnly = true
                };
            }

            // Null, empty or whitespace input parses nothing and returns boundItem as it was.
            if(!input.IsNullOrWhiteSpace())
            {
                var element = default(XElement);

                // Validation runs only when both a schema set and a reporter are given. If the
                // validator returns no document, element stays null and parsing is skipped.
                if (schemaSet != null && validationReporter != null)
                {
                    var xDocument = BimlFileValidator.Validate(validationReporter, bimlFile.Name, bimlFile.FilePath, input, bimlFile.SourceToTransformedMappings, schemaSet);
                    if (xDocument != null) element = xDocument.Root;
                }
                else
                {
                    // Without validation, malformed XML throws from XElement.Parse. SetLineInfo
                    // keeps line positions on the nodes, and PreserveWhitespace keeps whitespace
                    // text nodes.
                    element = XElement.Parse(input, LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo);
                }

                if (element != null && boundItem != null)
                {
                    // The language settings are built fresh from the default namespace and root
                    // type on every call.
                    var languageSettings = new LanguageSettings(defaultNamespace, rootType) { ForceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking };
                    var parserContext = new ParserContext(element, boundItem, bimlFile, unboundReferences, languageSettings, false, null);
                    boundItem.Parse(parserContext);
                }
            }

            return boundItem;
        }
    }
}

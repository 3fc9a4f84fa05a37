/*
 * Holds the settings and child lists of a script project node and carries them through every form
 * the node takes: parsed from Biml attributes and child elements, written back to Biml text, XML
 * and JSON, duplicated, merged and compared. Two scalar settings sit beside five collections. The
 * scalars are the script language and the target framework version. The collections are read-only
 * variables, read-write variables, connections, files and settings; each is created once in the
 * constructor and exposed through a getter only. Every override calls the base class first and
 * then handles these members in one fixed order, so output and comparisons follow that order. The
 * script language also picks the extension ProjectFullName appends: .csproj for C#, .vbproj
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Fact;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Layout;
using Ixvatro.Languages.Biml.LogProvider;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Script
{
    public abstract partial class AstScriptProjectNode : AstNamedNode
    {
        /// <summary>
        /// Starts as CSharp, the same value the Biml and JSON emitters are given as the default, so
        /// a node whose language is never set reports C# and its project name ends in .csproj.
        /// </summary>
        private ScriptProjectLanguage _scriptLanguage = ScriptProjectLanguage.CSharp;
        /// <summary>
        /// Passed by reference to SetValue on each ScriptLanguage assignment; every settable field
        /// below is paired with a counter the same way.
        /// </summary>
        private int _scriptLanguageSetCount;
        /// <summary>
        /// Null until assigned; null is also the default handed to the emitters for this value.
        /// </summary>
        private string _targetFrameworkVersion;
        private int _targetFrameworkVersionSetCount;
        /// <summary>
        /// The five collections are assigned in the constructor and never replaced, so the
        /// properties below return the same instances for the node's lifetime and callers add or
        /// remove items in place.
        /// </summary>
        private VulcanCollection<AstScriptProjectVariableReferenceNode> _readOnlyVariables;
        private VulcanCollection<AstScriptProjectVariableReferenceNode> _readWriteVariables;
        private VulcanCollection<AstScriptProjectConnectionReferenceNode> _connections;
        private VulcanCollection<AstScriptProjectFileBaseNode> _files;
        private VulcanCollection<AstScriptProjectSettingNode> _settings;

        protected AstScriptProjectNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Each collection is created under the name of the property that exposes it, the same
            // string used by GetPropertyValue and the emitters.
            _readOnlyVariables = CreateCollection<AstScriptProjectVariableReferenceNode>("ReadOnlyVariables");
            _readWriteVariables = CreateCollection<AstScriptProjectVariableReferenceNode>("ReadWriteVariables");
            _connections = CreateCollection<AstScriptProjectConnectionReferenceNode>("Connections");
            _files = CreateCollection<AstScriptProjectFileBaseNode>("Files");
            _settings = CreateCollection<AstScriptProjectSettingNode>("Settings");
        }

        [AstXNameBinding("ScriptLanguage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ScriptProjectLanguage ScriptLanguage
        {
            get { return _scriptLanguage; }
            set { SetValue(ref _scriptLanguage, value, "ScriptLanguage", ref _scriptLanguageSetCount); }
        }

        [AstXNameBinding("TargetFrameworkVersion", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string TargetFrameworkVersion
        {
            get { return _targetFrameworkVersion; }
            set { SetValue(ref _targetFrameworkVersion, value, "TargetFrameworkVersion", ref _targetFrameworkVersionSetCount); }
        }

        /// <summary>
        /// Both variable lists bind the same child name Variable. The wrapping ReadOnlyVariables or
        /// ReadWriteVariables element in ParseChild decides which list a parsed element lands in,
        /// not the Variable element itself.
        /// </summary>
        [AstXNameBinding("Variable", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstScriptProjectVariableReferenceNode> ReadOnlyVariables
        {
            get { return _readOnlyVariables; }
        }

        [AstXNameBinding("Variable", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstScriptProjectVariableReferenceNode> ReadWriteVariables
        {
            get { return _readWriteVariables; }
        }

        [AstXNameBinding("Connection", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstScriptProjectConnectionReferenceNode> Connections
        {
            get { return _connections; }
        }

        [AstXNameBinding("File", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstScriptProjectFileBaseNode> Files
        {
            get { return _files; }
        }

        [AstXNameBinding("Setting", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstScriptProjectSettingNode> Settings
        {
            get { return _settings; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstScriptProjectNode"; }
        }

        /// <summary>
        /// Handles only the two attributes this class owns, converting the text to the property
        /// type and assigning through the setter so the set counter is passed along; any other
        /// attribute name falls through to the base parser.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ScriptLanguage")
            {
                ParseAttributeValue<ScriptProjectLanguage>(attribute, "ScriptLanguage", value => ScriptLanguage = value);
                return;
            }

            if (attribute.Name == "TargetFrameworkVersion")
            {
                ParseAttributeValue<string>(attribute, "TargetFrameworkVersion", value => TargetFrameworkVersion = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Each wrapper element maps to one collection and a factory that builds a node only for
        /// its expected element name and returns null for any other name. For Files the factory
        /// builds an AstScriptProjectFileNode, which the collection holds as
        /// AstScriptProjectFileBaseNode. Children matching no wrapper go to the base parser.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "ReadOnlyVariables", context))
            {
                ParseCollection<AstScriptProjectVariableReferenceNode>(child, ReadOnlyVariables, context, elementName => elementName == "Variable" ? new AstScriptProjectVariableReferenceNode(this) : null);
                return;
            }

            if (IsElement(child, "ReadWriteVariables", context))
            {
                ParseCollection<AstScriptProjectVariableReferenceNode>(child, ReadWriteVariables, context, elementName => elementName == "Variable" ? new AstScriptProjectVariableReferenceNode(this) : null);
                return;
            }

            if (IsElement(child, "Connections", context))
            {
                ParseCollection<AstScriptProjectConnectionReferenceNode>(child, Connections, context, elementName => elementName == "Connection" ? new AstScriptProjectConnectionReferenceNode(this) : null);
                return;
            }

            if (IsElement(child, "Files", context))
            {
                ParseCollection<AstScriptProjectFileBaseNode>(child, Files, context, elementName => elementName == "File" ? new AstScriptProjectFileNode(this) : null);
                return;
            }

            if (IsElement(child, "Settings", context))
            {
                ParseCollection<AstScriptProjectSettingNode>(child, Settings, context, elementName => elementName == "Setting" ? new AstScriptProjectSettingNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Base attributes are written first; each value here is passed with its default, CSharp
        /// for the language and null for the framework version, matching the field initializers.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ScriptLanguage", ScriptLanguage, ScriptProjectLanguage.CSharp);
            EmitAttribute(builder, "TargetFrameworkVersion", TargetFrameworkVersion, null);
        }

        /// <summary>
        /// Each EmitCollection call sits before the || so it always runs; with hasChildren on the
        /// left, a true result from the base would short-circuit and skip every collection after
        /// it. For example, with the base true and all five lists empty the result is still true,
        /// and with an empty base and one file the Files call turns it true.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "ReadOnlyVariables", ReadOnlyVariables) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "ReadWriteVariables", ReadWriteVariables) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Connections", Connections) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Files", Files) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Settings", Settings) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// True when any of the five collections has an item, checked before the base; this has to
        /// agree with GetBimlChildFragment, which emits exactly these collections.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return ReadOnlyVariables.Count > 0 || ReadWriteVariables.Count > 0 || Connections.Count > 0 || Files.Count > 0 || Settings.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Extends the list the base returns with every item of the five collections, in the order
        /// read-only variables, read-write variables, connections, files, settings.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_readOnlyVariables != null)
            {
                foreach (AstScriptProjectVariableReferenceNode item in _readOnlyVariables)
                {
                    list.Add(item);
                }
            }
            if (_readWriteVariables != null)
            {
                foreach (AstScriptProjectVariableReferenceNode item in _readWriteVariables)
                {
                    list.Add(item);
                }
            }
            if (_connections != null)
            {
                foreach (AstScriptProjectConnectionReferenceNode item in _connections)
                {
                    list.Add(item);
                }
            }
            if (_files != null)
            {
                foreach (AstScriptProjectFileBaseNode item in _files)
                {
                    list.Add(item);
                }
            }
            if (_settings != null)
            {
                foreach (AstScriptProjectSettingNode item in _settings)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Copies the base members first, then checks the target type and throws ArgumentException
        /// if it is not an AstScriptProjectNode. The scalars go through the target's setters, and
        /// each collection is duplicated into the target's matching one, with duplicateMapping
        /// passed to every call.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstScriptProjectNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.ScriptLanguage = ScriptLanguage;
            result.TargetFrameworkVersion = TargetFrameworkVersion;
            DuplicateCollection(ReadOnlyVariables, result.ReadOnlyVariables, duplicateMapping);
            DuplicateCollection(ReadWriteVariables, result.ReadWriteVariables, duplicateMapping);
            DuplicateCollection(Connections, result.Connections, duplicateMapping);
            DuplicateCollection(Files, result.Files, duplicateMapping);
            DuplicateCollection(Settings, result.Settings, duplicateMapping);
        }

        /// <summary>
        /// Casts the source directly, so a source of another type throws InvalidCastException after
        /// the base merge has run. Both scalars are overwritten with the source's values even when
        /// the source never set them, and each collection is merged into this node's matching one.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstScriptProjectNode)frameworkItem;
            ScriptLanguage = node.ScriptLanguage;
            TargetFrameworkVersion = node.TargetFrameworkVersion;
            MergeCollection(ReadOnlyVariables, node.ReadOnlyVariables, unboundReferences, mergeBoundXObjects);
            MergeCollection(ReadWriteVariables, node.ReadWriteVariables, unboundReferences, mergeBoundXObjects);
            MergeCollection(Connections, node.Connections, unboundReferences, mergeBoundXObjects);
            MergeCollection(Files, node.Files, unboundReferences, mergeBoundXObjects);
            MergeCollection(Settings, node.Settings, unboundReferences, mergeBoundXObjects);
        }

        /// <summary>
        /// Forwards the property name and index to the base, then to one attribute emitter per
        /// scalar, each naming its own attribute.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ScriptLanguage", ScriptLanguage);
            EmitAttributeXml(propertyName, "TargetFrameworkVersion", TargetFrameworkVersion);
        }

        /// <summary>
        /// Resolves names by exact, case-sensitive string match; the collection cases return the
        /// live collections, not copies, and unknown names go to the base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "ScriptLanguage":
                    return ScriptLanguage;
                case "TargetFrameworkVersion":
                    return TargetFrameworkVersion;
                case "ReadOnlyVariables":
                    return ReadOnlyVariables;
                case "ReadWriteVariables":
                    return ReadWriteVariables;
                case "Connections":
                    return Connections;
                case "Files":
                    return Files;
                case "Settings":
                    return Settings;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Writes the base properties first, then the two scalars with their defaults (CSharp,
        /// null) and the five collections in the same order as the Biml output. includeLeadingComma
        /// is passed by reference through every call, so each appended entry sees whether an entry
        /// has already been written.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ScriptLanguage", ScriptLanguage, ScriptProjectLanguage.CSharp);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TargetFrameworkVersion", TargetFrameworkVersion, null);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ReadOnlyVariables", ReadOnlyVariables);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ReadWriteVariables", ReadWriteVariables);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Connections", Connections);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Files", Files);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Settings", Settings);
        }

        /// <summary>
        /// Returns false for null or a node of another type before comparing anything, then
        /// requires the base to match. After that the scalars and collections are compared in
        /// order, and the first difference ends the check. object.Equals treats two null framework
        /// versions as equal.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstScriptProjectNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(ScriptLanguage, node.ScriptLanguage)
                && Equals(TargetFrameworkVersion, node.TargetFrameworkVersion)
                && CollectionStructureEquals(ReadOnlyVariables, node.ReadOnlyVariables)
                && CollectionStructureEquals(ReadWriteVariables, node.ReadWriteVariables)
                && CollectionStructureEquals(Connections, node.Connections)
                && CollectionStructureEquals(Files, node.Files)
                && CollectionStructureEquals(Settings, node.Settings);
        }
    }
}

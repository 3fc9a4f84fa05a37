using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.AstExtensions;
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
        private VulcanCollection<AstScriptProjectVariableReferenceNode> _readOnlyVariables;
        private VulcanCollection<AstScriptProjectVariableReferenceNode> _readWriteVariables;

        protected AstScriptProjectNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _readOnlyVariables = CreateCollection<AstScriptProjectVariableReferenceNode>("ReadOnlyVariables");
            _readWriteVariables = CreateCollection<AstScriptProjectVariableReferenceNode>("ReadWriteVariables");
        }

        [AstXNameBinding("ScriptProjectVariableReference", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstScriptProjectVariableReferenceNode> ReadOnlyVariables
        {
            get { return _readOnlyVariables; }
        }

        [AstXNameBinding("ScriptProjectVariableReference", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstScriptProjectVariableReferenceNode> ReadWriteVariables
        {
            get { return _readWriteVariables; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstScriptProjectNode"; }
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "ReadOnlyVariables", context))
            {
                ParseCollection<AstScriptProjectVariableReferenceNode>(child, ReadOnlyVariables, context, elementName => elementName == "ScriptProjectVariableReference" ? new AstScriptProjectVariableReferenceNode(this) : null);
                return;
            }

            if (IsElement(child, "ReadWriteVariables", context))
            {
                ParseCollection<AstScriptProjectVariableReferenceNode>(child, ReadWriteVariables, context, elementName => elementName == "ScriptProjectVariableReference" ? new AstScriptProjectVariableReferenceNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "ReadOnlyVariables", ReadOnlyVariables) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "ReadWriteVariables", ReadWriteVariables) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return ReadOnlyVariables.Count > 0 || ReadWriteVariables.Count > 0 || base.HasAnyBimlChildNodes();
        }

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
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstScriptProjectNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            DuplicateCollection(ReadOnlyVariables, result.ReadOnlyVariables, duplicateMapping);
            DuplicateCollection(ReadWriteVariables, result.ReadWriteVariables, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "ReadOnlyVariables":
                    return ReadOnlyVariables;
                case "ReadWriteVariables":
                    return ReadWriteVariables;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ReadOnlyVariables", ReadOnlyVariables);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ReadWriteVariables", ReadWriteVariables);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstScriptProjectNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return CollectionStructureEquals(ReadOnlyVariables, node.ReadOnlyVariables)
                && CollectionStructureEquals(ReadWriteVariables, node.ReadWriteVariables);
        }
    }
}

/*
 * Base class for transformations that take one dataflow input, held as an optional InputPath
 * child. The getter falls back to ImplicitInput() when no path was set, so callers may get a path
 * that was never parsed or assigned. Biml and XML output, duplication, merging and comparison read
 * the _inputPath field instead, so they ignore that fallback. ParseChild names a newly parsed path
 * with ImplicitInputName and records in _inputPathNamedByDefault whether the markup left out the
 * Name attribute.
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
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation
{
    public abstract partial class AstSingleInTransformationNode : AstTransformationNode
    {
        /// <summary>
        /// Holds only an explicitly parsed or assigned path. Null means InputPath falls back to
        /// ImplicitInput().
        /// </summary>
        private AstDataflowInputPathNode _inputPath;
        private int _inputPathSetCount;

        protected AstSingleInTransformationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("InputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowInputPathNode InputPath
        {
            // The getter itself doesn't store the fallback result in _inputPath.
            get { return _inputPath ?? ImplicitInput(); }
            set { SetChild(ref _inputPath, value, "InputPath", ref _inputPathSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstSingleInTransformationNode"; }
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "InputPath", context))
            {
                // The factory names the new path with ImplicitInputName. For a script component
                // transformation with a project set, that is the project's input buffer name.
                InputPath = ParseSingleton<AstDataflowInputPathNode>(child, "InputPath", context, elementName => new AstDataflowInputPathNode(this) { Name = ImplicitInputName });
                // True when the element has no Name attribute. For example, <InputPath/> gives
                // true, while <InputPath Name="In"/> gives false.
                _inputPathNamedByDefault = child.Attribute("Name") == null;
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // Emits the field, not the property, so an implicit input from the fallback isn't
            // written to Biml.
            hasChildren = EmitChild(builder, indentCount, _inputPath) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Counts only an explicit path, matching what GetBimlChildFragment writes.
            return _inputPath != null || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // Uses the property, so an implicit input from ImplicitInput() is listed as a defined
            // node when it isn't null.
            if (InputPath != null)
            {
                list.Add(InputPath);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstSingleInTransformationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Passes the field, so a path coming only from the fallback isn't duplicated.
            result.InputPath = DuplicateChild(_inputPath, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstSingleInTransformationNode)frameworkItem;
            // Merges the explicit fields of both nodes and assigns the result through the setter.
            InputPath = MergeChild(_inputPath, node._inputPath, unboundReferences, mergeBoundXObjects);
            // The default-naming flag is taken from the merged node along with its path.
            _inputPathNamedByDefault = node._inputPathNamedByDefault;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitChildXml(propertyName, "InputPath", _inputPath);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "InputPath":
                    // Returns the property, so the fallback path is visible here.
                    return InputPath;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Also uses the property, so JSON includes an implicit input that Biml output omits.
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "InputPath", InputPath);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstSingleInTransformationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Compares explicit paths only, so two nodes whose inputs both come from the fallback
            // aren't told apart by those paths here.
            return ChildStructureEquals(_inputPath, node._inputPath);
        }
    }
}

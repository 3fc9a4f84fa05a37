/*
 * Adds a required cube reference and an optional CubeId string to a processing configuration, read
 * from and written to the CubeProcessingConfiguration element. The cube arrives as a CubeName
 * attribute, which ParseAttribute only records as an unbound reference. BindReference later
 * resolves that name through the symbol table, and Validate reports Cube as required if it is
 * still null. Every serializer (Biml fragment, per-property XML, JSON) and the duplicate, merge,
 * equality and property-lookup members call the base first and then handle these two properties,
 * so a new property has to be added to each of them.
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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstCubeProcessingConfigurationNode : AstProcessingConfigurationNode
    {
        private AstCubeNode _cube;
        /// <summary>
        /// Each property keeps a count field beside its value, and the setter passes that count by
        /// ref to SetReference or SetValue together with the property name.
        /// </summary>
        private int _cubeSetCount;
        private string _cubeId;
        private int _cubeIdSetCount;

        public AstCubeProcessingConfigurationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The XML attribute is CubeName but the property is Cube, and it binds as a Reference
        /// rather than a Definition, so the attribute holds a name to look up, not the cube itself.
        /// </summary>
        [AstXNameBinding("CubeName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstCubeNode Cube
        {
            get { return _cube; }
            set
            {
                // OnCubeChanged runs after SetReference on every assignment, including the null
                // written by ForceNull and the values written by binding, duplicating and merging;
                // if no part of the class implements the partial method, the call does nothing.
                SetReference(ref _cube, value, "Cube", ref _cubeSetCount);
                OnCubeChanged();
            }
        }

        partial void OnCubeChanged();

        [AstXNameBinding("CubeId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string CubeId
        {
            get { return _cubeId; }
            set { SetValue(ref _cubeId, value, "CubeId", ref _cubeIdSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCubeProcessingConfigurationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "CubeProcessingConfiguration";
        }

        /// <summary>
        /// Attributes this class knows are handled here and return early, and anything else goes to
        /// the base parser. Example: CubeName="Sales" is not set on Cube here but queued as an
        /// unbound reference for property Cube, while CubeId="7" is parsed straight into CubeId as
        /// the string "7".
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "CubeName")
            {
                AddUnboundReference("Cube", attribute, context);
                return;
            }

            if (attribute.Name == "CubeId")
            {
                ParseAttributeValue<string>(attribute, "CubeId", value => CubeId = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Resolves a queued reference. For propertyName Cube and value Sales, LookupReference
        /// searches the symbol table for an AstCubeNode by that name, and on a hit it assigns Cube
        /// and returns true. A miss, or any other property name, falls through to the base, which
        /// then decides the result.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Cube")
            {
                AstCubeNode referenceValue = LookupReference<AstCubeNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Cube = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Clearing Cube does not end the call: the base still runs for every property name,
            // Cube included.
            if (propertyName == "Cube")
            {
                Cube = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // These attributes follow the base ones in a fixed order: CubeName, taken from the
            // referenced cube, then CubeId with null as its default argument.
            EmitReferenceAttribute(builder, "CubeName", Cube);
            EmitAttribute(builder, "CubeId", CubeId, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Only Cube is checked here; CubeId is optional. A CubeName that never bound leaves
            // Cube null and is reported here.
            if (Cube == null)
            {
                ReportRequired(validationReporter, "Cube");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstCubeProcessingConfigurationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstCubeProcessingConfigurationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The cube goes through DuplicateReference with the shared duplicateMapping instead of
            // being assigned directly, while CubeId is copied as is.
            result.Cube = DuplicateReference(Cube, duplicateMapping);
            result.CubeId = CubeId;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so a frameworkItem of another type throws
            // InvalidCastException rather than the ArgumentException that DuplicateInto uses. The
            // incoming values overwrite these even when they are null.
            var node = (AstCubeProcessingConfigurationNode)frameworkItem;
            Cube = node.Cube;
            CubeId = node.CubeId;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // For XML, the property name Cube maps to the attribute CubeName, matching the name
            // the parser reads.
            EmitReferenceXml(propertyName, "Cube", "CubeName", Cube);
            EmitAttributeXml(propertyName, "CubeId", CubeId);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Cube":
                    return Cube;
                case "CubeId":
                    return CubeId;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // JSON uses the property name Cube, not the Biml attribute name CubeName.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Cube", Cube);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CubeId", CubeId, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstCubeProcessingConfigurationNode;
            // A null or differently typed value returns false before the base comparison runs. The
            // cube is then compared with ReferenceStructureEquals and CubeId with Equals, under
            // which two nulls count as equal.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(Cube, node.Cube)
                && Equals(CubeId, node.CubeId);
        }
    }
}

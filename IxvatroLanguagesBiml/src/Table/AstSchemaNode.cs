/*
 * Models a schema element whose only own property is a required reference to a database. Parsing
 * stores the DatabaseName attribute as a name only. BindReference later resolves that name through
 * the symbol table and assigns Database. The setter then runs OnDatabaseChanged, which the other
 * part of this class uses to set the scoped-name prefix. Every other override first calls the base
 * class and then handles Database, including markup, XML and JSON output, duplication, merging,
 * property lookup, validation and structural equality.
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
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Table
{
    public partial class AstSchemaNode : AstNamedNode
    {
        /// <summary>
        /// Backing field for Database. In this class it is written only through SetReference in the
        /// setter, so OnDatabaseChanged runs after every write. The counter beside it is passed by
        /// reference to SetReference along with the field.
        /// </summary>
        private AstDatabaseNode _database;
        private int _databaseSetCount;

        public AstSchemaNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("DatabaseName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstDatabaseNode Database
        {
            get { return _database; }
            // The order matters: SetReference stores the new value first, so OnDatabaseChanged
            // reads it. A database with scoped name "Db" gives this schema the prefix "Db", as in
            // "Db.dbo". Null clears the prefix.
            set
            {
                SetReference(ref _database, value, "Database", ref _databaseSetCount);
                OnDatabaseChanged();
            }
        }

        partial void OnDatabaseChanged();

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstSchemaNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Schema";
        }

        /// <summary>
        /// At parse time DatabaseName is only a name. AddUnboundReference records it under the
        /// property key "Database", the same string that BindReference and ForceNull test. Renaming
        /// one of these without the others would leave the reference unbound. The early return
        /// keeps the base class from also handling this attribute.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DatabaseName")
            {
                AddUnboundReference("Database", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// A reference is bound here only when the lookup returns an AstDatabaseNode. Assigning
        /// through the property runs the scoped-name hook. If the lookup returns null, or the
        /// property name is different, the base class decides the result.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Database")
            {
                AstDatabaseNode referenceValue = LookupReference<AstDatabaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Database = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        /// <summary>
        /// Clearing through the property, rather than the field, also resets the scoped-name
        /// prefix. The base call still runs for "Database", so inherited handling of the name is
        /// not skipped.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "Database")
            {
                Database = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        /// <summary>
        /// Inherited attributes are written first and DatabaseName last, which fixes the attribute
        /// order in the generated markup.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "DatabaseName", Database);
        }

        /// <summary>
        /// Inherited checks run first. A schema with no database then adds a required-property
        /// report under "Database".
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            if (Database == null)
            {
                ReportRequired(validationReporter, "Database");
            }
        }

        /// <summary>
        /// The new node gets only the XML mapping names. Database stays null until DuplicateInto
        /// assigns it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstSchemaNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        /// <summary>
        /// Database is passed through duplicateMapping, the map of originals to duplicates, rather
        /// than copied directly. A target that is not an AstSchemaNode raises ArgumentException,
        /// but only after the base copy has already run.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstSchemaNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Database = DuplicateReference(Database, duplicateMapping);
        }

        /// <summary>
        /// The direct cast throws InvalidCastException when the item is not a schema node. The
        /// merged node then shares the same database object, and the setter updates the scoped-name
        /// prefix.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstSchemaNode)frameworkItem;
            Database = node.Database;
        }

        /// <summary>
        /// This runs for each requested property name. The base emits inherited properties, and
        /// EmitReferenceXml receives both the requested name and "Database", together with the
        /// attribute name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitReferenceXml(propertyName, "Database", "DatabaseName", Database);
        }

        /// <summary>
        /// Unknown names fall through to the base class, so every level answers only for its own
        /// properties.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Database":
                    return Database;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Inherited members are appended first. includeLeadingComma is passed by reference, so the
        /// comma state after them carries into the Database entry.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Database", Database);
        }

        /// <summary>
        /// The type test comes first, so a node of another type is unequal without any base
        /// comparison. Database is compared with ReferenceStructureEquals rather than plain Equals.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstSchemaNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(Database, node.Database);
        }
    }
}

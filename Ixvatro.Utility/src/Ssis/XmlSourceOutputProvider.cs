/*
 * Builds an empty ADO.NET DataSet whose tables and columns mirror the element structure of an XSD
 * file. The constructor compiles the schema and walks every global element depth first:
 * ProcessElement, ProcessComplexType, DispatchParticles and the sequence, choice and all handlers
 * call one another recursively, passing the current parent tuple and the inherited maxOccurs.
 * Complex elements and repeating content get their own tables, which can be linked to their
 * parents by ulong ..._Id columns, while single-valued simple content becomes typed columns. After
 * the walk, duplicate table names are made unique and each registered table is copied into DataSet
 * in creation order.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;

#endregion

namespace Ixvatro.Utility.Ssis
{
    public class XmlSourceOutputProvider
    {
        private readonly XmlSchemaSet _schemaSet;
        /// <summary>
        /// Every tuple created with a parent, in creation order; CleanAndCopyTableNames renames
        /// these and copies them into DataSet, while parentless root tuples are never added.
        /// </summary>
        private readonly List<ElementTableTuple> _tables;
        /// <summary>
        /// Complex types whose content is being expanded on the current call path;
        /// ProcessComplexType uses it to keep a type that contains itself from expanding forever.
        /// </summary>
        private readonly HashSet<XmlSchemaComplexType> _activeComplexTypes = new HashSet<XmlSchemaComplexType>();

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlSourceOutputProvider" /> class.
        /// </summary>
        /// <param name="xsdPath">XSD path.</param>
        public XmlSourceOutputProvider(string xsdPath)
        {
            // When the file is missing, the constructor returns at once and leaves XsdPath,
            // DataSet and the private collections null, so the caller gets an object with a null
            // DataSet.
            if (!File.Exists(xsdPath))
            {
                return;
            }

            XsdPath = xsdPath;
            DataSet = new DataSet { Locale = CultureInfo.InvariantCulture };
            _tables = new List<ElementTableTuple>();

            _schemaSet = new XmlSchemaSet(new NameTable());

            using (XmlReader reader = XmlReader.Create(XsdPath))
            {
                // Passing a null target namespace takes the one declared in the schema itself;
                // Compile has to run before ProcessOutputs because ElementSchemaType,
                // ContentTypeParticle, AttributeUses and GlobalElements are filled in only by
                // compilation.
                _schemaSet.Add(null, reader);
                _schemaSet.Compile();
            }

            ProcessOutputs();
        }

        #region Properties

        /// <summary>
        /// Gets the data set.
        /// </summary>
        public DataSet DataSet
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the XSD path.
        /// </summary>
        public string XsdPath
        {
            get;
            private set;
        }

        #endregion

        private static string CalculateComplexName(ElementTableTuple elementTable)
        {
            // Each ancestor's QualifiedName.Name goes in front, nearest first, e.g. table address
            // under customer under root order gives customer__address, then
            // order__customer__address; ancestor qualified names are used, not their table names,
            // so a renamed ancestor doesn't change the result.
            var sb = new StringBuilder(elementTable.Table.TableName);
            for (ElementTableTuple tuple = elementTable.ParentTable; tuple != null; tuple = tuple.ParentTable)
            {
                sb.Insert(0, "__").Insert(0, tuple.QualifiedName.Name);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Cleans the and copy table names.
        /// </summary>
        private void CleanAndCopyTableNames()
        {
            // Only names shared by more than one registered table are rewritten; a table whose
            // name is unique keeps it.
            IEnumerable<IGrouping<string, ElementTableTuple>> duplicates = _tables.GroupBy(t => t.Table.TableName).Where(t => t.Count() > 1);
            var usedNames = new HashSet<string>();

            foreach (IGrouping<string, ElementTableTuple> tupleGroup in duplicates)
            {
                foreach (ElementTableTuple tuple in tupleGroup)
                {
                    string name = CalculateComplexName(tuple);
                    string finalName = name;
                    int appendIndex = 1;

                    // usedNames holds the names handed out in this pass, so when two paths produce
                    // the same name the later one gets __1, then __2, each built from the base
                    // name, e.g. a second order__address becomes order__address__1.
                    while (usedNames.Contains(finalName))
                    {
                        var sbName = new StringBuilder(name);
                        sbName.AppendFormat(CultureInfo.InvariantCulture, "__{0}", appendIndex);
                        finalName = sbName.ToString();
                        appendIndex++;
                    }

                    usedNames.Add(finalName);
                    tuple.Table.TableName = finalName;
                }
            }

            // Tables reach the DataSet only after renaming, because adding two tables of the same
            // name would break the DataSet's rule against duplicate table names.
            foreach (ElementTableTuple tuple in _tables)
            {
                DataSet.Tables.Add(tuple.Table);
            }
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="xmlQualifiedName">Name of the XML qualified.</param>
        /// <param name="particle">The particle.</param>
        /// <param name="parentTable">The parent table.</param>
        /// <returns>new instance of ElementTableTuple or null</returns>
        private ElementTableTuple CreateTable(XmlQualifiedName xmlQualifiedName, XmlSchemaParticle particle, ElementTableTuple parentTable)
        {
            // Each call makes a fresh table named after the local part of the name, so two schema
            // elements with the same local name yield same-named tables that
            // CleanAndCopyTableNames later separates.
            var dataTable = new DataTable { TableName = xmlQualifiedName.Name, Locale = CultureInfo.InvariantCulture };
            var tuple = new ElementTableTuple(xmlQualifiedName, dataTable, parentTable, particle);

            // A tuple without a parent is returned to the caller but never registered. It
            // therefore never reaches the DataSet.
            if (parentTable == null)
            {
                return tuple;
            }

            _tables.Add(tuple);

            // The value column and link columns are added here only when the parent's IsRoot is
            // false; otherwise the child table gets none of them from this method.
            if (!parentTable.IsRoot)
            {
                // Only an unbounded element with a simple datatype gets a value column named after
                // itself; a bounded maxOccurs such as 3 adds no value column here.
                if (string.Equals(particle.MaxOccursString, "unbounded", StringComparison.OrdinalIgnoreCase))
                {
                    var elem = particle as XmlSchemaElement;

                    if (elem != null && elem.ElementSchemaType.Datatype != null)
                    {
                        // An element with no type, type name or ref is treated as an atomic
                        // string.
                        bool isUnknowType = elem.SchemaType == null && elem.SchemaTypeName == XmlQualifiedName.Empty && elem.RefName == XmlQualifiedName.Empty;
                        XmlTypeCode typeCode = isUnknowType ? XmlTypeCode.String : elem.ElementSchemaType.Datatype.TypeCode;
                        XmlSchemaDatatypeVariety datatypeVariety = isUnknowType ? XmlSchemaDatatypeVariety.Atomic : elem.ElementSchemaType.Datatype.Variety;
                        XmlTokenizedType tokenizedType = isUnknowType ? XmlTokenizedType.None : elem.ElementSchemaType.Datatype.TokenizedType;

                        SafeAddColumn(dataTable, xmlQualifiedName.Name, typeCode, datatypeVariety, tokenizedType, ProcessMaxLength(elem.ElementSchemaType));
                    }
                }

                // Child and parent both get a ulong column named after the parent table plus _Id,
                // e.g. child phone under person gets person_Id and so does person; SafeAddColumn
                // skips the parent's column if an earlier child already added it.
                SafeAddColumn(dataTable, parentTable.Table.TableName + "_Id", typeof(ulong), 0);

                string columnName = parentTable.Table.TableName + "_Id";
                SafeAddColumn(parentTable.Table, columnName, typeof(ulong), 0);
            }

            return tuple;
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="parentTable">The parent table.</param>
        /// <returns>new instance of ElementTableTuple or null</returns>
        private ElementTableTuple CreateTable(XmlSchemaElement element, ElementTableTuple parentTable)
        {
            // The element serves both as the source of the table name and as the particle whose
            // maxOccurs CreateTable checks.
            return CreateTable(element.QualifiedName, element, parentTable);
        }

        private void DispatchParticles(XmlSchemaParticle particle, ElementTableTuple parentTable, decimal parentMaxOccurs)
        {
            // Particles of any other kind, such as wildcards, fall through every test and add
            // nothing; the inherited maxOccurs reaches the element, choice and sequence handlers
            // but not ProcessAll.
            var childElementParticle = particle as XmlSchemaElement;

            if (childElementParticle != null)
            {
                ProcessElement(childElementParticle, parentTable, parentMaxOccurs);
                return;
            }

            var choice = particle as XmlSchemaChoice;

            if (choice != null)
            {
                ProcessChoice(choice, parentTable, parentMaxOccurs);
                return;
            }

            var sequence = particle as XmlSchemaSequence;

            if (sequence != null)
            {
                ProcessSequence(sequence, parentTable, parentMaxOccurs);
                return;
            }

            var all = particle as XmlSchemaAll;

            if (all != null)
            {
                ProcessAll(all, parentTable);
                return;
            }
        }

        private void ProcessAll(XmlSchemaAll all, ElementTableTuple parentTable)
        {
            foreach (XmlSchemaObject childParticle in all.Items)
            {
                var childElementParticle = childParticle as XmlSchemaElement;

                if (childElementParticle != null)
                {
                    // Each element of an all group is processed with an inherited maxOccurs of 1,
                    // so only its own maxOccurs can make it repeat; items that aren't elements are
                    // skipped.
                    ProcessElement(childElementParticle, parentTable, 1.0m);
                }
            }
        }

        private void ProcessChoice(XmlSchemaChoice choice, ElementTableTuple parentTable, decimal parentMaxOccurs)
        {
            foreach (XmlSchemaObject childParticle in choice.Items)
            {
                var particle = (XmlSchemaParticle)childParticle;
                // Passing the larger of the choice's and the inherited maxOccurs makes every
                // alternative of a repeating choice count as repeating, e.g. under a choice with
                // maxOccurs 5 a simple child element that occurs once still gets its own table.
                DispatchParticles(particle, parentTable, Math.Max(choice.MaxOccurs, parentMaxOccurs));
            }
        }

        private void ProcessComplexType(XmlSchemaComplexType complexType, XmlSchemaElement element, ElementTableTuple parentTable)
        {
            // Every complex element gets a table; with a null parent it is a root tuple that stays
            // out of _tables but still serves as parent for the content below it.
            ElementTableTuple tuple = CreateTable(element, parentTable);

            if (tuple != null)
            {
                foreach (XmlSchemaAttribute attribute in complexType.AttributeUses.Values)
                {
                    XmlSchemaUse attributeUse = attribute.Use;

                    // Prohibited attributes get no column; optional and required ones both do.
                    if (attributeUse == XmlSchemaUse.Prohibited)
                    {
                        continue;
                    }

                    // The tokenized type is passed as None, so a list-typed attribute such as
                    // IDREFS maps to string rather than string[].
                    SafeAddColumn(tuple.Table, attribute.QualifiedName.Name, attribute.AttributeSchemaType.Datatype.TypeCode, attribute.AttributeSchemaType.Datatype.Variety, XmlTokenizedType.None, ProcessMaxLength(attribute.AttributeSchemaType));
                }
            }

            var simpleContent = complexType.ContentModel as XmlSchemaSimpleContent;
            var sequence = complexType.ContentTypeParticle as XmlSchemaSequence;
            var choice = complexType.ContentTypeParticle as XmlSchemaChoice;
            var all = complexType.ContentTypeParticle as XmlSchemaAll;

            // Handle the text node of simple types that also have attributes.  An element with attributes, in that
            // case would have a simple content model, not a complex one.
            if (simpleContent != null && tuple != null)
            {
                // E.g. an element extending xs:decimal with a currency attribute gets columns
                // currency and text; if an attribute is already named text, that column stays and
                // this one is skipped.
                SafeAddColumn(tuple.Table, "text", complexType.BaseXmlSchemaType.Datatype.TypeCode, complexType.BaseXmlSchemaType.Datatype.Variety, complexType.BaseXmlSchemaType.Datatype.TokenizedType, ProcessMaxLength(complexType.BaseXmlSchemaType));
            }

            // Add returns false when this type is already being expanded further up the call path;
            // the current element keeps its table and attribute columns, but its content isn't
            // walked again, which ends the recursion for a type that contains itself.
            if (!_activeComplexTypes.Add(complexType))
            {
                return;
            }

            try
            {
                if (sequence != null)
                {
                    // Top level complex types can't have maxoccurs > 1
                    ProcessSequence(sequence, tuple, 1.0m);
                    return;
                }

                if (choice != null)
                {
                    ProcessChoice(choice, tuple, 1.0m);
                    return;
                }

                if (all != null)
                {
                    ProcessAll(all, tuple);
                    return;
                }
            }
            finally
            {
                // Removing the type in finally limits the guard to the current path, so the same
                // type used by a later sibling element is expanded in full.
                _activeComplexTypes.Remove(complexType);
            }
        }

        private void ProcessElement(XmlSchemaElement element, ElementTableTuple parentTable, decimal parentMaxOccurs)
        {
            bool isUnknowType = element.SchemaType == null && element.SchemaTypeName == XmlQualifiedName.Empty && element.RefName == XmlQualifiedName.Empty;
            var xmlSchemaComplexType = element.ElementSchemaType as XmlSchemaComplexType;

            // Complex-typed elements go to ProcessComplexType whatever their maxOccurs; an element
            // declared with no type, type name or ref skips this and becomes a string column
            // below.
            if (!isUnknowType && xmlSchemaComplexType != null)
            {
                ProcessComplexType(xmlSchemaComplexType, element, parentTable);
                return;
            }

            XmlTypeCode typeCode = isUnknowType ? XmlTypeCode.String : element.ElementSchemaType.Datatype.TypeCode;
            XmlSchemaDatatypeVariety datatypeVariety = isUnknowType ? XmlSchemaDatatypeVariety.Atomic : element.ElementSchemaType.Datatype.Variety;
            XmlTokenizedType tokenizedType = isUnknowType ? XmlTokenizedType.None : element.ElementSchemaType.Datatype.TokenizedType;

            // A simple element that repeats, or sits inside repeating content, gets its own table
            // instead of a column, e.g. unbounded xs:string phone under person, whose IsRoot is
            // false, yields table phone with columns phone and person_Id.
            if (element.MaxOccurs > 1.0m || parentMaxOccurs > 1.0m)
            {
                if (!parentTable.ReferencesGlobalElement)
                {
                    ElementTableTuple table = CreateTable(element, parentTable);

                    // A bounded repeat such as maxOccurs 3, or a single element inside repeating
                    // content, adds a ulong column to the parent named after the child table; the
                    // name is taken now, so a later rename of the table leaves this column's name
                    // as it was.
                    if (!string.Equals(element.MaxOccursString, "unbounded", StringComparison.OrdinalIgnoreCase))
                    {
                        SafeAddColumn(parentTable.Table, table.Table.TableName, typeof(ulong), 0);
                    }

                    if (!table.ReferencesGlobalElement)
                    {
                        string columnName = parentTable.Table.TableName + "_Id";
                        // Added here too because CreateTable adds it only when the parent's IsRoot
                        // is false; when the column already exists, SafeAddColumn leaves it alone.
                        SafeAddColumn(table.Table, columnName, typeof(ulong), 0);
                    }
                }
            }
            else
            {
                if (parentTable != null)
                {
                    // Single-valued simple content becomes one typed column on the parent, named
                    // by the element's local name.
                    SafeAddColumn(parentTable.Table, element.QualifiedName.Name, typeCode, datatypeVariety, tokenizedType, ProcessMaxLength(element.ElementSchemaType));
                }
                else
                {
                    // A simple global element gets a parentless tuple, so, as with every root
                    // tuple, its table and column never reach the DataSet.
                    ElementTableTuple tuple = CreateTable(element, null);
                    DataTable table = tuple.Table;
                    SafeAddColumn(table, element.QualifiedName.Name, typeCode, datatypeVariety, tokenizedType, ProcessMaxLength(element.ElementSchemaType));
                }
            }
        }

        private static void SafeAddColumn(DataTable table, string colName, XmlTypeCode typeCode, XmlSchemaDatatypeVariety variety, XmlTokenizedType tokenizedType, int maxLength)
        {
            // Starts from the CLR value type of the built-in type for the code, then overrides it
            // for lists, unions, untyped codes and the integer family.
            Type type = XmlSchemaType.GetBuiltInSimpleType(typeCode).Datatype.ValueType;

            // Lists map to string[] only for the six tokenized kinds below and to string for any
            // other list; unions always map to string.
            if (variety == XmlSchemaDatatypeVariety.List)
            {
                switch (tokenizedType)
                {
                    case XmlTokenizedType.IDREF:
                    case XmlTokenizedType.IDREFS:
                    case XmlTokenizedType.ENTITY:
                    case XmlTokenizedType.ENTITIES:
                    case XmlTokenizedType.NMTOKEN:
                    case XmlTokenizedType.NMTOKENS:
                        type = typeof(string[]);
                        break;
                    default:
                        type = typeof(string);
                        break;
                }
            }
            else if (variety == XmlSchemaDatatypeVariety.Union)
            {
                type = typeof(string);
            }
            else
            {
                // E.g. xs:positiveInteger maps to int here whatever its built-in value type, while
                // xs:anyAtomicType and untyped values become object.
                switch (typeCode)
                {
                    case XmlTypeCode.None:
                    case XmlTypeCode.AnyAtomicType:
                    case XmlTypeCode.UntypedAtomic:
                    case XmlTypeCode.Element:
                        type = typeof(object);
                        break;
                    case XmlTypeCode.Integer:
                    case XmlTypeCode.NonNegativeInteger:
                    case XmlTypeCode.NonPositiveInteger:
                    case XmlTypeCode.NegativeInteger:
                    case XmlTypeCode.PositiveInteger:
                        type = typeof(int);
                        break;
                }
            }

            SafeAddColumn(table, colName, type, maxLength);
        }

        /// <summary>
        /// Processes the length of the max.
        /// </summary>
        /// <param name="schemaType">Type of the schema.</param>
        /// <returns>integer value of maxlength or 0</returns>
        private static int ProcessMaxLength(XmlSchemaType schemaType)
        {
            // Returns 0 unless the type is a simple type restricted directly with a maxLength
            // facet, e.g. a restriction of xs:string with maxLength 50 gives 50; facets inherited
            // from a base type, lists, unions and complex types all give 0, and with several
            // maxLength facets the last one wins.
            int maxLength = 0;
            var xmlSchemaSimpleType = schemaType as XmlSchemaSimpleType;

            if (xmlSchemaSimpleType != null)
            {
                var xmlSchemaSimpleTypeRestriction = xmlSchemaSimpleType.Content as XmlSchemaSimpleTypeRestriction;

                if (xmlSchemaSimpleTypeRestriction != null)
                {
                    foreach (XmlSchemaObject item in xmlSchemaSimpleTypeRestriction.Facets)
                    {
                        var facet = (XmlSchemaFacet)item;
                        if (facet is XmlSchemaMaxLengthFacet)
                        {
                            // XmlConvert.ToInt32 throws if the facet value doesn't fit an Int32.
                            maxLength = XmlConvert.ToInt32(facet.Value);
                        }
                    }
                }
            }

            return maxLength;
        }

        private static void SafeAddColumn(DataTable table, string colName, Type type, int maxLength)
        {
            // The first definition of a name wins: a later column of the same name, whether from a
            // sibling element, an attribute or a link column, is dropped with its type and length,
            // and no error is raised.
            if (!table.Columns.Contains(colName))
            {
                DataColumn column = table.Columns.Add(colName, type);
                // The XSD length is kept in the column's ExtendedProperties under XsdMaxLength, 0
                // when the type had none; DataColumn.MaxLength itself isn't set here.
                column.ExtendedProperties["XsdMaxLength"] = maxLength;
            }
        }

        private void ProcessOutputs()
        {
            var objectStack = new Stack<XmlSchemaObject>();

            // Pushing and then popping the global elements processes them in reverse enumeration
            // order, which decides the order tables are registered and so their order in the
            // DataSet.
            foreach (XmlSchemaElement globalElement in _schemaSet.GlobalElements.Values)
            {
                objectStack.Push(globalElement);
            }

            ProcessOutputs(objectStack);

            // Renaming runs only after the whole walk, since duplicate names can be seen only once
            // every table exists.
            CleanAndCopyTableNames();
        }

        private void ProcessOutputs(Stack<XmlSchemaObject> objectList)
        {
            while (objectList.Count > 0)
            {
                // Each global element starts with no parent and an inherited maxOccurs of 1;
                // entries that aren't elements are skipped.
                var element = objectList.Pop() as XmlSchemaElement;

                if (element != null)
                {
                    ProcessElement(element, null, 1.0m);
                }
            }
        }

        private void ProcessSequence(XmlSchemaSequence sequence, ElementTableTuple parentTable, decimal parentMaxOccurs)
        {
            // A sequence that repeats, or sits inside repeating content, gets its own intermediate
            // table, and its items become columns or child tables of that table instead of the
            // parent's.
            if (Math.Max(sequence.MaxOccurs, parentMaxOccurs) > 1.0m)
            {
                int nestingLevel = 1;
                ElementTableTuple parent;

                // The number is 1 plus the count of consecutive tuples, starting at the parent,
                // whose Element is null, e.g. sequence_1 when the parent's Element is set,
                // sequence_2 when only the grandparent's is.
                for (parent = parentTable; parent != null && parent.Element == null; parent = parent.ParentTable)
                {
                    nestingLevel++;
                }

                string subSequenceName = "sequence_" + nestingLevel;
                parentTable = CreateTable(new XmlQualifiedName(subSequenceName), sequence, parentTable);
            }

            foreach (XmlSchemaObject childPart in sequence.Items)
            {
                var particle = (XmlSchemaParticle)childPart;
                // Items go on with an inherited maxOccurs of 1 because any repetition of the
                // sequence is already carried by the table created above.
                DispatchParticles(particle, parentTable, 1.0m);
            }
        }
    }
}

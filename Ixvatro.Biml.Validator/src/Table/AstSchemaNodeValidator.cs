/*
 * Reports key names that repeat across the tables of one schema. Validate takes every entry the
 * symbol table holds under typeof(AstTableNode) whose Schema is the given schema. It flattens the
 * Keys of those tables and groups them by key name. ValidateKeyGroup then reports one Error on the
 * schema for each name that occurs more than once, listing the tables that own those keys.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using System.Globalization;

namespace Ixvatro.Biml.Validator.Validators.Table
{
    internal static class AstSchemaNodeValidator
    {
        public static void Validate(ValidationReporter validationReporter, AstSchemaNode astSchemaNode, SymbolTable symbolTable)
        {
            // GroupBy accepts null keys, so keys without a name fall together into one group and
            // are checked like any other name.
            var keyGrouping = symbolTable[typeof(AstTableNode)]
                .Where(table => ((AstTableNode)table).Schema == astSchemaNode)
                .SelectMany(table => ((AstTableNode)table).Keys)
                .GroupBy(key => key.Name);

            foreach (IEnumerable<AstTableKeyBaseNode> keyGroup in keyGrouping)
            {
                ValidateKeyGroup(astSchemaNode, keyGroup, validationReporter);
            }
        }

        private static void ValidateKeyGroup(AstSchemaNode parent, IEnumerable<AstTableKeyBaseNode> keyGroup, ValidationReporter validationReporter)
        {
            // A group of one means the name is unique within the schema and produces no report.
            if (keyGroup.Count() > 1)
            {
                StringBuilder tableNameList = new StringBuilder();
                bool isFirst = true;
                string keyName = null;

                // All keys in a group share one name, so the name is taken from the first key,
                // with null becoming empty. Table names are joined with ", ", so two keys named
                // PK_Id in tables Orders and Items yield "Orders, Items".
                foreach (AstTableKeyBaseNode key in keyGroup)
                {
                    if (isFirst)
                    {
                        isFirst = false;
                        keyName = key.Name ?? string.Empty;
                    }
                    else
                    {
                        tableNameList.Append(", ");
                    }

                    // The owning table is found by walking up from the key itself. A key with no
                    // table above it adds an empty entry, so the list keeps one slot per key.
                    AstTableNode table = key.FirstThisOrParent<AstTableNode>();
                    tableNameList.Append(table?.Name ?? string.Empty);
                }

                // Placeholders replace a null schema or database so that the message can still be
                // built.
                string message = string.Format(
                    CultureInfo.CurrentCulture,
                    "Schema '{0}' in database '{1}' contains multiple keys with the name '{2}' from tables: {3}.",
                    parent == null ? "[Unnamed Schema]" : parent.Name,
                    (parent == null || parent.Database == null) ? "[Unnamed Database]" : parent.Database.Name, keyName, tableNameList);

                validationReporter.Report(parent, "Keys", Severity.Error, ValidationCode.BIML_BAD_ATTRIBUTE, message,
                    string.Format(CultureInfo.CurrentCulture, "Ensure that all key names are unique within the schema."));
            }
        }
    }
}

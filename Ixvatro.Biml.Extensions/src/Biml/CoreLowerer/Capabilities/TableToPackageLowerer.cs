/*
 * Builds T-SQL scripts for tables described by Biml AST nodes by feeding their columns, defaults,
 * foreign keys, keys, check constraints and indexes into a TableTSqlEmitter and returning what it
 * emits. The three table entry points pick the storage clause the same way and differ in the
 * emission mode they pass and in which steps they run. Views whose type is not Regular are sent to
 * the view emitter instead, or yield an empty string for the constraint script. ProcessColumns
 * must run before ProcessForeignKeys, because it fills the shared dictionary of composite
 * reference columns, grouped by group name, that ProcessForeignKeys turns into one constraint per
 * group.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Ixvatro.Biml.CoreLowerer.TSqlEmitter;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Utility.Extensions;
using Ixvatro.Biml.Extensions;

namespace Ixvatro.Biml.CoreLowerer.Capabilities
{
	using System.Globalization;

	public static class TableToPackageLowerer
	{
		/// <summary>
		/// Cleans the table name by removing square brackets and replacing "." with "_"
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static string NameCleaner(string name)
		{
			// Besides the bracket and dot handling, backslashes become "|"; for example
			// "[dbo].[Sales]" becomes "dbo_Sales".
			return name.Replace(".", "_").Replace("\\", "|").Replace("[", string.Empty).Replace("]", string.Empty);
		}

		/// <summary>
		/// Cleans the table name by removing square brackets, replacing "." with "_", and appending a Guid to prevent duplicate name errors
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static string NameCleanerAndUniqifier(string name)
		{
			// The Guid uses the "N" format: 32 hex digits with no hyphens. Each call therefore
			// returns a different name, even for the same input, so the result cannot be
			// recomputed later.
			return NameCleaner(name) + "_" + System.Guid.NewGuid().ToString("N");
		}

		public static string GetStaticSourceInsertStatements(string schemaQualifiedName, bool hasIdentityKey, AstTableStaticSourceNode staticSource)
		{
			// The schema-qualified name and the identity flag are passed straight to
			// StaticSourceTSqlEmitter, which builds the insert text.
			var emitter = new StaticSourceTSqlEmitter(schemaQualifiedName, hasIdentityKey, staticSource);

			return emitter.EmitInsertStatement();
		}

		/// <summary>
		/// Emits SQL script for the <see paramref="tableNode" />.
		/// </summary>
		/// <param name="tableNode">The table node.</param>
		/// <returns>A SQL script.</returns>
		public static string EmitTableScript(AstTableNode tableNode)
		{
			try
			{
				// Uses the Yukon version. Any exception raised during emission is swallowed and
				// replaced by a fixed message, so callers can only spot a failure by that text.
				return EmitTableScript(tableNode, Ixvatro.Languages.Biml.Platform.SqlServerVersion.Yukon);
			}
			catch
			{
				return "Cannot generate script due to errors in table. Check the error list for more details.";
			}
		}

		/// <summary>
		/// Emits table script.
		/// </summary>
		/// <param name="tableNode">The table node.</param>
		/// <param name="sqlServerVersion">The sql server version.</param>
		/// <returns>A script.</returns>
		public static string EmitTableScript(AstTableNode tableNode, SqlServerVersion sqlServerVersion)
		{
			// Only views whose type is not Regular take this path; tables with a Regular view fall
			// through to normal table emission.
			if (tableNode.View != null && tableNode.View.ViewType != ViewType.Regular)
			{
				return EmitViewScript(tableNode.View, sqlServerVersion);
			}

			string partitionClause = null;

			// Storage clause precedence: an external partition scheme with a partition column
			// comes first, then a filegroup when no partition scheme is set, then the partition
			// scheme. For example, scheme "ps_Date" with column "OrderDate" gives
			// "ps_Date(OrderDate)".
			if (!tableNode.ExternalPartitionScheme.IsNullOrWhiteSpace() && tableNode.PartitionColumn != null)
			{
				partitionClause = tableNode.ExternalPartitionScheme + "(" + tableNode.PartitionColumn.Name + ")";
			}
			else if (tableNode.PartitionScheme == null)
			{
				// A database filegroup resource gives its filegroup's name, and an external one
				// gives its FileGroup string. Any other resource, or no filegroup at all, falls
				// back to the quoted "default".
				if (tableNode.FileGroup != null)
				{
					var dbFileGroup = tableNode.FileGroup as AstDatabaseFileGroupResourceNode;
					var extFileGroup = tableNode.FileGroup as AstExternalDatabaseFileGroupResourceNode;
					if (dbFileGroup != null)
					{
						partitionClause = dbFileGroup.FileGroup.Name;
					}
					else if (extFileGroup != null)
					{
						partitionClause = extFileGroup.FileGroup;
					}
					else
					{
						partitionClause = "\"default\"";
					}
				}
				else
				{
					partitionClause = "\"default\"";
				}
			}
			else
			{
				// Reached only when PartitionScheme is set. PartitionColumn is dereferenced
				// without a check, so it must be set as well.
				partitionClause = string.Format(CultureInfo.InvariantCulture, "{0}({1})", tableNode.PartitionScheme.Name, tableNode.PartitionColumn.Name);
			}

			// The compression enum name is upper-cased with the invariant culture, so a value
			// named Page becomes "PAGE".
			var tableEmitter = new TableTSqlEmitter(tableNode.SchemaQualifiedName, tableNode.CompressionType.ToString().ToUpper(CultureInfo.InvariantCulture), partitionClause, sqlServerVersion, TableEmissionMode.All);

			var multipleColumnReferencesByGroup = new Dictionary<string, List<AstMultipleColumnTableReferenceNode>>();

			// Must run before ProcessForeignKeys, which reads the dictionary this call fills.
			ProcessColumns(tableNode, tableEmitter, multipleColumnReferencesByGroup);

			ProcessForeignKeys(tableNode, tableEmitter, multipleColumnReferencesByGroup);

			// Keys, check constraints and indexes are appended only after every column has been
			// processed.
			foreach (AstTableKeyBaseNode key in tableNode.AllMergedKeys)
			{
				tableEmitter.ConstraintsEmitter.AppendConstraint(key);
			}

			foreach (AstCheckConstraintNode tableNodeCheckConstraint in tableNode.CheckConstraints)
			{
				tableEmitter.ConstraintsEmitter.AppendCheckConstraint(tableNodeCheckConstraint);
			}

			foreach (AstTableIndexNode index in tableNode.AllMergedIndexes)
			{
				tableEmitter.ConstraintsEmitter.AppendIndex(tableNode.SchemaQualifiedName, index);
			}

			return tableEmitter.Emit();
		}

		/// <summary>
		/// Emits a script containing the create table and add columns portions of the table definition, without defaults and constraints.
		/// </summary>
		/// <param name="tableNode">The table node.</param>
		/// <param name="sqlServerVersion">The sql server version.</param>
		/// <returns>A sql script.</returns>
		public static string EmitTableCreationScript(AstTableNode tableNode, SqlServerVersion sqlServerVersion)
		{
			if (tableNode.View != null && tableNode.View.ViewType != ViewType.Regular)
			{
				return EmitViewScript(tableNode.View, sqlServerVersion);
			}

			string partitionClause = null;

			// The same storage-clause choice is repeated in all three table methods; a change to
			// one must be made in the others too.
			if (!tableNode.ExternalPartitionScheme.IsNullOrWhiteSpace() && tableNode.PartitionColumn != null)
			{
				partitionClause = tableNode.ExternalPartitionScheme + "(" + tableNode.PartitionColumn.Name + ")";
			}
			else if (tableNode.PartitionScheme == null)
			{
				if (tableNode.FileGroup != null)
				{
					var dbFileGroup = tableNode.FileGroup as AstDatabaseFileGroupResourceNode;
					var extFileGroup = tableNode.FileGroup as AstExternalDatabaseFileGroupResourceNode;

				if (null != dbFileGroup)
				{
						partitionClause = dbFileGroup.FileGroup.Name;
					}
					else if (null != extFileGroup)
					{
						partitionClause = extFileGroup.FileGroup;
					}
					else
					{
						partitionClause = "\"default\"";
					}
				}
				else
				{
					partitionClause = "\"default\"";
				}
			}
			else
			{
				partitionClause = string.Format(CultureInfo.InvariantCulture, "{0}({1})", tableNode.PartitionScheme.Name, tableNode.PartitionColumn.Name);
			}

			// CreateOnly mode; the emitter decides which of the parts appended below it actually
			// writes.
			var tableEmitter = new TableTSqlEmitter(tableNode.SchemaQualifiedName, tableNode.CompressionType.ToString().ToUpper(CultureInfo.InvariantCulture), partitionClause, sqlServerVersion, TableEmissionMode.CreateOnly);

			var multipleColumnReferencesByGroup = new Dictionary<string, List<AstMultipleColumnTableReferenceNode>>();

			// ProcessForeignKeys is not called here, and the single-column references that
			// ProcessColumns collects are not written in CreateOnly mode: the foreign keys come
			// from the constraint script.
			ProcessColumns(tableNode, tableEmitter, multipleColumnReferencesByGroup);

			foreach (AstTableKeyBaseNode key in tableNode.AllMergedKeys)
			{
				tableEmitter.ConstraintsEmitter.AppendConstraint(key);
			}

			foreach (AstCheckConstraintNode tableNodeCheckConstraint in tableNode.CheckConstraints)
			{
				tableEmitter.ConstraintsEmitter.AppendCheckConstraint(tableNodeCheckConstraint);
			}

			foreach (AstTableIndexNode index in tableNode.AllMergedIndexes)
			{
				tableEmitter.ConstraintsEmitter.AppendIndex(tableNode.SchemaQualifiedName, index);
			}

			return tableEmitter.Emit();
		}

		/// <summary>
		/// Emits a script containing only constraints, defaults, and indexes for the table.
		/// </summary>
		/// <param name="tableNode">The table node.</param>
		/// <param name="sqlServerVersion">The sql server version.</param>
		/// <returns>A sql script.</returns>
		public static string EmitTableConstraintScript(AstTableNode tableNode, SqlServerVersion sqlServerVersion)
		{
			if (tableNode.View != null && tableNode.View.ViewType != ViewType.Regular)
			{
				// Non-regular views produce no constraint script at all.
				return string.Empty; // not yet supported
			}

			string partitionClause = null;

			if (!tableNode.ExternalPartitionScheme.IsNullOrWhiteSpace() && tableNode.PartitionColumn != null)
			{
				partitionClause = tableNode.ExternalPartitionScheme + "(" + tableNode.PartitionColumn.Name + ")";
			}
			else if (tableNode.PartitionScheme == null)
			{
				if (tableNode.FileGroup != null)
				{
					var dbFileGroup = tableNode.FileGroup as AstDatabaseFileGroupResourceNode;
					var extFileGroup = tableNode.FileGroup as AstExternalDatabaseFileGroupResourceNode;

				if (null != dbFileGroup)
				{
						partitionClause = dbFileGroup.FileGroup.Name;
					}
					else if (null != extFileGroup)
					{
						partitionClause = extFileGroup.FileGroup;
					}
					else
					{
						partitionClause = "\"default\"";
					}
				}
				else
				{
					partitionClause = "\"default\"";
				}
			}
			else
			{
				partitionClause = string.Format(CultureInfo.InvariantCulture, "{0}({1})", tableNode.PartitionScheme.Name, tableNode.PartitionColumn.Name);
			}

			// ConstraintsOnly mode. Keys, check constraints and indexes are not appended here;
			// only the defaults and foreign keys gathered from the columns are.
			var tableEmitter = new TableTSqlEmitter(tableNode.SchemaQualifiedName, tableNode.CompressionType.ToString().ToUpper(CultureInfo.InvariantCulture), partitionClause, sqlServerVersion, TableEmissionMode.ConstraintsOnly);

			var multipleColumnReferencesByGroup = new Dictionary<string, List<AstMultipleColumnTableReferenceNode>>();

			// Still run so that column defaults and both kinds of references are collected; the
			// column definitions go to the emitter's columns part.
			ProcessColumns(tableNode, tableEmitter, multipleColumnReferencesByGroup);

			ProcessForeignKeys(tableNode, tableEmitter, multipleColumnReferencesByGroup);
			
			return tableEmitter.Emit();
		}

		private static void ProcessForeignKeys(AstTableNode tableNode, TableTSqlEmitter tableEmitter, Dictionary<string, List<AstMultipleColumnTableReferenceNode>> multipleColumnReferencesByGroup)
		{
			// Produces one foreign key per group. Each list has at least one entry, because
			// ProcessColumns creates a group only when it adds a column to it.
			foreach (var fkGroup in multipleColumnReferencesByGroup.Keys)
			{
				var columns = multipleColumnReferencesByGroup[fkGroup];
				// The default name uses the first column's foreign table, so a table Orders, a
				// foreign table Customer and group "Cust" give "FK_Orders_Customer_Cust".
				var fkName = string.Format(CultureInfo.InvariantCulture, "FK_{0}_{1}_{2}", tableNode.Name, columns[0].ForeignTable.Name, fkGroup);
				var fkMode = ForeignKeyConstraintMode.NoCheck;

				// When several columns in a group set an override, the last non-blank one wins.
				// The constraint mode is taken from the last column, so the NoCheck starting value
				// is always replaced.
				foreach (var column in columns)
				{
					if (!column.ForeignKeyNameOverride.IsNullOrWhiteSpace())
					{
						fkName = column.ForeignKeyNameOverride;
					}
					fkMode = column.ForeignKeyConstraintMode;
				}

				// Foreign and local column lists are built from the same list in the same order,
				// so they pair up by position; local names are bracketed.
				tableEmitter.ConstraintsEmitter.AppendForeignKeyConstraintsFromReference(tableNode, fkName,
					columns[0].ForeignTable,
					fkMode,
					columns.Select(arg => arg.ForeignColumn.QualifiedName),
					columns.Select(arg => "[" + arg.Name + "]")
					);
			}
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private static void ProcessColumns(AstTableNode tableNode, TableTSqlEmitter tableEmitter, Dictionary<string, List<AstMultipleColumnTableReferenceNode>> multipleColumnReferencesByGroup)
		{
			// Each relational column contributes its definition, then its default constraint, then
			// any reference it carries.
			foreach (AstTableColumnBaseNode column in tableNode.AllRelationalColumns)
			{
				ProcessAstTableColumnBaseNode(tableEmitter.ColumnsEmitter, column);

				tableEmitter.ConstraintsEmitter.AppendDefaultConstraint(column);

				var tableReferenceColumn = column as AstTableColumnTableReferenceNode;
				var multipleTableReferenceColumn = column as AstMultipleColumnTableReferenceNode;

				// Collect references coming from composite foreign keys GROUP BY group name
				if (multipleTableReferenceColumn != null)
				{
					// Columns sharing a group name end up in one list, in column order, and that
					// order sets the key's column order.
					if (!multipleColumnReferencesByGroup.ContainsKey(multipleTableReferenceColumn.MultipleColumnTableReferenceGroupName))
					{
						multipleColumnReferencesByGroup.Add(multipleTableReferenceColumn.MultipleColumnTableReferenceGroupName, new List<AstMultipleColumnTableReferenceNode>());
					}

					multipleColumnReferencesByGroup[multipleTableReferenceColumn.MultipleColumnTableReferenceGroupName].Add(multipleTableReferenceColumn);
				}
				else if (tableReferenceColumn != null && tableReferenceColumn.Table.PreferredKey!= null && tableReferenceColumn.Table.PreferredKey.Columns.Count > 0)
				{
					var fkName = string.Format(CultureInfo.InvariantCulture, "FK_{0}_{1}_{2}", tableNode.Name, tableReferenceColumn.Table.Name, tableReferenceColumn.Name);
					tableEmitter.ConstraintsEmitter.AppendForeignKeyConstraintsFromReference(tableNode, tableReferenceColumn.ForeignKeyNameOverride ?? fkName,
						tableReferenceColumn.Table,
						tableReferenceColumn.ForeignKeyConstraintMode,
						tableReferenceColumn.Table.PreferredKey.Columns[0].Column.QualifiedName,
						tableReferenceColumn.QualifiedName
						);
				}
			}
		}

		/// <summary>
		/// Emits view script.
		/// </summary>
		/// <param name="view">The view node.</param>
		/// <param name="sqlServerVersion">The SQL Server version.</param>
		/// <returns>A SQL String.</returns>
		public static string EmitViewScript(AstViewNode view, SqlServerVersion sqlServerVersion)
		{
			return ViewTSqlEmitter.Emit(view, sqlServerVersion);
		}

		[SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Reviewed.")]
		private static void ProcessAstTableColumnBaseNode(ColumnsTSqlEmitter columnsEmitter, AstTableColumnBaseNode columnBase)
		{
			var tableReferenceColumn = columnBase as AstTableColumnTableReferenceNode;
			var multipleTableReferenceColumn = columnBase as AstMultipleColumnTableReferenceNode;

			var hashedColumn = columnBase as AstTableHashedKeyColumnNode;

			// A hashed key column becomes a persisted, unique, NOT NULL computed column built from
			// the hashes of its constraint's columns.
			if (hashedColumn != null)
			{
				var hashColumn = new StringBuilder();
				
				// Each column adds "+ HASHBYTES('SHA1',expr)". String columns are trimmed and
				// upper-cased, so values that differ only in case or outer spaces hash alike.
				// Integer columns are converted to binary varying(64), and other types use the
				// bare column name.
				foreach (var col in hashedColumn.Constraint.Columns)
				{
					var clause = "+ HASHBYTES('SHA1',{0})";
					
					switch (col.Column.DataType)
					{
						case DbType.AnsiString:
						case DbType.AnsiStringFixedLength:
						case DbType.String:
						case DbType.StringFixedLength:
							clause = string.Format(CultureInfo.InvariantCulture, clause, string.Format(CultureInfo.InvariantCulture, "UPPER(RTRIM(LTRIM([{0}])))", col.Column.Name));
							break;
						case DbType.Int16:
						case DbType.Int32:
						case DbType.Int64:
						case DbType.UInt16:
						case DbType.UInt32:
						case DbType.UInt64:
							clause = string.Format(CultureInfo.InvariantCulture, clause, string.Format(CultureInfo.InvariantCulture, "CONVERT(binary varying(64),{0})", col.Column.Name));
							break;
						default:
							clause = string.Format(CultureInfo.InvariantCulture, clause, col.Column.Name);
							break;
					}

					hashColumn.Append(clause);
				}

				// Substring(1) drops the leading "+". For a string column Code and an int column
				// Id, the result is the outer HASHBYTES over
				// "HASHBYTES('SHA1',UPPER(RTRIM(LTRIM([Code]))))+ HASHBYTES('SHA1',CONVERT(binary
				// varying(64),Id))", converted to varbinary(32). With no columns, Substring(1) on
				// an empty string throws ArgumentOutOfRangeException.
				var computedColumnDefinition = string.Format(CultureInfo.InvariantCulture, "(CONVERT(varbinary(32),HASHBYTES('SHA1',{0})))", hashColumn.ToString().Substring(1));
				computedColumnDefinition = string.Format(CultureInfo.InvariantCulture, "{0} PERSISTED NOT NULL UNIQUE", computedColumnDefinition);
				
				// Added as a computed column with no data type; the nullable argument is true, and
				// NOT NULL comes from the definition text instead.
				columnsEmitter.AddColumn(hashedColumn.Name, null, false, 0, 0, true, true, computedColumnDefinition, string.Empty);
			}
			else if (tableReferenceColumn != null)
			{
				BindTableReference(tableReferenceColumn, columnsEmitter);
			}
			else if (multipleTableReferenceColumn != null)
			{
				var foreignColumn = multipleTableReferenceColumn.ForeignColumn;
				string dataType = TSqlTypeTranslator.Translate(foreignColumn);
				// The type comes from the referenced column, and the new column is nullable if
				// either it or the referenced column is nullable.
				bool isNullable = multipleTableReferenceColumn.IsNullable || foreignColumn.IsNullable;				

				columnsEmitter.AddColumn(multipleTableReferenceColumn.Name, dataType, false, 0, 0, isNullable, false, string.Empty, ConstraintTSqlEmitter.EmitColumnCheckConstraint(multipleTableReferenceColumn.CheckConstraint));
			}
			else if (columnBase != null)
			{
				var dataType = TSqlTypeTranslator.Translate(columnBase);

				var identity = GetIdentity(columnBase);
				var identitySeed = columnBase.IdentitySeed;
				var identityIncrement = columnBase.IdentityIncrement;

				// The identity key's values are used only where the column keeps the seed 1 or the
				// increment 0. A column seed of 1 with a key seed of 100 therefore gives 100,
				// while a column seed of 5 stays 5.
				if (identity != null)
				{
					if (identitySeed == 1)
					{
						identitySeed = identity.Seed;
					}

					if (identityIncrement == 0)
					{
						identityIncrement = identity.Increment;
					}
				}

				columnsEmitter.AddColumn(columnBase.Name, dataType, columnBase.IsIdentityColumn, identitySeed, identityIncrement, columnBase.IsNullable, columnBase.IsComputed, columnBase.Computed, ConstraintTSqlEmitter.EmitColumnCheckConstraint(columnBase.CheckConstraint));
			}
		}

		private static AstTableIdentityNode GetIdentity(AstTableColumnBaseNode column)
		{
			// Looks up the nearest ancestor table and returns the first identity key that lists
			// this column, or null when there is no such key or no parent table.
			AstTableNode parentTable = column.FirstParent<AstTableNode>();
			if (parentTable != null)
			{
				foreach (AstTableIdentityNode identity in parentTable.AllMergedKeys.OfType<AstTableIdentityNode>())
				{
					if (identity.Columns.Any((AstTableKeyColumnNode keyColumn) => column.Equals(keyColumn.Column)))
					{
						return identity;
					}
				}
			}

			return null;
		}

		[SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Reviewed.")]
		private static void BindTableReference(AstTableColumnTableReferenceNode tableColumnTableReferenceNode, ColumnsTSqlEmitter columnsEmitter)
		{
			// Adds one column per preferred-key column, each under the reference column's name
			// with that key column's type. If there is no preferred key, nothing is added.
			var preferredKey = tableColumnTableReferenceNode.Table.PreferredKey;

			if (preferredKey != null)
			{
				foreach (var columnBase in preferredKey.Columns)
				{
					var dataType = TSqlTypeTranslator.Translate(columnBase.Column);

					columnsEmitter.AddColumn(tableColumnTableReferenceNode.Name, dataType, false, 0, 0, tableColumnTableReferenceNode.IsNullable, false, string.Empty, ConstraintTSqlEmitter.EmitColumnCheckConstraint(tableColumnTableReferenceNode.CheckConstraint));
				}
			}
		}
	}
}

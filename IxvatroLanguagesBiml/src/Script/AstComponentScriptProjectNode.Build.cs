/*
 * Generates the C# source of the two wrapper files for a script component from InputBuffer and
 * OutputBuffers. GetGeneratedCodeFiles yields BufferWrapper.cs and then ComponentWrapper.cs, and
 * each file's text is built only when the sequence is enumerated. Both generators name buffer
 * classes by the same rule, an identifier built from ScriptName or Name followed by "Buffer". This
 * means every field type and constructor call written into ComponentWrapper.cs names a class
 * written into BufferWrapper.cs. Each column becomes a ScriptColumn that fixes its C# type and
 * whether it gets a setter, and AppendBufferClass writes one class per buffer, numbering the
 * columns in the order given.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Languages.Biml.Script
{
    /// <summary>
    /// The wrappers a script component's user code derives from and reads its rows through:
    /// BufferWrapper holds one typed class per buffer (the input's also holds the columns of the
    /// synchronous outputs, which share its rows), ComponentWrapper the UserComponent that
    /// hands the pipeline's buffers (matched by the input and output IDs the translator wrote back)
    /// to the user's overrides.
    /// </summary>
    public partial class AstComponentScriptProjectNode
    {
        protected override string HostName
        {
            get { return "SSIS_ScriptComponent"; }
        }

        /// <summary>
        /// A new array is built on every read.
        /// </summary>
        protected override string[] SsisReferences
        {
            get { return new[] { "Microsoft.SqlServer.TxScript", "Microsoft.SqlServer.PipelineHost", "Microsoft.SqlServer.DTSPipelineWrap", "Microsoft.SqlServer.DTSRuntimeWrap" }; }
        }

        protected override IEnumerable<KeyValuePair<string, string>> GetGeneratedCodeFiles(string projectFullName, SsisVersion ssisVersion, bool isSource)
        {
            // Each pair is a file name and its full text; because this is an iterator, neither
            // generator runs until the sequence is enumerated.
            yield return new KeyValuePair<string, string>("BufferWrapper.cs", GenerateBufferWrapperDesignerFileContent(projectFullName, ssisVersion));
            yield return new KeyValuePair<string, string>("ComponentWrapper.cs", GenerateComponentWrapperDesignerFileContent(projectFullName, ssisVersion, isSource));
        }

        public string GenerateBufferWrapperDesignerFileContent(string projectFullName, SsisVersion ssisVersion)
        {
            var builder = new StringBuilder();
            builder.AppendLine("using System;");
            builder.AppendLine("using Microsoft.SqlServer.Dts.Pipeline;");
            if (InputBuffer != null)
            {
                // Buffer positions follow this order: input columns first, then the columns of
                // every synchronous output. For example, input columns A and B plus one
                // synchronous output with column C give A index 0, B index 1 and C index 2. Input
                // columns marked ReadOnly get no setter, output columns are always writable, and
                // an empty ScriptColumnName falls back to Name.
                AppendBufferClass(builder, BufferName(InputBuffer.ScriptName, InputBuffer.Name), InputBuffer.Columns.Select(column => new ScriptColumn(column.Name, column.DataType, column.UsageType == ScriptProjectInputBufferColumnUsageType.ReadOnly))
                    .Concat(OutputBuffers.Where(output => output.IsSynchronous).SelectMany(output => output.Columns).Select(column => new ScriptColumn(string.IsNullOrEmpty(column.ScriptColumnName) ? column.Name : column.ScriptColumnName, column.DataType, false))));
            }

            // Every output gets its own class here, synchronous ones included, even though their
            // columns were also added to the input class.
            foreach (var output in OutputBuffers)
            {
                AppendBufferClass(builder, BufferName(output.ScriptName, output.Name), output.Columns.Select(column => new ScriptColumn(string.IsNullOrEmpty(column.ScriptColumnName) ? column.Name : column.ScriptColumnName, column.DataType, false)));
            }

            return builder.ToString();
        }

        public string GenerateComponentWrapperDesignerFileContent(string projectFullName, SsisVersion ssisVersion, bool isSource)
        {
            // This list holds every output when the component is a source or has no input;
            // otherwise it holds only the outputs that are not synchronous, whose columns are
            // reached through the input class instead.
            var asynchronousOutputs = OutputBuffers.Where(output => isSource || InputBuffer == null || !output.IsSynchronous).ToList();
            var builder = new StringBuilder();
            builder.AppendLine("using System;");
            builder.AppendLine("using Microsoft.SqlServer.Dts.Pipeline;");
            builder.AppendLine();
            builder.AppendLine("public class UserComponent : ScriptComponent");
            builder.AppendLine("{");
            foreach (var output in asynchronousOutputs)
            {
                string bufferName = BufferName(output.ScriptName, output.Name);
                // Field and type share one name; for example, an output named "Output 0" with no
                // ScriptName gives "public Output0Buffer Output0Buffer;".
                builder.AppendLine("    public " + bufferName + " " + bufferName + ";");
                builder.AppendLine();
            }

            // A source never gets input handling, even when InputBuffer is set.
            if (!isSource && InputBuffer != null)
            {
                // Uses the same rule as BufferName, so bufferName matches the input class written
                // into BufferWrapper.cs.
                string inputName = Identifier(string.IsNullOrEmpty(InputBuffer.ScriptName) ? InputBuffer.Name : InputBuffer.ScriptName);
                string bufferName = inputName + "Buffer";
                builder.AppendLine("    public override void ProcessInput(int InputID, PipelineBuffer Buffer)");
                builder.AppendLine("    {");
                // The generated dispatch acts only when the pipeline's input ID equals the InputId
                // stored on the buffer node; any other ID is ignored.
                builder.AppendLine("        if (InputID == " + InputBuffer.InputId + ")");
                builder.AppendLine("        {");
                // ProcessInput wraps the raw buffer, _ProcessInput walks it row by row with
                // NextRow, and _ProcessInputRow, generated empty and virtual, is the per-row hook.
                builder.AppendLine("            " + inputName + "_ProcessInput(new " + bufferName + "(Buffer));");
                builder.AppendLine("        }");
                builder.AppendLine("    }");
                builder.AppendLine();
                builder.AppendLine("    public virtual void " + inputName + "_ProcessInput(" + bufferName + " Buffer)");
                builder.AppendLine("    {");
                builder.AppendLine("        while (Buffer.NextRow())");
                builder.AppendLine("        {");
                builder.AppendLine("            " + inputName + "_ProcessInputRow(Buffer);");
                builder.AppendLine("        }");
                builder.AppendLine("    }");
                builder.AppendLine();
                builder.AppendLine("    public virtual void " + inputName + "_ProcessInputRow(" + bufferName + " Row)");
                builder.AppendLine("    {");
                builder.AppendLine("    }");
                builder.AppendLine();
            }

            if (asynchronousOutputs.Count > 0)
            {
                builder.AppendLine("    public override void PrimeOutput(int Outputs, int[] OutputIDs, PipelineBuffer[] Buffers)");
                builder.AppendLine("    {");
                builder.AppendLine("        for (int i = 0; i < Outputs; i++)");
                builder.AppendLine("        {");
                foreach (var output in asynchronousOutputs)
                {
                    string bufferName = BufferName(output.ScriptName, output.Name);
                    // Each slot i is tested against every listed output's OutputId, so the order
                    // of OutputIDs does not matter; an output whose ID is absent keeps a null
                    // field.
                    builder.AppendLine("            if (OutputIDs[i] == " + output.OutputId + ")");
                    builder.AppendLine("            {");
                    builder.AppendLine("                " + bufferName + " = new " + bufferName + "(Buffers[i]);");
                    builder.AppendLine("            }");
                }

                builder.AppendLine("        }");
                builder.AppendLine();
                // Rows are created only after every field has been assigned, and each buffer is
                // closed with SetEndOfRowset only after CreateNewOutputRows returns; the null
                // check skips outputs the pipeline did not pass in.
                builder.AppendLine("        CreateNewOutputRows();");
                foreach (var output in asynchronousOutputs)
                {
                    string bufferName = BufferName(output.ScriptName, output.Name);
                    builder.AppendLine("        if (" + bufferName + " != null)");
                    builder.AppendLine("        {");
                    builder.AppendLine("            " + bufferName + ".SetEndOfRowset();");
                    builder.AppendLine("        }");
                }

                builder.AppendLine("    }");
                builder.AppendLine();
                // An empty virtual hook, emitted only when the output list above is not empty.
                builder.AppendLine("    public virtual void CreateNewOutputRows()");
                builder.AppendLine("    {");
                builder.AppendLine("    }");
            }

            builder.AppendLine("}");
            return builder.ToString();
        }

        private static void AppendBufferClass(StringBuilder builder, string bufferName, IEnumerable<ScriptColumn> columns)
        {
            builder.AppendLine();
            builder.AppendLine("public class " + bufferName + " : ScriptBuffer");
            builder.AppendLine("{");
            builder.AppendLine("    public " + bufferName + "(PipelineBuffer Buffer)");
            builder.AppendLine("        : base(Buffer)");
            builder.AppendLine("    {");
            builder.AppendLine("    }");
            // index counts the columns in enumeration order and is the buffer position both
            // properties of a column use, so it depends on the order in which the caller
            // concatenated the columns.
            int index = 0;
            foreach (var column in columns)
            {
                string name = Identifier(column.Name);
                builder.AppendLine();
                builder.AppendLine("    public " + column.TypeName + " " + name);
                builder.AppendLine("    {");
                builder.AppendLine("        get { return (" + column.TypeName + ")this[" + index + "]; }");
                // Read-only columns get only a getter, both on the value property and on its
                // _IsNull property.
                if (!column.IsReadOnly)
                {
                    builder.AppendLine("        set { this[" + index + "] = value; }");
                }

                builder.AppendLine("    }");
                builder.AppendLine();
                builder.AppendLine("    public bool " + name + "_IsNull");
                builder.AppendLine("    {");
                builder.AppendLine("        get { return IsNull(" + index + "); }");
                if (!column.IsReadOnly)
                {
                    // Assigning true calls SetNull; assigning false generates no call at all.
                    builder.AppendLine("        set { if (value) { SetNull(" + index + "); } }");
                }

                builder.AppendLine("    }");
                index++;
            }

            builder.AppendLine("}");
        }

        private static string BufferName(string scriptName, string name)
        {
            // For example, a null or empty scriptName with name "Output 0" gives "Output0Buffer".
            return Identifier(string.IsNullOrEmpty(scriptName) ? name : scriptName) + "Buffer";
        }

        /// <summary>
        /// The name with every character that cannot stand in a C# identifier left out, e.g.
        /// "Output 0" gives Output0.
        /// </summary>
        private static string Identifier(string name)
        {
            // A null name makes Where throw ArgumentNullException, and a name with no letters,
            // digits or underscores gives an empty string; digits are kept wherever they stand, so
            // "1st Output" gives 1stOutput.
            return new string(name.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
        }

        /// <summary>
        /// Immutable description of one generated property: the name before Identifier is applied,
        /// the C# type name, and whether a setter is written.
        /// </summary>
        private sealed class ScriptColumn
        {
            public ScriptColumn(string name, DbType dataType, bool isReadOnly)
            {
                Name = name;
                // The type name is worked out once here from the DbType.
                TypeName = ToTypeName(dataType);
                IsReadOnly = isReadOnly;
            }

            public string Name { get; private set; }

            public string TypeName { get; private set; }

            public bool IsReadOnly { get; private set; }

            private static string ToTypeName(DbType dataType)
            {
                // Several DbTypes share one C# type: AnsiString, String and Xml all give string,
                // and Date, DateTime and DateTime2 give DateTime. Any DbType not listed, such as
                // Object, gives object.
                switch (dataType)
                {
                    case DbType.AnsiString:
                    case DbType.AnsiStringFixedLength:
                    case DbType.String:
                    case DbType.StringFixedLength:
                    case DbType.Xml:
                        return "string";
                    case DbType.Binary:
                        return "byte[]";
                    case DbType.Boolean:
                        return "bool";
                    case DbType.Byte:
                        return "byte";
                    case DbType.SByte:
                        return "sbyte";
                    case DbType.Int16:
                        return "short";
                    case DbType.UInt16:
                        return "ushort";
                    case DbType.Int32:
                        return "int";
                    case DbType.UInt32:
                        return "uint";
                    case DbType.Int64:
                        return "long";
                    case DbType.UInt64:
                        return "ulong";
                    case DbType.Single:
                        return "float";
                    case DbType.Double:
                        return "double";
                    case DbType.Currency:
                    case DbType.Decimal:
                    case DbType.VarNumeric:
                        return "decimal";
                    case DbType.Date:
                    case DbType.DateTime:
                    case DbType.DateTime2:
                        return "DateTime";
                    case DbType.DateTimeOffset:
                        return "DateTimeOffset";
                    case DbType.Time:
                        return "TimeSpan";
                    case DbType.Guid:
                        return "Guid";
                    default:
                        return "object";
                }
            }
        }
    }
}

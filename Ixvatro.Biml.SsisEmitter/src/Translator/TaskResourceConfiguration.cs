/*
 * Translates Biml task resource nodes into the settings SSIS tasks and data flow components use to
 * locate their input. ToTaskSource reduces a resource to a TaskResourceConfiguration, which is a
 * storage kind (direct input, file connection or variable) plus a text value, for control flow
 * tasks. ToComponentSource reduces a resource to a ComponentInputConfiguration, which holds access
 * mode numbers, a SQL command or open-rowset names, and a ResolvedSql text. Both methods dispatch
 * on the runtime type of the node through a chain of as-casts, and unhandled kinds end in warnings
 * or defaults rather than exceptions. CheckSupportedResourceType lets a caller test a node against
 * a list of accepted types before translating it.
 */
using Ixvatro.Biml.SsisEmitter.IR;
using Models = Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.Extensions;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using System;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using System.Linq;
using Ixvatro.Utility;
using System.Globalization;
using Ixvatro.Utility.Extensions;
using Ixvatro.Biml.Extensions.Model.ControlFlow;
using Ixvatro.Languages.Biml.Connection;
using System.Collections.Generic;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    /// <summary>
    /// A value pair of storage kind and value. Equality and hashing cover both members, so two
    /// configurations are interchangeable as dictionary keys exactly when both members match.
    /// </summary>
    internal struct TaskResourceConfiguration
    {
        public Models.ResourceStorageType ResourceType { get; set; }
        public string ResourceValue { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // An exact type check: any other boxed type, including a ComponentInputConfiguration,
            // compares unequal.
            if (obj.GetType() != typeof(TaskResourceConfiguration))
                return false;

            return Equals((TaskResourceConfiguration) obj);
        }

        public bool Equals(TaskResourceConfiguration other)
        {
            // The static object.Equals treats two nulls as equal and null against non-null as
            // unequal, and compares strings ordinally.
            return Equals(other.ResourceType, ResourceType) && Equals(other.ResourceValue, ResourceValue);
        }

        public static bool operator ==(TaskResourceConfiguration inputConfiguration1, TaskResourceConfiguration inputConfiguration2)
        {
            return inputConfiguration1.Equals(inputConfiguration2);
        }

        public static bool operator !=(TaskResourceConfiguration inputConfiguration1, TaskResourceConfiguration inputConfiguration2)
        {
            return !inputConfiguration1.Equals(inputConfiguration2);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = ResourceType.GetHashCode();
                // The hash is combined as result*397 XOR the value's hash, with a null value
                // contributing 0. For example, a type hashing to 1 with a null value gives 397.
                // The unchecked block lets overflow wrap instead of throwing.
                result = (result * 397) ^ (ResourceValue != null ? ResourceValue.GetHashCode() : 0);
                return result;
            }
        }
    }

    internal static class TaskResourceTranslator
    {
        /// <summary>
        /// The default overload returns the connection manager id for file resources rather than
        /// the connection's name or path.
        /// </summary>
        public static TaskResourceConfiguration ToTaskSource(Context context, AstTaskResourceNode inputNode, IFrameworkItem parentItem)
        {
            return ToTaskSource(context, inputNode, parentItem, ObjectReturnType.ReturnId);
        }

        /// <summary>
        /// Passes when the node's runtime type is assignable to any listed type, so subclasses of a
        /// listed type also pass. Otherwise it reports a warning that names the node type, the
        /// parent, and the comma-joined names of the accepted types, and returns false. An empty
        /// list therefore always fails with a warning.
        /// </summary>
        public static bool CheckSupportedResourceType(Context context, AstTaskResourceNode node, INamedItem parentItem, IEnumerable<Type> supportedTypes)
        {
            Type nodeType = node.GetType();
            bool isAssignable = supportedTypes
                .Any(type => type.IsAssignableFrom(nodeType));
            if (isAssignable) return true;

            context.RunnableContext.ValidationReporter.Report(
                Severity.Warning,
                "Resource of type {0} is not supported for task {1}. It may be in development or require a Framework BimlScript. Please contact support@vendor.example for more information. This resource must be lowered using a Lowering Template to one of the following types: {2}",
                nodeType,
                parentItem.Name,
                string.Join(",", supportedTypes.Select(type => type.Name).ToArray())
            );

            return false;

        }

        public static TaskResourceConfiguration ToTaskSource(Context context, AstTaskResourceNode inputNode, IFrameworkItem parentItem, ObjectReturnType fileConnectionReturnType)
        {
            // Starts as direct input with an empty value. A null node, a persist-file or package
            // resource, or any unhandled type leaves this default as the result.
            TaskResourceConfiguration sourceConfiguration = new TaskResourceConfiguration()
            {
                ResourceType = Models.ResourceStorageType.DirectInput,
                ResourceValue = string.Empty
            };

            // The package is used only to look up connection manager ids, and the executable only
            // to name the task in warnings.
            IPackage package = parentItem.FirstThisOrParent<IPackage>();
            IExecutable executable = parentItem.FirstThisOrParent<IExecutable>();

            AstUnmanagedTableResourceNode unmanagedTableResourceNode = inputNode as AstUnmanagedTableResourceNode;
            AstTableResourceNode tableResourceNode = inputNode as AstTableResourceNode;
            AstFileResourceNode fileResourceNode = inputNode as AstFileResourceNode;
            AstFlatFileResourceNode flatFileResourceNode = inputNode as AstFlatFileResourceNode;
            AstDirectResourceNode directResourceNode = inputNode as AstDirectResourceNode;
            AstVariableResourceNode variableResourceNode = inputNode as AstVariableResourceNode;
            AstPersistFileResourceNode persistFileInputNode = inputNode as AstPersistFileResourceNode;
            AstPackageResourceNode packageNode = inputNode as AstPackageResourceNode;

            // If a node matches more than one cast, the earliest branch in this chain decides how
            // it is translated.
            if (fileResourceNode != null)
            {
                sourceConfiguration.ResourceType = Models.ResourceStorageType.FileConnection;

                // ReturnName yields the connection name, ReturnId the id looked up in the package
                // by that name, and ReturnValue the connection's file path. Any other value throws
                // ArgumentOutOfRangeException.
                switch (fileConnectionReturnType)
                {
                    case ObjectReturnType.ReturnName:
                        sourceConfiguration.ResourceValue = fileResourceNode.FileConnection.Name;
                        break;
                    case ObjectReturnType.ReturnId:
                        sourceConfiguration.ResourceValue = package.GetConnectionManagerId(context, fileResourceNode.FileConnection.Name);
                        break;
                    case ObjectReturnType.ReturnValue:
                        sourceConfiguration.ResourceValue = fileResourceNode.FileConnection.FilePath;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("fileConnectionReturnType");
                }
            }
            else if (flatFileResourceNode != null)
            {
                sourceConfiguration.ResourceType = Models.ResourceStorageType.FileConnection;

                // Flat file connections support only name and id. ReturnValue falls to the default
                // case and throws.
                switch (fileConnectionReturnType)
                {
                    case ObjectReturnType.ReturnName:
                        sourceConfiguration.ResourceValue = flatFileResourceNode.FlatFileConnection.Name;
                        break;
                    case ObjectReturnType.ReturnId:
                        sourceConfiguration.ResourceValue = package.GetConnectionManagerId(context, flatFileResourceNode.FlatFileConnection.Name);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("flatFileConnectionReturnType");
                }
            }
            else if (tableResourceNode != null)
            {
                sourceConfiguration.ResourceType = Models.ResourceStorageType.DirectInput;

                // Managed tables give their schema-qualified name as direct input, while unmanaged
                // tables below pass their Table text through as written.
                sourceConfiguration.ResourceValue = tableResourceNode.Table.SchemaQualifiedName;
            }
            else if (unmanagedTableResourceNode != null)
            {
                sourceConfiguration.ResourceType = Models.ResourceStorageType.DirectInput;

                sourceConfiguration.ResourceValue = unmanagedTableResourceNode.Table;
            }
            else if (directResourceNode != null)
            {
                sourceConfiguration.ResourceType = Models.ResourceStorageType.DirectInput;

                sourceConfiguration.ResourceValue = directResourceNode.Body;
            }
            else if (variableResourceNode != null)
            {
                // Variables are stored by qualified name with the Variable storage kind, not by
                // their current value.
                sourceConfiguration.ResourceType = Models.ResourceStorageType.Variable;
                sourceConfiguration.ResourceValue = variableResourceNode.Variable.QualifiedName;
            }
            else if (persistFileInputNode != null)
            {
                // Persist-file and package resources only produce a warning here and return the
                // default direct-input configuration with an empty value.
                context.RunnableContext.ValidationReporter.Report(Severity.Warning, "PersistFileInputNode for {0} should have been handled in Framework", executable.Name);
            }
            else if (packageNode != null)
            {
                context.RunnableContext.ValidationReporter.Report(Severity.Warning, "Package Task Resource for {0} should have been handled in Framework", executable.Name);
            }
            else if (inputNode != null)
            {
                // Any other non-null resource type is warned about by its runtime type. A null
                // node reaches no branch and returns the default silently.
                context.RunnableContext.ValidationReporter.Report(Severity.Warning, "Task Resource of type {0} used in Task {1} is in development and is currently not supported.", inputNode.GetType(), executable.Name);
            }

            return sourceConfiguration;
        }

        /// <summary>
        /// The default overload disables both fast load and table-name quoting.
        /// </summary>
        public static ComponentInputConfiguration ToComponentSource(Context context, AstTaskResourceNode inputNode, IFrameworkItem parentItem)
        {
            return ToComponentSource(context, inputNode, false, false, parentItem);
        }

        public static ComponentInputConfiguration ToComponentSource(Context context, AstTaskResourceNode inputNode, bool fastLoad, bool forceQuoteTableName, IFrameworkItem parentItem)
        {
            // These are the defaults: AccessMode 2, OdbcAccessMode 0 and all strings empty. They
            // are returned unchanged for a null node or for any type not handled below, such as a
            // flat file resource.
            ComponentInputConfiguration sourceConfiguration = new ComponentInputConfiguration()
            {
                AccessMode = 2,
                OdbcAccessMode = 0,
                SqlCommand = string.Empty,
                SqlCommandFromVariable = string.Empty,
                OpenRowset = string.Empty,
                OpenRowsetVariable = string.Empty,
                ResolvedSql = string.Empty
            };

            if (inputNode == null)
                return sourceConfiguration;

            // The executable supplies variable values for ResolvedSql. The enclosing
            // transformation is found by walking up from the resource node and is used only to
            // detect a raw file destination.
            IExecutable executable = parentItem.FirstThisOrParent<IExecutable>();
            AstTransformationNode transformationNode = inputNode.FirstParent<AstTransformationNode>();

            AstDirectResourceNode directResourceNode = inputNode as AstDirectResourceNode;

            AstVariableResourceNode variableResourceNode = inputNode as AstVariableResourceNode;

            AstUnmanagedTableResourceNode unmanagedTableResourceNode = inputNode as AstUnmanagedTableResourceNode;

            AstTableResourceNode tableResourceNode = inputNode as AstTableResourceNode;

            AstTableFromVariableResourceNode tableFromVariableResourceNode = inputNode as AstTableFromVariableResourceNode;

            AstFileResourceNode fileResourceNode = inputNode as AstFileResourceNode;

            AstFileNameFromVariableResourceNode fileNameFromVariableResourceNodenode = inputNode as AstFileNameFromVariableResourceNode;

            // Direct resources put the same body text in both SqlCommand and ResolvedSql. This is
            // the only branch that sets OdbcAccessMode to 1.
            if (directResourceNode != null)
            {
                sourceConfiguration.AccessMode = 2;
                sourceConfiguration.OdbcAccessMode = 1;
                sourceConfiguration.SqlCommand = directResourceNode.Body;
                sourceConfiguration.ResolvedSql = directResourceNode.Body;
            }
            else if (variableResourceNode != null)
            {
                // A raw file destination gets access mode 1, and every other component gets 3.
                if (transformationNode is Ixvatro.Languages.Biml.Transformation.Destination.AstRawFileDestinationNode)
                {
                    sourceConfiguration.AccessMode = 1;
                }
                else
                {
                    sourceConfiguration.AccessMode = 3;
                }
                sourceConfiguration.SqlCommandFromVariable = variableResourceNode.Variable.QualifiedName;
                // SqlCommandFromVariable keeps the variable's name, while ResolvedSql holds the
                // variable's current unescaped value as read from the executable.
                sourceConfiguration.ResolvedSql = executable.GetVariableValue(context, variableResourceNode.Variable.QualifiedName).Value.UnescapedValue;
            }
            else if (unmanagedTableResourceNode != null)
            {
                // Fast load selects mode 3 and a normal read selects 0. The same choice applies to
                // managed tables below.
                sourceConfiguration.AccessMode = fastLoad ? 3 : 0;
                sourceConfiguration.OdbcAccessMode = 0;
                sourceConfiguration.OpenRowset = unmanagedTableResourceNode.Table;
                string tableName = unmanagedTableResourceNode.Table;
                // Brackets are added only when quoting is requested and the name, ignoring leading
                // whitespace, does not already start with "[". For example, Sales becomes [Sales],
                // giving SELECT * FROM [Sales]. OpenRowset was set before this step, so it keeps
                // the unquoted name.
                if (forceQuoteTableName && !tableName.TrimStart().StartsWith("[", StringComparison.OrdinalIgnoreCase))
                {
                    tableName = "[" + tableName + "]";
                }
                sourceConfiguration.ResolvedSql = string.Format(CultureInfo.InvariantCulture, "SELECT * FROM {0}", tableName);
            }
            else if (tableResourceNode != null)
            {
                sourceConfiguration.AccessMode = fastLoad ? 3 : 0;
                sourceConfiguration.OdbcAccessMode = 0;
                sourceConfiguration.OpenRowset = tableResourceNode.Table.SchemaQualifiedName;
                // Managed tables are never bracketed here; the schema-qualified name is used as
                // given for both OpenRowset and the SELECT.
                sourceConfiguration.ResolvedSql = string.Format(CultureInfo.InvariantCulture, "SELECT * FROM {0}", tableResourceNode.Table.SchemaQualifiedName);
            }
            else if (tableFromVariableResourceNode != null)
            {
                // Fast load selects 4 and a normal read selects 1. OpenRowsetVariable keeps the
                // variable name, and the SELECT uses the variable's current value as the table.
                sourceConfiguration.AccessMode = fastLoad
                    ? 4
                    : 1;
                sourceConfiguration.OpenRowsetVariable = tableFromVariableResourceNode.Variable.QualifiedName;
                string table = executable.GetVariableValue(context, tableFromVariableResourceNode.Variable.QualifiedName).Value.UnescapedValue;
                sourceConfiguration.ResolvedSql = string.Format(CultureInfo.InvariantCulture, "SELECT * FROM {0}", table);
            }
            else if (fileResourceNode != null)
            {
                sourceConfiguration.AccessMode = 0;
                // For a file resource, ResolvedSql holds the file path rather than SQL.
                sourceConfiguration.ResolvedSql = fileResourceNode.FileConnection.FilePath;
            }
            else if (fileNameFromVariableResourceNodenode != null)
            {
                // Here ResolvedSql holds the variable's qualified name, not its value, unlike the
                // variable branches above.
                sourceConfiguration.AccessMode = 1;
                sourceConfiguration.ResolvedSql = fileNameFromVariableResourceNodenode.Variable.QualifiedName;
            }
            return sourceConfiguration;
        }
    }

    /// <summary>
    /// Access settings for a data flow component's input. The numeric modes and the string members
    /// are filled in together by ToComponentSource for each resource kind.
    /// </summary>
    internal struct ComponentInputConfiguration
    {
        public int AccessMode { get; set; }
        public int OdbcAccessMode { get; set; }
        public string SqlCommand { get; set; }
        public string SqlCommandFromVariable { get; set; }
        public string OpenRowset { get; set; }
        public string OpenRowsetVariable { get; set; }
        public string ResolvedSql { get; set; }

        public bool UsesOpenRowset
        {
            // True when either the rowset name or the rowset variable is non-blank.
            // Whitespace-only values count as unset.
            get { return !string.IsNullOrWhiteSpace(OpenRowset) || !string.IsNullOrWhiteSpace(OpenRowsetVariable); }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj.GetType() != typeof(ComponentInputConfiguration))
                return false;

            return Equals((ComponentInputConfiguration) obj);
        }

        public bool Equals(ComponentInputConfiguration other)
        {
            // OdbcAccessMode and ResolvedSql are not compared, so configurations that differ only
            // in those members are equal. The hash omits the same two members, which keeps hashing
            // consistent with equality.
            return Equals(other.AccessMode, AccessMode)
                && Equals(other.SqlCommand, SqlCommand)
                && Equals(other.SqlCommandFromVariable, SqlCommandFromVariable)
                && Equals(other.OpenRowset, OpenRowset)
                && Equals(other.OpenRowsetVariable, OpenRowsetVariable);
        }

        public static bool operator ==(ComponentInputConfiguration inputConfiguration1, ComponentInputConfiguration inputConfiguration2)
        {
            return inputConfiguration1.Equals(inputConfiguration2);
        }

        public static bool operator !=(ComponentInputConfiguration inputConfiguration1, ComponentInputConfiguration inputConfiguration2)
        {
            return !inputConfiguration1.Equals(inputConfiguration2);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same multiply-by-397-and-XOR chain as TaskResourceConfiguration, in
                // member order, with each null string contributing 0.
                int result = AccessMode.GetHashCode();
                result = (result * 397) ^ (SqlCommand != null ? SqlCommand.GetHashCode() : 0);
                result = (result * 397) ^ (SqlCommandFromVariable != null ? SqlCommandFromVariable.GetHashCode() : 0);
                result = (result * 397) ^ (OpenRowset != null ? OpenRowset.GetHashCode() : 0);
                result = (result * 397) ^ (OpenRowsetVariable != null ? OpenRowsetVariable.GetHashCode() : 0);
                return result;
            }
        }
    }
}

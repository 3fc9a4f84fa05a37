/*
 * Builds an SSIS precedence constraint from one input path of a task's precedence-constraints
 * node. The source executable is the named owner of the input path's output path, and the target
 * is the named owner of the constraints node. Both are identified by their SSIS-safe names. The
 * evaluation value, operation, AND/OR logic, expression and object name are copied as properties,
 * along with a freshly generated DTSID. The way the two endpoints are linked depends on the SSIS
 * version: 2012 and later set From/To reference ids on the constraint, while earlier versions add
 * two ExecutableReference children resolved through the enclosing container. A missing output path
 * or an unresolved executable is reported as a warning rather than thrown.
 */
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Languages.Biml.Task;
using Models = Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Extensions;
using Ixvatro.Biml.Extensions;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    #pragma warning disable 1591
    internal static class PrecedenceConstraintTranslator
    {
        public static Models.Interfaces.ControlFlow.IPrecedenceConstraint ToSsisModel(AstTaskflowPrecedenceConstraintsNode taskPrecedenceConstraintsNode, AstTaskflowInputPathNode taskInputPathNode, IFrameworkItem parentItem, Context context)
        {
            // An input path with no output path has no source to link from, so a warning naming
            // the owning task is reported and null is returned instead of a constraint.
            if (taskInputPathNode.OutputPath == null)
            {
                context.RunnableContext.ValidationReporter.Report(Severity.Warning, "The executable {0} has an input that does not have a valid output specified.", taskInputPathNode.FirstParent<AstTaskNode>().Name);

                return null;
            }

            // Both casts require the parents to be AstNamedNode; any other parent type throws
            // InvalidCastException here.
            var executeFrom = ((AstNamedNode)taskInputPathNode.OutputPath.ParentItem).SsisSafeName;
            var executeTo = ((AstNamedNode)taskPrecedenceConstraintsNode.ParentItem).SsisSafeName;

            IPrecedenceConstraint constraint = PrecedenceConstraint.CreatePrecedenceConstraint(parentItem, context);

            // Both enums are converted to their SSIS counterparts and stored as integer values,
            // not as names.
            constraint.Properties.Add(Utility.CreateProperty(context, constraint, "Value", (int)EnumTranslator.Convert<TaskEvaluationOperationValue, SsisExecResult>(taskInputPathNode.EvaluationValue)));
            constraint.Properties.Add(Utility.CreateProperty(context, constraint, "EvalOp", (int)EnumTranslator.Convert<TaskEvaluationOperationType, SsisPrecedenceEvaluationOperation>(taskInputPathNode.EvaluationOperation)));
            // LogicalAnd is true only for LogicalOperationType.And; every other logical type is
            // written as false (OR semantics).
            constraint.Properties.Add(Utility.CreateProperty(context, constraint, "LogicalAnd", taskPrecedenceConstraintsNode.LogicalType == LogicalOperationType.And));
            constraint.Properties.Add(Utility.CreateProperty(context, constraint, "Expression", taskInputPathNode.Expression));

            constraint.Properties.Add(Utility.CreateProperty(context, constraint, "ObjectName", taskInputPathNode.SsisObjectName));

            constraint.Properties.Add(Utility.CreateProperty(context, constraint, "DTSID", Utility.CreateSsisFormattedGuid()));
            constraint.Properties.Add(Utility.CreateProperty(context, constraint, "Description", string.Empty));
            constraint.Properties.Add(Utility.CreateProperty(context, constraint, "CreationName", string.Empty));

            // Names are resolved to ids within the nearest container at or above parentItem, so
            // both endpoints are expected to live in that container.
            IContainer container = parentItem.FirstThisOrParent<IContainer>();

            if (context.SsisVersion >= SsisVersion.Ssis2012)
            {
                constraint.From = container.GetExecutableRefId(executeFrom);
                constraint.To = container.GetExecutableRefId(executeTo);

                // The refId property is added only in this branch, after From and To are set.
                constraint.Properties.Add(Utility.CreateProperty(context, constraint, "refId", constraint.RefId));
            }
            else
            {
                // The source reference is added first with isFrom true, then the target with
                // isFrom false.
                constraint.ExecutableReferences.Add(CreateExecutableRef(executeFrom, container, true, constraint, context));
                constraint.ExecutableReferences.Add(CreateExecutableRef(executeTo, container, false, constraint, context));
            }

            return constraint;
        }

        /// <summary>
        /// Resolves an executable name to its id in the container. A blank or whitespace id
        /// produces a warning naming both the executable and the container, and the method returns
        /// null. Otherwise it returns a reference whose IDREF is that id and whose IsFrom flag is
        /// the SSIS boolean form of isFrom.
        /// </summary>
        private static ExecutableReference CreateExecutableRef(string executableName, IContainer container, bool isFrom, IFrameworkItem parentItem, Context context)
        {
            string refId = container.GetExecutableId(executableName);

            if (string.IsNullOrWhiteSpace(refId))
            {
                context.RunnableContext.ValidationReporter.Report(Severity.Warning, "The executable {0} could not be found in container {1}.", executableName, container.Name);

                return null;
            }

            return new ExecutableReference(parentItem)
            {
                IDREF = refId,
                IsFrom = isFrom ? SsisBoolean.True : SsisBoolean.False
            };
        }
    }
}

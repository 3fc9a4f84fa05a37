/*
 * Lists the operation codes for dataflow tuples. They run from assignments, set loading and row or
 * index access through merges and Phi to stores into destinations, measures, MDX script,
 * attributes and table columns.
 */
using System.Diagnostics.CodeAnalysis;
using Ixvatro.Flow.FlowFramework.Model;
namespace Ixvatro.Flow.FlowFramework.Dataflow.Tuples
{
    public enum Opcode {
        AssignNew,
        AssignReplace,
        AssignRemap,
        LoadSetFromSelectQuery,
        RowFromSet,
        IndexIntoSet,
        StoreIntoDestination,
        MergeSetIntoSet,
        Phi,
        StoreAggregateColumnIntoMeasure,
        StoreExpressionIntoMeasure,
        StoreCommandIntoMdxScript,
        StoreIntoAttribute,
        StoreExpressionIntoTableColumn
    }
}

/*
 * Provides queries over an AstRootNode: listing its tables, lazily filtering defined successor
 * nodes of a type by an exact annotation tag and text match, and ordering tables so each follows
 * the tables its constraining reference columns point to. The ordering makes repeated passes over
 * a queue and defers any table whose referenced tables are not yet emitted. A pass that defers
 * every remaining table ends the sort and yields the leftovers in queue order.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Table;

namespace Ixvatro.Biml.Extensions
{
   public static class AstRootNodeExtensions
   {
      public static IEnumerable<AstTableNode> AllTables(this AstRootNode astRootNode)
      {
         return astRootNode.Tables;
      }

      public static IEnumerable<T> SelectNodesOfType<T>(
         this AstRootNode astRootNode,
         string annotationTag,
         string annotationValue)
         where T : AstNode
      {
         foreach (var tableNode in astRootNode.AllDefinedSuccessors().OfType<T>())
         {
            // Tag and text are compared with ordinal, case-sensitive equality, so a null
            // annotationValue matches only annotations whose Text is null.
            if (tableNode.Annotations.Any(item => item.Tag == annotationTag && item.Text == annotationValue))
            {
               yield return tableNode;
            }
         }
      }

      public static IEnumerable<AstTableNode> OrderTablesByDependency(this AstRootNode astRootNode)
      {
         var processed = new HashSet<AstTableNode>();
         var queue = new Queue<AstTableNode>(AllTables(astRootNode));

         // tableCount is the number of dequeues in one full pass; processedCount counts the
         // dequeues made so far in the current pass.
         var tableCount = queue.Count;
         var processedCount = 0;

         while (queue.Count > 0)
         {
            var table = queue.Dequeue();

            var missingParent = false;
            foreach (var parentKey in table.Columns.OfType<AstTableColumnTableReferenceBaseNode>())
            {
               // Self-references and references with mode None never block a table; for example,
               // if Order references Customer and Customer is not yet processed, Order waits.
               if (parentKey.ForeignKeyConstraintMode != ForeignKeyConstraintMode.None &&
                   parentKey.ForeignTable != table &&
                   !processed.Contains(parentKey.ForeignTable))
               {
                  missingParent = true;
               }
            }

            if (missingParent)
            {
               // The deferred table goes to the back of the queue and is retried in the next pass.
               queue.Enqueue(table);
            }
            else
            {
               processed.Add(table);
               yield return table;
            }

            // We're at the end of the list, but there are still items in the queue.
            if (++processedCount == tableCount)
            {
               // If no other items were added since last we checked, there's at least one
               // circular reference we can't solve, so just return them all.
               if (queue.Count == tableCount)
               {
                  // For example, if A references B and B references A, a pass of 2 dequeues
                  // re-queues both, leaving queue.Count equal to 2, so both are yielded unsorted.
                  while (queue.Count > 0)
                  {
                     yield return queue.Dequeue();
                  }
               }
               else
               {
                  // Otherwise, reset for next loop
                  tableCount = queue.Count;
                  // At least one table was emitted this pass, so the next pass covers only the
                  // tables still queued.
                  processedCount = 0;
               }
            }
         }
      }
   }
}

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;

namespace Ixvatro.Biml.Extensions.Utility
{
    /// <summary>
    /// A utility class for performing various dependency analyses such as topology sort
    /// </summary>
    public class DependencyAnalysis
    {
        /// <summary>
        /// A utility functions for efficiently performing topology sort based on a given collection of items and their dependency relation property.
        /// Each item has a dependency relation pointing to another item (which is normally of the same type <typeparamref name="T"/> for items to be sorted).
        /// The sorted result is arranged in that each dependent item is after all other items it refers to. This normally allows for easy and correct dependent item processing order.
        /// </summary>
        /// <typeparam name="T">The type of the items (Also normally the type of dependency relation between the target items).</typeparam>
        /// <param name="source">The collection of items to sort.</param>
        /// <param name="relationProperty">A property-accessing lambda expression for dependency relation property that defines item relationship.</param>
        /// <returns>An enumerable sort result with each dependent item is after the item(s) it refers to.</returns>
        [SuppressMessage("Gendarme.Rules.Maintainability", "AvoidUnnecessarySpecializationRule")]
        public static IEnumerable<T> TopologicalSort<T>(IEnumerable<T> source, Expression<Func<T, T>> relationProperty)
        {
            // The expression is compiled once and the delegate is reused for every item.
            Func<T, T> func = relationProperty.Compile();
            LinkedList<T> sortedList = new LinkedList<T>();
            // Visited items are matched by the type's default equality, so two items that compare
            // equal are emitted only once.
            HashSet<T> visitedList = new HashSet<T>();
            // Every source item is visited, and items reached only through a relation are emitted
            // as well, each exactly once.
            foreach (T item in source)
            {
                TopologicalSortVisit(item, sortedList, visitedList, func);
            }

            return sortedList;
        }

        /// <summary>
        /// Recursion depth grows with the length of the longest dependency chain.
        /// </summary>
        private static void TopologicalSortVisit<T>(T node,
                                                    LinkedList<T> nodeList,
                                                    HashSet<T> visitedList,
                                                    Func<T, T> relationPropertyFunc)
        {
            // Has the node been visited before? A root's null relation is no node to visit.
            if (node != null && !visitedList.Contains(node))
            {
                // If not, mark as visited and recursively process the node referenced from its relation to guarantee all it refers to will be after it in the list.
                visitedList.Add(node);
                TopologicalSortVisit(relationPropertyFunc(node), nodeList, visitedList, relationPropertyFunc);

                // The processing to this point guarantees all the referenced nodes from the given node is already in the list.
                // Appending the node itself at the end to guarantee it's placed after all other nodes it refers to, so the list already has dependencies first.
                nodeList.AddLast(node);
            }
        }

        /// <summary>
        /// Performs Topological Sort on the given collection of items based on their collection of dependencies.
        /// </summary>
        /// <typeparam name="T">The type of items in the collection (And normally the type of their dependency collection).</typeparam>
        /// <param name="source">The collection of items to sort.</param>
        /// <param name="relationProperty">A property-accessing lambda expression for the collection dependency relation property that defines item relationship.</param>
        /// <returns>An enumerable sort result with each dependent item is after the item(s) it refers to.</returns>
        [SuppressMessage("Gendarme.Rules.Maintainability", "AvoidUnnecessarySpecializationRule")]
        public static IEnumerable<T> TopologicalSort<T>(IEnumerable<T> source, Expression<Func<T, IEnumerable<T>>> relationProperty)
        {
            // Compiling once avoids rebuilding the delegate for each item.
            Func<T, IEnumerable<T>> func = relationProperty.Compile();
            LinkedList<T> sortedList = new LinkedList<T>();
            HashSet<T> visitedList = new HashSet<T>();
            foreach (T item in source)
            {
                TopologicalSortVisit(item, sortedList, visitedList, func);
            }

            return sortedList;
        }

        /// <summary>
        /// An item is marked visited before its dependencies are walked. A cycle such as A→B→A
        /// therefore stops at the second A instead of recursing forever.
        /// </summary>
        private static void TopologicalSortVisit<T>(T node,
                                                    LinkedList<T> nodeList,
                                                    HashSet<T> visitedList,
                                                    Func<T, IEnumerable<T>> relationPropertyFunc)
        {
            if (!visitedList.Contains(node))
            {
                visitedList.Add(node);

                // The returned collection is enumerated once per item. A null collection makes the
                // foreach throw NullReferenceException.
                IEnumerable<T> dependencies = relationPropertyFunc(node);
                foreach (T dependency in dependencies)
                {
                    TopologicalSortVisit(dependency, nodeList, visitedList, relationPropertyFunc);
                }

                // An item is appended only after all of its dependencies have been appended.
                nodeList.AddLast(node);
            }
        }
    }
}

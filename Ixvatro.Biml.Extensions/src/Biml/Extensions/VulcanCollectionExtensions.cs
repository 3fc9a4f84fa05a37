using System;
using System.Collections.Generic;
using System.Text;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.Extensions
{
   /// <summary>
   /// Contains extension methods for Collections, anything with IEnumerable
   /// </summary>
   public static class VulcanCollectionExtensions
   {
      /// <summary>
      /// Apply a provided function to each item in the calling list and return the results as one string
      /// </summary>
      /// <typeparam name="T">The type of item in the input list</typeparam>
      /// <param name="enumerable">The input list</param>
      /// <param name="selector">The selector function</param>
      /// <param name="separator">The string to place between each item</param>
      /// <returns>One string containing each item seperated by the seperator</returns>
      public static string Collapse<T>(this IEnumerable<T> enumerable, Func<T, string> selector, string separator)
      {
         var output = new List<string>();

         foreach (var item in enumerable)
         {
            // The selector runs once per item, in enumeration order.
            output.Add(selector(item));
         }

         // Empty input gives an empty string, and null selector results are joined as empty.
         return string.Join(separator, output.ToArray());
      }

      public static string GetBiml<T>(this IEnumerable<T> astNodeCollection) where T : AstNode
      {
         StringBuilder result = new StringBuilder();

         foreach (var item in astNodeCollection)
         {
            // Each item's Biml ends with a line break, so a non-empty result ends with one. An
            // empty collection gives an empty string.
            result.AppendLine(item.GetBiml());
         }

         return result.ToString();
      }

      public static string GetJson<T>(this IEnumerable<T> astNodeCollection) where T : AstNode
      {
         StringBuilder result = new StringBuilder();
         // Items are separated by a comma on its own line. An empty collection still yields "[", a
         // blank line and "]".
         result.AppendLine("[");

         bool first = true;
         foreach (var item in astNodeCollection)
         {
            if (!first)
               result.AppendLine(",");

            // Each item's JSON is inserted as returned, with no further escaping or validation.
            result.Append(item.GetJson());
            first = false;
         }

         result.AppendLine();
         result.AppendLine("]");

         return result.ToString();
      }
   }
}

/*
 * Finds names that are not yet taken and turns relational names into spaced display names. Node
 * names are a base name plus a counter, tried until the node's symbol table has no entry for the
 * node's runtime type and scoped name. File names are paths in a folder that no existing file or
 * directory occupies. Collection item names must be absent from the keys the selector produces.
 * The only shared state is the two read-only affix lists used by
 * GetAnalyticalNameFromRelationalName.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Naming;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Windows.Controls.Naming
{
    public static class NameGenerator
    {
        /// <summary>
        /// Checked in list order with case ignored, and only the first match is stripped.
        /// </summary>
        private static readonly List<string> PrefixesToRemove = new List<string> { "Dim", "Fact" };
        private static readonly List<string> SuffixesToRemove = new List<string> { "Dim", "Fact", "ID" };

        /// <summary>
        /// The node's FriendlyTypeName becomes the base, and a number is always appended.
        /// </summary>
        public static string Generate(INamedNode node, int startAt)
        {
            return Generate(node, node.FriendlyTypeName, startAt);
        }

        public static string Generate(INamedNode node, string baseName, int startAt)
        {
            string name;

            // A do-while is used so the bare base name is never tried. With startAt 1 and "Table1"
            // taken, the result is "Table2".
            do
            {
                name = baseName + startAt;
                startAt++;
            } while (!IsValidName(node, name) && startAt < int.MaxValue);

            return name;
        }

        /// <summary>
        /// The bare base name is tried first. If "Sales" and "Sales1" are taken, the result is
        /// "Sales2".
        /// </summary>
        public static string Generate(INamedNode node, string baseName)
        {
            int x = 1;
            string name = baseName;

            while (!IsValidName(node, name) && x < int.MaxValue)
            {
                name = baseName + x.ToString();
                x++;
            }

            return name;
        }

        /// <summary>
        /// A null node counts as never valid.
        /// </summary>
        private static bool IsValidName(INamedNode node, string name)
        {
            if (node == null)
                return false;

            var type = node.GetType();
            var scopedName = node.BuildScopedName(name);

            // The lookup is keyed by the node's runtime type as well as its scoped name, and a
            // null result means the name is free.
            return node.SymbolTableProvider.SymbolTable[type, scopedName] == null;
        }

        /// <summary>
        /// Returns the full path, and the original name is kept if it is free. Otherwise the
        /// counter goes before the extension: "report.txt" becomes "report1.txt", then
        /// "report2.txt".
        /// </summary>
        public static string Generate(string filePath, string originalFileName)
        {
            string newFileName = Path.Combine(filePath, originalFileName);
            string extension = Path.GetExtension(originalFileName);
            string fileName = Path.GetFileNameWithoutExtension(originalFileName);
            int counter = 1;

            // A directory with the candidate name blocks it just as a file does.
            while (File.Exists(newFileName) || Directory.Exists(newFileName))
            {
                string numberedFileName = fileName + counter + extension;
                newFileName = Path.Combine(filePath, numberedFileName);
                counter++;
            }

            return newFileName;
        }

        /// <summary>
        /// "report.txt" becomes "report - Copy.txt". The next free slot is "report - Copy (2).txt",
        /// since counter 1 carries no number.
        /// </summary>
        public static string GenerateCopy(string filePath, string originalFileName)
        {
            string newFileName = Path.Combine(filePath, originalFileName);
            int counter = 1;


            while (File.Exists(newFileName) || Directory.Exists(newFileName))
            {
                string numberedFileName = null;

                if (counter == 1)
                {
                    numberedFileName = Path.GetFileNameWithoutExtension(originalFileName) + " - Copy" + Path.GetExtension(originalFileName);
                }
                else
                {
                    numberedFileName = Path.GetFileNameWithoutExtension(originalFileName) + " - Copy (" + counter + ")" + Path.GetExtension(originalFileName);
                }

                newFileName = Path.Combine(filePath, numberedFileName);
                counter++;
            }

            return newFileName;
        }

        /// <summary>
        /// Each item is cast to INamedObject, and names are compared with ordinal, case-sensitive
        /// equality.
        /// </summary>
        private static bool IsValidName(IEnumerable collection, string name)
        {
            foreach (object item in collection)
            {
                if (((INamedObject)item).Name == name)
                    return false;
            }
            
            return true;
        }

        public static string GetAnalyticalNameFromRelationalName(string relationalName)
        {
            // Null input returns null rather than throwing.
            if (relationalName == null)
                return null;

            #region Remove Prefixes and Suffixes

            // The suffix is removed before the prefix, so "DimDateID" becomes "DimDate" and then
            // "Date". The length check keeps a name equal to a suffix, such as "ID", from becoming
            // empty.
            foreach (string suffix in SuffixesToRemove)
            {
                if (relationalName.Length > suffix.Length && string.Equals(relationalName.Substring(relationalName.Length - suffix.Length), suffix, StringComparison.OrdinalIgnoreCase))
                {
                    relationalName = relationalName.Substring(0, relationalName.Length - suffix.Length);
                    break;
                }
            }

            foreach (string prefix in PrefixesToRemove)
            {
                if (relationalName.Length > prefix.Length && relationalName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    relationalName = relationalName.Substring(prefix.Length);
                    break;
                }
            }

            #endregion

            // Underscored names are only respaced, so "order_line" becomes "order line" with its
            // casing kept.
            if (relationalName.Contains("_"))
            {
                return relationalName.Replace('_', ' ');
            }
            
            // A name that already has spaces is returned as it is.
            if (relationalName.Contains(" "))
            {
                return relationalName;
            }

            // A space goes before an uppercase letter that is not first when the next character is
            // lowercase or the previous one is. "OrderDate" becomes "Order Date", and "XMLFile"
            // becomes "XML File".
            bool first = true;
            var builder = new StringBuilder();
            for (int i = 0; i < relationalName.Length; i++)
            {
                var nextIndex = i + 1;
                var lastIndex = i - 1;

                if (char.IsUpper(relationalName[i]) && !first)
                {
                    if (nextIndex < relationalName.Length && char.IsLower(relationalName[nextIndex]))
                    {
                        builder.Append(' ');
                    }
                    else if (lastIndex >= 0 && char.IsLower(relationalName[lastIndex]))
                    {
                        builder.Append(' ');
                    }
                }

                first = false;
                builder.Append(relationalName[i]);
            }

            return builder.ToString();
        }

        public static string GenerateForCollectionItem<T>(VulcanCollection<T> collection, string baseName, Func<T, string> keySelector)
        {
            int x = 1;
            string name = baseName;
            // Keys are made distinct first, since two items may share a key.
            var dict = collection.Select(keySelector).Distinct().ToDictionary(k => k);

            // The key match uses default string equality, so it is case-sensitive.
            while (dict.ContainsKey(name) && x < int.MaxValue)
            {
                name = baseName + x.ToString();
                x++;
            }

            return name;
        }
    }
}

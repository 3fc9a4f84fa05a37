using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Ixvatro.Utility.Documentation
{
    /// <summary>
    /// Reads member summaries from a compiler-generated XML documentation file (the Ixvatro.Utility.Documentation
    /// namespace names it and does not define it; 004's node view model Documentation and 011's BimlScript quick info
    /// call it).
    /// </summary>
    public static class DocumentationProvider
    {
        private static readonly Dictionary<string, XDocument> _documents = new Dictionary<string, XDocument>();

        /// <summary>
        /// The summary text of the member with the given documentation ID (e.g. "T:Namespace.Type") in
        /// <paramref name="fileName"/> under <paramref name="directory"/>; an empty string when the file or member is absent.
        /// </summary>
        public static string GetXmlDocumentationText(string memberId, string directory, string fileName)
        {
            string path = Path.Combine(directory ?? string.Empty, fileName);
            XDocument document;
            lock (_documents)
            {
                if (!_documents.TryGetValue(path, out document))
                {
                    document = File.Exists(path) ? XDocument.Load(path) : null;
                    _documents[path] = document;
                }
            }

            XElement summary = document?.Descendants("member")
                .FirstOrDefault(member => (string)member.Attribute("name") == memberId)
                ?.Element("summary");
            return summary == null ? string.Empty : Regex.Replace(summary.Value, @"\s+", " ");
        }
    }
}

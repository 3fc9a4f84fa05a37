using System;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Xml.Linq;

namespace Ixvatro.Biml.Extensions
{
   /// <summary>
   /// Contains extension methods for common strings.
   /// </summary>
   public static class StringExtensions
   {
      /// <summary>
      /// Safely converts a string to an escaped XML string, based on the rules provided by <see cref="SecurityElement.Escape(string)"/>.
      /// </summary>
      /// <remarks>If the provided string is null, this method will return a null result.</remarks>
      /// <param name="value">String to escape.</param>
      /// <returns>XML-escaped string.</returns>
      public static string XmlEscape(this string value)
      {
         // A null input gives a null result rather than an empty string.
         if (value == null)
            return null;

         return SecurityElement.Escape(value);
      }

      /// <summary>
      /// Safely converts an XML string to the original string value, based on the rules provided by <see cref="SecurityElement.Escape(string)"/>.
      /// </summary>
      /// <remarks>This method is not guaranteed to unescape XML in all cases. It is best effort, null returning.</remarks>
      /// <param name="value">XML string to unescape.</param>
      /// <returns>Unescaped XML string, otherwise null.</returns>
      public static string XmlUnescape(this string value)
      {
         if (value == null)
            return null;

         // Best effort, if SecurityElement can parse it, return the Text of what it parsed.
         try
         {
            // The first attempt treats the whole value as one XML element and returns its text. A
            // parse exception is swallowed so the second attempt runs.
            var element = SecurityElement.FromString(value);
            if (element != null)
               return element.Text;
         }
         catch (Exception)
         {
         }

         // The second attempt wraps the value in an element so entity references in bare text are
         // decoded, e.g. "a &amp; b" becomes "a & b". Any child elements contribute their
         // concatenated text.
         try
         {
            // Linq Encodes &, ", < or > as &amp; &quot; &lt; or &gt;
            return XDocument.Parse(string.Format(CultureInfo.InvariantCulture, "<test>{0}</test>", value)).Elements().First().Value;
         }
         catch (Exception)
         {
         }

         // The result is null when neither attempt could parse the value.
         return null;
      }

      /// <summary>
      /// Make the supplied name SSIS safe by replacing /\:[].= with _ characters.
      /// </summary>
      /// <param name="name">Name to check for any unsafe characters.</param>
      /// <returns>If the name is null null is returned, otherwise an SSIS safe name.</returns>
      public static string MakeSsisSafe(this string name)
      {
         if (name == null)
            return null;

         // Each of / \ : [ ] . = becomes one underscore, and white space is trimmed only
         // afterwards. For example, "dbo.[My Table]" becomes "dbo__My Table_" and the inner space
         // is kept.
         return name
            .Replace("/", "_")
            .Replace("\\", "_")
            .Replace(":", "_")
            .Replace("[", "_")
            .Replace("]", "_")
            .Replace(".", "_")
            .Replace("=", "_")
            .Trim();
      }
   }
}

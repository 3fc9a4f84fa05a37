/*
 * Writes JSON text for model property lists into a caller-supplied StringBuilder, choosing each
 * item's shape by which name-value interface it implements. ProcessJsonPropertyList handles a
 * top-level list and passes nested collections to ProcessJsonProperties, which recurses into
 * further collections. Other providers write themselves through GetJson and receive the include
 * and camelCase flags unchanged. Each comma is written before its item from a local flag, so no
 * separator state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    /// <summary>
    /// Provides methods to help generate the JSON (Javascript Object Notation) definitions of nodes and properties.
    /// </summary>
    public static class JsonEmitter
    {
        /// <summary>
        /// Writes the items in order, wrapping collections in brackets and other items in braces;
        /// the caller supplies any enclosing brackets or braces.
        /// </summary>
        public static void ProcessJsonPropertyList(StringBuilder builder, bool includeItemNames, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections, IEnumerable<IGetJsonProvider> propertyList)
        {
            // Set after every item, so every item except the first is prefixed with a comma.
            bool addComma = false;

            foreach (IGetJsonProvider property in propertyList)
            {
                INameValueMapping nameValueMappingProvider = property as INameValueMapping;
                INameValueMappingProvider mappingProvider = property as INameValueMappingProvider;
                INameValueMappingCollection nameValueMappingProviderCollection = property as INameValueMappingCollection;

                // Collections are tested first, so an item that implements several of these
                // interfaces is written as an array.
                if (nameValueMappingProviderCollection != null)
                {
                    // The collection's name is written as a key even when includeItemNames is
                    // false.
                    builder.AppendFormat("{0}\"{1}\": [", addComma ? "," : string.Empty, nameValueMappingProviderCollection.Name);

                    // Inside the array, "name" entries are dropped, nameless nested providers get
                    // their own braces, and each named pair becomes a one-key object.
                    ProcessJsonProperties(builder, false, true, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, nameValueMappingProviderCollection.Properties, true);

                    builder.AppendLine("]");

                    addComma = true;
                }
                else if (nameValueMappingProvider != null)
                {
                    string json = Utility.GetJsonValue(nameValueMappingProvider);

                    if (includeItemNames && !string.IsNullOrEmpty(nameValueMappingProvider.Name))
                    {
                        builder.AppendFormat("{0}\"{1}\": {2}", addComma ? "," : string.Empty, nameValueMappingProvider.Name, json);
                        addComma = true;
                    }
                    else
                    {
                        builder.AppendFormat("{0} {1}", addComma ? "," : string.Empty, json);
                        addComma = true;
                    }
                }
                else if (mappingProvider != null)
                {
                    bool itemNamed = includeItemNames && !string.IsNullOrEmpty(mappingProvider.Name);

                    if (itemNamed)
                    {
                        builder.AppendFormat("{0}\"{1}\": {{", addComma ? "," : string.Empty, mappingProvider.Name);
                    }
                    else
                    {
                        builder.AppendFormat("{0}{{", addComma ? "," : string.Empty);
                    }

                    // Passed below as includeNameProperty: a nested "name" entry is kept when this
                    // item has no key, or when its value differs from the item's Name. For
                    // example, Name "Orders" with includeItemNames true and a child name "Orders"
                    // writes "Orders": { ... } without repeating it, while a child name "Sales" is
                    // kept.
                    var addLineBreakings = !itemNamed;
                    var childNameValueMapping = mappingProvider.Properties.OfType<INameValueMapping>().ToList().FirstOrDefault(x => x.Name == "name");

                    if (childNameValueMapping != null && mappingProvider.Name != childNameValueMapping.Value)
                        addLineBreakings = true;

                    ProcessJsonProperties(builder, addLineBreakings, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, mappingProvider.Properties, false);
                    addComma = true;
                    builder.AppendLine("}");
                }
                else
                {
                    // For any other provider, a key is written only when includeItemNames is set
                    // and the item also implements INamedItem; the body comes from its own
                    // GetJson.
                    INamedItem namedProperty = property as INamedItem;
                    if (includeItemNames && namedProperty != null)
                    {
                        builder.AppendFormat("{0}\"{1}\": {{", addComma ? "," : string.Empty, namedProperty.Name);
                    }
                    else
                    {
                        builder.AppendFormat("{0}{{", addComma ? "," : string.Empty);
                    }

                    bool ignore = false;
                    property.GetJson(builder, null, ref ignore, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
                    addComma = true;

                    builder.AppendLine("}");
                }
            }
        }

        /// <summary>
        /// Writes a non-generic collection's entries without enclosing brackets and recurses into
        /// nested collections. Returns false for an empty collection or one whose entries were all
        /// skipped as "name" entries, otherwise true.
        /// </summary>
        public static bool ProcessJsonProperties(StringBuilder builder, bool includeNameProperty, bool includeBracesForNamelessNestedProperties, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections, System.Collections.ICollection nameValueMappingCollection, bool includeExtraBraces)
        {
            bool addComma = false;

            foreach (var property in nameValueMappingCollection)
            {
                bool ignore = false;

                INameValueMappingCollection mappingProviderCollection = property as INameValueMappingCollection;
                INameValueMapping nameValueMappingProvider = property as INameValueMapping;
                INameValueMappingProvider mappingProvider = property as INameValueMappingProvider;

                if (mappingProviderCollection != null)
                {
                    // The key is left out when the collection's name is null or whitespace, which
                    // leaves a bare nested array.
                    builder.AppendFormat("{0} {1} [", addComma ? "," : string.Empty, string.IsNullOrWhiteSpace(mappingProviderCollection.Name) ? string.Empty : ("\"" + mappingProviderCollection.Name + "\": "));

                    ProcessJsonProperties(builder, false, true, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, mappingProviderCollection.Properties, true);

                    builder.AppendLine("]");
                }
                else if (nameValueMappingProvider != null)
                {
                    // "name" entries are matched case-insensitively and skipped before the comma
                    // flag is set, so the next entry gets no extra separator.
                    if (includeNameProperty == false && string.Equals(nameValueMappingProvider.Name, "name", StringComparison.OrdinalIgnoreCase))
                        continue;

                    string json = Utility.GetJsonValue(nameValueMappingProvider);

                    if (string.IsNullOrEmpty(nameValueMappingProvider.Name))
                    {
                        builder.AppendFormat("{0} {1}", addComma ? "," : string.Empty, json);
                        addComma = true;
                    }
                    else
                    {
                        // With extra braces, each pair becomes its own object and the comma goes
                        // before the brace rather than before the key; for pairs a then b this
                        // writes { "a": ... } followed by , { "b": ... }, each ending with a line
                        // break.
                        if (includeExtraBraces)
                            builder.AppendFormat("{0} {{", addComma ? "," : string.Empty);

                        builder.AppendFormat("{0}\"{1}\": {2}", addComma && !includeExtraBraces ? "," : string.Empty, nameValueMappingProvider.Name, json);
                        addComma = true;

                        if (includeExtraBraces)
                            builder.AppendLine("}");
                    }
                }
                else if (mappingProvider != null)
                {
                    if (includeNameProperty == false && string.Equals(mappingProvider.Name, "name", StringComparison.OrdinalIgnoreCase))
                        continue;

                    // A named provider opens a keyed object. A nameless one gets bare braces only
                    // when includeBracesForNamelessNestedProperties is set; otherwise its members
                    // go straight into the enclosing object.
                    if (!string.IsNullOrEmpty(mappingProvider.Name))
                    {
                        builder.AppendFormat("{0}\"{1}\": {{", addComma ? "," : string.Empty, mappingProvider.Name);
                    }
                    else if (includeBracesForNamelessNestedProperties)
                    {
                        builder.AppendFormat("{0}{{", addComma ? "," : string.Empty);
                    }

                    // The entry must also implement IGetJsonProvider, or this cast throws.
                    IGetJsonProvider p = (IGetJsonProvider)property;
                    p.GetJson(builder, null, ref ignore, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);

                    // Closes the brace under the same condition that opened it, keeping braces
                    // balanced.
                    if (!string.IsNullOrEmpty(mappingProvider.Name) || includeBracesForNamelessNestedProperties)
                        builder.AppendLine("}");
                }

                // Reached by every entry not skipped as "name", including collection entries,
                // whose branch does not set the flag itself.
                addComma = true;
            }

            return addComma;
        }
    }
}

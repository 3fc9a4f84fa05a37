/*
 * Turns JSON text into a canonical form: it parses the text, sorts the properties of every object
 * by name at every depth, and writes the result indented. Any failure, such as invalid or null
 * input, is returned as a string starting with "error: " instead of being thrown. Date parsing is
 * off on both reads, so date-looking strings come out exactly as they went in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixvatro.Utility.Json
{
    public static class JsonHelpers
    {
        public static string NormalizeJson(string json)
        {
            try
            {
                var sourceReader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
                var parsedSourceJson = JToken.ReadFrom(sourceReader);
                // As in JToken.Parse, text after the value other than a comment throws.
                while (sourceReader.Read()) { }
                // For example, {"b":1,"a":[{"d":2,"c":3}]} becomes {"a":[{"c":3,"d":2}],"b":1}
                // before indenting.
                var parsedTargetJson = NormalizeToken(parsedSourceJson);
                var sourceJson = JsonConvert.SerializeObject(parsedTargetJson);

                using (var stringReader = new StringReader(sourceJson))
                using (var stringWriter = new StringWriter())
                {
                    // The compact serialized text is read again and copied token by token into an
                    // indented writer.
                    var jsonReader = new JsonTextReader(stringReader) { DateParseHandling = DateParseHandling.None };
                    var jsonWriter = new JsonTextWriter(stringWriter) { Formatting = Formatting.Indented };
                    jsonWriter.WriteToken(jsonReader);
                    return stringWriter.ToString();
                }
            }
            catch (Exception e)
            {
                // Callers must check for this prefix, because no exception leaves this method.
                return "error: " + e.ToString();
            }
        }

        public static JToken NormalizeToken(JToken token)
        {
            if (token is JObject obj) {
                List<JProperty> properties = new List<JProperty>(obj.Properties());
                // string.CompareTo uses the current culture, so the key order can depend on the
                // culture of the running thread.
                properties.Sort(delegate (JProperty x, JProperty y) { return x.Name.CompareTo(y.Name); });
                var newObj = new JObject();
                foreach (JProperty property in properties) {
                    newObj.Add(property.Name, JsonHelpers.NormalizeToken(property.Value));
                }
                return newObj;
            }

            if (token is JArray array) {
                for (int i = 0; i < array.Count; ++i) {
                    // Arrays keep their element order and are changed in place, while objects are
                    // rebuilt as new instances.
                    array[i] = NormalizeToken(array[i]);
                }

                return array;
            }

            // Primitive values and other token types are returned unchanged.
            return token;
        }
    }
}

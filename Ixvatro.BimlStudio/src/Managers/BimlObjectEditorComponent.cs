/*
 * Plain data holders for a web-hosted editor. ChangeEvent maps camelCase JSON keys onto its
 * properties through Newtonsoft attributes. NodePath carries a scoped name, type name and
 * expression as public fields. BimlObjectEditorWebComponent groups a browser host, view model,
 * root node, names and an initialization flag. None of these types holds logic, so their behavior
 * depends on the code that fills and reads them.
 */
namespace Ixvatro.BimlStudio.Managers
{
    using System;
    using Ixvatro.BimlStudio.ViewModels.Documentation;
    using Ixvatro.Languages.Biml;
    using Ixvatro.WebComponentHost.Server.Wrappers;
    using Newtonsoft.Json;

    [JsonObject]
    internal class ChangeEvent
    {
        [JsonProperty("scopedName")]
        public string ScopedName { get; set; }

        [JsonProperty("expression")]
        public String Expression { get; set; }
        
        [JsonProperty("type")]
        public string Type { get; set; }
        
        [JsonProperty("propertyName")]
        public string PropertyName { get; set; }
        
        [JsonProperty("value")]
        public string Value { get; set; }
        
        [JsonProperty("valueType")]
        public string ValueType { get; set; }

        /// <summary>
        /// Newtonsoft parses this from standard GUID text, and text it cannot parse makes
        /// deserialization throw.
        /// </summary>
        [JsonProperty("guid")]
        public Guid Guid { get; set; }
    }

    internal class NodePath
    {
        public string ScopedName;
        public string TypeName;
        public string Expression;
    }

    internal class BimlObjectEditorWebComponent
    {
        public WpfBrowserHost Host;
        public IWebBrowserUserInterfaceViewModel ViewModel;
        public AstNode RootNode;
        public string Name;
        public string Component;
        /// <summary>
        /// A new instance starts with this flag false.
        /// </summary>
        public bool IsInitialized;
    }
}

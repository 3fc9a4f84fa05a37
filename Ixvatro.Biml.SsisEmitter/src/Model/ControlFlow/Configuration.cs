using System;
using System.Reflection;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    /// <summary>
    /// Abstract base for package configurations (DTS:Configuration). CreateConfiguration builds the
    /// concrete node, Configuration2008 or Configuration2012, chosen by the context's SsisVersion.
    /// The settings themselves are DTS properties.
    /// </summary>
    public abstract class Configuration : PropertyProvider
    {
        protected Configuration(IFrameworkItem parentItem) : base(parentItem)
        {
        }

        #region Factory Methods

        /// <summary>
        /// The element is not read; the variant depends only on the context's SSIS version.
        /// </summary>
        public static Configuration CreateConfiguration(IFrameworkItem parentItem, object context, XElement element)
        {
            return CreateConfiguration(parentItem, context);
        }

        public static Configuration CreateConfiguration(IFrameworkItem parentItem, object context)
        {
            if (!(context is Context ssisContext))
            {
                throw new ArgumentException(string.Format("{0} is an invalid context. Expected {1}", context != null ? context.GetType().FullName : "Null", typeof(Context).FullName), "context");
            }

            if (ssisContext.SsisVersion < SsisVersion.Ssis2012)
            {
                return new Configuration2008(parentItem);
            }

            return new Configuration2012(parentItem);
        }

        #endregion

        /// <summary>
        /// The values a configuration leaves out when they are unchanged: an empty description,
        /// creation name and variable.
        /// </summary>
        protected void PopulateDefaultValues(SsisVersion ssisVersion)
        {
            DefaultValues["CreationName"] = string.Empty;
            DefaultValues["Description"] = string.Empty;
            DefaultValues["ConfigurationVariable"] = string.Empty;
        }

        public override string GetSchemaLocalName()
        {
            return "DTS:Configuration";
        }

        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            return PropertyProvider.GetReflectionInfoFromXmlParsePath(input);
        }

        public static new object GetDefaultValue(string propertyName)
        {
            return PropertyProvider.GetDefaultValue(propertyName);
        }

        public static new T GetDefaultValue<T>(string propertyName)
        {
            return (T)GetDefaultValue(propertyName);
        }
    }
}

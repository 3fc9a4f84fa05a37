/*
 * Wraps a compiled template assembly and the name of its transformation type, and runs that type
 * through the host to produce text. Run creates the transformation in one of two places: inside a
 * fresh monitored application domain when the licensed-feature configuration enables isolation, or
 * otherwise directly in the current domain through GetTextTransformation. Either way the host
 * performs the run, and the transformation's custom output and source-to-output mappings are
 * copied out afterwards. Deriving from MarshalByRefObject lets instances be used by reference
 * across application domain boundaries.
 */
using System;
using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;

using System.Dynamic;

using Ixvatro.Utility.Files;
using Ixvatro.Utility.LicenseKeys;

namespace Ixvatro.Utility.TextTemplating.Engine
{
    public class CompiledTemplate : MarshalByRefObject
    {
        public ITextTemplatingEngineHost Host { get; private set; }

        public string SourceCode { get; private set; }

        public Assembly Assembly { get; private set; }

        public string TypeName { get; private set; }

        public CompiledTemplate(ITextTemplatingEngineHost host, Assembly assembly, string sourceCode, string typeName)
        {
            this.Host = host;
            this.Assembly = assembly;
            this.TypeName = typeName;
            this.SourceCode = sourceCode;
        }

        /// <summary>
        /// Convenience overload that discards the custom output the other overload produces.
        /// </summary>
        public String Run(out TranslatedTextMappings sourceToTransformedMappings)
        {
            dynamic o;
            return Run(out o, out sourceToTransformedMappings);
        }

        /// <summary>
        /// Returns null text and null mappings when no assembly is loaded or no transformation was
        /// created. customOutput is never null on return, because an empty ExpandoObject replaces a
        /// null one.
        /// </summary>
        public String Run(out dynamic customOutput, out TranslatedTextMappings sourceToTransformedMappings)
        {
            string resultValue = null;
            customOutput = null;
            sourceToTransformedMappings = null;
            if (this.Assembly != null)
            {
                var configurationServer = LicensedFeatureManager.GetInstance();

                if (configurationServer.EnableAppDomainIsolation)
                {
                    Path.GetDirectoryName(this.Assembly.Location);

                    // A uniquely named domain is created for each run, using the engine permission
                    // set and the default user-code limits, and inheriting the current domain's
                    // evidence and setup.
                    var noTrustUntrustedCodeAppDomain = new Ixvatro.Utility.AppDomain.MonitoredAppDomain("BCS_Untrusted_" + Guid.NewGuid().ToString(),
                        Ixvatro.Utility.AppDomain.CommonPermissionSets.BimlEngine,
                        Ixvatro.Utility.AppDomain.AppDomainLimits.UserCodeDefault,
                        (Ixvatro.Utility.RemoteExecution.RemoteExecutionCallProxy)null,
                        System.AppDomain.CurrentDomain.Evidence,
                        System.AppDomain.CurrentDomain.SetupInformation
                        )
                    {
                        Trust = "None",
                        Purpose = "UserCode",
                        UserCount = 1
                    };

                    try
                    {
                        var textTransformation = noTrustUntrustedCodeAppDomain.CreateInstanceFromAndUnwrap<TextTransformation>(this.Assembly.GetType(this.TypeName));
                        // The host must be assigned before Host.Run, because the host runs this
                        // instance and the object created in the other domain starts without one.
                        textTransformation.Host = this.Host;

                        resultValue = this.Host.Run(textTransformation);

                        customOutput = textTransformation.CustomOutput;
                        sourceToTransformedMappings = textTransformation.SourceToTransformedMappings;
                    }
                    finally
                    {
                        // Unloading in finally discards the isolated domain even when the run
                        // throws, so each domain lives only for this call.
                        noTrustUntrustedCodeAppDomain.Unload();
                    }
                }
                else
                {
                    var textTransformation = this.GetTextTransformation();

                    if (textTransformation != null)
                    {
                        resultValue = this.Host.Run(textTransformation);

                        customOutput = textTransformation.CustomOutput;
                        sourceToTransformedMappings = textTransformation.SourceToTransformedMappings;
                    }
                }
            }

            if (customOutput == null)
            {
                customOutput = new ExpandoObject();
            }

            return resultValue;
        }

        public TextTransformation GetTextTransformation()
        {
            // Throws if the assembly is null, if the type is not found, or if the type does not
            // derive from TextTransformation.
            var textTransformation = (TextTransformation)Activator.CreateInstance(this.Assembly.GetType(this.TypeName));

            textTransformation.Host = this.Host;

            return textTransformation;
        }
    }
}

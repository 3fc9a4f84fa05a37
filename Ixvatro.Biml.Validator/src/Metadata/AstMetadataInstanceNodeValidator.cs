/*
 * Runs validation code defined for a metadata model against one of its instances. Validate picks
 * an assembly: either the first one loaded from a precompiled package root, or one compiled at run
 * time from the C# code files of the model's dynamic language objects. It then finds the class
 * named by the model's EffectiveDynamicObjectClassFullName, calls its public static Load with the
 * instance node, and calls the returned object's public Validate method with the reporter. The
 * compiled assembly, its build time and its namespace are kept in static fields shared by every
 * call, and they are rebuilt only when the dynamic objects report a newer build time.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Utility;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Utility.TextTemplating.Hosts;

namespace Ixvatro.Biml.Validator.Validators.Metadata
{   
    internal static class AstMetadataInstanceNodeValidator
    {
        /// <summary>
        /// Null until a compile succeeds, and set back to null when there are no code files or when
        /// any step of the getter throws.
        /// </summary>
        private  static Assembly _cachedValidatorAssembly = null;
        /// <summary>
        /// Build time of the dynamic objects at the last successful compile; a newer build time
        /// forces a recompile.
        /// </summary>
        private static DateTime _cachedValidatorAssemblyBuildDateTime = DateTime.MinValue;
        /// <summary>
        /// Namespace wrapped around every compiled code file; Validate must add it as a prefix when
        /// looking up types in the compiled assembly.
        /// </summary>
        private static string _temporaryNamespace = null;

        private static Assembly ValidatorAssembly
        {
            get
            {
                try
                {
                    var mmDynamicObjectManager =
                        DynamicObjectManager.GetInstance(typeof(AstMetadataModelNode).Assembly);

                    // When no manager is found, the cached assembly, possibly null, is returned
                    // unchanged.
                    if (mmDynamicObjectManager != null)
                    {
                        // A null cache also forces a compile, so after a failed compile the next
                        // access tries again even though the stored build time was not updated.
                        if (_cachedValidatorAssembly == null ||
                            (mmDynamicObjectManager.DynamicLanguageObjectsAssemblyBuildDateTime>_cachedValidatorAssemblyBuildDateTime))
                        {
                            var codeFiles = mmDynamicObjectManager.GetDynamicLanguageObjectCodeFiles("cs");
                            if (codeFiles != null && codeFiles.Count > 0)
                            {
                                // The leading letter keeps the namespace a valid C# identifier,
                                // since the 32 hex digits of the GUID may begin with a digit.
                                _temporaryNamespace = "z" + Guid.NewGuid().ToString("N");
                                var referencedAssemblies = new[]
                                {
                                    typeof(Uri).Assembly.Location,
                                    typeof(System.Linq.Enumerable).Assembly.Location, // System.Core (Mono's lacks EventSchemaTraceListener)
                                    typeof(System.Data.DataRow).Assembly.Location, // System.Data
                                    typeof(XmlDocument).Assembly.Location, // System.Xml
                                    typeof(System.Xml.Linq.XDocument).Assembly.Location, // System.Xml.Linq
                                    typeof(System.Windows.Point).Assembly.Location, // WindowsBase
                                    new Uri(typeof(IFrameworkItem).Assembly.CodeBase).LocalPath, // Flow.FlowFramework
                                    new Uri(typeof(AstNode).Assembly.CodeBase).LocalPath, // Biml
                                    new Uri(typeof(Ixvatro.Utility.TextTemplating.TextTransformation).Assembly.CodeBase).LocalPath, // Ixvatro.Utility.TextTransformation
                                    "BimlExtensions.dll",
                                    "BimlCoreLowerer.dll"
                                };
                                // Each code file becomes "namespace z<hex>{ ... }", so a class
                                // My.Model in the code is compiled as z<hex>.My.Model.
                                _cachedValidatorAssembly = ScriptBuilder.GenerateAssembly(codeFiles.Select(i => "namespace " + _temporaryNamespace + "{ " + i + " }").ToArray(), referencedAssemblies);
                                _cachedValidatorAssemblyBuildDateTime = mmDynamicObjectManager.DynamicLanguageObjectsAssemblyBuildDateTime;
                            }
                            else
                            {
                                _cachedValidatorAssembly = null;
                            }
                        }
                    }
                    
                    
                }
                catch (Exception)
                {
                    // Any failure, including the compile itself, leaves no assembly, so Validate
                    // then does nothing for the instance.
                    _cachedValidatorAssembly = null;
                }

                return _cachedValidatorAssembly;
            }
        }


        public static void Validate(ValidationReporter validationReporter, AstMetadataInstanceNode astMetadataInstanceNode, BspcapRoot  bspcapRoot)
        {
            if (astMetadataInstanceNode != null)
            {
                var astMetadataModelNode = astMetadataInstanceNode.MetadataModel;
                if (astMetadataModelNode != null)
                {
                    // determine which assembly to use
                    Assembly validatorAssembly = null;
                    string typeNamePrefix = String.Empty;

                    // A precompiled package takes precedence; its types are looked up by the plain
                    // class name, so the prefix stays empty.
                    if (bspcapRoot != null)
                    {
                        bspcapRoot.LoadAssemblies();
                        validatorAssembly = bspcapRoot.LoadedAssemblies.FirstOrDefault();
                    }

                    // Falls back to the run-time compiled assembly, whose types carry the
                    // temporary namespace.
                    if (validatorAssembly == null)
                    {
                        validatorAssembly = ValidatorAssembly;
                        typeNamePrefix = _temporaryNamespace + ".";
                    }

                    if (validatorAssembly != null)
                    {

                        // The class is looked up by the model's class full name, prefixed with the
                        // temporary namespace for a runtime-compiled assembly. If there is no match, nothing runs.
                        var classType = validatorAssembly.GetType(typeNamePrefix +
                            astMetadataModelNode.EffectiveDynamicObjectClassFullName);

                        if (classType != null)
                        {
                            var loadMethod = classType.GetMethod("Load", BindingFlags.Public | BindingFlags.Static);

                            // Load receives the instance node; a null result means there is
                            // nothing to validate.
                            var obj = loadMethod.Invoke(null, new object[] { astMetadataInstanceNode });

                            if (obj != null)
                            {
                                var validateMethod = classType.GetMethod("Validate", BindingFlags.Public | BindingFlags.Instance);

                                if (validateMethod != null)
                                {
                                    try
                                    {
                                        validateMethod.Invoke(obj, new object[] {validationReporter});
                                    }
                                    catch (Exception e)
                                    {
                                        // Because Validate is called through reflection, the
                                        // caught exception wraps the one thrown by the validator;
                                        // its full text, including the inner exception and stack
                                        // trace, is reported as an Error on the model node.
                                        validationReporter.Report(astMetadataModelNode, Severity.Error, String.Format(CultureInfo.InvariantCulture, "Error in validator code: {0}", e.ToString()));
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

    }
}

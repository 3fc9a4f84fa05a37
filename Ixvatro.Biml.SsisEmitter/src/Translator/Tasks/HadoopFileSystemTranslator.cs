/*
 * Converts a Biml Hadoop file system task node into an SSIS executable whose object data is a
 * HadoopFileSystemTask element. Translate checks the third-party feature license first, then
 * passes matching nodes to the private builder. The builder picks its attributes by the node's
 * operation: Upload, Download and Delete each add their own set. Optional settings are written
 * only when they differ from their defaults.
 */
namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    using AstNode = Ixvatro.Languages.Biml.AstNode;
    using System.IO;
    using System.Xml.Linq;
    using Ixvatro.Biml.SsisEmitter.Model;
    using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
    using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
    using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.Connection;
    using Ixvatro.Languages.Biml.Task;
    using Ixvatro.Utility;
    using Ixvatro.Utility.Extensions;
    using Ixvatro.Utility.Logging;
    using Ixvatro.Utility.LicenseKeys;
    using Ixvatro.Utility.Xml;

    /// <summary>
    /// Translates a Biml HadoopFileSystemTask node into SSIS 
    /// </summary>
    internal static class HadoopFileSystemTranslator
    {
        /// <summary>
        /// Adds support for Biml Hadoop File System Tasks
        /// 
        /// Biml --> Ssis
        /// </summary>
        [AstToSsisTranslator(typeof(AstHadoopFileSystemTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, IR.Context context)
        {
            // The license check runs before the node type is tested, so any call throws while the
            // feature is disabled.
            if (!LicensedFeatureManager.GetInstance().EnableThirdPartySsisTasksAndComponents)
            {
                throw new UnlicensedFeatureAccessException("HadoopFileSystem", "Use CustomTask syntax or acquire an upgraded license key.");
            }

            // Any other node type yields null.
            if (node is AstHadoopFileSystemTaskNode t)
            {
                return TranslateHadoopFileSystemTask(t, parentItem, context);
            }

            return null;
        }

        /// <summary>
        /// Translation method
        /// </summary>
        private static IExecutable TranslateHadoopFileSystemTask(AstHadoopFileSystemTaskNode node, IFrameworkItem parentItem, IR.Context context)
        {
            LogEvent logEvent = null;

            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", "AstHadoopFileSystemTaskNode", node.ScopedName);

                // The creation name and task contact are passed explicitly, and the same creation
                // name is then set as the executable type.
                IExecutable ssisTask = ExecutableTranslator.TranslateTaskNode(node, "HadoopFileSystemTask", "Hadoop File System Task; (C) Microsoft Corporation; All Rights Reserved", parentItem, context);
                ssisTask.ExecutableType = "HadoopFileSystemTask";

                // The element starts empty. If the operation matches none of the three branches,
                // it is still emitted with no attributes.
                XElement task = new XElement("HadoopFileSystemTask");

                // Upload writes the local file connection and the Hadoop connection as looked-up
                // ids, and the destination path and type as the Hadoop side.
                if (node.Operation == HadoopFileSystemOperationType.Upload)
                {
                    task.Add(new XAttribute("LocalFilePathId", Utility.LookupConnection(context, parentItem, node.FileConnection.Name)));
                    task.Add(new XAttribute("HadoopConnectionId", Utility.LookupConnection(context, parentItem, node.HadoopConnection.Name)));
                    // XAttribute writes the enum value by its member name.
                    task.Add(new XAttribute("Operation", node.Operation));

                    // These flags are written only when true, as "true", so false leaves the
                    // attribute out entirely.
                    if (node.IsRecursive)
                    {
                        task.Add(new XAttribute("IsRecursive", node.IsRecursive));
                    }
                    
                    if (node.OverwriteDestination)
                    {
                        task.Add(new XAttribute("IsOverwrite", node.OverwriteDestination));
                    }

                    // The timeout is written only when it differs from the node's default value,
                    // so a default timeout leaves no attribute.
                    if (node.TimeoutInMinutes != AstHadoopFileSystemTaskNode.TimeoutInMinutesDefaultValue)
                    {
                        task.Add(new XAttribute("TimeoutInMin", node.TimeoutInMinutes));
                    }
                    
                    task.Add(new XAttribute("HadoopFilePath", node.DestinationFilePath));
                    task.Add(new XAttribute("HadoopFileType", node.DestinationHadoopFileType));
                }

                // Download writes the same connection and flag attributes as Upload, but takes the
                // Hadoop path and type from the source settings.
                if (node.Operation == HadoopFileSystemOperationType.Download)
                {
                    task.Add(new XAttribute("LocalFilePathId", Utility.LookupConnection(context, parentItem, node.FileConnection.Name)));
                    task.Add(new XAttribute("HadoopConnectionId", Utility.LookupConnection(context, parentItem, node.HadoopConnection.Name)));
                    task.Add(new XAttribute("Operation", node.Operation));

                    if (node.IsRecursive)
                    {
                        task.Add(new XAttribute("IsRecursive", node.IsRecursive));
                    }

                    if (node.OverwriteDestination)
                    {
                        task.Add(new XAttribute("IsOverwrite", node.OverwriteDestination));
                    }

                    if (node.TimeoutInMinutes != AstHadoopFileSystemTaskNode.TimeoutInMinutesDefaultValue)
                    {
                        task.Add(new XAttribute("TimeoutInMin", node.TimeoutInMinutes));
                    }
                    
                    task.Add(new XAttribute("HadoopFilePath", node.SourceFilePath));
                    task.Add(new XAttribute("HadoopFileType", node.SourceHadoopFileType));
                }

                // Delete needs no file connection and no recursive or overwrite flags. The
                // destination path and type go under the HadoopDest names, while the source path
                // and type still fill HadoopFilePath and HadoopFileType.
                if (node.Operation == HadoopFileSystemOperationType.Delete)
                {
                    task.Add(new XAttribute("HadoopDestFilePath", node.DestinationFilePath));
                    task.Add(new XAttribute("HadoopDestFileType", node.DestinationHadoopFileType));
                    task.Add(new XAttribute("HadoopConnectionId", Utility.LookupConnection(context, parentItem, node.HadoopConnection.Name)));
                    task.Add(new XAttribute("Operation", node.Operation));

                    if (node.TimeoutInMinutes != AstHadoopFileSystemTaskNode.TimeoutInMinutesDefaultValue)
                    {
                        task.Add(new XAttribute("TimeoutInMin", node.TimeoutInMinutes));
                    }
                    
                    task.Add(new XAttribute("HadoopFilePath", node.SourceFilePath));
                    task.Add(new XAttribute("HadoopFileType", node.SourceHadoopFileType));
                }

                // The element is wrapped as UnencodedXml and becomes the executable's object data.
                ssisTask.ObjectData = new UnencodedXml(task);

                return ssisTask;
            }
            finally
            {
                // Ends the log event on both return and exception.
                logEvent.LogEnd();
            }
        }
    }
}

/*
 * Builds the design-time layout XML for an SSIS package (version 11 and later) from the Biml tree
 * below a package node. GetDesignTimeProperties scans the package's descendants once for each node
 * kind. It groups annotation nodes by their nearest event handler, or by the package when there is
 * none, and collects labelled task-flow and data-flow paths. It then writes an Objects root whose
 * children come from EmitTopLevelObject, which wraps EmitSsisAnnotation output in a GraphLayout
 * sized by GetCapacity with the needed namespace bindings, and from the precedence-constraint and
 * pipeline-path emitters. The result is a string, or null when there is nothing to write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvatro.Languages.Biml.Layout;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    /// <summary>
    /// This class is intended to translate annotation information about the design-time properties of 
    /// tasks and containers within packages.
    /// </summary>
    internal static class DesignTimePropertiesTranslator
    {
        /// <summary>
        /// Returns the whole document text, or null when the target version is below 11 or when the
        /// package has no annotation, labelled task-flow path or labelled data-flow path. The
        /// package object comes first, then each event handler, then precedence constraints,
        /// data-flow input paths and output overrides. A version of 11 or higher that GetVersion
        /// does not list makes it throw.
        /// </summary>
        public static string GetDesignTimeProperties(Ixvatro.Biml.SsisEmitter.IR.Context context, AstPackageNode packageNode)
        {
            #region Sanity checks

            // Versions before 11 get no design-time properties, so GetVersion never sees a version
            // below Version11.
            if (context.SsisVersion < SsisVersion.Version11)
            {
                return null;
            }

            #endregion Sanity checks

            #region Find all of the container top-level containers (e.g., package objects, event handlers)

            // Annotations with no event-handler ancestor belong here and are written under the
            // Package object.
            List<AstSsisAnnotationNode> packageSsisAnnotations = new List<AstSsisAnnotationNode>();
            // Annotations keyed by their nearest event-handler ancestor, so each handler gets its
            // own DtsEventHandler object.
            Dictionary<AstTaskEventHandlerNode, List<AstSsisAnnotationNode>> eventHandlerSsisAnnotations = new Dictionary<AstTaskEventHandlerNode, List<AstSsisAnnotationNode>>();

            // Find all successor tasks to the current package (this finds anything -- including other tasks under event handlers etc.).
            List<AstTaskflowInputPathNode> taskInputPathsWithLabels = packageNode.AllDefinedSuccessors().OfType<AstTaskflowInputPathNode>().Where(i => i.PathAnnotation != default).ToList();

            // Look at all the dataflow paths with labels but no outgoing paths with labels
            List<AstDataflowOutputPathOverrideNode> dataflowOutputOverridesWithLabels = packageNode.AllDefinedSuccessors().OfType<AstDataflowOutputPathOverrideNode>().Where(i => i.PathAnnotation != default).ToList();
            // An input path is dropped when a labelled output override points at the same
            // output-path object, compared by reference. That path is then written once, with the
            // override's label.
            List<AstDataflowInputPathNode> dataflowInputPathsWithLabels = packageNode.AllDefinedSuccessors().OfType<AstDataflowInputPathNode>().Where(i => i.PathAnnotation != default && !dataflowOutputOverridesWithLabels.Any(j => object.ReferenceEquals(j.OutputPath, i.OutputPath))).ToList();

            foreach (var ssisAnnotation in packageNode.AllDefinedSuccessors().OfType<AstSsisAnnotationNode>())
            {
                // The nearest event-handler ancestor decides the owner, so an annotation inside
                // tasks nested in a handler still goes to that handler and not to the package.
                AstTaskEventHandlerNode firstTaskEventHandlerNode = ssisAnnotation.FirstParent<AstTaskEventHandlerNode>();
                if (firstTaskEventHandlerNode == null)
                {
                    packageSsisAnnotations.Add(ssisAnnotation);
                    continue;
                }

                List<AstSsisAnnotationNode> ssisAnnotations = null;
                // The list is created with a handler's first annotation, and later annotations of
                // the same handler are appended to it.
                if (!eventHandlerSsisAnnotations.TryGetValue(firstTaskEventHandlerNode, out ssisAnnotations))
                {
                    ssisAnnotations = new List<AstSsisAnnotationNode>();
                    eventHandlerSsisAnnotations.Add(firstTaskEventHandlerNode, ssisAnnotations);
                }

                ssisAnnotations.Add(ssisAnnotation);
            }

            #endregion Find all of the container top-level containers (e.g., package objects, event handlers)

            #region If there are any annotations, create a new file with the annotation results

            // Only output the design-time properties file if there are one or more annotations in the package
            if (packageSsisAnnotations.Count > 0 ||
                eventHandlerSsisAnnotations.Count > 0 ||
                taskInputPathsWithLabels.Count > 0 || 
                dataflowInputPathsWithLabels.Count > 0 ||
                dataflowOutputOverridesWithLabels.Count > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine(@"<?xml version=""1.0""?>");
                stringBuilder.AppendLine(@"<!--This CDATA section contains the layout information of the package. The section includes information such as (x,y) coordinates, width, and height.-->");
                stringBuilder.AppendLine(@"<!--If you manually edit this section and make a mistake, you can delete it. -->");
                stringBuilder.AppendLine(@"<!--The package will still be able to load normally but the previous layout information will be lost and the designer will automatically re-arrange the elements on the design surface.-->");
                stringBuilder.AppendLine("<Objects");
                // The Version attribute comes from GetVersion: for example, Version12 gives sql12
                // and Version14 gives 8.
                stringBuilder.AppendLine("  Version=\"" + GetVersion(context.SsisVersion) + "\">");
                stringBuilder.AppendLine("  <!--Each node below will contain properties that do not affect runtime behavior.-->");

                if (packageSsisAnnotations.Count > 0)
                {
                    // The Package element is written only when the package itself owns
                    // annotations; labelled paths alone do not produce it.
                    EmitTopLevelObject(context, stringBuilder, "Package", packageNode, packageSsisAnnotations);
                }

                // Every key here has at least one annotation, because a list is created only when
                // an annotation is being added.
                foreach (var kvp in eventHandlerSsisAnnotations)
                {
                    EmitTopLevelObject(context, stringBuilder, "DtsEventHandler", kvp.Key, kvp.Value);
                }

                foreach(AstTaskflowInputPathNode taskInputPath in taskInputPathsWithLabels)
                {
                    EmitPrecendenceConstraint(stringBuilder, taskInputPath);
                }

                foreach (AstDataflowInputPathNode dataflowInputPath in dataflowInputPathsWithLabels)
                {
                    EmitDataflowAnnotation(stringBuilder, dataflowInputPath);
                }

                foreach (AstDataflowOutputPathOverrideNode dataflowOutputOverride in dataflowOutputOverridesWithLabels)
                {
                    EmitDataflowAnnotation(stringBuilder, dataflowOutputOverride);
                }

                stringBuilder.Append("</Objects>");
                return stringBuilder.ToString();
            }

            #endregion If there are any annotations, create a new file with the annotation results
            
            return null;
        }

        /// <summary>
        /// Maps a version to the Version attribute text. Versions 13 to 15 share one value, and any
        /// other version throws.
        /// </summary>
        static string GetVersion(Ixvatro.Languages.Biml.Platform.SsisVersion ssisVersion)
        {
            switch (ssisVersion)
            {
                case Ixvatro.Languages.Biml.Platform.SsisVersion.Version11:
                    return "sql11";
                case Ixvatro.Languages.Biml.Platform.SsisVersion.Version12:
                    return "sql12";
                case Ixvatro.Languages.Biml.Platform.SsisVersion.Version13:
                    return "8";
                case Ixvatro.Languages.Biml.Platform.SsisVersion.Version14:
                    return "8";
                case Ixvatro.Languages.Biml.Platform.SsisVersion.Version15:
                    return "8";
                default:
                    throw new Exception("SSIS package annotations are not supported for this version of SSIS (" + ssisVersion.ToString() + ")");
            }
        }

        /// <summary>
        /// Determine an approximate capacity of the XML file. 
        /// An exact capacity is not needed, but a higher than necessary capacity will result in ugly, but no functional impact to SSIS. 
        /// </summary>
        static long GetCapacity(int annotationCount)
        {
            // Starts at 4 and doubles while below the count: a count of 0 to 4 stays at 4, 5 gives
            // 8, and 10 goes 4, 8, 16 and returns 16.
            long capacity = 4;

            // The positive test stops the loop if a shift ever overflows into the sign bit; the
            // negative result is then replaced by 4 below.
            while (capacity < annotationCount && capacity > 0)
            {
                capacity = capacity << 1; // double capacity...
            }

            if (capacity < 0)
            {
                return 4;
            }
            else
            {
                return capacity;
            }
        }

        /// <summary>
        /// Writes one Package or DtsEventHandler element named by the container's RefId, holding a
        /// GraphLayout with one AnnotationLayout per annotation. The namespace set is chosen once
        /// for the whole list. If any annotation carries font info, the mssge and av prefixes are
        /// declared, because EmitSsisAnnotation then writes mssge:FontInfo and
        /// av:TextDecorationCollection elements.
        /// </summary>
        static void EmitTopLevelObject(Ixvatro.Biml.SsisEmitter.IR.Context context, StringBuilder builder, string objectType, AstContainerTaskBaseNode containerTaskBaseNode, List<AstSsisAnnotationNode> ssisAnnotations)
        {
            builder.AppendLine("  <" + objectType);
            builder.AppendLine("    design-time-name=\"" + containerTaskBaseNode.RefId + "\">");
            builder.AppendLine("    <LayoutInfo>");
            builder.AppendLine("      <GraphLayout");
            long capacity = GetCapacity(ssisAnnotations.Count);

            // Add the namespace bindings if they are needed...
            if (ssisAnnotations.Any(HasFontInfo))
            {
                builder.AppendLine("        Capacity=\"" + capacity.ToString() + "\" xmlns=\"clr-namespace:Microsoft.SqlServer.IntegrationServices.Designer.Model.Serialization;assembly=Microsoft.SqlServer.IntegrationServices.Graph\" xmlns:mssge=\"clr-namespace:Microsoft.SqlServer.Graph.Extended;assembly=Microsoft.SqlServer.IntegrationServices.Graph\" xmlns:av=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">");
            }
            else
            {
                // Without font info only the x prefix is declared (the assembly prefix below
                // version 11). EmitSsisAnnotation uses the same version test to pick the matching
                // prefix for its null FontInfo value.
                if (context.SsisVersion >= Ixvatro.Languages.Biml.Platform.SsisVersion.Version11)
                {
                    builder.AppendLine("        Capacity=\"" + capacity.ToString() + "\" xmlns=\"clr-namespace:Microsoft.SqlServer.IntegrationServices.Designer.Model.Serialization;assembly=Microsoft.SqlServer.IntegrationServices.Graph\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">");
                }
                else
                {
                    builder.AppendLine("        Capacity=\"" + capacity.ToString() + "\" xmlns=\"clr-namespace:Microsoft.SqlServer.IntegrationServices.Designer.Model.Serialization;assembly=Microsoft.SqlServer.IntegrationServices.Graph\" xmlns:assembly=\"http://schemas.microsoft.com/winfx/2006/xaml\">");
                }
            }

            foreach (AstSsisAnnotationNode ssisAnnotation in ssisAnnotations)
            {
                EmitSsisAnnotation(context, builder, ssisAnnotation);
            }

            builder.AppendLine("      </GraphLayout>");
            builder.AppendLine("    </LayoutInfo>");
            builder.AppendLine("  </" + objectType + ">");
        }

        /// <summary>
        /// Writes one AnnotationLayout element. Without font info it is self-closing, with FontInfo
        /// set to a null markup value. With font info it opens a child FontInfo element that
        /// carries the family, size, a fixed black color and an optional weight and style.
        /// </summary>
        static void EmitSsisAnnotation(Ixvatro.Biml.SsisEmitter.IR.Context context, StringBuilder builder, AstSsisAnnotationNode ssisAnnotation)
        {
            bool outputFontInfo = HasFontInfo(ssisAnnotation);

            // ParentId prefers the nearest data-flow task ancestor and falls back to the nearest
            // container-style task.
            AstTaskNode taskNode = ssisAnnotation.FirstParent<AstDataflowTaskNode>();

            if (taskNode == null)
            {
                taskNode = ssisAnnotation.FirstParent<AstContainerTaskBaseNode>();
            }

            builder.AppendLine("        <AnnotationLayout");
            // Text passes through SecurityElement.Escape so that quotes, angle brackets and
            // ampersands in user text do not break the attribute.
            builder.AppendLine("          Text=\"" + System.Security.SecurityElement.Escape(ssisAnnotation.Text) + "\"");
            builder.AppendLine("          ParentId=\"" + taskNode.RefId + "\"");

            if (!outputFontInfo)
            {
                if (context.SsisVersion >= Ixvatro.Languages.Biml.Platform.SsisVersion.Version11)
                {
                    builder.AppendLine("          FontInfo=\"{x:Null}\"");
                }
                else
                {
                    builder.AppendLine("          FontInfo=\"{assembly:Null}\"");
                }
            }

            builder.AppendLine("          Size=\"" + ssisAnnotation.Width.ToString() + "," + ssisAnnotation.Height.ToString() + "\"");
            // A new GUID is made on every call, so repeated runs give different Id values for the
            // same annotation.
            builder.AppendLine("          Id=\"" + Guid.NewGuid().ToString("D") + "\"");

            // Append is used rather than AppendLine because the element is closed on this same
            // line, by either > or />.
            builder.Append("          TopLeft=\"" + ssisAnnotation.X.ToString() + "," + ssisAnnotation.Y.ToString() + "\"");

            if (outputFontInfo)
            {
                // A blank family falls back to Tahoma, and a size of exactly 0 falls back to 11.
                string fontFamily = (string.IsNullOrWhiteSpace(ssisAnnotation.FontFamily)) ? "Tahoma" : ssisAnnotation.FontFamily;
                double fontSize = (ssisAnnotation.FontSize == 0) ? 11 : ssisAnnotation.FontSize;

                builder.AppendLine(">");
                builder.AppendLine("          <AnnotationLayout.FontInfo>");
                builder.AppendLine("            <mssge:FontInfo");
                builder.AppendLine("              Family=\"" + fontFamily + "\"");
                builder.AppendLine("              Size=\"" + fontSize.ToString() + "\"");
                builder.Append("              Color=\"#FF000000\"");

                // BoldItalic matches both this test and the italic one below, giving both a Weight
                // line and a Style line. Each starts with a line break so that the previous
                // attribute ends its own line.
                if (ssisAnnotation.FontStyle == Ixvatro.Languages.Biml.Layout.FontStyle.Bold || ssisAnnotation.FontStyle == Ixvatro.Languages.Biml.Layout.FontStyle.BoldItalic)
                {
                    builder.AppendLine();
                    builder.Append("              Weight=\"Bold\"");
                }

                if (ssisAnnotation.FontStyle == Ixvatro.Languages.Biml.Layout.FontStyle.Italic || ssisAnnotation.FontStyle == Ixvatro.Languages.Biml.Layout.FontStyle.BoldItalic)
                {
                    builder.AppendLine();
                    builder.Append("              Style=\"Italic\"");
                }

                builder.AppendLine(">"); // this line is for Color and the > to close the FontInfo node...
                builder.AppendLine("              <mssge:FontInfo.TextDecorations>");
                builder.AppendLine("                <av:TextDecorationCollection />");
                builder.AppendLine("              </mssge:FontInfo.TextDecorations>");
                builder.AppendLine("            </mssge:FontInfo>");
                builder.AppendLine("          </AnnotationLayout.FontInfo>");
                builder.AppendLine("        </AnnotationLayout>");
            }
            else
            {
                builder.AppendLine(" />");
            }
        }

        /// <summary>
        /// Writes the ShowAnnotation setting of a labelled task-flow path, keyed by the path's
        /// RefId.
        /// </summary>
        static void EmitPrecendenceConstraint(StringBuilder builder, AstTaskflowInputPathNode inputPath)
        {
            builder.AppendLine("  <PrecedenceConstraint");
            builder.AppendLine("    design-time-name=\"" + inputPath.RefId + "\">");
            builder.AppendLine("    <ShowAnnotation>" + inputPath.PathAnnotation.ToString() + "</ShowAnnotation>");
            builder.AppendLine("  </PrecedenceConstraint>");
        }

        /// <summary>
        /// The input-path form keys the PipelinePath by the path's own PipelinePathRefId.
        /// </summary>
        static void EmitDataflowAnnotation(StringBuilder builder, AstDataflowInputPathNode inputPath)
        {
            builder.AppendLine("  <PipelinePath");
            builder.AppendLine("    design-time-name=\"" + inputPath.PipelinePathRefId + "\">");
            builder.AppendLine("    <PathAnnotation>" + inputPath.PathAnnotation.ToString() + "</PathAnnotation>");
            builder.AppendLine("  </PipelinePath>");
        }

        /// <summary>
        /// The override form uses the PipelinePathRefId of the output path it overrides, together
        /// with the override's own label.
        /// </summary>
        static void EmitDataflowAnnotation(StringBuilder builder, AstDataflowOutputPathOverrideNode dataflowOutputOverride)
        {
            builder.AppendLine("  <PipelinePath");
            builder.AppendLine("    design-time-name=\"" + dataflowOutputOverride.OutputPath.PipelinePathRefId + "\">");
            builder.AppendLine("    <PathAnnotation>" + dataflowOutputOverride.PathAnnotation.ToString() + "</PathAnnotation>");
            builder.AppendLine("  </PipelinePath>");
        }

        /// <summary>
        /// True when any of family, size or style differs from the node's declared defaults; it is
        /// false only when all three match.
        /// </summary>
        private static bool HasFontInfo(AstSsisAnnotationNode ssisAnnotation)
        {
            return !(ssisAnnotation.FontFamily == AstSsisAnnotationNode.FontFamilyDefaultValue && ssisAnnotation.FontSize == AstSsisAnnotationNode.FontSizeDefaultValue && ssisAnnotation.FontStyle == AstSsisAnnotationNode.FontStyleDefaultValue);
        }
    }
}

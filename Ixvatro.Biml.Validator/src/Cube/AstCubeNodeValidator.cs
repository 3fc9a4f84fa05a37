/*
 * Checks a BIML cube model and reports each problem through a ValidationReporter, with a severity,
 * a validation code, a message and a suggested remedy. One overload compares database names across
 * all cubes. The other runs a fixed series of per-cube checks over cube dimensions, measure groups
 * and their dimension bindings, measures, actions and perspectives. The checks only read the model
 * and return nothing, so every check runs whatever earlier ones found, and one cube can yield many
 * reports in a single pass. Action targets are split on dots into paths and resolved through the
 * action's symbol table, with the current cube's name filled in when the path leaves it out.
 */
namespace Ixvatro.Biml.Validator.Validators.Cube
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using Ixvatro.Biml.Validator.Properties;
	using Ixvatro.Flow.FlowFramework.Model;
	using Ixvatro.Flow.FlowFramework.Validation;
	using Ixvatro.Languages.Biml;
	using Ixvatro.Languages.Biml.Cube;
	using Ixvatro.Languages.Biml.Cube.Action;
	using Ixvatro.Languages.Biml.Cube.Calculation;
	using Ixvatro.Languages.Biml.Cube.Partition;
	using Ixvatro.Languages.Biml.Dimension;
	using Ixvatro.Languages.Biml.Fact;
	using Ixvatro.Languages.Biml.MeasureGroup;
	using Ixvatro.Languages.Biml.Validators;
	using Ixvatro.Utility.Collections;
	/// <summary>
	/// Holds no state: every method gets the reporter and the model nodes as arguments, so calls
	/// can be repeated or made for several cubes in any order.
	/// </summary>
	internal static class AstCubeNodeValidator
	{
		/// <summary>
		/// Cross-cube check that takes the first cube's DatabaseName as the reference. However many
		/// cubes differ, it reports at most one error, attached to the first cube. Example: cubes
		/// named with databases A, A, B give one error naming A.
		/// </summary>
		internal static void Validate(ValidationReporter validationReporter, VulcanCollection<AstCubeNode> astCubeNodes)
		{
			// Guards the [0] index below. An empty collection returns without a report.
			if (astCubeNodes.Count <= 0)
			{
				return;
			}

			var firstCube = astCubeNodes[0];
			// The first cube is compared with itself too, which always matches. String != compares
			// by value, so two null database names count as equal.
			if (astCubeNodes.Any(item => item.DatabaseName != firstCube.DatabaseName))
			{
				string message = string.Format(CultureInfo.CurrentCulture, "Not all cubes use the database name {0}. Only the database name from the first cube will be used.", firstCube.DatabaseName);
				validationReporter.Report(firstCube, "Measures", Ixvatro.Flow.FlowFramework.Severity.Error, ValidationCode.CubeDatabaseNameMismatch, message, "Use the same database name on all cubes.");
			}
		}

		/// <summary>
		/// Per-cube entry point that runs nine checks in a fixed order. No check depends on
		/// another's result, so the order only decides the order in which reports are raised.
		/// </summary>
		public static void Validate(ValidationReporter validationReporter, AstCubeNode astCubeNode)
		{
			ValidateCubeDimensions(validationReporter, astCubeNode);
			ValidateMeasureGroupAggregateFunctions(validationReporter, astCubeNode);
			ValidateMeasureGroupHasMeasures(validationReporter, astCubeNode);
			ValidateMeasureGroupHasPartitions(validationReporter, astCubeNode);
			ValidateMeasureGroupDimensionRelationships(validationReporter, astCubeNode);
			ValidateMeasures(validationReporter, astCubeNode);
			ValidateActions(validationReporter, astCubeNode);
			ValidateNoDuplicateMeasures(validationReporter, astCubeNode);
			ValidatePerspectives(validationReporter, astCubeNode);
		}

		/// <summary>
		/// For each perspective, passes every reference list it holds to
		/// Common.ValidateDuplicateReferences, with the perspective as the owner and the cube as
		/// context. The lists are actions, calculations, KPIs, dimensions, each dimension's
		/// attributes and hierarchies, measure groups and each measure group's measures.
		/// </summary>
		private static void ValidatePerspectives(ValidationReporter validationReporter, AstCubeNode astCubeNode)
		{
			var perspectives = astCubeNode.Perspectives;
			foreach (var perspective in perspectives)
			{
				Common.ValidateDuplicateReferences(astCubeNode, validationReporter, perspective, perspective.Actions);
				Common.ValidateDuplicateReferences(astCubeNode, validationReporter, perspective, perspective.Calculations);
				Common.ValidateDuplicateReferences(astCubeNode, validationReporter, perspective, perspective.Kpis);
				Common.ValidateDuplicateReferences(astCubeNode, validationReporter, perspective, perspective.Dimensions);

				// Nested lists are passed one dimension at a time, after the perspective's
				// dimension list itself has been checked.
				foreach (var dimension in perspective.Dimensions)
				{
					Common.ValidateDuplicateReferences(astCubeNode, validationReporter, perspective, dimension.Attributes);
					Common.ValidateDuplicateReferences(astCubeNode, validationReporter, perspective, dimension.Hierarchies);
				}

				Common.ValidateDuplicateReferences(astCubeNode, validationReporter, perspective, perspective.MeasureGroups);
				foreach (var measureGroup in perspective.MeasureGroups)
				{
					Common.ValidateDuplicateReferences(astCubeNode, validationReporter, perspective, measureGroup.Measures);
				}
			}
		}

		/// <summary>
		/// Warns once for every measure whose NullProcessing is Error. Only the measures on the
		/// group's fact are inspected, not the group's own Measures list. Groups without a fact are
		/// skipped here; ValidateMeasureGroupHasMeasures reports them.
		/// </summary>
		private static void ValidateMeasures(ValidationReporter validationReporter, AstCubeNode astCubeNode)
		{
			foreach (var cubeMeasureGroupNode in astCubeNode.CubeMeasureGroups)
			{
				if (cubeMeasureGroupNode.Fact != null)
				{
					// The typed range variable in this query casts each element to AstMeasureNode,
					// so an element of another type would throw InvalidCastException.
					var measures = from AstMeasureNode astMeasureNode in cubeMeasureGroupNode.Fact.Measures where astMeasureNode.NullProcessing == SsasNullProcessing.Error select astMeasureNode;
					foreach (var measure in measures)
					{
						string message = String.Format(CultureInfo.CurrentCulture, "Measure {0} in measure group {1} in cube {2} has an invalid NullProcessing value of \"Error\".", measure.Name, cubeMeasureGroupNode.Name, astCubeNode.Name);
						validationReporter.Report(measure, "NullProcessing", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, "Change the NullProcessing value to a supported value (Automatic, Preserve, or ZeroOrBlank).");
					}
				}
			}
		}

		/// <summary>
		/// For each measure group, warns when no fact is associated, or when a fact exists but both
		/// the group's own measure list and the fact's measures are empty. Then it always checks
		/// the group's measure list for duplicate references.
		/// </summary>
		private static void ValidateMeasureGroupHasMeasures(ValidationReporter validationReporter, AstCubeNode cube)
		{
			foreach (var measureGroup in cube.CubeMeasureGroups)
			{
				if (measureGroup.Fact == null)
				{
					string message = string.Format(CultureInfo.CurrentCulture, "Measure group {0} in cube {1} has no associated fact table.", measureGroup.Name, cube.Name);
					validationReporter.Report(measureGroup, "Measures", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, "Associate a fact table with this measure group.");
				}
				else if (measureGroup.Measures.Count == 0 && measureGroup.Fact.Measures.Count == 0)
				{
					// Reached only when a fact exists and both lists are empty. A group that lists
					// its own measures passes even if its fact defines none.
					string message = string.Format(CultureInfo.CurrentCulture, "Measure group {0} in cube {1} has no measures defined in it's associated fact table ({2}).", measureGroup.Name, cube.Name, measureGroup.Fact.Name);
					validationReporter.Report(measureGroup, "Measures", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, "Create measures in the associated fact table.");
				}

				// Runs for every group, including one just reported as having no fact or no
				// measures.
				Common.ValidateDuplicateReferences(cube, validationReporter, measureGroup, measureGroup.Measures);
			}
		}

		/// <summary>
		/// Checks regular bindings for all of a group, then its reference bindings. OfType drops
		/// null entries and bindings of other kinds, so those go unchecked here.
		/// </summary>
		private static void ValidateMeasureGroupDimensionRelationships(ValidationReporter validationReporter, AstCubeNode cube)
		{
			foreach (var measureGroup in cube.CubeMeasureGroups)
			{
				foreach (var regularBinding in measureGroup.CubeDimensionBindings.OfType<AstCubeDimensionRegularBindingNode>())
				{
					ValidateRegularBinding(cube, measureGroup, regularBinding, validationReporter);
				}

				foreach (var referenceBinding in measureGroup.CubeDimensionBindings.OfType<AstCubeDimensionReferenceBindingNode>())
				{
					ValidateReferenceBinding(cube, measureGroup, referenceBinding, validationReporter);
				}
			}
		}

		/// <summary>
		/// Returns without a report when the cube dimension, granularity attribute, cube or measure
		/// group is missing. Otherwise it runs two independent checks, so one binding can get two
		/// warnings.
		/// </summary>
		private static void ValidateRegularBinding(AstCubeNode cube, AstCubeMeasureGroupNode cubeMeasureGroup, AstCubeDimensionRegularBindingNode regularBinding, ValidationReporter validationReporter)
		{
			AstCubeDimensionNode cubeDimension = regularBinding.CubeDimension;
			AstAttributeNode attribute = regularBinding.GranularityAttribute;
			if (cubeDimension == null || attribute == null || cube == null || cubeMeasureGroup == null)
			{
				return;
			}

			// An attribute whose Dimension is null is not reported. This also keeps
			// attribute.Dimension.Name from being read through null in the message.
			if (cubeDimension.Dimension != attribute.Dimension && attribute.Dimension != null)
			{
				string message = string.Format(CultureInfo.CurrentCulture, "Measure group {0} in cube {1} has regular binding to cube dimension {2} where the granularity attribute {4} is related to a different project dimension {3}.", cubeMeasureGroup.Name, cube.Name, cubeDimension.Name, attribute.Dimension.Name, attribute.Name);
				validationReporter.Report(regularBinding, "MeasureGroupColumns", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, "Ensure that the measure group columns in the binding matches the key columns in the attribute.");
			}

			// Compares only the counts, not the columns themselves. Example: one measure group
			// column against an attribute with two key columns gives 1 != 2, so a warning is
			// raised; two arbitrary columns against two keys pass.
			if (regularBinding.MeasureGroupColumns.Count != attribute.KeyColumns.Count)
			{
				string message = string.Format(CultureInfo.CurrentCulture, "Measure group {0} in cube {1} has regular binding to cube dimension {2} where the number of measure group columns specified does not match the number of key columns in attribute {3}.", cubeMeasureGroup.Name, cube.Name, cubeDimension.Name, attribute.Name);
				validationReporter.Report(regularBinding, "MeasureGroupColumns", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, "Ensure that the measure group columns in the binding matches the key columns in the attribute.");
			}
		}

		/// <summary>
		/// Skips the binding when it, its intermediate cube dimension or its intermediate attribute
		/// is null. Otherwise it warns when the attribute belongs to a different dimension than the
		/// intermediate cube dimension, or when the cube dimension lists attributes explicitly and
		/// none of them refers to this attribute.
		/// </summary>
		private static void ValidateReferenceBinding(AstCubeNode cube, AstCubeMeasureGroupNode cubeMeasureGroup, AstCubeDimensionReferenceBindingNode referenceBinding, ValidationReporter validationReporter)
		{
			if (referenceBinding != null && referenceBinding.IntermediateCubeDimension != null && referenceBinding.IntermediateAttribute != null)
			{
				// A cube dimension with no listed attributes is treated as exposing all of its
				// dimension's attributes, so only the dimension comparison applies. Example:
				// listed attributes [A, B] with intermediate attribute C of the same dimension
				// gives a warning.
				if (referenceBinding.IntermediateAttribute.Dimension != referenceBinding.IntermediateCubeDimension.Dimension || (referenceBinding.IntermediateCubeDimension.Attributes.Count > 0 && !referenceBinding.IntermediateCubeDimension.Attributes.Any(item => item.Attribute == referenceBinding.IntermediateAttribute)))
				{
					string message = string.Format(CultureInfo.CurrentCulture, "Measure group {0} in cube {1} has a reference binding where the intermediate attribute {2} is not part of the referenced cube dimension {3}.", cubeMeasureGroup.Name, cube.Name, referenceBinding.IntermediateAttribute.Name, referenceBinding.IntermediateCubeDimension.Name);
					validationReporter.Report(referenceBinding, "IntermediateAttribute", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, "Ensure that the intermediate attribute is part of the cube dimension.");
				}
			}
		}

		/// <summary>
		/// Reported at Info severity with a dedicated code, unlike the warnings elsewhere, for each
		/// group whose partition list is empty.
		/// </summary>
		private static void ValidateMeasureGroupHasPartitions(ValidationReporter validationReporter, AstCubeNode cube)
		{
			foreach (var measureGroup in cube.CubeMeasureGroups)
			{
				if (measureGroup.Partitions.Count == 0)
				{
					string message = string.Format(CultureInfo.CurrentCulture, "Measure group {0} in cube {1} has no partitions defined.", measureGroup.Name, cube.Name);
					validationReporter.Report(measureGroup, "Partitions", Ixvatro.Flow.FlowFramework.Severity.Info, ValidationCode.CubeMeasureGroupPartitionsNone, message, "Create one or more partitions.");
				}
			}
		}

		/// <summary>
		/// Compares each group's effective measures by name with those of the groups after it, and
		/// with calculated members in the cube's MDX scripts. The copy starts with all groups and
		/// loses each group before that group is compared. Example: for G1, G2, G3 it compares G1
		/// with G2 and G3, G2 with G3, and G3 with none, so each pair is checked once.
		/// </summary>
		private static void ValidateNoDuplicateMeasures(ValidationReporter validationReporter, AstCubeNode cube)
		{
			var measureGroupsCopy = new List<AstCubeMeasureGroupNode>(cube.CubeMeasureGroups);

			foreach (var measureGroup in cube.CubeMeasureGroups)
			{
				measureGroupsCopy.Remove(measureGroup);
				IEnumerable<AstMeasureNode> measures = null;

				// Effective measures are the group's own list when it is non-empty, otherwise the
				// fact's measures. When neither exists the value stays null and the group is
				// skipped.
				if (measureGroup.Measures.Count > 0)
				{
					// Entries whose Measure reference is unresolved yield null here; the null
					// check in the loop below skips them.
					measures = measureGroup.Measures.Select(item => item.Measure);
				}
				else if (measureGroup.Fact != null)
				{
					measures = measureGroup.Fact.Measures;
				}

				if (measures != null)
				{
					foreach (var measure in measures)
					{
						if (measure != null)
						{
							// Names are compared with ==, which is ordinal and case-sensitive. The
							// warning is raised once for each other group that holds a matching
							// name, so a name shared by three groups gives several reports.
							foreach (var otherMeasureGroup in measureGroupsCopy)
							{
								IEnumerable<AstMeasureNode> otherMeasures = null;

								if (otherMeasureGroup.Measures.Count > 0)
								{
									otherMeasures = otherMeasureGroup.Measures.Select(item => item.Measure);
								}
								else if (otherMeasureGroup.Fact != null)
								{
									otherMeasures = otherMeasureGroup.Fact.Measures;
								}

								var currentMeasure = measure;
								if (otherMeasures != null && otherMeasures.Any(item => item != null && item.Name == currentMeasure.Name))
								{
									string message = String.Format(CultureInfo.CurrentCulture, "Measure {0} in measure group {1} has the same name as a measure in measure group {2}.", measure.Name, otherMeasureGroup.Name, measureGroup.Name);
									validationReporter.Report(measureGroup, "Measures", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, "Change the name to a unique value.");
								}
							}

							// Runs inside the per-measure loop, so each calculated member that
							// shares a measure's name is reported for every group whose effective
							// measures include that name.
							foreach (var mdxScript in cube.MdxScripts)
							{
								if (mdxScript.MdxScriptItems.OfType<AstCalculatedMemberNode>().Any(item => item != null && item.Name == measure.Name))
								{
									string message = String.Format(CultureInfo.CurrentCulture, "Calculated member {0} in script {1} has the same name as a measure in measure group {2}.", measure.Name, mdxScript.Name, measureGroup.Name);
									validationReporter.Report(measureGroup, "Measures", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, "Change the name to a unique value.");
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Drillthrough actions must target a measure group, but the literal "All Measure Groups"
		/// and a null target are not checked. Other actions with a non-null target are sent to a
		/// parser chosen by TargetType; target types not named in the switch are not checked.
		/// </summary>
		private static void ValidateActions(ValidationReporter validationReporter, AstCubeNode cubeNode)
		{
			foreach (var actionNode in cubeNode.Actions)
			{
				if (actionNode is AstDrillThroughActionNode)
				{
					if (actionNode.Target != "All Measure Groups" && actionNode.Target != null)
					{
						// The symbol table is keyed by node type and the raw target string. A
						// result of another type leads to the second message rather than the
						// not-found one.
						IReferenceableItem target = actionNode.SymbolTable[typeof(AstCubeMeasureGroupNode), actionNode.Target];
						if (target == null)
						{
							string message = String.Format(CultureInfo.CurrentCulture, "The target ({0}) of action {1} in cube {2} could not be found.", actionNode.Target, actionNode.Name, cubeNode.Name);
							validationReporter.Report(actionNode, "Target", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, "Ensure that the Target property references a valid object.");
						}
						else if (!(target is AstCubeMeasureGroupNode))
						{
							string message = String.Format(CultureInfo.CurrentCulture, "The target ({0}) of drillthrough action {1} in cube {2} must refer to a measure group.", actionNode.Target, actionNode.Name, cubeNode.Name);
							validationReporter.Report(actionNode, "Target", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, "Ensure that the Target property references a valid measure group in the format Cube.Measure Group.");
						}
					}
				}
				else if (actionNode.Target != null)
				{
					// Member targets share the hierarchy check and Set targets share the level
					// check, so each must have the same path shape as its partner.
					switch (actionNode.TargetType)
					{
						case ActionTargetType.Attribute:
							ProcessAttributeMemberTarget(cubeNode, actionNode, validationReporter);
							break;
						case ActionTargetType.CubeDimension:
							ProcessDimensionMemberTarget(cubeNode, actionNode, validationReporter);
							break;
						case ActionTargetType.Hierarchy:
						case ActionTargetType.Member:
							ProcessHierarchyTarget(cubeNode, actionNode, validationReporter);
							break;
						case ActionTargetType.Level:
						case ActionTargetType.Set:
							ProcessLevelTarget(cubeNode, actionNode, validationReporter);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Accepts Cube.Dimension.Hierarchy.Level or Dimension.Hierarchy.Level. GetUpperBound(0) is
		/// the part count minus one, so only 3 or 4 parts pass. Example: "Sales.Date.Calendar.Year"
		/// has upper bound 3, giving cube Sales, dimension Date, hierarchy Calendar and level Year.
		/// "Date.Calendar.Year" has upper bound 2, and the cube name comes from the current cube. A
		/// name that itself contains a dot adds a part and shifts the mapping.
		/// </summary>
		private static void ProcessLevelTarget(AstCubeNode cubeNode, AstActionNode actionNode, ValidationReporter validationReporter)
		{
			string[] targetSplits = actionNode.Target.Split(".".ToCharArray());
			int targetSplitUpperBound = targetSplits.GetUpperBound(0);
			if (targetSplitUpperBound > 3 || targetSplitUpperBound < 2)
			{
				string message = string.Format(CultureInfo.CurrentCulture, Ixvatro.Biml.Validator.Properties.Resources.CubeAction_LevelTarget_error, actionNode.Target, actionNode.Name, cubeNode.Name);
				validationReporter.Report(actionNode, "Target", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, Resources.CubeAction_LevelTarget_recommendation);
			}
			else
			{
				string cubeName = targetSplitUpperBound == 3 ? targetSplits[0] : cubeNode.Name;
				string dimensionName = targetSplitUpperBound == 3 ? targetSplits[1] : targetSplits[0];
				string hierarchyName = targetSplitUpperBound == 3 ? targetSplits[2] : targetSplits[1];
				string levelName = targetSplitUpperBound == 3 ? targetSplits[3] : targetSplits[2];

				// Cube dimensions are looked up as "cube.dimension", built with the invariant
				// culture so the key does not vary with the current culture.
				AstCubeDimensionNode cubeDimension = (AstCubeDimensionNode)actionNode.SymbolTable[typeof(AstCubeDimensionNode), string.Format(CultureInfo.InvariantCulture, "{0}.{1}", cubeName, dimensionName)];
				AstDimensionHierarchyNode dimensionHierarchy = null;
				if (cubeDimension != null)
				{
					// When the cube dimension lists no hierarchies, the search covers the
					// underlying dimension's attribute hierarchies. Otherwise it covers only the
					// listed ones, and the null-conditional leaves null when none matches.
					dimensionHierarchy = cubeDimension.Hierarchies.Count == 0 ? cubeDimension.Dimension.AttributeHierarchies.FirstOrDefault(item => item.Name == hierarchyName) : cubeDimension.Hierarchies.FirstOrDefault(item => item.DimensionHierarchy.Name == hierarchyName)?.DimensionHierarchy;
				}

				AstDimensionHierarchyLevelNode dimensionHierarchyLevel = null;
				if (dimensionHierarchy != null)
				{
					dimensionHierarchyLevel = dimensionHierarchy.Levels.FirstOrDefault(item => item.Name == levelName);
				}

				// Any failed step (dimension, hierarchy or level) raises the same message and
				// recommendation that the path-shape check uses.
				if (cubeDimension == null || dimensionHierarchy == null || dimensionHierarchyLevel == null)
				{
					string message = string.Format(CultureInfo.CurrentCulture, Ixvatro.Biml.Validator.Properties.Resources.CubeAction_LevelTarget_error, actionNode.Target, actionNode.Name, cubeNode.Name);
					validationReporter.Report(actionNode, "Target", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, Resources.CubeAction_LevelTarget_recommendation);
				}
			}
		}

		/// <summary>
		/// Looks up the whole target string, so it must already be the full Cube.CubeDimension name
		/// the symbol table holds.
		/// </summary>
		private static void ProcessDimensionMemberTarget(AstCubeNode cubeNode, AstActionNode actionNode, ValidationReporter validationReporter)
		{
			AstCubeDimensionNode cubeDimension = (AstCubeDimensionNode)actionNode.SymbolTable[typeof(AstCubeDimensionNode), actionNode.Target];
			if (cubeDimension == null)
			{
				string message = string.Format(CultureInfo.CurrentCulture, "The target ({0}) of action {1} in cube {2} must refer to a cube dimension.", actionNode.Target, actionNode.Name, cubeNode.Name);
				validationReporter.Report(actionNode, "Target", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, "Ensure that the name is in the format Cube.CubeDimension (for example, InternetSales.Ship Date).");
			}
		}

		/// <summary>
		/// Accepts Cube.CubeDimension.Attribute or CubeDimension.Attribute, so 2 or 3 parts.
		/// Example: "Sales.Customer.City" has upper bound 2, while "Customer.City" has upper bound
		/// 1 and takes the current cube's name.
		/// </summary>
		private static void ProcessAttributeMemberTarget(AstCubeNode cubeNode, AstActionNode actionNode, ValidationReporter validationReporter)
		{
			string[] targetSplits = actionNode.Target.Split(".".ToCharArray());
			int targetSplitUpperBound = targetSplits.GetUpperBound(0);
			if (targetSplitUpperBound > 2 || targetSplitUpperBound < 1)
			{
				string message = string.Format(CultureInfo.CurrentCulture, Ixvatro.Biml.Validator.Properties.Resources.CubeAction_AttributeMemberTarget_error, actionNode.Target, actionNode.Name, cubeNode.Name);
				validationReporter.Report(actionNode, "Target", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, Resources.CubeAction_AttributeMemberTarget_recommendation);
			}
			else
			{
				string cubeName = targetSplitUpperBound == 2 ? targetSplits[0] : cubeNode.Name;
				string cubeDimensionName = targetSplitUpperBound == 2 ? targetSplits[1] : targetSplits[0];
				string attributeName = targetSplitUpperBound == 2 ? targetSplits[2] : targetSplits[1];

				var cubeDimension = (AstCubeDimensionNode)actionNode.SymbolTable[typeof(AstCubeDimensionNode), string.Format(CultureInfo.InvariantCulture, "{0}.{1}", cubeName, cubeDimensionName)];
				// The attribute must appear in the cube dimension's attribute list when that list
				// is non-empty, and in the underlying dimension's attributes otherwise. A missing
				// cube dimension or dimension also reports.
				if (cubeDimension == null || cubeDimension.Dimension == null || (cubeDimension.Attributes.Count == 0 && !cubeDimension.Dimension.Attributes.Any(item => item.Name == attributeName)) || (cubeDimension.Attributes.Count > 0 && !cubeDimension.Attributes.Any(item => item.Attribute != null && item.Attribute.Name == attributeName)))
				{
					string message = string.Format(CultureInfo.CurrentCulture, Ixvatro.Biml.Validator.Properties.Resources.CubeAction_AttributeMemberTarget_error, actionNode.Target, actionNode.Name, cubeNode.Name);
					validationReporter.Report(actionNode, "Target", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, Resources.CubeAction_AttributeMemberTarget_recommendation);
				}
			}
		}

		/// <summary>
		/// Takes the same 2- or 3-part path as attribute targets. The last part may name a
		/// hierarchy or, failing that, an attribute of the cube dimension.
		/// </summary>
		private static void ProcessHierarchyTarget(AstCubeNode cubeNode, AstActionNode actionNode, ValidationReporter validationReporter)
		{
			string[] targetSplits = actionNode.Target.Split(".".ToCharArray());
			int targetSplitUpperBound = targetSplits.GetUpperBound(0);
			if (targetSplitUpperBound > 2 || targetSplitUpperBound < 1)
			{
				string message = string.Format(CultureInfo.CurrentCulture, Ixvatro.Biml.Validator.Properties.Resources.CubeAction_AttributeMemberTarget_error, actionNode.Target, actionNode.Name, cubeNode.Name);
				validationReporter.Report(actionNode, "Target", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, Resources.CubeAction_AttributeMemberTarget_recommendation);
			}
			else
			{
				string cubeName = targetSplitUpperBound == 2 ? targetSplits[0] : cubeNode.Name;
				string dimensionName = targetSplitUpperBound == 2 ? targetSplits[1] : targetSplits[0];
				string attributeOrHierarchyName = targetSplitUpperBound == 2 ? targetSplits[2] : targetSplits[1];

				var cubeDimension = (AstCubeDimensionNode)actionNode.SymbolTable[typeof(AstCubeDimensionNode), string.Format(CultureInfo.InvariantCulture, "{0}.{1}", cubeName, dimensionName)];
				AstDimensionHierarchyNode dimensionHierarchy = null;
				if (cubeDimension != null)
				{
					dimensionHierarchy = cubeDimension.Hierarchies.Count == 0 ? cubeDimension.Dimension.AttributeHierarchies.FirstOrDefault(item => item.Name == attributeOrHierarchyName) : cubeDimension.Hierarchies.FirstOrDefault(item => item.DimensionHierarchy.Name == attributeOrHierarchyName)?.DimensionHierarchy;
				}

				AstAttributeNode dimensionAttribute = null;
				// The attribute search runs only when no hierarchy matched. A match on either one
				// makes the target valid.
				if (cubeDimension != null && dimensionHierarchy == null)
				{
					dimensionAttribute = cubeDimension.Attributes.Count == 0 ? cubeDimension.Dimension.Attributes.FirstOrDefault(item => item.Name == attributeOrHierarchyName) : cubeDimension.Attributes.FirstOrDefault(item => item.Attribute.Name == attributeOrHierarchyName)?.Attribute;
				}

				if (cubeDimension == null || (dimensionHierarchy == null && dimensionAttribute == null))
				{
					string message = string.Format(CultureInfo.CurrentCulture, Ixvatro.Biml.Validator.Properties.Resources.CubeAction_HierarchyTarget_error, actionNode.Target, actionNode.Name, cubeNode.Name);
					validationReporter.Report(actionNode, "Target", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, Resources.CubeAction_HierarchyTarget_recommendation);
				}
			}
		}

		/// <summary>
		/// Raises an Info report when no cube dimension resolves to a Time-type dimension, which
		/// includes a cube with no dimensions at all. Then it checks each cube dimension's
		/// attribute and hierarchy lists for duplicate references.
		/// </summary>
		private static void ValidateCubeDimensions(ValidationReporter validationReporter, AstCubeNode cube)
		{
			if (!cube.CubeDimensions.Any(item => item.Dimension != null && item.Dimension.DimensionType == SsasDimensionType.Time))
			{
				string message = string.Format(CultureInfo.CurrentCulture, "No time dimension was found in cube {0}.", cube.Name);
				validationReporter.Report(cube, "CubeDimensions", Ixvatro.Flow.FlowFramework.Severity.Info, ValidationCode.CubeNoTimeDimensionFound, message, "A time dimension is needed to take full advantage of the cube functionality. Consider adding one.");
			}

			foreach (var cubeDimension in cube.CubeDimensions)
			{
				Common.ValidateDuplicateReferences(cube, validationReporter, cubeDimension, cubeDimension.Attributes);
				Common.ValidateDuplicateReferences(cube, validationReporter, cubeDimension, cubeDimension.Hierarchies);
			}
		}

		/// <summary>
		/// Looks only at measures listed on the group itself, not fact measures used as a fallback.
		/// If any of them aggregates with AverageOfChildren, FirstChild, FirstNonEmpty, LastChild,
		/// LastNonEmpty or None, the group needs a binding to a Time dimension. At most one warning
		/// is raised per group, and it is attached to the cube.
		/// </summary>
		private static void ValidateMeasureGroupAggregateFunctions(ValidationReporter validationReporter, AstCubeNode cube)
		{
			foreach (var measureGroup in cube.CubeMeasureGroups)
			{
				if (measureGroup.Measures.Any(measure => measure.Measure != null && (measure.Measure.AggregateFunction == SsasAggregationFunction.AverageOfChildren ||
							measure.Measure.AggregateFunction == SsasAggregationFunction.FirstChild || measure.Measure.AggregateFunction == SsasAggregationFunction.FirstNonEmpty ||
							measure.Measure.AggregateFunction == SsasAggregationFunction.LastChild || measure.Measure.AggregateFunction == SsasAggregationFunction.LastNonEmpty ||
							measure.Measure.AggregateFunction == SsasAggregationFunction.None)))
				{
					// Bindings whose cube dimension or underlying dimension is null cannot satisfy
					// this, so a group whose only Time binding is unresolved is still reported.
					if (!measureGroup.CubeDimensionBindings.Any(dim => dim.CubeDimension != null && dim.CubeDimension.Dimension != null && dim.CubeDimension.Dimension.DimensionType == SsasDimensionType.Time))
					{
						string message = string.Format(CultureInfo.CurrentCulture, "Measure group {0} uses semi-additive measures, which require a time dimension to be associated with the measure group.", measureGroup.Name);
						validationReporter.Report(cube, "CubeDimensions", Ixvatro.Flow.FlowFramework.Severity.Warning, ValidationCode.ValidationIssueDetected, message, "Associate a time dimension with the measure group.");
					}
				}
			}
		}
	}
}

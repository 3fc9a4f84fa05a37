/*
 * Provides a static comparison of two keys by their columns alone: the counts must match, and each
 * position must have the same Column (compared with !=). The instance StructureEquals override
 * instead also requires the base structure and Clustered to match, and it compares Columns through
 * CollectionStructureEquals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Fact;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Layout;
using Ixvatro.Languages.Biml.LogProvider;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Table
{
    public abstract partial class AstTableKeyBaseNode
    {
        /// <summary>
        /// Two keys have the same structure when they name the same columns in the same order.
        /// </summary>
        public static bool StructureEquals(AstTableKeyBaseNode first, AstTableKeyBaseNode second)
        {
            // A null on either side, or both, gives false, and so does a difference in column
            // count.
            if (first == null || second == null || first.Columns.Count != second.Columns.Count)
            {
                return false;
            }

            for (int i = 0; i < first.Columns.Count; i++)
            {
                // Only Column at each position is compared, with no sort order. Keys on (A, B) and
                // (B, A) fail at i = 0 even though they hold the same columns.
                if (first.Columns[i].Column != second.Columns[i].Column)
                {
                    return false;
                }
            }

            return true;
        }
    }
}

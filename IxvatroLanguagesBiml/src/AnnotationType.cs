/*
 * Kinds of annotation; AstAnnotationNode starts with Description as its default.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum AnnotationType
    {
        Description,
        Documentation,
        Inner,
        Note,
        Remark,
        ToolTip,
        Tag
    }
}

/*
 * Three relationship cardinalities; OneToOne is 0, the value of any unset field.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum TabularRelationshipCardinality
    {
        OneToOne,
        OneToMany,
        ManyToOne
    }
}

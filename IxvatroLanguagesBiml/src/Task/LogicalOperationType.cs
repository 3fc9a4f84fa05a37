/*
 * The two logical operators, And at zero and Or.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum LogicalOperationType
    {
        And,
        Or
    }
}

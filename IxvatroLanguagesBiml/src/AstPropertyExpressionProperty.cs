using System;
using System.Reflection;
using Ixvatro.Languages.Biml.Task;

namespace Ixvatro.Languages.Biml
{
    /// <summary>
    /// The task property that a property expression sets: its name as written in the Property
    /// attribute, and the type code of the same-named property of the task that holds the
    /// expression (Empty when the task has no such property).
    /// </summary>
    public class AstPropertyExpressionProperty
    {
        private readonly AstPropertyExpressionNode _expressionNode;

        public AstPropertyExpressionProperty(AstPropertyExpressionNode expressionNode, string name)
        {
            _expressionNode = expressionNode;
            Name = name;
        }

        public string Name { get; private set; }

        public TypeCode DataType
        {
            get
            {
                var taskNode = _expressionNode.FirstParent<AstTaskNode>();
                PropertyInfo propertyInfo = taskNode == null || Name == null ? null : taskNode.GetType().GetProperty(Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (propertyInfo == null)
                {
                    return TypeCode.Empty;
                }

                return Type.GetTypeCode(Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Activities.Rules): Mono ships only an empty
// shell of this assembly. Declarative conditions: the condition named by a RuleConditionReference is read
// from the workflow's .rules resource (the XAML form of System.CodeDom expressions) and evaluated against
// the root activity. Property references on "this", literals, and the comparison and boolean operators.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Workflow.ComponentModel;
using System.Xml.Linq;

namespace System.Workflow.Activities.Rules
{
    public class RuleConditionReference : ActivityCondition
    {
        public string ConditionName { get; set; }

        /// <summary>Evaluates the condition from the resource "&lt;workflow type&gt;.rules" of the workflow's assembly.</summary>
        public override bool Evaluate(Activity activity, IServiceProvider provider)
        {
            Activity root = activity;
            while (root.Parent != null) root = root.Parent;
            Type type = root.GetType();
            XElement condition;
            using (Stream stream = type.Assembly.GetManifestResourceStream(type.FullName + ".rules"))
            {
                if (stream == null) throw new InvalidOperationException("The workflow " + type.FullName + " has no .rules resource.");
                condition = XDocument.Load(stream).Descendants().FirstOrDefault(e => e.Name.LocalName == "RuleExpressionCondition" && (string)e.Attribute("Name") == ConditionName);
            }
            if (condition == null) throw new InvalidOperationException("The rules of " + type.FullName + " have no condition " + ConditionName + ".");
            return Convert.ToBoolean(Eval(Single(condition, "RuleExpressionCondition.Expression"), root), CultureInfo.InvariantCulture);
        }

        static XElement Single(XElement parent, string property)
        {
            XElement holder = parent.Elements().First(e => e.Name.LocalName == property);
            return holder.Elements().First();
        }

        static object Eval(XElement e, object self)
        {
            switch (e.Name.LocalName)
            {
                case "CodeThisReferenceExpression":
                    return self;
                case "CodePrimitiveExpression":
                    XElement holder = e.Elements().FirstOrDefault(x => x.Name.LocalName == "CodePrimitiveExpression.Value");
                    XElement literal = holder != null ? holder.Elements().FirstOrDefault() : null;
                    if (literal == null) return null;
                    Type type = Type.GetType("System." + literal.Name.LocalName, true);
                    return Convert.ChangeType(literal.Value, type, CultureInfo.InvariantCulture);
                case "CodePropertyReferenceExpression":
                case "CodeFieldReferenceExpression":
                    object target = Eval(Single(e, e.Name.LocalName + ".TargetObject"), self);
                    string name = (string)e.Attribute("PropertyName") ?? (string)e.Attribute("FieldName");
                    if (target == null) return null;
                    const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
                    PropertyInfo property = target.GetType().GetProperty(name, flags);
                    return property != null ? property.GetValue(target, null) : target.GetType().GetField(name, flags).GetValue(target);
                case "CodeBinaryOperatorExpression":
                    string op = (string)e.Attribute("Operator");
                    object left = Eval(Single(e, "CodeBinaryOperatorExpression.Left"), self);
                    if (op == "BooleanAnd" && !Convert.ToBoolean(left, CultureInfo.InvariantCulture)) return false;
                    if (op == "BooleanOr" && Convert.ToBoolean(left, CultureInfo.InvariantCulture)) return true;
                    object right = Eval(Single(e, "CodeBinaryOperatorExpression.Right"), self);
                    return Binary(op, left, right);
                // WF3 rule conditions can also hold method calls, casts and indexers. In this
                // stub, any expression node other than the four above throws
                // NotSupportedException.
                default:
                    throw new NotSupportedException("Rule expression " + e.Name.LocalName + " is not supported.");
            }
        }

        static object Binary(string op, object left, object right)
        {
            switch (op)
            {
                case "BooleanAnd":
                case "BooleanOr":
                    return Convert.ToBoolean(right, CultureInfo.InvariantCulture);
                case "IdentityEquality":
                case "ValueEquality":
                    return Equals(left, right) || (IsNumber(left) && IsNumber(right) && Compare(left, right) == 0);
                case "IdentityInequality":
                    return !(Equals(left, right) || (IsNumber(left) && IsNumber(right) && Compare(left, right) == 0));
                case "GreaterThan": return Compare(left, right) > 0;
                case "GreaterThanOrEqual": return Compare(left, right) >= 0;
                case "LessThan": return Compare(left, right) < 0;
                case "LessThanOrEqual": return Compare(left, right) <= 0;
                // WF3 rules also evaluate the arithmetic and bitwise operators Add, Subtract,
                // Multiply, Divide, Modulus, BitwiseAnd and BitwiseOr. In this stub, each of them
                // throws NotSupportedException.
                default: throw new NotSupportedException("Rule operator " + op + " is not supported.");
            }
        }

        static bool IsNumber(object value) { return value is IConvertible && !(value is string) && !(value is bool) && !(value is DateTime); }

        static int Compare(object left, object right)
        {
            if (IsNumber(left) && IsNumber(right))
                return Convert.ToDecimal(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(right, CultureInfo.InvariantCulture));
            return ((IComparable)left).CompareTo(right);
        }
    }
}

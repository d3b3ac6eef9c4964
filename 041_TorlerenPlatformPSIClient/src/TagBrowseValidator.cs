/*
 * Checks the three text arguments of a tag browse (filter expression, field list and sort order)
 * and reports the first failure as a TagBrowseError. Field and sort lists are matched against
 * whole-string regular expressions built once from TagBrowseField and SortNotation patterns, and
 * blank strings pass. Filters go through a pipeline: TagBrowseHelper.PrepareFilters, lower-casing,
 * shunting-yard conversion to postfix, replacement of each field-comparator-value triple by a
 * checked "true", and a stack count that proves each logical operator has its operands. A stage
 * returning null makes the filter invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Torleren.Platform.PSI.Client
{
    public class TagBrowseValidator
    {
        /// <summary>
        /// Matches an empty or whitespace-only string; such field or sort lists skip further
        /// checks.
        /// </summary>
        private static string emptyRegexStr = @"^\s*$";
        private static Regex emptyRegex = new Regex(emptyRegexStr, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// List wrapper pieces: the group repeated by {0,} takes zero or more items each followed
        /// by a comma, then one final item must end the string, so "F1, F2" passes but "F1," fails.
        /// </summary>
        private static string startRegex = @"^(";
        private static string midRegex = @"\s*,\s*){0,}\s*";
        private static string endRegex = @"\s*$";

        private static string fieldsRegex1 = @"\s*(" + TagBrowseField.NamesForRegex + @")\s*";
        private static string fieldsRegexStr = startRegex + fieldsRegex1 + midRegex + fieldsRegex1 + endRegex;
        private static Regex fieldsRegex = new Regex(fieldsRegexStr, RegexOptions.IgnoreCase
                                                                         |
                                                                         RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Each sort item is a field pattern, a colon and a sort notation pattern, with whitespace
        /// allowed around the colon.
        /// </summary>
        private static string sortOrderRegex1 = @"\s*(" + TagBrowseField.NamesForRegex + @")\s*:\s*(" +
                                                SortNotation.SortForRegex + @")\s*";

        private static string sortOrderRegexStr = startRegex + sortOrderRegex1 + midRegex + sortOrderRegex1 + endRegex;
                                                  
        private static Regex sortOrderRegex = new Regex(sortOrderRegexStr, RegexOptions.IgnoreCase
                                                                               |
                                                                               RegexOptions.Compiled |
                                                                               RegexOptions.Singleline);

        /// <summary>
        /// Stops at the first failing check, so a bad filter hides any error in the field or sort
        /// arguments.
        /// </summary>
        public static TagBrowseError Validate(string filters, string fields, string sortOrder)
        {
            TagBrowseError status;

            status = ValidateFilters(filters);

            if (status == TagBrowseError.TB_ERR_OK)
            {
                status = ValidateFields(fields);
            }

            if (status == TagBrowseError.TB_ERR_OK)
            {
                status = ValidateSortOrder(sortOrder);
            }

            return status;
        }

        /// <summary>
        /// Bracket mismatches, bad comparisons and wrong operator arity all yield TB_ERR_FILTER;
        /// earlier stages signal failure with null, which later stages pass on.
        /// </summary>
        public static TagBrowseError ValidateFilters(string filters)
        {
            //
            // Prepare the filter so that any comparison values containing quotes are not tokenized.
            //
            string compressedFilter = TagBrowseHelper.PrepareFilters(filters);
            // The Regex pattern compares case insensitively, so convert everything to lower case
            // it will make the Postfix algorithm easier too.
            List<string> postfix = InfixToPostfix(compressedFilter.ToLower(), ReString.filtersRegex);

            List<string> checkedPostfix = ValidComparisons(postfix);

            if (!ValidLogicalStatements(checkedPostfix))
            {
                return TagBrowseError.TB_ERR_FILTER;
            }

            return TagBrowseError.TB_ERR_OK;
        }

        public static TagBrowseError ValidateFields(string fields)
        {
            // A null string reaches Regex.IsMatch, which throws ArgumentNullException, so callers
            // must pass an empty string to skip this check.
            if (!emptyRegex.IsMatch(fields))
            {
                //
                // Check that all fields are valid
                //
                if (!fieldsRegex.IsMatch(fields))
                {
                    return TagBrowseError.TB_ERR_FIELDS;
                }
            }

            return TagBrowseError.TB_ERR_OK;
        }

        public static TagBrowseError ValidateSortOrder(string sortOrder)
        {
            if (!emptyRegex.IsMatch(sortOrder))
            {

                //
                // Check that all sort fields are valid
                //
                if (!sortOrderRegex.IsMatch(sortOrder))
                {
                    return TagBrowseError.TB_ERR_SORT;
                }
            }

            return TagBrowseError.TB_ERR_OK;
        }

        /// <summary>
        /// Operand tokens go straight to the output while logical operators and open brackets wait
        /// on a stack, so A op1 (B op2 C), with A, B and C comparisons, becomes A B C op2 op1.
        /// Returns null when a bracket has no partner.
        /// </summary>
        private static List<string> InfixToPostfix(string input, Regex re)
        {
            //
            // This is an implementation of Dijkstra's Shunting Yard Algorithm which is
            // a means on converting infix to postfix. 
            // http://www.reverse-polish-notation.com/
            // http://en.wikipedia.org/wiki/Shunting_yard_algorithm
            //
            Stack<string> opers = new Stack<string>();
            List<string> outputQueue = new List<string>();

            MatchCollection matches = re.Matches(input);
            // Each match yields one token: group 0 is skipped and the first successful named group
            // decides its kind, after which the break leaves the group loop.
            foreach (System.Text.RegularExpressions.Match m in matches)
            {
                int i = 0;
                foreach (Group group in m.Groups)
                {
                    if (group.Success && i > 0)
                    {
                        var regexName = re.GroupNameFromNumber(i);
                        switch (regexName)
                        {
                            case "nbs":
                                break;

                            case "fld":
                                {
                                    outputQueue.Add(group.Value);
                                }
                                break;

                            // Comparators are not stacked, so each field, comparator and value
                            // stay adjacent in the output for ValidComparisons.
                            case "cmp":
                                {
                                    outputQueue.Add(group.Value);
                                }
                                break;

                            case "val":
                                {
                                    outputQueue.Add(group.Value);
                                }
                                break;

                            case "log":
                                {
                                    var op = System.Text.RegularExpressions.Regex.Unescape(group.Value);
                                    string opTop = opers.Count == 0 ? string.Empty : opers.Peek();

                                    // Pops earlier logical operators that bind at least as tightly
                                    // (left-associative) or strictly more tightly
                                    // (right-associative); popping stops when the top is not a
                                    // logical operator.
                                    while (opers.Count > 0 && Operator.LogicalOps.Contains(opTop) &&
                                           (
                                               ((Operator.GetAssociativity(op) == Operator.Associativity.Left) && (Operator.GetPrecedence(op) <= Operator.GetPrecedence(opTop))) ||
                                               ((Operator.GetAssociativity(op) == Operator.Associativity.Right) && (Operator.GetPrecedence(op) < Operator.GetPrecedence(opTop)))
                                           )
                                          )
                                    {
                                        outputQueue.Add(opers.Pop());
                                        opTop = opers.Count == 0 ? string.Empty : opers.Peek();
                                    }

                                    opers.Push(op);
                                }
                                break;

                            case "obr":
                                {
                                    opers.Push(group.Value);
                                }
                                break;

                            case "cbr":
                                {
                                    // An empty stack here means a close bracket without an opener,
                                    // as in "A)".
                                    while (opers.Count > 0 && opers.Peek() != "(")
                                    {
                                        outputQueue.Add(opers.Pop());
                                    }

                                    if (opers.Count == 0)
                                    {
                                        return null;
                                    }

                                    opers.Pop();
                                }
                                break;
                        }
                        break;
                    }
                    i++;
                }
            }

            // A bracket still on the stack was never closed, as in "(A", and makes the result
            // null.
            while (opers.Count > 0)
            {
                string top = opers.Pop();
                if (top == "(" || top == ")")
                {
                    return null;
                }

                outputQueue.Add(top);
            }

            return outputQueue;
        }

        /// <summary>
        /// Collapses each field, comparator, value triple into one "true" operand and copies
        /// logical operators, so [f1, =, 1, f2, =, 2, op] becomes [true, true, op].
        /// </summary>
        private static List<string> ValidComparisons(List<string> postfix)
        {
            // if the pre-supplied postfix list was wrong then just return immediately
            if (postfix == null) return null;

            // process the postfix list making sure that:
            //    1. The comparisons have a valid field, operator and value
            //    2. The operator is valid with the field
            //    3. The value type is valid with the field
            // put them in a new collection, replacing comparisons with "true"
            var checkedPostfix = new List<string>();

            for (int i = 0; i < postfix.Count; i++) {
                var entry = postfix[i];

                // if its a logical operator then just add it
                if (Operator.LogicalOps.Contains(entry)) {
                    checkedPostfix.Add(entry);
                } else {
                    // A field must be followed by a comparator and a value; the ++i reads below
                    // then consume both, and the loop resumes after the triple.
                    if (i >= postfix.Count - 2) return null;
                    var field = entry;
                    var comparator = postfix[++i];
                    var value = postfix[++i];

                    // validate then enter
                    if (!TagBrowseField.Names.Contains(field) || !Operator.ComparisonOps.Contains(comparator) || !IsValidComparison(field, comparator, value)) return null;

                    checkedPostfix.Add("true");
                }
            }
            return checkedPostfix;
        }

        /// <summary>
        /// Simulates evaluation: each logical operator pops Operator.GetNumArgs operands, failing
        /// if too few remain, and every entry pushes one result. [true, true, op] with two
        /// arguments ends at one entry and passes; [true, true] ends at two and fails; an empty
        /// list ends at zero and passes.
        /// </summary>
        private static bool ValidLogicalStatements(List<string> postfix)
        {
            if (postfix == null)
            {
                return false;
            }

            var operands = new Stack<bool>();

            for (int i = 0; i < postfix.Count; i++)
            {
                var entry = postfix[i];

                // if its a logical operator then consume its operands
                if (Operator.LogicalOps.Contains(entry))
                {
                    int c = Operator.GetNumArgs(Operator.GetOp(entry));
                    for (int k = 0; k < c; k++)
                    {
                        if (operands.Count == 0)
                        {
                            return false;
                        }
                        operands.Pop();
                    }
                }
                operands.Push(true);
            }
            return operands.Count > 1 ? false : true;
        }

        //
        // Very basic field and value type check for a comparison. Finer grained validation will take place
        // when constructing the data source query.
        //
        private static bool IsValidComparison(string field, string op, string value)
        {
            // String fields accept only = and <>, whatever the value.
            if (TagBrowseField.StringFields.Contains(field.ToLower()))
            {
                return op == "=" || op == "<>";
            }
            int intValue;
            double doubleValue;

            // Integer and floating fields need a value that TryParse accepts under the current
            // culture; other fields accept any value here.
            switch (field)
            {
                case "type":
                case "format":
                case "num_subs":
                case "log_unit":
                case "net_unit":
                case "ovr_mode":
                case "ctrl_mode":
                case "status":
                case "arr_size":
                case "bit_width":
                case "scaled_type":
                    {
                        return int.TryParse(value, out intValue);
                    }

                case "raw_zero":
                case "raw_full":
                case "eng_zero":
                case "eng_full":
                case "deadband":
                    {
                        return double.TryParse(value, out doubleValue);
                    }

                default:
                    {
                        return true;
                    }
            }
        }
    }
}

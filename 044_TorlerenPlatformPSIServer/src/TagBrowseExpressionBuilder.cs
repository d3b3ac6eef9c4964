#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Torleren.Platform.Logging;

#endregion

namespace Torleren.Platform.PSI.Server
{
	/// <summary>
	/// The <see cref="TagBrowseExpressionBuilder"/> class is a helper class that
	/// provides static methods for building valid tag filters used within tag browsing.
	/// </summary>
	public class TagBrowseExpressionBuilder
	{
		/// <summary>
		/// Builds the filter expression.
		/// </summary>
		/// <param name="filters">infix formatted filters</param>
		/// <param name="useGenericRegEx">if <c>true</c> then use genertic regular expressions and not Torleren expressions</param>
		/// <returns></returns>
		public static List<PostfixMember> BuildFilterExpr(string filters, bool useGenericRegEx)
		{
			// PrepareFilters normalises the raw text before tokenising. Lower-casing the whole
			// string means field names, operators and values all reach the later stages in lower
			// case.
			string f = TagBrowseHelper.PrepareFilters(filters);

			// Convert list into postfix
			List<string> postfix = InfixToPostfix(f.ToLower(), ReString.filtersRegex);

			// The postfix list must hold each comparison as three consecutive entries (field,
			// operator, value) with logical operators in between. OptimisePostfix reads it by that
			// layout.
			return OptimisePostfix(postfix, useGenericRegEx);
		}

		/// <summary>
		/// Builds the tag field expression.
		/// </summary>
		/// <param name="fields">expression used to determine tag fields that will be retrieved.</param>
		/// <returns>list of tag fields</returns>
		public static List<TagBrowseFieldId> BuildFieldExpr(string fields)
		{
			List<TagBrowseFieldId> fieldList = new List<TagBrowseFieldId>();

			// An empty or whitespace-only field list selects every known field. A null string
			// throws on Trim.
			if (fields.Trim() == string.Empty)
			{
				// Add all of the fields to be fetched to the list
				foreach (TagBrowseFieldId fieldId in TagBrowseField.IdLookup.Values)
				{
					fieldList.Add(fieldId);
				}
			}
			else
			{
          // Lower-cased so the names match the IdLookup keys. A name not in IdLookup throws
          // KeyNotFoundException from the indexer, and a name requested twice is added twice.
          var results = ReString.fieldsRegex.Matches(fields.ToLower());
          foreach (Match match in results)
          {
              var i = 0;
              foreach (Group group in match.Groups)
              {
                // Group 0 is the whole match and is skipped. Only the first successful named group
                // of each match is considered.
                if (group.Success && i > 0)
                {
                  var g = ReString.fieldsRegex.GroupNameFromNumber(i);
                  switch (g)
                  {
                    case "fld":
                      fieldList.Add(TagBrowseField.IdLookup[group.Value]);
                      break;
                    default:
                      break;
                  }
                  break;
                }
                i++;
              }
          }
			}
		 	return fieldList;
		}

		#region Internal Methods
		public static IPSIValue ScaleValue(IValueScaler scaler, IPSIValue value)
		{
			// Without a scaler the raw value is returned unchanged.
			if (scaler == null)
			{
				return value;
			}
      IPSIValue scaledValue;
      // The scaler writes its result through the out parameter, and that value is returned as
      // given.
      scaler.ConvertValueFromRawToScaled(value, out scaledValue, ScalingMode.Scaled, false);
			return scaledValue;
		}
		#endregion 

		#region Private Methods

		/// <summary>
		/// Convert an infix expression to postfix using the shunting yard algorithm.
		/// Note: The infix expression must have parenthesis around query parameter parts
    /// ie. "(cluster = '*') and (tag = '022')"
		/// </summary>
		/// <param name="input">Infix expression made up of valid tag browse terms</param>
    /// <param name="re">Regular expression to tokenize infix expressions</param>
		/// <returns>Postfix expression</returns>
		private static List<string> InfixToPostfix(string input, Regex re)
		{
			// Stack used for shunting yard
			Stack<string> operatorStack = new Stack<string>();

			// List of postfix terms
			List<string> output = new List<string>();

			// Pull out all of the filter terms from the input
			MatchCollection matches = re.Matches(input);
			// Each regex match is expected to carry exactly one meaningful named group. Group 0 is
			// the whole match and is skipped, so i starts counting from the first named group.
			foreach(Match match in matches)
			{
				// There should be only one match for a particular regular expression so get
				// the first match that has succeeded and get the group name so we know
				// what the search term is a searching for

				int i = 0;
				foreach(Group group in match.Groups)
				{
					// Only the first successful named group is used. The break after the switch
					// stops any later group in the same match from being processed.
					if (group.Success && i > 0)
					{
						string groupName = re.GroupNameFromNumber(i);
            switch (groupName)
            {
              case "nbs": // non breaking space at the end of regex
                break;
              // Field, operator and value are written straight to the output and never stacked.
              // This keeps each comparison as an adjacent triple; for example "(tag = 'a') and
              // (iodev = 'b')" becomes tag, =, 'a', iodev, =, 'b', and.
              case "fld": // field such as 'cluster' or 'iodev' etc.
                output.Add(group.Value);
                break;
              case "cmp": // a comparison operator such as '=' or '<' etc.
              case "val": // the operand on the rhs
                output.Add(group.Value);
                break;
              case "log": // a logical operator such as 'AND' or 'OR'
								{
									string op1 = group.Value;
									string op2 = operatorStack.Count == 0 ? string.Empty : operatorStack.Peek();
									// A left-associative operator pops stacked operators of equal
									// or higher precedence. A right-associative one pops only
									// strictly higher ones. The LogicalOps check stops the loop at
									// a "(" on the stack.
									while (operatorStack.Count > 0 && Operator.LogicalOps.Contains(op2) && 
										((Operator.GetAssociativity(op1) == Operator.Associativity.Left && Operator.GetPrecedence(op1) <= Operator.GetPrecedence(op2)) ||
										(Operator.GetAssociativity(op1) == Operator.Associativity.Right && Operator.GetPrecedence(op1) < Operator.GetPrecedence(op2))))
									{
										output.Add(operatorStack.Pop());
										op2 = operatorStack.Count == 0 ? string.Empty : operatorStack.Peek();
									}
									operatorStack.Push(op1);
									break;
								}
              case "obr": // open bracket '('
                operatorStack.Push(group.Value);
                break;
              case "cbr": // close bracket ')'
                // Pops operators back to the matching "(". The Pop after the loop then discards
                // the "(" itself, so brackets never reach the postfix output.
                while (operatorStack.Count != 0 && operatorStack.Peek() != "(")
                {
                  output.Add(operatorStack.Pop());
                }
                operatorStack.Pop();
                break;
            }
            break;
          }
           
          i++;
        }  
      }

			// There might be some operators left on the stack so pop off all of them and
			// add to the postfix list.
			while (operatorStack.Count > 0)
			{
				string op = operatorStack.Pop();
				output.Add(op);
			}

			return output;
		}

		/// <summary>
		/// Optimises the persist expressions. Store all logical operators within their own
		/// <see cref="PostfixMember"/> and call <see cref="CompareFunc"/> which returns a closure 
		/// with the expression filled in.
		/// </summary>
		/// <param name="postfix">The postfix.</param>
		/// <param name="useGenericRegEx">if <c>true</c> then use generic regular expressions rather than Torleren ones</param>
		/// <returns>A list of postfix operations</returns>
		private static List<PostfixMember> OptimisePostfix(List<string> postfix, bool useGenericRegEx)
		{
			List<PostfixMember> opList = new List<PostfixMember>();
			// The index is advanced inside the loop by the triple reads below. The for increment
			// then steps past the value to the next term.
			for (int i = 0; i < postfix.Count; i++)
			{
				string fieldNameStr = postfix[i];

				// If this is a logical operator (and,or,not) then add it to the list of
				// logical operators.
				switch (fieldNameStr)
				{
					case "and":
					case "or":
					case "not":
						{
							// Add the operator to the list of logical operators
							opList.Add(new PostfixMember(Operator.GetOp(fieldNameStr)));
							continue;
						}
				}

				// The list should now be group defined terms (eg. cluster = '*')
				string conditionStr = postfix[++i];
				string valueStr = postfix[++i];

				// Use a closure that has all of the expression details filled in so we
				// dont have to do a string comparison each time we compare the tag with
				// the search field expression
				var c = TagBrowseExpressionBuilder.CompareFunc(fieldNameStr, conditionStr, valueStr, useGenericRegEx);
				opList.Add(new PostfixMember(c));
			}
			return opList;
		}

		/// <summary>
		/// Returns a closure that has all of the relevant parameters filled in, these
		/// include -> tag.property_type = value (eg. tag.cluster = '*').
		/// This is going to be much faster than doing the string comparison everytime we
		/// compare an item with the query.
		/// </summary>
		/// <param name="fieldNameStr">The field name string.</param>
		/// <param name="conditionStr">The condition STR.</param>
		/// <param name="valueStr">The value STR.</param>
		/// <param name="useGenericRegEx">if <c>true</c> then use generic regular expressions</param>
		/// <returns>A lambda function that has all of the relevvant parameters filled.</returns>
		private static Func<Tag, bool> CompareFunc(string fieldNameStr, string conditionStr, string valueStr, bool useGenericRegEx)
		{
			// This catch only covers building the closure, such as a FromString parse failure on
			// the value. Exceptions thrown later, when a closure runs against a tag, are not
			// caught here.
			try
			{
				switch (fieldNameStr)
				{
					case "cluster":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx(t.DataSource.Cluster, conditionStr, valueStr, useGenericRegEx); };
					case "iodev":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx(t.DataSource.Name, conditionStr, valueStr, useGenericRegEx); };
					case "tag":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx(t.Name, conditionStr, valueStr, useGenericRegEx); };
					case "addr":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx(t.GetProperty(PropertyId.Address).Value.GetAsString(0), conditionStr, valueStr, useGenericRegEx); };
					case "type":
						{
							// The type filter compares the numeric type code, so the value must
							// parse as an int, for example "type = 8".
							int typeValue = FromString<int>(valueStr);
							return (Tag t) => { return TagBrowseExpressionBuilder.Compare(t.GetProperty(PropertyId.DataType).Value.GetAsInt32(0), conditionStr, typeValue); };
						}
					case "raw_zero":
						{
							double rawZeroValue = FromString<double>(valueStr);
							return (Tag t) => { return TagBrowseExpressionBuilder.Compare(t.GetProperty(PropertyId.RawZero).Value.GetAsDouble(0), conditionStr, rawZeroValue); };
						}
					case "raw_full":
						{
							double rawFullValue = FromString<double>(valueStr);
							return (Tag t) => { return TagBrowseExpressionBuilder.Compare(t.GetProperty(PropertyId.RawFull).Value.GetAsDouble(0), conditionStr, rawFullValue); };
						}
					case "eng_zero":
						{
							double engZeroValue = FromString<double>(valueStr);
							return (Tag t) => { return TagBrowseExpressionBuilder.Compare(t.GetProperty(PropertyId.EngineeringZero).Value.GetAsDouble(0), conditionStr, engZeroValue); };
						}
					case "eng_full":
						{
							double engFullValue = FromString<double>(valueStr);
							return (Tag t) => { return TagBrowseExpressionBuilder.Compare(t.GetProperty(PropertyId.EngineeringFull).Value.GetAsDouble(0), conditionStr, engFullValue); };
						}
					case "eng_units":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx((string)t.GetProperty(PropertyId.EngineeringUnits).Value, conditionStr, valueStr, useGenericRegEx); };
					case "format":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx((string)t.GetProperty(PropertyId.Format).Value, conditionStr, valueStr, useGenericRegEx); };
					case "deadband":
						{
							double deadbandValue = FromString<double>(valueStr);
							return (Tag t) => { return TagBrowseExpressionBuilder.Compare(t.GetProperty(PropertyId.EngineeringDeadband).Value.GetAsDouble(0), conditionStr, deadbandValue); };
						}
					case "comment":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx((string)t.GetProperty(PropertyId.Comment).Value, conditionStr, valueStr, useGenericRegEx); };
					case "log_unit":
						{
							int logUnitValue = FromString<int>(valueStr);
							return (Tag t) => { return TagBrowseExpressionBuilder.Compare(t.GetProperty(PropertyId.LogUnit).Value.GetAsInt32(0), conditionStr, logUnitValue); };
						}
					case "net_unit":
						{
							int netUnitValue = FromString<int>(valueStr);
							return (Tag t) => { return TagBrowseExpressionBuilder.Compare(t.GetProperty(PropertyId.NetUnit).Value.GetAsInt32(0), conditionStr, netUnitValue); };
						}
					case "equipment":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx((string)t.GetProperty(PropertyId.Equipment).Value, conditionStr, valueStr, useGenericRegEx); };
					case "item":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx((string)t.GetProperty(PropertyId.Item).Value, conditionStr, valueStr, useGenericRegEx); };
					// The text is parsed with Convert.ChangeType to bool, so "true" or "false" is
					// accepted here. This differs from ComparePSIValue, where booleans accept only
					// "0" or "1".
					case "historian":
						{
							bool historianValue = FromString<bool>(valueStr);
							return (Tag t) => { return TagBrowseExpressionBuilder.Compare(t.GetProperty(PropertyId.Historian).Value.GetAsBoolean(0), conditionStr, historianValue); };
						}
					case "ovr_mode":
						{
							int ovrModeValue = FromString<int>(valueStr);
							return (Tag t) => { return TagBrowseExpressionBuilder.Compare((int)t.OverrideModeTagElement.Value.Value, conditionStr, ovrModeValue); };
						}
					case "ctrl_mode":
						{
							int ctrlModeValue = FromString<int>(valueStr);
							return (Tag t) => { return TagBrowseExpressionBuilder.Compare((int)t.ControlModeTagElement.Value.Value, conditionStr, ctrlModeValue); };
						}
					case "num_subs":
						{
							int numSubsValue = FromString<int>(valueStr);
							return (Tag t) => { return TagBrowseExpressionBuilder.Compare(t.NumSubscriptions, conditionStr, numSubsValue); };
						}
					case "value":
						// The live value is scaled before comparison, so the filter value is in
						// engineering units, not raw units.
						return (Tag t) => { return TagBrowseExpressionBuilder.ComparePSIValue(TagBrowseExpressionBuilder.ScaleValue(t.ValueScaler, t.DefaultTagElement.Value.Value), conditionStr, valueStr); };
					case "field":
						return (Tag t) => { return TagBrowseExpressionBuilder.ComparePSIValue(TagBrowseExpressionBuilder.ScaleValue(t.ValueScaler, t.FieldTagElement.Value.Value), conditionStr, valueStr); };
					case "override":
						return (Tag t) => { return TagBrowseExpressionBuilder.ComparePSIValue(TagBrowseExpressionBuilder.ScaleValue(t.ValueScaler, t.OverrideTagElement.Value.Value), conditionStr, valueStr); };
					case "valid":
						return (Tag t) => { return TagBrowseExpressionBuilder.ComparePSIValue(TagBrowseExpressionBuilder.ScaleValue(t.ValueScaler, t.ValidTagElement.Value.Value), conditionStr, valueStr); };
					case "status":
						{
							int statusValue = FromString<int>(valueStr);
							return (Tag t) => { return TagBrowseExpressionBuilder.Compare((int)t.StatusTagElement.Value.Value, conditionStr, statusValue); };
						}
					case "fullname":
						{
							// Matches against cluster and tag name joined by a dot, for example
							// "clu001.tag1" is tested against the pattern.
							return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx(t.DataSource.Cluster + "." + t.Name, conditionStr, valueStr, useGenericRegEx); };
						}
					case "arr_size":
						{
							int arrSizeValue = FromString<int>(valueStr);
							return (Tag t) => { return TagBrowseExpressionBuilder.Compare(t.DataType.ArraySize, conditionStr, arrSizeValue); };
						}
					case "bit_width":
						{
							int bitWidthValue = FromString<int>(valueStr);
							return (Tag t) => { return TagBrowseExpressionBuilder.Compare(t.DataType.BitWidth, conditionStr, bitWidthValue); };
						}
					case "scaled_type":
						{
							int typeValue = FromString<int>(valueStr);
							return (Tag t) =>
							{
								// A tag with an active scaler reports Double whatever its raw
								// type, because scaled values are produced as doubles.
								TypeCode typeCode = t.DataType.ValueType;
								if (t.ValueScaler != null && t.ValueScaler.IsScaled())
								{
									typeCode = TypeCode.Double;
								}
								return TagBrowseExpressionBuilder.Compare((int)typeCode, conditionStr, typeValue);
							};
						}
					case "custom1":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx((string)t.GetProperty(PropertyId.Custom1).Value, conditionStr, valueStr, useGenericRegEx); };
					case "custom2":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx((string)t.GetProperty(PropertyId.Custom2).Value, conditionStr, valueStr, useGenericRegEx); };
					case "custom3":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx((string)t.GetProperty(PropertyId.Custom3).Value, conditionStr, valueStr, useGenericRegEx); };
					case "custom4":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx((string)t.GetProperty(PropertyId.Custom4).Value, conditionStr, valueStr, useGenericRegEx); };
					case "custom5":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx((string)t.GetProperty(PropertyId.Custom5).Value, conditionStr, valueStr, useGenericRegEx); };
					case "custom6":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx((string)t.GetProperty(PropertyId.Custom6).Value, conditionStr, valueStr, useGenericRegEx); };
					case "custom7":
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx((string)t.GetProperty(PropertyId.Custom7).Value, conditionStr, valueStr, useGenericRegEx); };
					case "custom8":
						// Any field name not listed above yields a closure that always returns
						// false, so an unknown field matches no tags instead of raising an error.
						return (Tag t) => { return TagBrowseExpressionBuilder.MatchRegEx((string)t.GetProperty(PropertyId.Custom8).Value, conditionStr, valueStr, useGenericRegEx); };
				}
				// Default to returning false so nothing is found
				return (Tag t) => { return false; };
			}
			catch (Exception)
			{
				// Default to returning false so nothing is found, no need to log as it
				// will get logged multiple times for each object that is being checked
				return (Tag t) => { return false; };
			}
		}

		/// <summary>
		/// Matches the LHS against a RHS regEx statement.
		/// </summary>
		/// <param name="lhs">The left hand side.</param>
		/// <param name="condition">the condition</param>
		/// <param name="rhs">The right hand side. This should support asterisks wildcard and square brackets for char's so needs to be syntax translated into a dotNET regex</param>
		/// <param name="useGenericRegEx">if <c>true</c> then use generic regular expressions rather than the Torleren versions</param>
		/// <returns><c>true</c> if <c>lhs</c> matches <c>rhs</c> real expression, otherwise <c>false</c>.</returns>
		/// <remarks>
		/// First we build and regex term from the expression. For example
		/// 	Expression: CLU001.CP.*.AlarmSummaryATMV2.AlarmSummaryFolder5.alarmGroup[*].name
		/// 	Regular Expr: CLU001\.CP\..*\.AlarmSummaryATMV2\.AlarmSummaryFolder5\.alarmGroup\[.*\]\.name
		/// Next we need to run it against the object name which for example might be
		/// this tag name: CLU001.CP.0097.AlarmSummaryATMV2.AlarmSummaryFolder5.alarmGroup[88].name
		/// </remarks>
		private static bool MatchRegEx(string lhs, string condition, string rhs, bool useGenericRegEx)
		{
			// Build regular expression - chomp outside quotes first and translate C style escapes
			char[] chomp = new char[] { '\\', '"' };
			// Strips backslashes and double quotes from both ends of the value. For Torleren
			// expressions any backslash left inside is then doubled, so the regex treats it as a
			// literal backslash and not as an escape.
			string regExStr = rhs.Trim(chomp);

			// The client is to provide the correct filter, i.e. escape sequences, csv, etc...
			// So require no further conversion
			if (!useGenericRegEx)
			{
				regExStr = regExStr.Replace("\\", @"\\");
				// Each Torleren pattern token is swapped for its .NET regex form in dictionary
				// order. An earlier substitution can therefore change text that a later key would
				// match.
				foreach (KeyValuePair<string, string> item in ReString.TorlerenRegExSubs)
				{
					regExStr = regExStr.Replace(item.Key, item.Value);
				}
			}

			// Create regular expression object - ignore case
			var regEx = new Regex("^" + regExStr + "$", RegexOptions.IgnoreCase);

			// Now apply the regular expression to the object name
			switch (condition)
			{
				// Only "=" and "<>" are supported for text fields. Any other operator, such as
				// "<", falls through and returns false for every tag.
				case "=":
					return regEx.IsMatch(lhs);
				case "<>":
					return !regEx.IsMatch(lhs);
			}
			return false;
		}

		/// <summary>
		/// Converts the value in the string to a type generic
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="str">The STR.</param>
		/// <returns>Converted type</returns>
		private static T FromString<T>(string str)
		{
			// Convert.ChangeType uses the current culture. It throws FormatException for
			// unparseable text and OverflowException for out-of-range numbers; for example "300"
			// to byte overflows.
			return (T)Convert.ChangeType(str, typeof(T));
		}

		/// <summary>
		/// Compares the PSI value.
		/// </summary>
		/// <param name="lhs">The left hand side.</param>
		/// <param name="condition">The condition.</param>
		/// <param name="rhs">The right hand side.</param>
		/// <returns></returns>
		/// <remarks>String equality is not supported by the native tag browse attributes, i.e.
		/// value = 'ATM_0023'.</remarks>
		private static bool ComparePSIValue(IPSIValue lhs, string condition, string rhs)
		{
			try
			{
				// Two nulls count as a match, and exactly one null counts as a mismatch, whatever
				// the operator.
				if (lhs == null && rhs == null)
				{
					return true;
				}

				if (lhs == null || rhs == null)
				{
					return false;
				}

				// Array comparison is not supported so return false.
				if (lhs.IsArray)
				{
					return false;
				}

				// Depending on the value type of the left hand side we need to know how to
				// convert the right side.
				switch (lhs.GetTypeCode())
				{
					case TypeCode.Boolean:
						{
							// Boolean values accept only "0" or "1". Any other text, including
							// "true", is a mismatch.
							if (rhs != "0" && rhs != "1")
							{
								return false;
							}
							return TagBrowseExpressionBuilder.Compare(lhs.ToBoolean(null), condition, rhs == "1");
						}
					case TypeCode.Byte:
						{
							byte bVal = TagBrowseExpressionBuilder.FromString<byte>(rhs);
							return TagBrowseExpressionBuilder.Compare(lhs.ToByte(null), condition, bVal);
						}
					case TypeCode.Char:
						{
							// Conversion to char succeeds only for a single-character string.
							// Longer text throws and ends in false through the catch below.
							char cVal = TagBrowseExpressionBuilder.FromString<char>(rhs);
							return TagBrowseExpressionBuilder.Compare(lhs.ToChar(null), condition, cVal);
						}
					case TypeCode.Decimal:
						{
							decimal dVal = TagBrowseExpressionBuilder.FromString<decimal>(rhs);
							return TagBrowseExpressionBuilder.Compare(lhs.ToDecimal(null), condition, dVal);
						}
					case TypeCode.Double:
						{
							double dVal = TagBrowseExpressionBuilder.FromString<double>(rhs);
							return TagBrowseExpressionBuilder.Compare(lhs.ToDouble(null), condition, dVal);
						}
					case TypeCode.Int16:
						{
							short sVal = TagBrowseExpressionBuilder.FromString<short>(rhs);
							return TagBrowseExpressionBuilder.Compare(lhs.ToInt16(null), condition, sVal);
						}
					case TypeCode.Int32:
						{
							int iVal = TagBrowseExpressionBuilder.FromString<int>(rhs);
							return TagBrowseExpressionBuilder.Compare(lhs.ToInt32(null), condition, iVal);
						}
					case TypeCode.Int64:
						{
							long lVal = TagBrowseExpressionBuilder.FromString<long>(rhs);
							return TagBrowseExpressionBuilder.Compare(lhs.ToInt64(null), condition, lVal);
						}
					case TypeCode.Single:
						{
							float fVal = TagBrowseExpressionBuilder.FromString<float>(rhs);
							return TagBrowseExpressionBuilder.Compare(lhs.ToSingle(null), condition, fVal);
						}
					case TypeCode.UInt16:
						{
							ushort sVal = TagBrowseExpressionBuilder.FromString<ushort>(rhs);
							return TagBrowseExpressionBuilder.Compare(lhs.ToUInt16(null), condition, sVal);
						}
					case TypeCode.UInt32:
						{
							uint iVal = TagBrowseExpressionBuilder.FromString<uint>(rhs);
							return TagBrowseExpressionBuilder.Compare(lhs.ToUInt32(null), condition, iVal);
						}
					case TypeCode.UInt64:
						{
							ulong lVal = TagBrowseExpressionBuilder.FromString<ulong>(rhs);
							return TagBrowseExpressionBuilder.Compare(lhs.ToUInt64(null), condition, lVal);
						}
				}

				// Other types are not supported.
				return false;
			}
			catch { }
			// Conversion or comparison failures land here, so a bad right-hand value gives false
			// instead of an error.
			return false;
		}

		/// <summary>
		/// Compares the specified LHS.
		/// </summary>
		/// <typeparam name="T">Generic type</typeparam>
		/// <param name="lhs">LHS.</param>
		/// <param name="condition">Condition.</param>
		/// <param name="rhs">RHS.</param>
		/// <returns></returns>
		private static bool Compare<T>(T lhs, string condition, T rhs) where T : IComparable<T>
		{
			// "<>" means not equal. Any operator not listed returns false.
			switch (condition)
			{
				case "=":
					return lhs.CompareTo(rhs) == 0;
				case "<>":
					return !(lhs.CompareTo(rhs) == 0);
				case "<":
					return lhs.CompareTo(rhs) < 0;
				case "<=":
					return lhs.CompareTo(rhs) <= 0;
				case ">":
					return lhs.CompareTo(rhs) > 0;
				case ">=":
					return lhs.CompareTo(rhs) >= 0;
			}
			return false;
		}
		#endregion
	}
}

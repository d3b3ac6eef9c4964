/*
 * Walks a template in one of two modes chosen by the constructor. The parameterless form collects
 * an ElementInfo for each string element inside param sections. The name/value form assigns a
 * literal to each such string whose name matches, ignoring case, and re-evaluates it. Only strings
 * seen between StartVisitParam and EndVisitParam are touched, tracked by mInParamSection.
 */
using System;
using System.Collections.Generic;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// Visitor class responsible for managing the parameters.
		/// </summary>
		internal class ParamVisitor : VisitorBase
		{
			#region Private attributes

			private enum OperationMode { Get, Set };

			private OperationMode mMode;
			/// <summary>
			/// Stays null in Set mode, so ParameterList then returns null.
			/// </summary>
			private List<ElementInfo> mParamList;
			private string mParamName;
			private string mParamValue;

			private bool mInParamSection;
			/// <summary>
			/// Cleared at the start of each param section, so with several sections only the last
			/// one visited decides the result.
			/// </summary>
			private bool mParameterSetResult;

			#endregion Private attributes

			#region Constructors

			public ParamVisitor()
			{
				mParamList = new List<ElementInfo>();
				mMode = OperationMode.Get;
			}

			public ParamVisitor(string aName, string aValue)
			{
				mParamName = aName;
				mParamValue = aValue;
				mMode = OperationMode.Set;
			}

			#endregion Constructors

			#region Public properties

			public List<ElementInfo> ParameterList
			{
				get { return mParamList; }
			}

			public bool ParameterSetResult
			{
				get { return mParameterSetResult; }
			}

			#endregion Public properties

			#region IVisitor Members

			public override void StartVisitParam(ParamSection aParam)
			{
				mInParamSection = true;
				mParameterSetResult = false;
				if (OperationMode.Get == mMode)
				{
					// Get mode also empties the list for each section, so with several sections it
					// ends up holding only the last one's strings.
					mParamList.Clear();
				}
			}

			public override void EndVisitParam(ParamSection aParam)
			{
				mInParamSection = false;
			}

			public override void StartVisitString(StringElement aString)
			{
				if (mInParamSection)
				{
					switch (mMode)
					{
						case OperationMode.Get:
							mParamList.Add(new ElementInfo(aString));
							break;

						case OperationMode.Set:
							if ((null != mParamName) && mParamName.Equals(aString.Name, StringComparison.CurrentCultureIgnoreCase))
							{
								aString.Definition = mParamValue;
								aString.Expression = new Literal(mParamValue);
								aString.Evaluate();
								mParameterSetResult = true;
							}
							break;
					}
				}
			}

			#endregion IVisitor Members
		}
	}
}

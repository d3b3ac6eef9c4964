/*
 * Holds one template element's definition text and the expression that computes it, and caches the
 * latest evaluated value, hash and pattern as Result objects. Evaluate and EvaluatePattern refresh
 * the cache only when an expression has been assigned. The expression can be set once, because
 * later assignments are ignored. The shared Empty instance is built in the static constructor with
 * a NullExpression and evaluated at once.
 */
namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// Content implemenetation for a template element.
		/// </summary>
		internal class Content : IContent
		{
			#region Private attributes

			private string mDefinition;
			private IExpression mExpression;

			/// <summary>
			/// These start as the shared null result and the any-literal pattern, so reads before
			/// any evaluation never return null.
			/// </summary>
			private Result mCurrentValue = Result.NullResult;
			private Result mCurrentHash = Result.NullResult;
			private Result mCurrentPattern = Result.AnyLiteralPattern;
			private static Content theEmptyContent;

			#endregion Private attributes

			#region Constructors

			public Content(string aDefinition)
			{
				mDefinition = aDefinition;
			}

			static Content()
			{
				theEmptyContent = new Content("");
				theEmptyContent.Expression = new NullExpression();
				theEmptyContent.Evaluate();
			}

			#endregion Constructors

			#region Public properties

			public static Content Empty
			{
				get { return theEmptyContent; }
			}

			public Result CurrentValue
			{
				get { return mCurrentValue; }
				set { mCurrentValue = value; }
			}

			public Result CurrentHash
			{
				get { return mCurrentHash; }
				set { mCurrentHash = value; }
			}

			public Result CurrentPattern
			{
				get { return mCurrentPattern; }
			}

			public string Definition
			{
				get { return mDefinition; }
			}

			public IExpression Expression
			{
				set { if (null == mExpression) mExpression = value; }
			}

			#endregion Public properties

			#region Public methods

			public void Evaluate()
			{
				if (null != mExpression)
				{
					mCurrentValue = mExpression.Resolve();
				}
			}

			public void EvaluatePattern()
			{
				if (null != mExpression)
				{
					mCurrentPattern = mExpression.ResolvePattern();
				}
			}

			#endregion Public methods
		}
	}
}

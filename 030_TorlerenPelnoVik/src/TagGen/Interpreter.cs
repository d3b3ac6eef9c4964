/*
 * Parses template definition text into expression trees for four kinds of definition: string,
 * numeric, array-producing and boolean. Each public method reads tokens from a Tokenizer, resolves
 * names through the lookup delegate given at construction, and calls the other methods recursively
 * for nested parts. It reports every parse error by throwing a TemplateException that carries the
 * definition and, where known, the offending token. Numeric and boolean parsing share one scheme.
 * Tokens go onto a stack of LastSeen entries above an Empty sentinel, some operators are folded as
 * soon as their operand is complete, and the rest is reduced at each ")" and at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Torleren.PelnoVik.TagGen.Resources;

namespace Torleren.PelnoVik.TagGen
{
  /// <summary>
  /// Apart from the lookup delegate, an instance keeps no state between calls, because stacks and
  /// tokens live in locals. Each public method sets the Definition of the Tokenizer it is given, so
  /// that tokenizer must not be in the middle of another parse.
  /// </summary>
  internal class Interpreter
  {
    /// <summary>
    /// The delegate is used by every method for each name lookup.
    /// </summary>
    public Interpreter( ElementLookupMethod anElementLookupMethod )
    {
      mElementLookupMethod = anElementLookupMethod;
    }

    /// <summary>
    /// Turns each string token of aDefinition into an expression and chains them with left-nested
    /// concatenation: tokens a, b, c give Concatenation(Concatenation(a, b), c). A definition with
    /// no tokens yields Literal.Empty.
    /// </summary>
    public IExpression GetStringExpression( Tokenizer aTokenizer, string aDefinition )
    {
      aTokenizer.Definition = aDefinition;
      string theToken = string.Empty;
      TokenType theTokenType = TokenType.None;
      IExpression theExpression = null;
      // theNextExpression starts as Literal.Empty so that an empty definition returns an empty
      // literal rather than null. theExpression stays null until the first token, so the first
      // expression is not concatenated with anything.
      IExpression theNextExpression = Literal.Empty;

      while ( aTokenizer.GetNextStringToken( ref theTokenType, ref theToken, theTokenType ) )
      {
        switch ( theTokenType )
        {
        case TokenType.Reference:
          {
            // A null lookup result means the name is not defined, which is reported with the token
            // as written.
            Element theReference = mElementLookupMethod( theToken );
            if ( theReference == null )
            {
              TemplateException theTemplateException = 
                new TemplateException( Localised.UndefinedVariableReference );

              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            // A whole array section becomes an ArrayRootReference, the only form Join accepts. Any
            // other element becomes a Reference whose second argument is true when the element is
            // a ParamSection.
            theNextExpression = ( theReference is ArraySection ) 
              ? new ArrayRootReference( theReference as ArraySection ) as IExpression
              : new Reference( theReference, theReference.IsFromTypeOf( typeof(ParamSection) ) ) as IExpression
            ;
          }
          break;
        case TokenType.ArrayReference:
          {
            string theName = string.Empty;
            string theValue = string.Empty;
            LookupMode theMode = LookupMode.ByKey;

            // The token is split into the array name, the entry text and the LookupMode, and a
            // token that cannot be split is rejected before any lookup.
            if ( !Tokenizer.SplitArrayReference( theToken, ref theName, ref theValue, ref theMode ) )
            {
              TemplateException theTemplateException = new TemplateException( Localised.InvalidArrayReference );
              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            Element theReference = mElementLookupMethod( theName );
            if ( theReference == null )
            {
              TemplateException theTemplateException = 
                new TemplateException( Localised.UndefinedVariableReference );

              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            if ( !( theReference is ArraySection ) )
            {
              TemplateException theTemplateException = new TemplateException( Localised.NonArray );
              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            ArraySection theArraySection = theReference as ArraySection;

            // The nested call needs its own tokenizer. It sets Definition on whatever tokenizer it
            // gets, and reusing aTokenizer would lose this loop's position. The entry text is
            // itself a string expression, so it may contain references.
            Tokenizer theTokenizer = new Tokenizer();
            IExpression theEntryExpression = GetStringExpression( theTokenizer, theValue );
            theNextExpression = new ArrayReference( theArraySection, theMode, theEntryExpression );
          }
          break;
        case TokenType.SubString:
          {
            // Parameters are single-quoted, so splitting on the quote puts parameters at even
            // indexes and the text between them at odd ones: 'abc', '1', '2' gives ["abc", ", ",
            // "1", ", ", "2"], five parts. Empty parts are dropped, so an empty quoted parameter
            // changes the count and is rejected.
            string[] theParameters = theToken.Split( theParameterDelimiters, System.StringSplitOptions.RemoveEmptyEntries );
            if ( theParameters.Length != 5 )
            {
              TemplateException theTemplateException = new TemplateException( Localised.IncorrectParameterCount );
              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            // One tokenizer serves the three nested parses in turn, since each call resets
            // Definition and finishes before the next starts. Index and length are trimmed, but
            // the string parameter is not, so its spaces stay part of the text.
            Tokenizer theTokenizer = new Tokenizer();
            IExpression theStringExpression = GetStringExpression( theTokenizer, theParameters[0] );
            IExpression theIndexExpression = GetNumericExpression( theTokenizer, theParameters[2].Trim() );
            IExpression theLengthExpression = GetNumericExpression( theTokenizer, theParameters[4].Trim() );

            theNextExpression = new SubString( theStringExpression, theIndexExpression, theLengthExpression );
          }
          break;
        case TokenType.Join:
          {
            string[] theParameters = theToken.Split( theParameterDelimiters, System.StringSplitOptions.RemoveEmptyEntries );
            if ( theParameters.Length != 5 )
            {
              TemplateException theTemplateException = new TemplateException( Localised.IncorrectParameterCount );
              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            Tokenizer theTokenizer = new Tokenizer();
            // The first parameter must parse to exactly one whole-array reference. A single entry,
            // a plain variable or several concatenated tokens are rejected below.
            IExpression theReference = GetStringExpression( theTokenizer, theParameters[0] );

            if ( !( theReference is ArrayRootReference ) )
            {
              // The message depends on what came back: a single array entry, null, or anything
              // else. The error reports only the first parameter, not the whole Join token.
              TemplateException theTemplateException = 
                    ( theReference is ArrayReference ) ? new TemplateException( Localised.ArrayElementReferredAsArray )
                  : ( theReference == null ) ? new TemplateException( Localised.UndefinedVariableReference )
                  : new TemplateException( Localised.InvalidArrayReference );

              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theParameters[0];
              throw theTemplateException;
            }

            IExpression thePreExpression = GetStringExpression( theTokenizer, theParameters[2].Trim() );
            IExpression thePostExpression = GetStringExpression( theTokenizer, theParameters[4].Trim() );
            theNextExpression = new Join( theReference, thePreExpression, thePostExpression );
          }
          break;
        case TokenType.DataHash:
          {
            Element theSource = null;
            // The data hash body is read again with its own tokenizer. Only its first token is
            // used, and it must be a plain reference to a defined element. A failed lookup here is
            // reported as an invalid expression, not as an undefined variable.
            Tokenizer theTokenizer = new Tokenizer( theToken );
            if ( theTokenizer.GetNextStringToken( ref theTokenType, ref theToken, theTokenType )
            &&   ( TokenType.Reference == theTokenType ) )
            {
              theSource = mElementLookupMethod( theToken );
            }

            if ( theSource == null )
            {
              TemplateException theTemplateException = new TemplateException( Localised.InvalidExpression );
              theTemplateException.Definition = aDefinition;
              // If the inner tokenizer returned a token, theToken now holds it, so the error
              // points at that inner token rather than the whole data hash text.
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            theNextExpression = new DataHash( theSource );
          }
          break;
        case TokenType.Literal:
          theNextExpression = new Literal( theToken );
          break;
        default:
          break;
        }

        // Every token after the first extends the chain, with the expression built so far as the
        // left side.
        if ( theExpression != null )
        {
          theNextExpression = new Concatenation( theExpression, theNextExpression );
        }
        theExpression = theNextExpression;
      }

      // After the loop both variables refer to the same expression. Returning theNextExpression
      // also covers the no-token case, where it is still Literal.Empty.
      return theNextExpression;
    }

    /// <summary>
    /// Parses + - * / with parentheses over numbers, references and array entries. As a trace,
    /// "2*(3+4)-1" becomes Substraction(Multiplication(2, Addition(3, 4)), 1). The product folds
    /// when ")" leaves (3+4) as one entry after the "*", and the minus is applied in the final
    /// reduction.
    /// </summary>
    public IExpression GetNumericExpression( Tokenizer aTokenizer, string aDefinition )
    {
      aTokenizer.Definition = aDefinition;
      Stack<LastSeen> theSubExpressions = new Stack<LastSeen>();
      // The Empty sentinel is never popped by the fold or reduce methods, so every Peek after a
      // pop in them, and in the final checks, finds an entry.
      theSubExpressions.Push( new LastSeen( Symbol.Empty, null ) );

      string theToken = string.Empty;

      TokenType theTokenType = TokenType.None;
      Symbol theSymbol = Symbol.Empty;
      IExpression theExpression = null;

      while ( aTokenizer.GetNextNumericToken( ref theTokenType, ref theToken ) )
      {
        // Operator and parenthesis entries carry a null expression; only Expression entries carry
        // one.
        theExpression = null;
        bool pushSymbol = true;

        switch ( theTokenType )
        {
        case TokenType.Reference:
          {
            Element theReference = mElementLookupMethod( theToken );
            if ( theReference == null )
            {
              TemplateException theTemplateException = 
                new TemplateException( Localised.UndefinedVariableReference );

              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            // Unlike in GetStringExpression, any element, array sections included, becomes a plain
            // Reference here.
            theExpression = new Reference( theReference, theReference.IsFromTypeOf( typeof(ParamSection) ) );
            theSymbol = Symbol.Expression;
          }
          break;
        case TokenType.ArrayReference:
          {
            string theName = string.Empty;
            string theValue = string.Empty;
            LookupMode theMode = LookupMode.ByKey;

            if ( !Tokenizer.SplitArrayReference( theToken, ref theName, ref theValue, ref theMode ) )
            {
              TemplateException theTemplateException = new TemplateException( Localised.InvalidArrayReference );
              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            Element theReference = mElementLookupMethod( theName );
            if ( theReference == null )
            {
              TemplateException theTemplateException = 
                new TemplateException( Localised.UndefinedVariableReference );

              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            if ( !( theReference is ArraySection ) )
            {
              TemplateException theTemplateException = new TemplateException( Localised.NonArray );
              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            ArraySection theArraySection = theReference as ArraySection;

            Tokenizer theTokenizer = new Tokenizer();
            // The entry text inside an array reference is a string expression even in a numeric
            // definition.
            IExpression theEntryExpression = GetStringExpression( theTokenizer, theValue );
            theExpression = new ArrayReference( theArraySection, theMode, theEntryExpression );
            theSymbol = Symbol.Expression;
          }
          break;
        case TokenType.Number:
          // The Number is built from the token text as given.
          theExpression = new Number( theToken );
          theSymbol = Symbol.Expression;
          break;
        case TokenType.Operator:
          if ( theToken == "(" )
          {
            theSymbol = Symbol.Open;
          }
          else if ( theToken == ")" )
          {
            // The ")" reduces the stack back to the nearest "(", removes that "(", and leaves the
            // group as one Expression entry. Nothing new is pushed for the ")" itself.
            if ( !UpdateNumericExpression( theSubExpressions ) )
            {
              TemplateException theTemplateException = new TemplateException( Localised.InvalidExpression );
              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }
            pushSymbol = false;
          }
          else if ( theToken == "+" )
          {
            theSymbol = Symbol.PlusSign;
          }
          else if ( theToken == "-" )
          {
            theSymbol = Symbol.MinusSign;
          }
          else if ( theToken == "*" )
          {
            theSymbol = Symbol.MultiplicationSign;
          }
          else if ( theToken == "/" )
          {
            theSymbol = Symbol.DivisionSign;
          }
          break;
        default:
          break;
        }

        if ( pushSymbol )
        {
          theSubExpressions.Push( new LastSeen( theSymbol, theExpression ) );
        }
        // FoldProduct runs after every token, including ")". In "2*(3+4)" the stack after the ")"
        // is sentinel, 2, *, (3+4), and this call folds it into one Multiplication.
        FoldProduct( theSubExpressions );
      }

      // Reduces everything still on the stack, as a closing ")" would.
      if ( !UpdateNumericExpression( theSubExpressions ) )
      {
        TemplateException theTemplateException = new TemplateException( Localised.InvalidExpression );
        theTemplateException.Definition = aDefinition;
        throw theTemplateException;
      }

      LastSeen theTop = theSubExpressions.Peek();
      // An empty definition reaches this check because the stack then holds only the sentinel, and
      // it is reported as Internal.
      if ( theTop.mSymbol != Symbol.Expression )
      {
        TemplateException theTemplateException = new TemplateException( Localised.Internal );
        theTemplateException.Definition = aDefinition;
        throw theTemplateException;
      }
      theSubExpressions.Pop();

      // Once the result is popped, only the sentinel may remain. Two operands with no operator
      // between them, as in "1 2", leave both on the stack and fail here with Syntax.
      if ( theSubExpressions.Peek().mSymbol != Symbol.Empty )
      {
        TemplateException theTemplateException = new TemplateException( Localised.Syntax );
        theTemplateException.Definition = aDefinition;
        throw theTemplateException;
      }

      return theTop.mExpression;
    }

    /// <summary>
    /// Reads a single function token from the trimmed definition of anArraySection and builds the
    /// matching array-producing expression bound to that section. If no function token is read, or
    /// its type matches no case, the result is Literal.Empty. The parameter parses reuse aTokenizer
    /// because its only token has already been read.
    /// </summary>
    public IExpression GetArrayExpression( Tokenizer aTokenizer, ArraySection anArraySection )
    {
      aTokenizer.Definition = anArraySection.Definition.Trim();

      string theToken = string.Empty;
      TokenType theTokenType = TokenType.None;
      IExpression theExpression = Literal.Empty;

      if ( aTokenizer.GetNextFunctionToken( ref theTokenType, ref theToken ) )
      {
        // The quote split uses the same scheme as in GetStringExpression: parameters sit at even
        // indexes. Concat ignores this split and re-reads the raw token.
        string[] theParameters = theToken.Split( theParameterDelimiters, System.StringSplitOptions.RemoveEmptyEntries );

        switch ( theTokenType )
        {
        case TokenType.Split:
          // Split takes a source at index 0 and a delimiter at index 2.
          if ( theParameters.Length != 3 )
          {
            TemplateException theTemplateException = new TemplateException( Localised.IncorrectParameterCount );
            theTemplateException.Definition = anArraySection.Definition;
            theTemplateException.Token = theToken;
            throw theTemplateException;
          }

          IExpression theSourceExpression = GetStringExpression( aTokenizer, theParameters[0].Trim() );
          IExpression theDelimiterExpression = GetStringExpression( aTokenizer, theParameters[2].Trim() );

          theExpression = new Split( anArraySection, theSourceExpression, theDelimiterExpression );
          break;
        case TokenType.ToProperty:
          // ToProperty takes a list, a name and a value at indexes 0, 2 and 4.
          if ( theParameters.Length != 5 )
          {
            TemplateException theTemplateException = new TemplateException( Localised.IncorrectParameterCount );
            theTemplateException.Definition = anArraySection.Definition;
            theTemplateException.Token = theToken;
            throw theTemplateException;
          }

          IExpression theListExpression = GetStringExpression( aTokenizer, theParameters[0].Trim() );
          IExpression theNameExpression = GetStringExpression( aTokenizer, theParameters[2].Trim() );
          IExpression theValueExpression = GetStringExpression( aTokenizer, theParameters[4].Trim() );

          theExpression = new ToProperty( anArraySection, theListExpression, theNameExpression, theValueExpression );
          break;
        case TokenType.Select:
          // The parent table is checked before the parameter count, so a Select outside a table
          // reports the missing table first.
          TableSection theParent = anArraySection.Parent as TableSection;
          if ( theParent == null )
          {
            TemplateException theTemplateException = new TemplateException( Localised.InvalidSelectExpressionTableNotDefined );
            theTemplateException.Definition = anArraySection.Definition;
            theTemplateException.Token = theToken;
            throw theTemplateException;
          }

          if ( theParameters.Length != 3 )
          {
            TemplateException theTemplateException = new TemplateException( Localised.IncorrectParameterCount );
            theTemplateException.Definition = anArraySection.Definition;
            theTemplateException.Token = theToken;
            throw theTemplateException;
          }

          IExpression theStringExpression = GetStringExpression( aTokenizer, theParameters[0].Trim() );
          // The condition is parsed with no string expression. At the top level it may only
          // combine Condition tokens and the constants yes, no, true and false with and, or and
          // not; a bare reference or any other literal is a Syntax error.
          IExpression theConditionExpression = GetBooleanExpression( aTokenizer, theParameters[2].Trim(), null );
          theExpression = new Select( theParent, anArraySection, theStringExpression, theConditionExpression );
          break;
        case TokenType.Concat:
          // The Concat parameters are read as string tokens from the raw function token.
          Tokenizer theParameterTokenizer = new Tokenizer( theToken );
          List<IExpression> theExpressions = new List<IExpression>();
          // theErrorWindow holds the text from the parameter being examined to the end. After each
          // accepted parameter it moves to the tokenizer's Remainder, so an error shows the
          // failing parameter and what follows it.
          string theErrorWindow = theToken;
          string theParameter = string.Empty;
          while ( theParameterTokenizer.GetNextStringToken( ref theTokenType, ref theParameter, theTokenType ) )
          {
            if ( TokenType.Reference == theTokenType
            ||   TokenType.ArrayReference == theTokenType )
            {
              Tokenizer theCurlyTokenizer = new Tokenizer();
              // The parameter is put back in braces and parsed as a full string expression, so it
              // gets the same lookup and array checks as a reference inside a string definition.
              IExpression theChildExpression = GetStringExpression( theCurlyTokenizer, "{" + theParameter + "}" );
              theExpressions.Add( theChildExpression );
            }
            else if ( TokenType.Join == theTokenType )
            {
              Tokenizer theCurlyTokenizer = new Tokenizer();
              // A Join parameter is rebuilt as {Join(...)} so it goes through the Join rules of
              // GetStringExpression, including the five-part parameter count.
              IExpression theChildExpression = GetStringExpression( theCurlyTokenizer, "{Join(" + theParameter + ")}" );
              theExpressions.Add( theChildExpression );
            }
            else if ( theTokenType == TokenType.None
            ||   ( TokenType.Literal == theTokenType && theParameter.Trim( ' ', '\'', ',' ).Length == 0 ) )
            {
              // The quotes and commas between the parameters come as literals; they, and tokens of
              // type None, carry no parameter and are skipped. They do not move the error window.
              continue;
            }
            else
            {
              // Any other token type, such as a literal with text, a substring or a data hash, is
              // rejected.
              TemplateException theTemplateException = new TemplateException( Localised.InvalidExpression );
              theTemplateException.Definition = anArraySection.Definition;
              theTemplateException.Token = theErrorWindow;
              throw theTemplateException;
            }
            theErrorWindow = theParameterTokenizer.Remainder;
          }

          // At least one accepted parameter is required; a Concat of only quotes and commas fails
          // here.
          if ( !theExpressions.Any() )
          {
            TemplateException theTemplateException = new TemplateException( Localised.IncorrectParameterCount );
            theTemplateException.Definition = anArraySection.Definition;
            theTemplateException.Token = theToken;
            throw theTemplateException;
          }

          theExpression = new Concat( anArraySection, theExpressions );
          break;
        }
      }

      return theExpression;
    }

    /// <summary>
    /// Parses and, or and not with parentheses over conditions. For a Condition "x=y", the left
    /// side becomes a string expression and the right side is parsed by a recursive call with that
    /// as aStringExpression. There each reference, array entry or non-constant literal becomes a
    /// MatchExpression against it. "and" binds tighter than "or": "a or b and c" gives Or(a, And(b,
    /// c)).
    /// </summary>
    public IExpression GetBooleanExpression( Tokenizer aTokenizer, string aDefinition, IExpression aStringExpression )
    {
      aTokenizer.Definition = aDefinition;
      Stack<LastSeen> theSubExpressions = new Stack<LastSeen>();
      theSubExpressions.Push( new LastSeen( Symbol.Empty, null ) );

      string theToken = string.Empty;
      TokenType theTokenType = TokenType.None;
      Symbol theSymbol = Symbol.Empty;
      IExpression theExpression = null;

      while ( aTokenizer.GetNextBooleanToken( ref theTokenType, ref theToken ) )
      {
        theExpression = null;
        bool pushSymbol = true;

        switch ( theTokenType )
        {
        case TokenType.Condition:
          {
            // The condition must split on "=", with empty parts removed, into exactly two parts.
            // "a=b=c" gives three and "=b" gives one, so both are rejected.
            string[] theParameters = theToken.Split( theConditionSeparators, System.StringSplitOptions.RemoveEmptyEntries );
            if ( theParameters.Length != 2 )
            {
              TemplateException theTemplateException = new TemplateException( Localised.InvalidCondition );
              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            // A fresh tokenizer is needed because aTokenizer is mid-loop. The two nested calls use
            // it one after the other.
            Tokenizer theTokenizer = new Tokenizer();
            IExpression theStringExpression = GetStringExpression( theTokenizer, theParameters[0] );
            // The right side is a boolean expression whose operands are matched against the left
            // side.
            theExpression = GetBooleanExpression( theTokenizer, theParameters[1], theStringExpression );
            theSymbol = Symbol.Expression;
          }
          break;
        case TokenType.Reference:
          {
            // A reference is only valid as something to match against, so outside the right side
            // of a condition it is a Syntax error.
            if ( aStringExpression == null )
            {
              TemplateException theTemplateException = new TemplateException( Localised.Syntax );
              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            Element theReference = mElementLookupMethod( theToken );

            if ( theReference == null )
            {
              TemplateException theTemplateException = 
                new TemplateException( Localised.UndefinedVariableReference );

              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            Reference theRef = new Reference( theReference, theReference.IsFromTypeOf( typeof(ParamSection) ) );
            theExpression = new MatchExpression( theRef, aStringExpression );
            theSymbol = Symbol.Expression;
            break;
          }
        case TokenType.ArrayReference:
          {
            if ( aStringExpression == null )
            {
              TemplateException theTemplateException = new TemplateException( Localised.Syntax );
              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            string theName = string.Empty;
            string theValue = string.Empty;
            LookupMode theMode = LookupMode.ByKey;

            if ( !Tokenizer.SplitArrayReference( theToken, ref theName, ref theValue, ref theMode ) )
            {
              TemplateException theTemplateException = new TemplateException( Localised.InvalidArrayReference );
              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            Element theReference = mElementLookupMethod( theName );
            if ( theReference == null )
            {
              TemplateException theTemplateException = 
                new TemplateException( Localised.UndefinedVariableReference );

              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            if ( !( theReference is ArraySection ) )
            {
              TemplateException theTemplateException = new TemplateException( Localised.NonArray );
              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }

            ArraySection theArraySection = theReference as ArraySection;

            Tokenizer theTokenizer = new Tokenizer();
            IExpression theEntryExpression = GetStringExpression( theTokenizer, theValue );
            ArrayReference theArrayRef = new ArrayReference( theArraySection, theMode, theEntryExpression );
            theExpression = new MatchExpression( theArrayRef, aStringExpression );
            theSymbol = Symbol.Expression;
            break;
          }
        case TokenType.Literal:
          {
            Literal theLiteral = new Literal( theToken );
            // The four constants are recognised case-insensitively and kept as plain literals that
            // are never matched. Any other literal becomes a match and needs a string expression
            // to match against.
            string theLoweredToken = theToken.ToLower();

            if ( ( theLoweredToken == "yes" )
              || ( theLoweredToken == "no" )
              || ( theLoweredToken == "true" )
              || ( theLoweredToken == "false" ) )
            {
              theExpression = theLiteral;
            }
            else
            {
              if ( aStringExpression == null )
              {
                TemplateException theTemplateException = new TemplateException( Localised.Syntax );
                theTemplateException.Definition = aDefinition;
                theTemplateException.Token = theToken;
                throw theTemplateException;
              }

              theExpression = new MatchExpression( theLiteral, aStringExpression );
            }
            theSymbol = Symbol.Expression;
            break;
          }
        case TokenType.Operation:
          if ( theToken == "(" )
          {
            theSymbol = Symbol.Open;
          }
          else if ( theToken == ")" )
          {
            // The ")" reduces the stack back to its "(" and leaves one Expression entry; nothing
            // is pushed for it.
            if ( !UpdateBooleanExpression( theSubExpressions ) )
            {
              TemplateException theTemplateException = new TemplateException( Localised.InvalidExpression );
              theTemplateException.Definition = aDefinition;
              theTemplateException.Token = theToken;
              throw theTemplateException;
            }
            pushSymbol = false;
          }
          else if ( theToken.Equals( "and", System.StringComparison.OrdinalIgnoreCase ) )
          {
            theSymbol = Symbol.And;
          }
          else if ( theToken.Equals( "or", System.StringComparison.OrdinalIgnoreCase ) )
          {
            theSymbol = Symbol.Or;
          }
          else if ( theToken.Equals( "not", System.StringComparison.OrdinalIgnoreCase ) )
          {
            theSymbol = Symbol.Not;
          }
          else
          {
            TemplateException theTemplateException = new TemplateException( Localised.Internal );
            theTemplateException.Definition = aDefinition;
            theTemplateException.Token = theToken;
            throw theTemplateException;
          }
          break;
        default:
          break;
        }

        if ( pushSymbol )
        {
          theSubExpressions.Push( new LastSeen( theSymbol, theExpression ) );
        }
        // FoldNot runs after every token, including ")", so "not (a or b)" negates the whole group
        // once it closes, and "not not a" gives Not(Not(a)).
        FoldNot( theSubExpressions );
      }

      // A trailing "and" or "not" with no right operand makes this reduction fail with
      // InvalidExpression.
      if ( !UpdateBooleanExpression( theSubExpressions ) )
      {
        TemplateException theTemplateException = new TemplateException( Localised.InvalidExpression );
        theTemplateException.Definition = aDefinition;
        throw theTemplateException;
      }

      LastSeen theTop = theSubExpressions.Peek();
      // An empty definition leaves only the sentinel here and is reported as Internal.
      if ( theTop.mSymbol != Symbol.Expression )
      {
        TemplateException theTemplateException = new TemplateException( Localised.Internal );
        theTemplateException.Definition = aDefinition;
        throw theTemplateException;
      }
      theSubExpressions.Pop();

      // Two adjacent operands with no operator between them leave an extra entry below the result
      // and fail with Syntax.
      if ( theSubExpressions.Peek().mSymbol != Symbol.Empty )
      {
        TemplateException theTemplateException = new TemplateException( Localised.Syntax );
        theTemplateException.Definition = aDefinition;
        throw theTemplateException;
      }

      return theTop.mExpression;
    }

    /// <summary>
    /// Builds the arithmetic node with aFirstExpression as the left operand. Other symbols yield
    /// null, but every caller passes one of the four arithmetic symbols.
    /// </summary>
    private IExpression CreateExpression( Symbol aSymbol, IExpression aFirstExpression, IExpression aSecondExpression )
    {
      IExpression theExpression = null;

      switch ( aSymbol )
      {
      case Symbol.DivisionSign:
        theExpression = new Division( aFirstExpression, aSecondExpression );
        break;
      case Symbol.MultiplicationSign:
        theExpression = new Multiplication( aFirstExpression, aSecondExpression );
        break;
      case Symbol.PlusSign:
        theExpression = new Addition( aFirstExpression, aSecondExpression );
        break;
      case Symbol.MinusSign:
        theExpression = new Substraction( aFirstExpression, aSecondExpression );
        break;
      default:
        break;
      }

      return theExpression;
    }

    /// <summary>
    /// Combines "x * y" or "x / y" at the top of aStack as soon as y is complete, so a chain of
    /// * and / groups from the left.
    /// </summary>
    private void FoldProduct( Stack<LastSeen> aStack )
    {
      // Four entries are needed: sentinel, left operand, operator and right operand. This count
      // also keeps the Peek after two pops from meeting an empty stack, and only an Expression on
      // top can complete a product.
      if ( ( aStack.Count < 4 ) || ( aStack.Peek().mSymbol != Symbol.Expression ) )
      {
        return;
      }
      LastSeen theRight = aStack.Pop();
      LastSeen theOperator = aStack.Pop();
      // For + or -, or an operator with no Expression beneath it, both entries go back unchanged
      // for the final reduction. In "2*-3", for example, the unary minus is handled there.
      if ( ( ( theOperator.mSymbol == Symbol.MultiplicationSign ) || ( theOperator.mSymbol == Symbol.DivisionSign ) )
      &&   ( aStack.Peek().mSymbol == Symbol.Expression ) )
      {
        // For 8/4/2, 8/4 folds when 4 arrives and then divides by 2, giving 1. Left to the
        // reduction in UpdateNumericExpression, the chain would pair from the right as 8/(4/2),
        // giving 4.
        aStack.Push( new LastSeen( Symbol.Expression, CreateExpression( theOperator.mSymbol, aStack.Pop().mExpression, theRight.mExpression ) ) );
        return;
      }
      aStack.Push( theOperator );
      aStack.Push( theRight );
    }

    /// <summary>
    /// Applies each "not" directly below the expression at the top of aStack to that expression
    /// alone.
    /// </summary>
    private void FoldNot( Stack<LastSeen> aStack )
    {
      // The loop lets stacked nots each apply: sentinel, Not, Not, a becomes Not(Not(a)). It stops
      // at the first entry below that is not a Not, and the sentinel ensures such an entry exists.
      while ( aStack.Peek().mSymbol == Symbol.Expression )
      {
        LastSeen theOperand = aStack.Pop();
        if ( aStack.Peek().mSymbol != Symbol.Not )
        {
          aStack.Push( theOperand );
          return;
        }
        aStack.Pop();
        aStack.Push( new LastSeen( Symbol.Expression, new Not( theOperand.mExpression ) ) );
      }
    }

    /// <summary>
    /// Reduces the entries above the nearest "(" or the sentinel to one expression on aStack,
    /// returning false on malformed input. The first pass pops entries onto theEvaluationStack,
    /// reversing them so its top is the leftmost. Products are built here, since the left operand
    /// is still on aStack and the right one is on the evaluation stack. The second pass goes left
    /// to right and builds + and -, so 1-2+3 gives Addition(Substraction(1, 2), 3).
    /// </summary>
    private bool UpdateNumericExpression( Stack<LastSeen> aStack )
    {
      Stack<LastSeen> theEvaluationStack = new Stack<LastSeen>();
      theEvaluationStack.Push( new LastSeen( Symbol.Empty, null ) );
      LastSeen theCurrent = aStack.Peek();

      while ( ( ( theCurrent.mSymbol != Symbol.Empty ) && ( theCurrent.mSymbol != Symbol.Open ) ) )
      {
        aStack.Pop();
        switch ( theCurrent.mSymbol )
        {
        case Symbol.DivisionSign:
        case Symbol.MultiplicationSign:
          // Both operands must be finished expressions, otherwise the input is malformed.
          if ( ( aStack.Peek().mSymbol != Symbol.Expression ) || ( theEvaluationStack.Peek().mSymbol != Symbol.Expression ) )
          {
            return false;
          }
          theEvaluationStack.Push( 
            new LastSeen( 
              Symbol.Expression, 
              CreateExpression( theCurrent.mSymbol, aStack.Pop().mExpression, theEvaluationStack.Pop().mExpression ) 
              ) 
            );
          break;
        case Symbol.Expression:
        // Plus is kept for the second pass. A leading plus has no left operand and fails there.
        case Symbol.PlusSign:
          theEvaluationStack.Push( theCurrent );
          break;
        case Symbol.MinusSign:
          // A minus with no Expression directly to its left, that is at the start, after "(" or
          // after another operator, is unary and becomes Substraction(Number.Zero, operand). In
          // "-2*3" the product is already folded, so the result is 0 - (2*3).
          if ( aStack.Peek().mSymbol != Symbol.Expression )
          {
            if ( theEvaluationStack.Peek().mSymbol != Symbol.Expression )
            {
              return false;
            }

            theEvaluationStack.Push( 
              new LastSeen( 
                Symbol.Expression, 
                CreateExpression( theCurrent.mSymbol, Number.Zero, theEvaluationStack.Pop().mExpression ) 
                ) 
              );
          }
          else
          {
            theEvaluationStack.Push( theCurrent );
          }
          break;
        default:
          return false;
        }
        theCurrent = aStack.Peek();
      }

      // Only the "(" that ends this group is removed; anything below it stays for an enclosing
      // group.
      if ( theCurrent.mSymbol == Symbol.Open )
      {
        aStack.Pop();
      }

      // The second pass pushes expressions back onto aStack and combines each + or - with the
      // expression just pushed as the left side and the next one as the right.
      while ( theEvaluationStack.Peek().mSymbol != Symbol.Empty )
      {
        theCurrent = theEvaluationStack.Pop();
        switch ( theCurrent.mSymbol )
        {
        case Symbol.PlusSign:
        case Symbol.MinusSign:
          if ( ( aStack.Peek().mSymbol != Symbol.Expression ) || ( theEvaluationStack.Peek().mSymbol != Symbol.Expression ) )
          {
            return false;
          }
          aStack.Push(
            new LastSeen( 
              Symbol.Expression, 
              CreateExpression( theCurrent.mSymbol, aStack.Pop().mExpression, theEvaluationStack.Pop().mExpression ) 
              ) 
            );
          break;
        case Symbol.Open:
        case Symbol.MultiplicationSign:
        case Symbol.DivisionSign:
          return false;
        case Symbol.Expression:
          aStack.Push( theCurrent );
          break;
        default:
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Uses the same two-pass reduction as UpdateNumericExpression, with And in the role of * and
    /// Or in that of +, so "and" binds tighter. Because the first pass runs right to left, "a and b
    /// and c" becomes And(a, And(b, c)), while "a or b or c" becomes Or(Or(a, b), c).
    /// </summary>
    private bool UpdateBooleanExpression( Stack<LastSeen> aStack )
    {
      Stack<LastSeen> theEvaluationStack = new Stack<LastSeen>();
      theEvaluationStack.Push( new LastSeen( Symbol.Empty, null ) );
      LastSeen theCurrent = aStack.Peek();

      while ( ( ( theCurrent.mSymbol != Symbol.Empty ) && ( theCurrent.mSymbol != Symbol.Open ) ) )
      {
        aStack.Pop();
        switch ( theCurrent.mSymbol )
        {
        case Symbol.And:
          if ( ( aStack.Peek().mSymbol != Symbol.Expression ) || ( theEvaluationStack.Peek().mSymbol != Symbol.Expression ) )
          {
            return false;
          }
          theEvaluationStack.Push( new LastSeen( Symbol.Expression, new And( aStack.Pop().mExpression, theEvaluationStack.Pop().mExpression ) ) );
          break;
        // A Not reaching this pass was not folded by FoldNot. It takes the top of the evaluation
        // stack if that is an Expression and fails otherwise, as for a trailing "not".
        case Symbol.Not:
          if ( theEvaluationStack.Peek().mSymbol != Symbol.Expression )
          {
            return false;
          }
          theEvaluationStack.Push( new LastSeen( Symbol.Expression, new Not( theEvaluationStack.Pop().mExpression ) ) );
          break;
        case Symbol.Expression:
        case Symbol.Or:
          theEvaluationStack.Push( theCurrent );
          break;
        default:
          return false;
        }
        theCurrent = aStack.Peek();
      }

      // Only the "(" that closes this group is removed.
      if ( theCurrent.mSymbol == Symbol.Open )
      {
        aStack.Pop();
      }

      // The second pass builds each Or from the expression just pushed back onto aStack and the
      // next expression on the evaluation stack.
      while ( theEvaluationStack.Peek().mSymbol != Symbol.Empty )
      {
        theCurrent = theEvaluationStack.Pop();
        switch ( theCurrent.mSymbol )
        {
        case Symbol.Or:
          if ( ( aStack.Peek().mSymbol != Symbol.Expression ) || ( theEvaluationStack.Peek().mSymbol != Symbol.Expression ) )
          {
            return false;
          }
          aStack.Push( new LastSeen( Symbol.Expression, new Or( aStack.Pop().mExpression, theEvaluationStack.Pop().mExpression ) ) );
          break;
        case Symbol.Open:
        case Symbol.And:
        case Symbol.Not:
          return false;
        case Symbol.Expression:
          aStack.Push( theCurrent );
          break;
        default:
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Parameters in function tokens are delimited by single quotes, and a condition's two sides by
    /// "=".
    /// </summary>
    private static string[] theParameterDelimiters = new string[] { "'" };
    private static string[] theConditionSeparators = new string[] { "=" };

    /// <summary>
    /// One stack entry: a Symbol and, for Expression entries, the parsed expression. Operator, Open
    /// and Empty entries carry null.
    /// </summary>
    private struct LastSeen
    {
      public Symbol mSymbol;
      public IExpression mExpression;
      public LastSeen( Symbol aSymbol, IExpression anExpression )
      {
        mSymbol = aSymbol;
        mExpression = anExpression;
      }
    }

    /// <summary>
    /// Empty marks the stack bottom and Open a pending "(". Expression is a finished operand, and
    /// the rest are the operators of the numeric and boolean grammars.
    /// </summary>
    private enum Symbol
    {
      Open,
      Expression,
      PlusSign,
      MinusSign,
      MultiplicationSign,
      DivisionSign,
      And,
      Or,
      Not,
      Empty,
    }

    /// <summary>
    /// Resolves a name to an Element. A null result is reported as UndefinedVariableReference,
    /// except in a data hash, where it is InvalidExpression.
    /// </summary>
    private ElementLookupMethod mElementLookupMethod;
  }
}

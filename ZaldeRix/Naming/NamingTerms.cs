using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using ZaldeRix.PixScan;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp;
using ZaldeRix.PixDoc;

namespace ZaldeRix.Naming
{
    #region StaticTextTerm
    /// <summary>
    /// Static text.
    /// </summary>
    [Serializable]
    public class StaticTextTerm : ITerm
    {
        ///<summary>
        /// Create an instance of the <see cref="StaticTextTerm"/> class.
        ///</summary>
        ///<param name="text">
        /// Static text string.
        ///</param>
        public StaticTextTerm(string text)
        {
            m_Text = text;
        }


        #region Properties

        /// <summary>
        /// Gets or sets static text string.
        /// </summary>
        public string Text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        #endregion


        #region IStringResult Members

        /// <summary>
        /// Returns the value for current term.
        /// </summary>
        ///<param name="config">
        ///Input data for creating textual representation.
        ///</param>
        public string Evaluate(Config config)
        {
            // Config is not used for static text, but it is still required, matching every other
            // term.
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            return m_Text;
 
        }

        /// <summary>
        /// Checks the properties of the term.
        /// </summary>
        /// <returns>
        /// true if term has valid properties, false otherwise.
        /// </returns>
        public bool Check()
        {
            return true;
        }

        /// <summary>
        /// Creates a deep copy of the term.
        /// </summary>
        /// <returns>
        /// Deep copy of the term.
        /// </returns>
        public ITerm Clone()
        {
            return new StaticTextTerm(m_Text);
        }

        #endregion


        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_Text;

        #endregion
    }

    #endregion

    #region ArithmeticExpressionTerm
    /// <summary>
    /// Result of an arithmetic expression.
    /// </summary>
    [Serializable]
    public class ArithmeticExpressionTerm : ITerm
    {
        /// <summary>
        /// Creates an instance of ArithmeticExpressionTerm class.
        ///</summary>
        ///<param name="expression">
        /// A mathematical equation expression. Valid terms: p for a page number, s for a sheet number, b for a batch number.
        ///</param>
        ///<param name="leadZero">
        /// True if to use lead zeros when padding up the result, false if to pad with blanks.
        ///</param>
        ///<param name="width">
        /// A number of characters in the result. If less then zero the all digits in sequence number will be left.
        ///</param>
        public ArithmeticExpressionTerm(string expression, bool leadZero, int width)
        {
            if (PixDocTracer.Trace.Enabled())
            {
                PixDocTracer.Trace.Info("ArithmeticExpressionTerm");
                PixDocTracer.Trace.Info(
                    "Expression: {0}, leadZero: {1}, width {2}",
                    expression, leadZero, width
                    );
            }
            m_Expression = expression;
            m_LeadZero = leadZero;
            m_Width = width;
            m_Analyzer = new SyntaxAnalyzer(m_Expression);
        }


        #region Properties

        /// <summary>
        /// Gets or sets a mathematical equation expression. 
        /// Valid terms: p for a page number, s for a sheet number, b for a batch number.
        ///</summary>
        ///<remarks>
        /// Valid terms: p for a page number, s for a sheet number, b for a batch number.
        /// </remarks>
        public string Expression
        {
            get { return m_Expression; }
            set
            {
                m_Expression = value;
                // Rebuilding the tree here keeps Check and Evaluate in step with the new
                // expression. An invalid value makes Check return false and Evaluate throw.
                m_Analyzer.RebuildSyntaxTree(m_Expression);
            }
        }

        /// <summary>
        /// Gets or sets true if to use lead zeros when padding up the result, 
        /// false if to pad with blanks.
        /// </summary>
        public bool LeadZero
        {
            get { return m_LeadZero; }
            set { m_LeadZero = value; }
        }

        /// <summary>
        /// Gets or sets a number of characters in the result. 
        /// If less then zero the all digits in sequence number will be left.
        /// </summary>
        public int Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        #endregion


        #region IStringResult Members

        /// <summary>
        /// Returns the value for current term.
        /// </summary>
        ///<param name="config">
        ///Input data for creating textual representation.
        ///</param>
        public string Evaluate(Config config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // Terminal b takes the document number.
            int result = m_Analyzer.Evaluate(
                config.PageNo, config.SheetNo, config.DocumentNo
                );
            // Zero padding applies only when LeadZero is set and Width is not negative. For
            // example, 42 with width 5 gives "00042". In every other case the number is written
            // with no padding.
            string formatString = (m_LeadZero && m_Width >= 0) ? "D" + m_Width.ToString() : "D";

            if (PixDocTracer.Trace.Enabled())
            {
                PixDocTracer.Trace.Info(
                    "ArithmeticExpressionTerm.Evaluate: result string {0}",
                    result.ToString(formatString)
                    );
            }
            return result.ToString(formatString);
        }

        /// <summary>
        /// Checks the final result string: if format is an valid mathematical expression.
        /// </summary>
        public bool Check()
        {
            return m_Analyzer.IsValidExpression;
        }

        /// <summary>
        /// Creates a deep copy of the term.
        /// </summary>
        /// <returns>
        /// Deep copy of the term.
        /// </returns>
        public ITerm Clone()
        {
            return new ArithmeticExpressionTerm(m_Expression, m_LeadZero, m_Width);
        }

        #endregion


        #region Private Fields and support types

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string m_Expression;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool m_LeadZero;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int m_Width;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly SyntaxAnalyzer m_Analyzer;


        [Serializable]
        private delegate C Function<A, B, C>(A argA, B argB);

        /// <summary>
        /// Holds either an operator or a terminal character (first) or an integer operand (second).
        /// The unused field keeps its type default.
        /// </summary>
        [Serializable]
        private struct Either<A, B>
        {
            private A m_AField;
            private B m_BField;
            private bool m_IsB;

            private Either(A x, B y, bool d)
            {
                m_AField = x;
                m_BField = y;
                m_IsB = d;
            }

            public static Either<A, B> MakeFirst(A aValue)
            {
                return new Either<A, B>(aValue, default(B), false);
            }

            public static Either<A, B> MakeSecond(B bValue)
            {
                return new Either<A, B>(default(A), bValue, true);
            }

            public bool IsFirst
            {
                get { return !m_IsB; }
            }

            public A First
            {
                get
                {
                    if (m_IsB)
                    {
                        throw new InvalidOperationException();
                    }
                    return m_AField;
                }
            }

            public bool IsSecond
            {
                get { return m_IsB; }
            }

            public B Second
            {
                get
                {
                    if (!m_IsB)
                    {
                        throw new InvalidOperationException();
                    }
                    return m_BField;
                }
            }

            public override string ToString()
            {
                return m_IsB ? m_BField.ToString() : m_AField.ToString();
            }
        }

        [Serializable]
        private class SyntaxAnalyzer
        {
            public SyntaxAnalyzer(string expression)
            {
                // Trim is applied to the constructor argument before any parsing, so a null
                // expression throws here instead of being marked invalid.
                m_Expression = expression.Trim();
                m_Tokens = new List<char>();
                m_Tokens.Add('p');
                m_Tokens.Add('s');
                m_Tokens.Add('b');
                m_UnaryOperations = new List<char>();
                m_UnaryOperations.Add('-');
                m_UnaryOperations.Add(c_UnaryMinus);
                m_BinaryOperations = new Dictionary<char, Function<int, int, int>>();
                m_BinaryOperations['+'] = (op1, op2) => op1 + op2;
                m_BinaryOperations['-'] = (op1, op2) => op1 - op2;
                m_BinaryOperations['*'] = (op1, op2) => op1 * op2;
                m_BinaryOperations['/'] = (op1, op2) => op1 / op2;
                RebuildSyntaxTree(m_Expression);
            }

            /// <summary>
            /// Evaluates the postfix form with a value stack. Terminals p, s and b are replaced by
            /// the page, sheet and document numbers. For example "2*p+1" with p = 5 is held as 2 p
            /// * 1 + and gives 11.
            /// </summary>
            public int Evaluate(int p, int s, int d)
            {
                // A null postfix form means the last expression given to the analyzer could not be
                // parsed, so evaluation refuses to run instead of using an older form.
                if (m_PostfixForm == null)
                {
                    throw new PixException(PixDoc.Resources.InvalidExpression);
                }
                Dictionary<char, int> mapValue = new Dictionary<char, int>();
                mapValue['p'] = p;
                mapValue['s'] = s;
                mapValue['b'] = d;
                Stack<ArithmeticExpressionTerm.Either<char, int>> evalStack =
                    new Stack<ArithmeticExpressionTerm.Either<char, int>>();
                foreach (Either<char, int> item in m_PostfixForm)
                {
                    if (item.IsSecond)
                    {
                        evalStack.Push(item);
                    }
                    else if (IsTerminal(item.First))
                    {
                        evalStack.Push(Either<char, int>.MakeSecond(mapValue[item.First]));
                    }
                    else if (IsOperation(item.First))
                    {
                        int result;
                        if (IsBinaryOperation(item.First))
                        {
                            // The right operand sits on top of the stack, so it is popped first.
                            // This keeps "p-1" computing p - 1 and not 1 - p.
                            int op2 = evalStack.Pop().Second;
                            int op1 = evalStack.Pop().Second;
                            // Integer arithmetic, so '/' truncates toward zero and a zero divisor
                            // throws out of Evaluate. Overflow is unchecked here, unlike in the
                            // counter terms.
                            result = m_BinaryOperations[item.First](op1, op2);
                        }
                        else
                        {
                            // Only the unary minus reaches this branch, because '-' is in the
                            // binary table and is handled above.
                            result = -evalStack.Pop().Second;
                        }
                        evalStack.Push(Either<char, int>.MakeSecond(result));
                    }
                }
                // The single value left on the stack is the result of the whole expression.
                return evalStack.Pop().Second;
            }

            /// <summary>
            /// Converts infix tokens to postfix form. Any failure, including a parse overflow or an
            /// unknown symbol, leaves m_PostfixForm null and marks the expression invalid instead
            /// of throwing.
            /// </summary>
            public void RebuildSyntaxTree(string expression)
            {
                List<Either<char, int>> postfixForm = new List<Either<char, int>>();
                try
                {
                    List<Either<char, int>> infixForm = ParseInputString(expression);
                    Stack<Either<char, int>> signStack = new Stack<Either<char, int>>();
                    foreach (Either<char, int> token in infixForm)
                    {
                        if (token.IsSecond)
                        {
                            postfixForm.Add(token);
                        }
                        else if (IsTerminal(token.First))
                        {
                            postfixForm.Add(token);
                        }
                        else if (IsOperation(token.First) || IsBrace(token.First))
                        {
                            // Operators and braces go through the sign stack. Operands above go
                            // straight to the output in the order they appear.
                            PushToStack(postfixForm, signStack, token);
                        }
                        else
                        {
                            throw new PixException(PixDoc.Resources.InvalidExpression);
                        }
                    }
                    // Flushes the remaining operators. A brace left here is an unmatched '(',
                    // which makes the expression invalid.
                    while (signStack.Count != 0)
                    {
                        Either<char, int> symbol = signStack.Pop();
                        if (IsBrace(symbol.First))
                        {
                            throw new PixException(PixDoc.Resources.InvalidExpression);
                        }
                        postfixForm.Add(symbol);
                    }
                }
                catch (Exception)
                {
                    postfixForm = null;
                }
                m_PostfixForm = postfixForm;
            }

            public bool IsValidExpression
            {
                get { return (m_PostfixForm != null); }
            }


            #region Private

            /// <summary>
            /// Before an operator is pushed, operators of higher or equal priority are moved to the
            /// output. For "2*p+1", '+' (1) pops '*' (2) first.
            /// </summary>
            private void PushToStack(
                List<Either<char, int>> output,
                Stack<Either<char, int>> signStack,
                Either<char, int> token)
            {
                if (IsOperation(token.First))
                {
                    char op1 = token.First;
                    while (signStack.Count != 0 &&
                           GetSignPriority(op1) <= GetSignPriority(signStack.Peek().First))
                    {
                        output.Add(signStack.Pop());
                    }
                }
                else if (IsRightBrace(token.First))
                {
                    // A ')' moves operators to the output up to the matching '('. Both braces are
                    // then discarded and never reach the postfix form.
                    while (signStack.Count != 0 &&
                           !IsLeftBrace(signStack.Peek().First))
                    {
                        output.Add(signStack.Pop());
                    }
                    // No matching '(' on the stack means the braces are unbalanced.
                    if (signStack.Count == 0)
                    {
                        throw new PixException(PixDoc.Resources.InvalidExpression);
                    }
                    else
                    {
                        signStack.Pop();
                    }
                    return;
                }
                signStack.Push(token);
            }

            /// <summary>
            /// '(' falls through to 0, so no operator is ever popped past an open brace. The unary
            /// minus 'N' binds tightest.
            /// </summary>
            private int GetSignPriority(char symbol)
            {
                switch (symbol)
                {
                    case '+':
                    case '-':
                        return 1;
                    case '*':
                    case '/':
                        return 2;
                    case c_UnaryMinus:
                        return 3;
                }
                return 0;
            }

            private bool IsBrace(char symbol)
            {
                return IsLeftBrace(symbol) || IsRightBrace(symbol);
            }

            private bool IsLeftBrace(char symbol)
            {
                return symbol.Equals('(');
            }

            private bool IsRightBrace(char symbol)
            {
                return symbol.Equals(')');
            }

            private bool IsOperation(char symbol)
            {
                return IsUnaryMinusOperation(symbol) || IsBinaryOperation(symbol);
            }

            private bool IsBinaryOperation(char symbol)
            {
                return m_BinaryOperations.ContainsKey(symbol);
            }

            private bool IsUnaryMinusOperation(char symbol)
            {
                // This list also holds '-', so the binary minus counts as an operation as well.
                // Whether it is unary is decided only in ParseInputString.
                return m_UnaryOperations.Contains(symbol);
            }

            private bool IsTerminal(char symbol)
            {
                return m_Tokens.Contains(symbol);
            }

            /// <summary>
            /// Splits the text into numbers and single-character symbols, skipping whitespace.
            /// Symbols are only validated later in RebuildSyntaxTree.
            /// </summary>
            private List<Either<char, int>> ParseInputString(string expression)
            {
                List<Either<char, int>> retList = new List<Either<char, int>>();
                for (int q = 0; q < expression.Length; ++q)
                {
                    char symbol = expression[q];
                    if (char.IsWhiteSpace(symbol))
                    {
                        continue;
                    }
                    // char.IsNumber accepts more than ASCII digits. If int.Parse rejects the run,
                    // or the value exceeds int range, the exception is caught in RebuildSyntaxTree
                    // and the expression becomes invalid.
                    if (char.IsNumber(symbol))
                    {
                        int start = q;
                        int finish = q + 1;
                        for (int j = finish; j < expression.Length; ++j)
                        {
                            if (!char.IsNumber(expression[j]))
                            {
                                break;
                            }
                            ++finish;
                        }
                        int num = int.Parse(expression.Substring(start, finish - start));
                        retList.Add(Either<char, int>.MakeSecond(num));
                        // Moves q to the last digit of the run, so the loop's ++q resumes at the
                        // first character after the number. For "12+p", q goes from 0 to 1.
                        q = finish - 1;
                    }
                    else if (IsUnaryMinusOperation(symbol))
                    {
                        // A '-' at the very start or right after '(' has no left operand. It is
                        // stored as c_UnaryMinus so that priority and evaluation treat it as
                        // negation.
                        bool beginOfExp = (retList.Count == 0);
                        bool prevItemIsLBrace = false;
                        if (!beginOfExp)
                        {
                            Either<char, int> prevItem = retList[retList.Count - 1];
                            prevItemIsLBrace = prevItem.IsFirst && IsLeftBrace(prevItem.First);
                        }
                        if (beginOfExp || prevItemIsLBrace)
                        {
                            //This '-' is an unary minus, non an arithmetic operation
                            retList.Add(Either<char, int>.MakeFirst(c_UnaryMinus));
                        }
                        else
                        {
                            retList.Add(Either<char, int>.MakeFirst(symbol));
                        }
                    }
                    else
                    {
                        retList.Add(Either<char, int>.MakeFirst(symbol));
                    }
                }
                return retList;
            }

            #endregion


            #region Private fields

            private readonly string m_Expression;
            private List<Either<char, int>> m_PostfixForm;
            private readonly List<char> m_Tokens;
            private readonly List<char> m_UnaryOperations;
            private readonly Dictionary<char, Function<int, int, int>> m_BinaryOperations;
            /// <summary>
            /// 'N' marks the unary minus internally. It is not one of the terminals p, s or b, so
            /// it cannot clash with them.
            /// </summary>
            private const char c_UnaryMinus = 'N';

            #endregion
        }

        #endregion
    }

    #endregion

    #region Multiply barcodes event

    /// <summary>
    /// Provides data for the MultiplyBarcodesDetected event.
    /// </summary>
    public class MultiplyBarcodesDetectedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates an instance of the <see cref="MultiplyBarcodesDetectedEventArgs"/> class.
        /// </summary>
        public MultiplyBarcodesDetectedEventArgs(BarcodeList barcodes)
        {
            m_Barcodes = barcodes;
        }

        /// <summary>
        /// Gets a list of detected barcodes.
        /// </summary>
        public BarcodeList Barcodes
        {
            get { return m_Barcodes;}  
        }

        /// <summary>
        /// Gets or sets strings assigned to file name.
        /// </summary>
        public string ResultText
        {
            get { return m_ResultText;}
            set { m_ResultText = value;}
        }

        #region Private fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly BarcodeList m_Barcodes;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_ResultText;

        #endregion
    }

    #endregion
        
    #region BarcodeTextTerm
    /// <summary>
    /// Barcode text.
    /// </summary>
    [Serializable]
    public class BarcodeTextTerm : ITerm
    {
        /// <summary>
        /// Create an instance of the <see cref="BarcodeTextTerm"/> class. 
        /// </summary>
        ///<param name="noBarcodeText">
        /// String to use in case of a missing barcode.
        ///</param>
        public BarcodeTextTerm(string noBarcodeText)
        {
            m_NoBarcodeText = noBarcodeText;
        }


        #region Properties

        /// <summary>
        /// Gets or sets string to use in case of a missing barcode. 
        /// </summary>
        public string NoBarcodeText
        {
            get { return m_NoBarcodeText; }
            set { m_NoBarcodeText = value; }
        }

        #endregion


        #region IStringResult Members

        /// <summary>
        /// Returns value for current term.
        /// </summary>
        ///<param name="config">
        ///Input data for creating textual representation.
        ///</param>
        public string Evaluate(Config config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            string resultString;
            // A null or empty barcode list falls back to NoBarcodeText. One barcode is used as its
            // text. With several barcodes, the event handler chooses the text.
            if (config.Barcodes == null || config.Barcodes.Count == 0)
            {
                resultString = m_NoBarcodeText;
            }
            else
            {
                if (config.Barcodes.Count == 1)
                {
                    // Barcode text is sanitized because it comes from the scanned page and could
                    // contain path separators.
                    resultString = ToFileNamePart(config.Barcodes[0].Text);
                } 
                else
                {
                    resultString = OnMultiplyBarcodesDetected(config.Barcodes);
                }
            }
            if (PixDocTracer.Trace.Enabled())
            {
                PixDocTracer.Trace.Info(
                    "BarcodeTextTerm.Evaluate: result string {0}",
                    resultString
                    );
            }
            return resultString;
        }

        /// <summary>
        /// Checks the barcode properties of the term.
        /// </summary>
        public bool Check()
        {
            return true;
        }

        /// <summary>
        /// Creates a deep copy of the term.
        /// </summary>
        /// <returns>
        /// Deep copy of the term.
        /// </returns>
        public ITerm Clone()
        {
            return new BarcodeTextTerm(m_NoBarcodeText);
        }

        #endregion


        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_NoBarcodeText;

        #endregion


        #region Private Methods

        /// <summary>
        /// Replaces characters that are not allowed in a single file name component
        /// (including directory separators), and relative path components made of dots only.
        /// </summary>
        private static string ToFileNamePart(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            char[] chars = text.ToCharArray();
            char[] invalidChars = Path.GetInvalidFileNameChars();
            bool dotsOnly = true;
            for (int i = 0; i < chars.Length; ++i)
            {
                // Each invalid file-name character, including directory separators, becomes '_'.
                // For example, "a/b" gives "a_b".
                if (Array.IndexOf(invalidChars, chars[i]) != -1)
                {
                    chars[i] = '_';
                }
                if (chars[i] != '.')
                {
                    dotsOnly = false;
                }
            }
            // A name made only of dots, such as "..", would point to a relative directory, so
            // every dot is replaced. ".." becomes "__".
            if (dotsOnly)
            {
                return new string('_', chars.Length);
            }
            return new string(chars);
        }

        #endregion


        #region Public Events

        /// <summary>
        /// Occurs when <see cref="BarcodeTextTerm"/> tryes to evaluate file name with multyply barcodes.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<MultiplyBarcodesDetectedEventArgs> MultiplyBarcodesDetected;

        /// <summary>
        /// Called when multyply barcode event occurred.
        /// </summary>
        protected string OnMultiplyBarcodesDetected(BarcodeList barcodes)
        {
            string retVal = string.Empty;
            // With no subscriber the multi-barcode case gives an empty string. A subscriber that
            // leaves ResultText unset gives null.
            if (MultiplyBarcodesDetected != null)
            {
                MultiplyBarcodesDetectedEventArgs args = new MultiplyBarcodesDetectedEventArgs(barcodes);
                MultiplyBarcodesDetected(this, args);
                retVal = args.ResultText;
            }
            return retVal;
        }

        #endregion
    }

    #endregion

    #region DateTimeTerm
    /// <summary>
    /// Creation file date and time.
    /// </summary>
    [Serializable]
    public class DateTimeTerm : ITerm
    {
        /// <summary>
        /// Constructs an instance of the <see cref="DateTimeTerm"/> class.
        ///</summary>
        ///<param name="dateTimeFormat">
        /// Date and time format string.
        ///</param>
        public DateTimeTerm(string dateTimeFormat)
        {
            m_DateTimeFormat = dateTimeFormat;
        }


        #region Properties

        /// <summary>
        ///  Gets or sets date and time format string.
        ///</summary>
        public string DateTimeFormat
        {
            get { return m_DateTimeFormat; }
            set { m_DateTimeFormat = value; }
        }

        #endregion


        #region IStringResult Members

        /// <summary>
        /// Returns the value for current ferm.
        /// </summary>
        ///<param name="config">
        ///Input data for creating textual representation.
        ///</param>
        public string Evaluate(Config config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            string result;
            try
            {
                // The invariant culture keeps names the same on every machine locale. A bad format
                // string is rethrown as a PixException.
                result = DateTime.Now.ToString(
                    m_DateTimeFormat, DateTimeFormatInfo.InvariantInfo
                    );
            }
            catch (FormatException exc)
            {
                throw new PixException(PixDoc.Resources.IncorrectDateTimeFormat, exc);
            }

            if (PixDocTracer.Trace.Enabled())
            {
                PixDocTracer.Trace.Info(
                    "DateTimeTerm.Evaluate: result string {0}",
                    result
                    );
            }
            return result;
        }

        /// <summary>
        /// Checks the properties of the term.
        /// </summary>
        public bool Check()
        {
            bool noException = true;
            try
            {
                DateTime.Now.ToString(m_DateTimeFormat);
            }
            catch (FormatException exc)
            {
                if (PixDocTracer.Trace.Enabled())
                {
                    PixDocTracer.Trace.Warning(
                        "Incorrect date/time format string: {0}",
                        exc.Message
                        );
                }
                noException = false;
            }
            return noException;
        }

        /// <summary>
        /// Creates a deep copy of the term.
        /// </summary>
        /// <returns>
        /// Deep copy of the term.
        /// </returns>
        public ITerm Clone()
        {
            return new DateTimeTerm(m_DateTimeFormat);
        }

        #endregion


        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_DateTimeFormat;

        #endregion
    }
    #endregion

    #region DirectorySeparatorTerm
    /// <summary>
    /// Directory separator string.
    ///</summary>
    ///<remarks>
    /// Value is the platform dependent directory separator character. 
    /// </remarks>
    [Serializable]
    public class DirectorySeparatorTerm : ITerm
    {
        #region IStringResult Members

        /// <summary>
        /// Returns the value for current term.
        /// </summary>
        ///<param name="config">
        ///Input data for creating textual representation.
        ///</param>
        public string Evaluate(Config config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            if (PixDocTracer.Trace.Enabled())
            {
                PixDocTracer.Trace.Info(
                    "DirectorySeparatorTerm.Evaluate: result string {0}",
                    Path.DirectorySeparatorChar.ToString()
                    );
            }
            return Path.DirectorySeparatorChar.ToString();
        }

        /// <summary>
        /// Checks the properties of this term object.
        /// </summary>
        public bool Check()
        {
            return true;
        }

        /// <summary>
        /// Creates a deep copy of the term.
        /// </summary>
        /// <returns>
        /// Deep copy of the term.
        /// </returns>
        public ITerm Clone()
        {
            return new DirectorySeparatorTerm();
        }

        #endregion
    }

    #endregion

    #region DocumentTerm
    /// <summary>
    /// Current document number.
    ///</summary>
    ///<remarks>
    /// Number is independent of any other numbers, 
    /// i.e. if other sequences are reseted, document number continue increasing.
    /// </remarks>
    [Serializable]
    public class DocumentTerm : ITerm
    {
        /// <summary>
        /// Constructs an instance of the <see cref="DocumentTerm"/> class.
        ///</summary>
        ///<param name="width">
        /// Minimal length of the number in the result string.
        ///</param>
        ///<param name="start">
        /// Starting value of the number.
        ///</param>
        ///<param name="step">
        /// An increment value for the new number.
        ///</param>
        ///<param name="leadZero">
        /// True if to add zeros to the left part of the number 
        /// if the number length is less that the width value, false otherwise.
        ///</param>
        public DocumentTerm(int width, int start, int step, bool leadZero)
        {
            m_Width = width;
            m_StartNumber = start;
            m_Step = step;
            m_LeadZero = leadZero;
        }


        #region Properties

        /// <summary>
        /// Gets or sets minimal length of the number in the result string.
        ///</summary>
        public int Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        /// <summary>
        /// Gets or sets starting value of the number.
        ///</summary>
        public int Start
        {
            get { return m_StartNumber; }
            set { m_StartNumber = value; }
        }

        /// <summary>
        /// Gets or sets an increment value for the new number.
        ///</summary>
        public int Step
        {
            get { return m_Step; }
            set { m_Step = value; }
        }

        /// <summary>
        /// Gets or sets true if to add zeros to the left part of the number 
        /// if the number length is less that the width value, false otherwise.
        ///</summary>
        public bool LeadZero
        {
            get { return m_LeadZero; }
            set { m_LeadZero = value; }
        }
 
        #endregion


        #region IStringResult Members

        /// <summary>
        /// Returns the value for current term.
        /// </summary>
        ///<param name="config">
        ///Input data for creating textual representation.
        ///</param>
        public string Evaluate(Config config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // Zero padding applies only when LeadZero is set and Width is not negative. Otherwise
            // the number is written with no padding.
            string formatString = (m_LeadZero && m_Width >= 0) ? "D" + m_Width.ToString() : "D";
            // Document number n maps to Start + (n - 1) * Step. With start 10, step 2 and document
            // 3 this gives 14. Overflow throws OverflowException.
            string retVal = checked(m_StartNumber + (config.DocumentNo - 1) * m_Step).ToString(formatString);
            if (PixDocTracer.Trace.Enabled())
            {
                PixDocTracer.Trace.Info(
                    "DocumentTerm.Evaluate: result string {0}",
                    retVal
                    );
            }
            return retVal;
         }

        /// <summary>
        /// Checks the properties of the term.
        /// </summary>
        public bool Check()
        {
            return true;
        }

        /// <summary>
        /// Creates a deep copy of the term.
        /// </summary>
        /// <returns>
        /// Deep copy of the term.
        /// </returns>
        public ITerm Clone()
        {
            return new DocumentTerm(m_Width, m_StartNumber, m_Step, m_LeadZero);
        }

        #endregion


        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_Width;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_Step;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_LeadZero;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_StartNumber;

        #endregion
    }
    #endregion

    #region EndorserStringTerm
    /// <summary>
    /// Textual content of an endorser.
    /// </summary>
    [Serializable]
    public class EndorserStringTerm : ITerm
    {
        /// <summary>
        /// Create an instance of the <see cref="EndorserStringTerm"/> class.
        ///</summary>
        ///<param name="text">
        /// Text string to use in case if endorser content was not obtained.
        ///</param>
        public EndorserStringTerm(string text)
        {
            m_EndorserString = text;
        }


        #region Properties

        /// <summary>
        /// Gets or sets text string to use in case if endorser content was not obtained.
        ///</summary>
        public string EndorserString
        {
            get { return m_EndorserString; }
            set { m_EndorserString = value; }
        }
        #endregion


        #region IStringResult Members

        /// <summary>
        /// Returns the value for current term.
        /// </summary>
        ///<param name="config">
        ///Input data for creating textual representation.
        ///</param>
        public string Evaluate(Config config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // Only null selects the fallback text. An empty endorser string from the scanner is
            // used as it stands.
            if (config.EndorserString == null)
            {
                return m_EndorserString;
            }
            return config.EndorserString;
        }

        /// <summary>
        /// Checks the properties of the term.
        /// </summary>
        public bool Check()
        {
            return true;
        }

        /// <summary>
        /// Creates a deep copy of the term.
        /// </summary>
        /// <returns>
        /// Deep copy of the term.
        /// </returns>
        public ITerm Clone()
        {
            return new EndorserStringTerm(m_EndorserString);
        }

        #endregion


        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_EndorserString;

        #endregion
    }

    #endregion

    #region PageTerm
    /// <summary>
    /// Current page number.
    ///</summary>
    ///<remarks>
    /// Number is independent of any other numbers, 
    /// i.e. if other sequences are reseted, page number continue increasing.
    /// </remarks>
    [Serializable]
    public class PageTerm : ITerm
    {
        /// <summary>
        /// Constructs an instance of the class.
        ///</summary>
        ///<param name="width">
        /// Minimal length of the number in the result string.
        ///</param>
        ///<param name="start">
        /// Starting value of the number.
        ///</param>
        ///<param name="step">
        /// An increment value for the new number.
        ///</param>
        ///<param name="leadZero">
        /// True if to add zeros to the left part of the number 
        /// if the number length is less that the width value, false otherwise.
        ///</param>
        public PageTerm(int width, int start, int step, bool leadZero)
        {
            m_Width = width;
            m_StartNumber = start;
            m_Step = step;
            m_LeadZero = leadZero;
        }


        #region Properties

        /// <summary>
        /// Gets or sets minimal length of the number in the result string.
        ///</summary>
        public int Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        /// <summary>
        /// Gets or sets starting value of the number.
        ///</summary>
        public int Start
        {
            get { return m_StartNumber; }
            set { m_StartNumber = value; }
        }

        /// <summary>
        /// Gets or sets an increment value for the new number.
        ///</summary>
        public int Step
        {
            get { return m_Step; }
            set { m_Step = value; }
        }

        /// <summary>
        /// Gets or sets true if to add zeros to the left part of the number 
        /// if the number length is less that the width value, false otherwise.
        ///</summary>
        public bool LeadZero
        {
            get { return m_LeadZero;}
            set { m_LeadZero = value;}
        }

        #endregion


        #region IStringResult Members

        /// <summary>
        /// Returns the value for current term.
        /// </summary>
        ///<param name="config">
        ///Input data for creating textual representation.
        ///</param>
        public string Evaluate(Config config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // Zero padding applies only when LeadZero is set and Width is not negative. Otherwise
            // the number is written with no padding.
            string formatString = (m_LeadZero && m_Width >= 0) ? "D" + m_Width.ToString() : "D";
            // Page number n maps to Start + (n - 1) * Step. With start 1, step 2 and page 4 this
            // gives 7. Overflow throws OverflowException.
            string retVal = checked(m_StartNumber + (config.PageNo - 1) * m_Step).ToString(formatString);
            if (PixDocTracer.Trace.Enabled())
            {
                PixDocTracer.Trace.Info(
                    "PageTerm.Evaluate: result string {0}",
                    retVal
                    );
            }
            return retVal;
        }

        /// <summary>
        /// Checks the properties of the term.
        /// </summary>
        public bool Check()
        {
            return true;
        }

        /// <summary>
        /// Creates a deep copy of the term.
        /// </summary>
        /// <returns>
        /// Deep copy of the term.
        /// </returns>
        public ITerm Clone()
        {
            return new PageTerm(m_Width, m_StartNumber, m_Step, m_LeadZero);
        }

        #endregion


        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_Width;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_Step;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_LeadZero;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_StartNumber;

        #endregion
    }

    #endregion

    #region RootFileNameTerm
    /// <summary>
    /// File name root.
    /// </summary>
    [Serializable]
    public class RootFileNameTerm : ITerm
    {
        #region IStringResult Members

        /// <summary>
        /// Returns the value for current term.
        /// </summary>
        ///<param name="config">
        ///Input data for creating textual representation.
        ///</param>
        public string Evaluate(Config config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }


            // The root name must be one file-name component, so path characters and separators are
            // both rejected with a PixException.
            if (config.RootFileName.IndexOfAny(Path.GetInvalidPathChars()) != -1
                ||
                config.RootFileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1
               )
            {
                throw new PixException(PixDoc.Resources.InvalidRootFileName);
            }

            if (PixDocTracer.Trace.Enabled())
            {
                PixDocTracer.Trace.Info(
                    "RootFileNameTerm.Evaluate: result string {0}",
                    config.RootFileName
                    );
            }
            return config.RootFileName;         
            
        }

        /// <summary>
        /// Checks the properties of the term.
        /// </summary>
        public bool Check()
        {
            return true;
        }

        /// <summary>
        /// Creates a deep copy of the term.
        /// </summary>
        /// <returns>
        /// Deep copy of the term.
        /// </returns>
        public ITerm Clone()
        {
            return new RootFileNameTerm();
        }

        #endregion
    }

    #endregion

    #region SheetTerm
    /// <summary>
    /// Current sheet number.
    ///</summary>
    ///<remarks>
    /// Number is independent of any other numbers, 
    /// i.e. if a document sequence is reseted, sheet number will not be reset.
    /// </remarks>
    [Serializable]
    public class SheetTerm : ITerm
    {
        /// <summary>
        /// Constructs an instance of the class.
        ///</summary>
        ///<param name="width">
        /// Minimal length of the number in the result string.
        ///</param>
        ///<param name="frontSideStart">
        /// Starting value of the number for the front side.
        ///</param>
        ///<param name="frontSideStep">
        /// An increment value for the next number on the front side.
        ///</param>
        ///<param name="backSideStart">
        /// Starting value of the number for the back side.
        ///</param>
        ///<param name="backSideStep">
        /// An increment value for the next number on the back side.
        ///</param>
        ///<param name="leadZero">
        /// True if to add zeros to the left part of the number 
        /// if the number length is less that the width value, false otherwise.
        ///</param>
        public SheetTerm(
            int width, int frontSideStart, int frontSideStep,
            int backSideStart, int backSideStep, bool leadZero
            )
        {
            m_Width = width;
            m_FrontStart = frontSideStart;
            m_FrontSideStep = frontSideStep;
            m_BackStart = backSideStart;
            m_BackSideStep = backSideStep;
            m_LeadZero = leadZero;
        }


        #region Properties

        /// <summary>
        /// Gets or sets minimal length of the number in the result string.
        ///</summary>
        public int Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        /// <summary>
        /// Gets or sets starting value of the number for the front side.
        ///</summary>
        public int FrontStart
        {
            get { return m_FrontStart; }
            set { m_FrontStart = value; }
        }

        /// <summary>
        /// Gets or sets an increment value for the next number on the front side.
        ///</summary>
        public int FrontSideStep
        {
            get { return m_FrontSideStep; }
            set { m_FrontSideStep = value; }
        }

        /// <summary>
        /// Gets or sets starting value of the number for the back side.
        ///</summary>
        public int BackStart
        {
            get { return m_BackStart; }
            set { m_BackStart = value; }
        }


        /// <summary>
        /// Gets or sets an increment value for the next number on the back side.
        ///</summary>
        public int BackSideStep
        {
            get { return m_BackSideStep; }
            set { m_BackSideStep = value; }
        }

        /// <summary>
        /// Gets or sets true if to add zeros to the left part of the number 
        /// if the number length is less that the width value, false otherwise.
        ///</summary>
        public bool LeadZero
        {
            get { return m_LeadZero;}
            set { m_LeadZero = value;}
        }

        #endregion


        #region IStringResult Members

        /// <summary>
        /// Returns the value for current term.
        /// </summary>
        ///<param name="config">
        ///Input data for creating textual representation.
        ///</param>
        public string Evaluate(Config config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            string formatString;
            int value = 0;
            // Zero padding applies only when LeadZero is set and Width is not negative. Otherwise
            // the number is written with no padding.
            formatString = (m_LeadZero && m_Width >= 0) ? "D" + m_Width.ToString() : "D";
            // Front and back sides count with their own start and step. Sheet n on the back gives
            // BackStart + (n - 1) * BackSideStep. A side that is neither front nor back yields 0.
            if (config.SideId == PixPageSide.Front)
            {
                value = checked(m_FrontStart + (config.SheetNo - 1) * m_FrontSideStep);
            }
            else if (config.SideId == PixPageSide.Back)
            {
                value = checked(m_BackStart + (config.SheetNo - 1) * m_BackSideStep);
            }
            string retVal = value.ToString(formatString);
            if (PixDocTracer.Trace.Enabled())
            {
                PixDocTracer.Trace.Info(
                    "SheetTerm.Evaluate: result string {0}",
                    retVal
                    );
            }
            return retVal;
        }

        /// <summary>
        /// Checks the properties of the term.
        /// </summary>
        public bool Check()
        {
            return true;
        }

        /// <summary>
        /// Creates a deep copy of the term.
        /// </summary>
        /// <returns>
        /// Deep copy of the term.
        /// </returns>
        public ITerm Clone()
        {
            return new SheetTerm(
                m_Width, m_FrontStart, m_FrontSideStep, m_BackStart, m_BackSideStep, m_LeadZero
                );
        }

        #endregion


        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_Width;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_FrontStart;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_FrontSideStep;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_BackStart;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_BackSideStep;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_LeadZero;

        #endregion
    }

    #endregion

    #region SideDifferentiatorTerm
    /// <summary>
    /// Signle side symbol.
    ///</summary>
    [Serializable]
    public class SideDifferentiatorTerm : ITerm
    {
        ///<summary>
        /// Constructs an instance of the class.
        ///</summary>
        ///<param name="frontMessage">
        /// Symblol to use for page on the front side.
        ///</param>
        ///<param name="backMessage">
        /// Symblol to use for page on the back side.
        ///</param>
        public SideDifferentiatorTerm(string frontMessage, string backMessage)
        {
            m_FrontString = frontMessage;
            m_BackString = backMessage;
        }


        #region Properties

        /// <summary>
        /// Symblol to use for page on the front side.
        ///</summary>
        public string FrontMessage
        {
            get { return m_FrontString; }
            set { m_FrontString = value; }
        }

        /// <summary>
        /// Symblol to use for page on the back side.
        ///</summary>
        public string BackMessage
        {
            get { return m_BackString; }
            set { m_BackString = value; }
        }

        #endregion


        #region IStringResult Members

        /// <summary>
        /// Returns the value for current term.
        /// </summary>
        ///<param name="config">
        ///Input data for creating textual representation.
        ///</param>
        public string Evaluate(Config config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // A side that is neither front nor back contributes an empty string.
            switch (config.SideId)
            {
                case PixPageSide.Front:
                    return m_FrontString;
                case PixPageSide.Back:

                    return m_BackString;
            }
            return "";
        }

        /// <summary>
        /// Checks the properties of the term.
        /// </summary>
        public bool Check()
        {
            return true;
        }

        /// <summary>
        /// Creates a deep copy of the term.
        /// </summary>
        /// <returns>
        /// Deep copy of the term.
        /// </returns>
        public ITerm Clone()
        {
            return new SideDifferentiatorTerm(m_FrontString, m_BackString);
        }

        #endregion


        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_FrontString;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_BackString;

        #endregion
    }

    #endregion

    #region StreamDifferentiatorTerm
    /// <summary>
    /// Signle stream symbol.
    ///</summary>
    [Serializable]
    public class StreamDifferentiatorTerm : ITerm
    {
        /// <summary>
        /// Constructs an instance of the class.
        ///</summary>
        ///<param name="primaryStream">
        /// Symblol to use for page in the primary stream.
        ///</param>
        ///<param name="secondaryStream">
        /// Symblol to use for page in the secondary stream.
        ///</param>
        public StreamDifferentiatorTerm(string primaryStream, string secondaryStream)
        {
            m_PrimaryStreamText = primaryStream;
            m_SecondaryStreamText = secondaryStream;
        }

        #region Properties

        /// <summary>
        /// Gets or sets symblol to use for page in the primary stream.
        ///</summary>
        public string PrimaryStream
        {
            get { return m_PrimaryStreamText; }
            set { m_PrimaryStreamText = value; }
        }

        /// <summary>
        /// Gets or sets symblol to use for page in the secondary stream.
        ///</summary>
        public string SecondaryStream
        {
            get { return m_SecondaryStreamText; }
            set { m_SecondaryStreamText = value; }
        }

        #endregion


        #region IStringResult Members

        /// <summary>
        /// Returns the value for current term.
        /// </summary>
        ///<param name="config">
        ///Input data for creating textual representation.
        ///</param>
        public string Evaluate(Config config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }


            // Only stream ids 0 and 1 are known. Any other id throws a PixException instead of
            // producing an ambiguous name.
            switch (config.StreamId)
            {
                case 0:

                    return m_PrimaryStreamText;
                case 1:

                    return m_SecondaryStreamText;
                default:
                    throw new PixException(PixDoc.Resources.IncorrectStreamID);
            }
        }

        /// <summary>
        /// Checks the properties of the term.
        /// </summary>
        public bool Check()
        {
            return true;
        }

        /// <summary>
        /// Creates a deep copy of the term.
        /// </summary>
        /// <returns>
        /// Deep copy of the term.
        /// </returns>
        public ITerm Clone()
        {
            return new StreamDifferentiatorTerm(m_PrimaryStreamText, m_SecondaryStreamText);
        }

        #endregion


        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_PrimaryStreamText;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_SecondaryStreamText;

        #endregion
    }

    #endregion

    #region TermCollection
    ///<summary>
    /// Collection of the terms to evaluate. 
    ///</summary>
    ///<remarks>
    /// Terms evaluate one by one and their results add to the common string.
    /// The order of terms depends of the implementation of the 
    /// <see cref="IInterpreter.Evaluate"/>, but usually is an iteration order.
    /// </remarks>
    [Serializable]
    public class TermCollection : Collection<ITerm>
    {
    }

    #endregion

    #region DefaultInterpreter
    /// <summary>
    /// Default interpreter.
    ///</summary>
    ///<remarks>
    /// This interpreter evaluate a <see cref="TermCollection"/>
    /// and concatenate their results in a single string.
    /// </remarks>
    [Serializable]
    public class DefaultInterpreter : IInterpreter
    {
        /// <summary>
        /// Generate file name using the default method:
        /// concatenating evaluation results of the terms in same order as a terms order.
        /// </summary>
        /// <param name="terms">
        /// Collection of terms to evaluate and to concatenate. 
        /// Must be not null.
        /// </param>
        /// <param name="config">
        /// An instance of the <see cref="Config"/> class 
        /// which provides particular info for a document page.
        /// </param>
        public string Evaluate(TermCollection terms, Config config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            if (terms == null)
            {
                throw new ArgumentNullException("terms");
            }

            StringBuilder stringResult = new StringBuilder();
            // Terms are appended in collection order, so a DirectorySeparatorTerm splits the name
            // into folders exactly where it stands.
            foreach (ITerm item in terms)
            {
                //Evaluating separate item
                stringResult.Append(item.Evaluate(config));
            }
            return stringResult.ToString();
        }
    }

    #endregion
}

/*
 * Turns a user search string into a tree of operator and literal nodes in four passes. It splits
 * on unquoted spaces, then classifies bare and/or/not words as operators and everything else as
 * literals with their quotes stripped. It then inserts DefaultOperator between adjacent terms and
 * cancels pairs of Not. Finally it recursively splits on the binary operator with the smallest
 * ExpressionOp value, so that enum order acts as precedence. Malformed input raises
 * ExpressionParserException carrying the sub-list that failed. The static table is filled once and
 * only read; each parser instance holds only its default operator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// This class parses user search expressions using the operators
    /// AND, OR and NOT. The user can enclose the expression to search 
    /// for in double quotes, in order to prevent the operator
    /// from being interpreted.
    /// 
    /// Examples :
    /// 
    ///   "abc" and "def"
    ///   
    ///   "a b c" or "a c b"
    ///   
    ///   "abc" "def" resolves to "abc" or "def" (default operator)
    ///   abc def resolves to "abc" or "def" (default operator)
    ///   "abc"   "def" resolves to "abc" or "def" (default operator)
    ///   
    ///   not "a or b"
    ///   not "a" or "b" -> equals ("not a" or "b")
    ///   not "a" and not "b" -> equals ("not a" and not "b")
    /// </summary>
    public class SearchExpressionParser
    {
        /// <summary>
        /// Keys are lowercase; ClassifyTokens lowercases each token before lookup, so AND, And and
        /// and all match.
        /// </summary>
        static Dictionary<string, ExpressionOp> _operatorDict;
        ExpressionOp _defaultOp = ExpressionOp.Or;

        public ExpressionOp DefaultOperator
        {
            get { return _defaultOp; }
            set { _defaultOp = value; }
        }

        static SearchExpressionParser()
        {
            _operatorDict = new Dictionary<string, ExpressionOp>();
            _operatorDict.Add("or", ExpressionOp.Or);
            _operatorDict.Add("and", ExpressionOp.And);
            _operatorDict.Add("not", ExpressionOp.Not);
        }

        /// <summary>
        /// Example with the default Or: abc not def gives the tokens abc, not, def. Normalization
        /// makes them abc, Or, not, def, and the tree is Or(abc, Not(def)).
        /// </summary>
        public ExpressionNode Parse(string expression)
        {
            string[] tokens = SplitExpression(expression);
            List<ExpressionNode> classifiedTokens = ClassifyTokens(tokens);
            List<ExpressionNode> normalizedExpression = NormalizeExpression(classifiedTokens);
            ExpressionNode searchExpressionTree = BuildExpressionTreeRec(normalizedExpression);
            
            return searchExpressionTree;
        }

        /// <summary>
        /// Splits on spaces outside double quotes and keeps the quotes in each token, so "a b" c
        /// yields the tokens "a b" and c. Only the space character separates tokens. An unclosed
        /// quote keeps the rest of the string as one token.
        /// </summary>
        string[] SplitExpression(string expression)
        {
            // Quote characters only toggle the state and stay in the token, so ab"c d"e is one
            // token.
            List<string> tokens = new List<string>();

            int begin = 0;
            int cur = 0;
            bool inQuotes = false;

            for (; cur < expression.Length; cur++)
            {
                if (expression[cur] == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (expression[cur] == ' ' && inQuotes == false)
                {
                    // Skips zero-length spans, so runs of spaces produce no empty tokens.
                    if (cur > begin)
                    {
                        string token = expression.Substring(begin, cur - begin);
                        tokens.Add(token);
                    }

                    begin = cur + 1;
                }
            }

            // Flushes the last token, which has no space after it. Empty or all-space input gives
            // an empty array, and CheckTerminalConditions later rejects it.
            if (cur > begin)
            {
                string token = expression.Substring(begin, cur - begin);
                tokens.Add(token);
            }

            return tokens.ToArray();
        }

        /// <summary>
        /// A list that is not a terminal shape is cut at every occurrence of its lowest binary
        /// operator, and each segment becomes a child built recursively. For example, if Or has the
        /// lower value, a and b or c gives Or(And(a, b), c).
        /// </summary>
        public ExpressionNode BuildExpressionTreeRec(List<ExpressionNode> expression)
        {
            ExpressionNode treeNode = CheckTerminalConditions(expression);
            if (treeNode != null)
            {
                return treeNode;
            }

            ExpressionOp op = FindLowestOperator(expression);
            OpExpressionNode opNode = new OpExpressionNode(op);

            List<ExpressionNode> subexpression = new List<ExpressionNode>();
            
            foreach (ExpressionNode node in expression)
            {
                OpExpressionNode expressionOpNode = node as OpExpressionNode;

                if (expressionOpNode != null && expressionOpNode.Operator == op)
                {
                    // An operator at the start, or two in a row, yield an empty segment here,
                    // which CheckTerminalConditions rejects by throwing.
                    opNode.Children.Add(BuildExpressionTreeRec(subexpression));
                    subexpression.Clear();
                }
                else
                {
                    subexpression.Add(node);
                }
            }

            // An empty final segment is not added, so a or b or becomes Or(a, b).
            if (subexpression.Count > 0)
            {
                opNode.Children.Add(BuildExpressionTreeRec(subexpression));
            }

            return opNode;
        }

        /// <summary>
        /// Returns the smallest enum value among the non-Not operators and ignores Not. It throws
        /// when the list holds no binary operator.
        /// </summary>
        ExpressionOp FindLowestOperator(List<ExpressionNode> expression)
        {
            ExpressionOp op = ExpressionOp.None;

            foreach (ExpressionNode node in expression)
            {
                OpExpressionNode opNode = node as OpExpressionNode;
                bool isBinaryOp = opNode != null && IsUnary(opNode) == false;

                if (isBinaryOp)
                {
                    if (op == ExpressionOp.None || 
                        op > opNode.Operator)
                    {
                        op = opNode.Operator;
                    }
                }
            }

            if (op == ExpressionOp.None)
            {
                throw new ExpressionParserException(expression);
            }

            return op;
        }

        /// <summary>
        /// Returns null for lists of three or more nodes so the caller splits them. It accepts only
        /// two shapes: a single literal, or Not followed by one literal. Not therefore binds only
        /// to the next literal: not a and b yields And(Not(a), b).
        /// </summary>
        ExpressionNode CheckTerminalConditions(List<ExpressionNode> expression)
        {
            if (expression.Count == 0)
            {
                throw new ExpressionParserException(expression);
            }

            if (expression.Count == 1)
            {
                if (expression[0] is LiteralExpressionNode)
                {
                    return expression[0];
                }
                else
                {
                    throw new ExpressionParserException(expression);
                }
            }

            if (expression.Count == 2)
            {
                OpExpressionNode opNode = expression[0] as OpExpressionNode;
                LiteralExpressionNode literalNode = expression[1] as LiteralExpressionNode;
                if (opNode != null && IsUnary(opNode) &&
                    literalNode != null)
                {
                    // The Not node from the classified list itself receives the literal as its
                    // only child.
                    opNode.Children.Add(literalNode);

                    return opNode;
                }

                throw new ExpressionParserException(expression);
            }

            return null;
        }

        /// <summary>
        /// Not is the only unary operator; every other operator is treated as binary.
        /// </summary>
        bool IsUnary(OpExpressionNode opNode)
        {
            return opNode.Operator == ExpressionOp.Not;
        }

        List<ExpressionNode> ClassifyTokens(string[] tokens)
        {
            List<ExpressionNode> expression = new List<ExpressionNode>();

            foreach (var tok in tokens)
            {
                string tokLower = tok.ToLowerInvariant();
                ExpressionNode exprNode =  null;
                ExpressionOp op = ExpressionOp.None;

                // A token containing any quote is never an operator, so "or" in quotes searches
                // for the word or.
                if (tok.Contains("\"") == false && _operatorDict.TryGetValue(tokLower, out op))
                {
                    exprNode = new OpExpressionNode(op);
                }
                else
                {
                    // Every quote character is removed, so "a b" becomes the literal a b.
                    exprNode = new LiteralExpressionNode(tok.Replace("\"", ""));
                }

                expression.Add(exprNode);
            }

            return expression;
        }

        /// <summary>
        /// Inserts DefaultOperator wherever a term (a literal or a Not) directly follows a literal,
        /// e.g. a not b becomes a, Or, not, b with the default Or. It then cancels adjacent Not
        /// pairs.
        /// </summary>
        List<ExpressionNode> NormalizeExpression(List<ExpressionNode> expression)
        {
            List<ExpressionNode> output = new List<ExpressionNode>();

            bool lastWasLiteral = false;

            foreach (ExpressionNode node in expression)
            {
                OpExpressionNode opNode = node as OpExpressionNode;
                bool isUnary = opNode != null && IsUnary(opNode);
                bool isBinaryOp = opNode != null && IsUnary(opNode) == false;

                bool isLiteral = node is LiteralExpressionNode;
                
                if (isBinaryOp)
                {
                    // An explicit binary operator resets the flag, so a and b gets no extra
                    // operator inserted.
                    lastWasLiteral = false;
                }

                if (isUnary || isLiteral)
                {
                    if (lastWasLiteral == true)
                    {
                        output.Add(new OpExpressionNode(_defaultOp));
                        lastWasLiteral = false;
                    }
                }
                
                if (isLiteral)
                {
                    // only un-negated literals count 
                    // to insert default operator
                    lastWasLiteral = true; 
                }
                
                output.Add(node);
            }

            // remove double unary operators (not not)
            for (int i = output.Count - 2; i >= 0; i--)
            {
                // The scan runs right to left, so a removal never shifts positions still to be
                // visited; after a pair is removed, i + 1 can pass the end, and this check skips
                // that. Example: not not not a becomes not, a.
                if (i + 1 >= output.Count)
                {
                    continue;
                }

                OpExpressionNode nodeCur = output[i] as OpExpressionNode;
                OpExpressionNode nodeNext = output[i+1] as OpExpressionNode;
                
                if (nodeCur != null && nodeCur.Operator == ExpressionOp.Not &&
                    nodeNext != null && nodeNext.Operator == ExpressionOp.Not)
                {
                    output.RemoveAt(i);
                    output.RemoveAt(i);
                }
            }

            return output;
        }
    }

    /// <summary>
    /// Holds the exact sub-list whose shape could not be parsed.
    /// </summary>
    public class ExpressionParserException : Exception
    {
        List<ExpressionNode> _expression;

        public ExpressionParserException(List<ExpressionNode> expression)
        {
            _expression = expression;
        }

        public List<ExpressionNode> Expression
        {
            get { return _expression; }
        }
    }

    /// <summary>
    /// The child list is created on first access. In a parsed tree, Not nodes get exactly one
    /// literal child and binary operator nodes get one child per segment.
    /// </summary>
    public class ExpressionNode
    {
        List<ExpressionNode> _children;

        public List<ExpressionNode> Children
        {
            get 
            {
                if (_children == null)
                {
                    _children = new List<ExpressionNode>();
                }

                return _children; 
            }
        }
    }

    public class OpExpressionNode : ExpressionNode
    {
        ExpressionOp _operator;

        public ExpressionOp Operator
        {
            get { return _operator; }
        }

        public OpExpressionNode(ExpressionOp op)
        {
            _operator = op;
        }

        public override string ToString()
        {
            return "[Op: " + _operator.ToString() + "]";
        }
    }

    public class LiteralExpressionNode : ExpressionNode
    {
        string _literal;

        public string Literal
        {
            get { return _literal; }
        }

        public LiteralExpressionNode(string literal)
        {
            _literal = literal;
        }

        public override string ToString()
        {
            return "[Literal: " + _literal + "]";
        }
    }
}

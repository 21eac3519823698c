/*
 * Builds one diagram Graph per production by recursive descent over Scanner's tokens, with one
 * method per grammar rule, each returning a Graph whose l and r are the first and last node of its
 * sequence. The lookahead lives in the static field t: each method finds its first token there and
 * leaves the token after its text, so Parse calls Get before anything else. Defined rules go into
 * Symbol.Rules in file order. The first syntax error is written to the output and thrown as a
 * FormatException, which ends the whole parse.
 */
using System;

namespace EbnfVisualizer
{
    /// <summary>
    /// Reads the grammar file by recursive descent and builds one Graph per production:
    ///   Grammar    = Production { Production } .
    ///   Production = ident "=" Expression "." .
    ///   Expression = Term { "|" Term } .
    ///   Term       = { Factor } .
    ///   Factor     = ident | string | "(" Expression ")" | "[" Expression "]" | "{" Expression "}" .
    /// </summary>
    public static class Parser
    {
        /// <summary>
        /// The lookahead token, replaced only by Get.
        /// </summary>
        private static Token t;

        public static void Parse()
        {
            Get();
            // Error throws, so an empty file never reaches the loop.
            if (t.Kind == '\0')
                Error(t, "the grammar is empty");
            while (t.Kind != '\0')
                Production();

            // An identifier that no production defines is drawn as a terminal.
            foreach (Node n in Node.nodes)
                if (n.NodeType == NodeType.NonTerminal && n.Symbol.Graph == null)
                    n.NodeType = NodeType.Terminal;
        }

        /// <summary>
        /// Writes the syntax error with its position to the output and stops the parse.
        /// </summary>
        internal static void Error(Token token, string message)
        {
            string text = String.Format("Syntax error in line {0}, column {1}: {2}", token.Line, token.Column, message);
            Program.Output.Error(text);
            throw new FormatException(text);
        }

        private static void Get()
        {
            t = Scanner.Scan();
        }

        private static void Expect(char kind, string what)
        {
            if (t.Kind != kind)
                Error(t, what + " expected");
            Get();
        }

        private static void Production()
        {
            // Kept before Expect moves on, so a duplicate is reported at the rule's name.
            Token name = t;
            Expect('i', "rule name");
            // Find ignores symbols without a Graph, so a name used earlier as a nonterminal is not
            // a duplicate: "A = B. B = 'x'." passes.
            if (Symbol.Find(name.Value) != null)
                Error(name, "rule '" + name.Value + "' is defined twice");
            Expect('=', "'='");
            Graph graph = Expression();
            Expect('.', "'.'");

            // Get returns the Symbol that earlier nonterminal nodes already hold, so setting Graph
            // here ties them to this rule.
            Symbol rule = Symbol.Get(name.Value);
            rule.Graph = graph;
            Symbol.Rules.Add(rule);
        }

        private static Graph Expression()
        {
            Graph graph = Term();
            if (t.Kind != '|')
                return graph;

            // One Alternative node per branch, linked by DownNode.
            Node first = Nest(NodeType.Alternative, graph);
            // For a | b | c this makes three Alternative nodes linked by DownNode, and the chain
            // stands as one node, first, in the enclosing sequence.
            for (Node last = first; t.Kind == '|'; last = last.DownNode)
            {
                Get();
                last.DownNode = Nest(NodeType.Alternative, Term());
            }
            return new Graph(first, first);
        }

        private static Graph Term()
        {
            Graph graph = null;
            // A term stops at any token that cannot start a factor, such as '|', ')' or '.', and
            // the caller's Expect checks it.
            while ("is([{".IndexOf(t.Kind) >= 0)
            {
                Graph factor = Factor();
                if (graph == null)
                    graph = factor;
                else
                {
                    graph.r.NextNode = factor.l;
                    graph.r = factor.r;
                }
            }
            // An empty term, as in "[ ]", gets one Eps node, so l and r are never null for the
            // splicing and Nest that use them.
            if (graph == null)
                return Single(new Node(NodeType.Eps, null));
            return graph;
        }

        private static Graph Factor()
        {
            Token token = t;
            Get();
            // Only '{' reaches default, since Term calls Factor only on one of "is([{".
            switch (token.Kind)
            {
                case 'i':
                    return Single(new Node(NodeType.NonTerminal, Symbol.Get(token.Value)));
                case 's':
                    // Each string gets a Symbol of its own, outside the table, so it never matches
                    // a rule of the same name.
                    return Single(new Node(NodeType.Terminal, new Symbol(token.Value)));
                case '(':
                    Graph graph = Expression();
                    Expect(')', "')'");
                    // A group adds no node of its own.
                    return graph;
                case '[':
                    Node option = Nest(NodeType.Option, Expression());
                    Expect(']', "']'");
                    return Single(option);
                default:
                    Node iteration = Nest(NodeType.Iteration, Expression());
                    Expect('}', "'}'");
                    return Single(iteration);
            }
        }

        private static Graph Single(Node node)
        {
            return new Graph(node, node);
        }

        /// <summary>
        /// Makes a node whose content is the graph; its last node leads back up.
        /// </summary>
        private static Node Nest(NodeType nodeType, Graph graph)
        {
            Node node = new Node(nodeType, null);
            node.SubNode = graph.l;
            // Up marks the end of the nested sequence.
            graph.r.Up = true;
            return node;
        }
    }
}

/*
 * Checks the node graph the parser builds for each rule and the position it reports for syntax
 * errors. The constructor installs a fresh output pane, so each test sees only its own messages.
 * Grammars load through Tools.Load with default settings and the optimization flag given.
 */
using System;
using Xunit;

namespace EbnfVisualizer.Tests
{
    public class ParserTests
    {
        public ParserTests()
        {
            Tools.NewOutput();
        }

        [Fact]
        public void Parse_BuildsOneGraphPerRuleWithLinkedNodes()
        {
            Tools.Load("Rule = Item [ \"opt\" ] { Item | Other } .\nItem = \"x\" .\nEmpty = 'a' | .", false);

            // Rules keep their order of definition. Other is referenced but never defined, so it
            // has no entry.
            Assert.Equal(new[] { "Rule", "Item", "Empty" }, Symbol.Rules.ConvertAll(s => s.Name));
            Node item = Symbol.Find("Rule").Graph.l;
            Assert.Equal(NodeType.NonTerminal, item.NodeType);
            Assert.Same(Symbol.Find("Item"), item.Symbol);

            Node option = item.NextNode;
            Assert.Equal(NodeType.Option, option.NodeType);
            Assert.Equal("opt", option.SubNode.Symbol.Name);
            Assert.True(option.SubNode.Up);

            Node iteration = option.NextNode;
            Assert.Equal(NodeType.Iteration, iteration.NodeType);
            Assert.Null(iteration.NextNode);
            // The iteration's body is a chain of alternatives: the first holds Item, and DownNode
            // leads to the next.
            Node branch = iteration.SubNode;
            Assert.Equal(NodeType.Alternative, branch.NodeType);
            Assert.Equal(NodeType.NonTerminal, branch.SubNode.NodeType);
            // An identifier that no production defines is a terminal.
            Assert.Equal(NodeType.Terminal, branch.DownNode.SubNode.NodeType);
            Assert.Equal("Other", branch.DownNode.SubNode.Symbol.Name);
            Assert.Null(Symbol.Find("Other"));

            Node empty = Symbol.Find("Empty").Graph.l;
            Assert.Equal("a", empty.SubNode.Symbol.Name);
            // The empty alternative after "|" becomes an Eps node.
            Assert.Equal(NodeType.Eps, empty.DownNode.SubNode.NodeType);
        }

        [Fact]
        public void Optimize_MakesARepetitionOfWhatStandsBeforeItOneReRun_OnlyWhenSet()
        {
            // With optimization, the List rule becomes a ReRun with Item as body and "," as
            // IterativeGraph. "Digit { Digit }" has nothing between repeats, so its IterativeGraph
            // is null.
            Tools.Load("List = Item { \",\" Item } .\nDigits = Digit { Digit } .", true);

            Node list = Symbol.Find("List").Graph.l;
            Assert.Equal(NodeType.ReRun, list.NodeType);
            Assert.Null(list.NextNode);
            Assert.Equal("Item", list.SubNode.Symbol.Name);
            Assert.Null(list.SubNode.NextNode);
            Assert.Equal(",", list.IterativeGraph.Symbol.Name);
            Assert.Null(list.IterativeGraph.NextNode);
            Node digits = Symbol.Find("Digits").Graph.l;
            Assert.Equal(NodeType.ReRun, digits.NodeType);
            Assert.Null(digits.IterativeGraph);

            // With optimization off, the same rule keeps Item followed by a plain Iteration.
            Tools.Load("List = Item { \",\" Item } .", false);
            list = Symbol.Find("List").Graph.l;
            Assert.Equal("Item", list.Symbol.Name);
            Assert.Equal(NodeType.Iteration, list.NextNode.NodeType);
        }

        [Theory]
        [InlineData("", 1, 1)]
        [InlineData("A = \"x .", 1, 5)]
        [InlineData("A = \"x\" .\n  A = 'y' .", 2, 3)]
        [InlineData("A = ( \"x\" .", 1, 11)]
        public void Parse_ReportsASyntaxErrorWithItsLineAndColumn(string text, int line, int column)
        {
            OutputTextBox output = Tools.NewOutput();

            // A failed load throws FormatException and writes the position to the output pane.
            Assert.Throws<FormatException>(() => Tools.Load(text, true));
            Assert.Contains(string.Format("line {0}, column {1}", line, column), Tools.Text(output));
        }
    }
}

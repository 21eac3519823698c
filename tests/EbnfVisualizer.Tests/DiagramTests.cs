/*
 * Checks that a rule diagram places every nonterminal box inside the returned bitmap and actually
 * paints it. The grammar is loaded with optimization on, the rule is drawn, and NonTerminals walks
 * the node graph to collect the boxes. For each box the test checks its bounds and uses Dark to
 * find an inked pixel inside it. A null symbol must yield no image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Xunit;

namespace EbnfVisualizer.Tests
{
    public class DiagramTests
    {
        [Fact]
        public void DrawRuleImage_DrawsTheRuleWithEveryBoxInside()
        {
            Tools.NewOutput();
            Tools.Load("Rule = Item { \",\" Item } [ Other | \"z\" ] .\nItem = \"x\" .\nOther = \"y\" .", true);

            // The result is cast to Bitmap so that Dark can read pixels with GetPixel.
            Bitmap image = (Bitmap)Node.DrawRuleImage(IntPtr.Zero, Symbol.Find("Rule"));

            List<Node> boxes = new List<Node>();
            // With optimization, "Item { "," Item }" folds into one ReRun whose body holds Item
            // once, so only Item and Other count; "z" and "," are terminals.
            NonTerminals(Symbol.Find("Rule").Graph.l, boxes);
            Assert.Equal(2, boxes.Count);
            foreach (Node n in boxes)
            {
                Assert.True(n.PosBegin.X >= 0 && n.PosBegin.Y >= 0 && n.PosBegin.X < n.PosEnd.X && n.PosBegin.Y < n.PosEnd.Y);
                Assert.True(n.PosEnd.X <= image.Width && n.PosEnd.Y <= image.Height);
                // Any pixel with a red channel below 128 inside the rounded box counts as drawn.
                Assert.True(Dark(image, Rectangle.Round(RectangleF.FromLTRB(n.PosBegin.X, n.PosBegin.Y, n.PosEnd.X, n.PosEnd.Y))));
            }
            Assert.Null(Node.DrawRuleImage(IntPtr.Zero, null));
        }

        /// <summary>
        /// Scans column by column and returns at the first dark pixel. Right and Bottom are
        /// exclusive, and an empty area returns false.
        /// </summary>
        private static bool Dark(Bitmap image, Rectangle area)
        {
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (image.GetPixel(x, y).R < 128)
                        return true;
            return false;
        }

        /// <summary>
        /// Follows the NextNode chain. A null start returns at once, which ends the recursion at
        /// leaves.
        /// </summary>
        private static void NonTerminals(Node n, List<Node> found)
        {
            for (; n != null; n = n.NextNode)
            {
                if (n.NodeType == NodeType.NonTerminal)
                    found.Add(n);
                // Starting at n itself visits n's own SubNode, then the SubNode of each
                // alternative reached by DownNode.
                for (Node branch = n; branch != null; branch = branch.DownNode)
                    NonTerminals(branch.SubNode, found);
                NonTerminals(n.IterativeGraph, found);
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace EbnfVisualizer
{
    public enum NodeType
    {
        Terminal,
        NonTerminal,
        Alternative,
        Iteration,
        Option,
        ReRun,
        Eps
    }

    /// <summary>
    /// A part of a rule's diagram. A sequence is linked by NextNode; the last node of a nested
    /// sequence has Up set.
    /// </summary>
    public class Node
    {
        /// <summary>
        /// Every node that is made.
        /// </summary>
        public static ArrayList nodes = new ArrayList();

        // The space around the diagram, in pixels.
        private const float Margin = 10;

        public NodeType NodeType;
        public Symbol Symbol;
        public Node NextNode;
        // The content of an Option, Iteration or ReRun, or of one branch of an Alternative.
        public Node SubNode;
        // The next branch of an Alternative.
        public Node DownNode;
        // The way back of a ReRun, or null.
        public Node IterativeGraph;
        public bool Up;
        // The corners of a NonTerminal's box in the image, set when it is drawn.
        public PointF PosBegin;
        public PointF PosEnd;

        // The width, and the height above and below the line that passes through the node.
        private float width;
        private float above;
        private float below;

        public Node(NodeType nodeType, Symbol symbol)
        {
            NodeType = nodeType;
            Symbol = symbol;
            nodes.Add(this);
        }

        /// <summary>
        /// Turns each repetition whose body ends with the terminals and nonterminals that stand
        /// right before it into one ReRun node: x {y x} gives SubNode x and IterativeGraph y.
        /// </summary>
        public static void Optimize()
        {
            if (!Program.Settings.Optimization)
                return;
            foreach (Symbol rule in Symbol.Rules)
            {
                List<Node> sequence = Optimize(rule.Graph.l);
                rule.Graph.l = Link(sequence, false);
                rule.Graph.r = sequence[sequence.Count - 1];
            }
        }

        private static List<Node> Optimize(Node first)
        {
            List<Node> sequence = new List<Node>();
            for (Node n = first; n != null; n = n.NextNode)
                sequence.Add(n);
            for (int i = 0; i < sequence.Count; i++)
            {
                for (Node branch = sequence[i]; branch != null; branch = branch.DownNode)
                {
                    List<Node> body = Optimize(branch.SubNode);
                    branch.SubNode = Link(body, true);
                    if (branch.NodeType == NodeType.Iteration)
                        i -= MakeReRun(sequence, i, body);
                }
            }
            return sequence;
        }

        /// <summary>
        /// Makes the Iteration at index i a ReRun when the end of its body repeats the nodes
        /// before it, which move into it. Returns how many nodes moved.
        /// </summary>
        private static int MakeReRun(List<Node> sequence, int i, List<Node> body)
        {
            for (int k = Math.Min(i, body.Count); k > 0; k--)
            {
                bool same = true;
                for (int j = 0; j < k; j++)
                {
                    Node a = sequence[i - k + j], b = body[body.Count - k + j];
                    same &= (a.NodeType == NodeType.Terminal || a.NodeType == NodeType.NonTerminal)
                        && a.NodeType == b.NodeType && a.Symbol.Name == b.Symbol.Name;
                }
                if (same)
                {
                    Node n = sequence[i];
                    n.NodeType = NodeType.ReRun;
                    n.SubNode = Link(sequence.GetRange(i - k, k), true);
                    n.IterativeGraph = Link(body.GetRange(0, body.Count - k), true);
                    sequence.RemoveRange(i - k, k);
                    return k;
                }
            }
            return 0;
        }

        private static Node Link(List<Node> sequence, bool up)
        {
            for (int i = 0; i < sequence.Count; i++)
            {
                bool last = i == sequence.Count - 1;
                sequence[i].NextNode = last ? null : sequence[i + 1];
                sequence[i].Up = last && up;
            }
            return sequence.Count > 0 ? sequence[0] : null;
        }

        /// <summary>
        /// Works out the size of every node of every rule from Program.Settings.
        /// </summary>
        public static void CalcGraphSizes()
        {
            foreach (Symbol rule in Symbol.Rules)
                CalcSizes(rule.Graph.l);
        }

        private static void CalcSizes(Node first)
        {
            for (Node n = first; n != null; n = n.NextNode)
            {
                if (n.NodeType == NodeType.Terminal || n.NodeType == NodeType.NonTerminal)
                {
                    float height = Program.Settings.AdjustedFontHeight;
                    n.width = TextSize(n.Symbol.Name).Width + height;
                    n.above = height / 2;
                    n.below = height / 2;
                }
                else if (n.NodeType != NodeType.Eps)
                {
                    Node[] branches = Branches(n);
                    foreach (Node branch in branches)
                        CalcSizes(branch);
                    Stack(n, branches);
                }
            }
        }

        private static SizeF TextSize(string text)
        {
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
                return g.MeasureString(text, Program.Settings.Font);
        }

        /// <summary>
        /// The sequences that a compound node stacks one under another; null is an empty path.
        /// The second one of a loop is its way back.
        /// </summary>
        private static Node[] Branches(Node n)
        {
            switch (n.NodeType)
            {
                case NodeType.Option:
                    return new Node[] { n.SubNode, null };
                case NodeType.Iteration:
                    return new Node[] { null, n.SubNode };
                case NodeType.ReRun:
                    return new Node[] { n.SubNode, n.IterativeGraph };
                default:
                    List<Node> branches = new List<Node>();
                    for (Node branch = n; branch != null; branch = branch.DownNode)
                        branches.Add(branch.SubNode);
                    return branches.ToArray();
            }
        }

        // The way back of a loop starts with room for its arrow.
        private static float Indent(Node n, int branch)
        {
            bool loop = n.NodeType == NodeType.Iteration || n.NodeType == NodeType.ReRun;
            return loop && branch == 1 ? Program.Settings.ComponentGapWidth : 0;
        }

        /// <summary>
        /// Sets the size of the sequence from first: neighbours are ComponentGapWidth apart.
        /// </summary>
        private static void Measure(Node first, out float width, out float above, out float below)
        {
            width = above = below = 0;
            for (Node n = first; n != null; n = n.NextNode)
            {
                width += n.width + (n == first ? 0 : Program.Settings.ComponentGapWidth);
                above = Math.Max(above, n.above);
                below = Math.Max(below, n.below);
            }
        }

        /// <summary>
        /// Lays the branches of a compound node one under another, between arcs on both sides,
        /// and sets its size. Returns how far each branch's line lies below the node's line.
        /// </summary>
        private static float[] Stack(Node n, Node[] branches)
        {
            Settings s = Program.Settings;
            float[] lines = new float[branches.Length];
            float width, above, below, inner = 0;
            for (int i = 0; i < branches.Length; i++)
            {
                Measure(branches[i], out width, out above, out below);
                if (i == 0)
                    n.above = above;
                else
                    lines[i] = lines[i - 1] + Math.Max(s.ComponentArcSize, n.below + s.ComponentGapHeight + above);
                n.below = below;
                inner = Math.Max(inner, Indent(n, i) + width);
            }
            n.below += lines[lines.Length - 1];
            n.width = inner + 2 * s.ComponentArcSize;
            return lines;
        }

        /// <summary>
        /// Draws the rule's diagram in an image just large enough for it: a Metafile recorded
        /// against hdc, or on Unix, where nothing is recorded into a Metafile, a Bitmap.
        /// </summary>
        public static Image DrawRuleImage(IntPtr hdc, Symbol rule)
        {
            if (rule == null)
                return null;
            Settings s = Program.Settings;
            float width, above, below;
            Measure(rule.Graph.l, out width, out above, out below);
            float top = Margin + (s.DrawTitle ? s.Font.Height + s.ComponentGapHeight : 0);
            float right = Margin + 2 * s.ComponentGapWidth + width;
            if (s.DrawTitle)
                right = Math.Max(right, Margin + TextSize(rule.Name).Width);
            Rectangle bounds = new Rectangle(0, 0, (int)Math.Ceiling(right + Margin), (int)Math.Ceiling(top + above + below + Margin));

            Image image;
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                image = new Bitmap(bounds.Width, bounds.Height);
            else
                image = new Metafile(hdc, bounds, MetafileFrameUnit.Pixel);
            using (Graphics g = Graphics.FromImage(image))
            using (Brush brush = new SolidBrush(s.ForeColor))
            {
                if (image is Bitmap)
                    g.Clear(Color.White);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                if (s.DrawTitle)
                    g.DrawString(rule.Name, s.Font, brush, Margin, Margin);
                float y = top + above, x = Margin + s.ComponentGapWidth;
                g.DrawLine(s.LinePen, Margin, y, x, y);
                DrawSequence(g, brush, rule.Graph.l, x, y, false);
                g.DrawLine(s.LinePen, x + width, y, right, y);
                Arrow(g, brush, right, y, 1);
            }
            return image;
        }

        /// <summary>
        /// Draws the sequence from first with its line at y, starting at x. A sequence passed
        /// backward, from right to left, has its first node on the right.
        /// </summary>
        private static void DrawSequence(Graphics g, Brush brush, Node first, float x, float y, bool backward)
        {
            float gap = Program.Settings.ComponentGapWidth, width, above, below;
            Measure(first, out width, out above, out below);
            float pos = 0;
            for (Node n = first; n != null; n = n.NextNode)
            {
                float left = backward ? x + width - pos - n.width : x + pos;
                DrawNode(g, brush, n, left, y, backward);
                if (n.NextNode != null)
                {
                    float lineStart = backward ? left - gap : left + n.width;
                    g.DrawLine(Program.Settings.LinePen, lineStart, y, lineStart + gap, y);
                }
                pos += n.width + gap;
            }
        }

        private static void DrawNode(Graphics g, Brush brush, Node n, float x, float y, bool backward)
        {
            Settings s = Program.Settings;
            Pen pen = s.LinePen;
            if (s.ShowBorders)
                g.DrawRectangle(Pens.LightGray, x, y - n.above, n.width, n.above + n.below);

            if (n.NodeType == NodeType.Terminal || n.NodeType == NodeType.NonTerminal)
            {
                float height = s.AdjustedFontHeight, top = y - height / 2;
                if (n.NodeType == NodeType.NonTerminal)
                {
                    g.DrawRectangle(pen, x, top, n.width, height);
                    n.PosBegin = new PointF(x, top);
                    n.PosEnd = new PointF(x + n.width, top + height);
                }
                else
                {
                    using (GraphicsPath path = new GraphicsPath())
                    {
                        path.AddArc(x, top, height, height, 90, 180);
                        path.AddArc(x + n.width - height, top, height, height, 270, 180);
                        path.CloseFigure();
                        g.DrawPath(pen, path);
                    }
                }
                SizeF text = g.MeasureString(n.Symbol.Name, s.Font);
                g.DrawString(n.Symbol.Name, s.Font, brush, x + (n.width - text.Width) / 2, y - text.Height / 2);
            }
            else if (n.NodeType != NodeType.Eps)
            {
                Node[] branches = Branches(n);
                float[] lines = Stack(n, branches);
                float arc = s.ComponentArcSize, r = arc / 2, right = x + n.width;
                float last = y + lines[lines.Length - 1];
                // The rails on both sides, from the node's line down to the last branch.
                g.DrawArc(pen, x - r, y, arc, arc, 270, 90);
                g.DrawLine(pen, x + r, y + r, x + r, last - r);
                g.DrawArc(pen, right - r, y, arc, arc, 180, 90);
                g.DrawLine(pen, right - r, y + r, right - r, last - r);
                for (int i = 0; i < branches.Length; i++)
                {
                    float by = y + lines[i], indent = Indent(n, i), width, above, below;
                    Measure(branches[i], out width, out above, out below);
                    if (i > 0)
                    {
                        g.DrawArc(pen, x + r, by - arc, arc, arc, 180, -90);
                        g.DrawArc(pen, right - 3 * r, by - arc, arc, arc, 90, -90);
                    }
                    g.DrawLine(pen, i == 0 ? x : x + arc, by, x + arc + indent, by);
                    g.DrawLine(pen, x + arc + indent + width, by, i == 0 ? right : right - arc, by);
                    // The way back of a loop is passed against the direction of its sequence.
                    bool back = indent > 0;
                    if (back)
                        Arrow(g, brush, x + arc + indent / 2, by, backward ? 1 : -1);
                    DrawSequence(g, brush, branches[i], x + arc + indent, by, backward != back);
                }
            }
        }

        /// <summary>
        /// Draws an arrowhead of ArrowSize with its tip at x, pointing right (1) or left (-1).
        /// </summary>
        private static void Arrow(Graphics g, Brush brush, float x, float y, int direction)
        {
            float size = Program.Settings.ArrowSize, back = x - direction * 2 * size;
            g.FillPolygon(brush, new PointF[] { new PointF(x, y), new PointF(back, y - size), new PointF(back, y + size) });
        }
    }
}

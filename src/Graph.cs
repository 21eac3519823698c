namespace EbnfVisualizer
{
    /// <summary>
    /// A sequence of nodes: l is the first, r the last.
    /// </summary>
    public class Graph
    {
        public Node l;
        public Node r;

        public Graph(Node l, Node r)
        {
            this.l = l;
            this.r = r;
        }
    }
}

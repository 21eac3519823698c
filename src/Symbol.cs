using System;
using System.Collections.Generic;

namespace EbnfVisualizer
{
    /// <summary>
    /// A name of the grammar. A rule is a symbol that a production defines: it has a Graph.
    /// </summary>
    public class Symbol
    {
        private static Dictionary<string, Symbol> symbols = new Dictionary<string, Symbol>();
        private static List<Symbol> rules = new List<Symbol>();

        public Symbol(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The rule's diagram, or null for a name that no production defines.
        /// </summary>
        public Graph Graph { get; set; }

        /// <summary>
        /// The rules defined, in file order.
        /// </summary>
        public static List<Symbol> Rules
        {
            get { return rules; }
        }

        public static void Clear()
        {
            symbols.Clear();
            rules.Clear();
        }

        /// <summary>
        /// Returns the rule of that name, or null.
        /// </summary>
        public static Symbol Find(string name)
        {
            Symbol symbol;
            if (symbols.TryGetValue(name, out symbol) && symbol.Graph != null)
                return symbol;
            return null;
        }

        /// <summary>
        /// Returns the identifier of that name, made on its first use.
        /// </summary>
        internal static Symbol Get(string name)
        {
            Symbol symbol;
            if (!symbols.TryGetValue(name, out symbol))
                symbols.Add(name, symbol = new Symbol(name));
            return symbol;
        }
    }
}

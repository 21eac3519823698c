using System;
using System.IO;

namespace EbnfVisualizer
{
    /// <summary>
    /// A token of the grammar file. Kind is 'i' for an identifier, 's' for a string, '\0' for the
    /// end of the file, or the character of the token itself.
    /// </summary>
    public class Token
    {
        public char Kind;
        public string Value;
        public int Line;
        public int Column;
    }

    /// <summary>
    /// Splits the grammar file into tokens.
    /// </summary>
    public static class Scanner
    {
        private static string text;
        private static int pos;
        private static int line;
        private static int lineStart;

        public static void Init(string fileName)
        {
            text = File.ReadAllText(fileName);
            pos = 0;
            line = 1;
            lineStart = 0;
        }

        public static Token Scan()
        {
            // Blanks and line ends between tokens are skipped.
            while (pos < text.Length && Char.IsWhiteSpace(text[pos]))
            {
                if (text[pos] == '\n')
                {
                    line++;
                    lineStart = pos + 1;
                }
                pos++;
            }

            Token t = new Token();
            t.Line = line;
            t.Column = pos - lineStart + 1;
            int start = pos;
            if (pos == text.Length)
                t.Kind = '\0';
            else if (Char.IsLetter(text[pos]))
            {
                while (pos < text.Length && (Char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
                    pos++;
                t.Kind = 'i';
                t.Value = text.Substring(start, pos - start);
            }
            else if (text[pos] == '"' || text[pos] == '\'')
            {
                int end = text.IndexOf(text[pos], pos + 1);
                int lineEnd = text.IndexOf('\n', pos + 1);
                if (end < 0 || (lineEnd >= 0 && lineEnd < end))
                    Parser.Error(t, "unterminated string");
                t.Kind = 's';
                t.Value = text.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
            }
            else
                t.Kind = text[pos++];
            return t;
        }
    }
}

/*
 * Walks the line one character at a time, toggling a quoted state on each double quote and ending
 * a token at unquoted white space; a null line gives an empty array.
 */
using System.Collections.Generic;
using System.Text;

namespace Elysium.K2.Util
{
    /// <summary>
    /// Splits a command line at blanks; double quotes group blanks into one token and are removed.
    /// </summary>
    public class CommandArgTokenizer
    {
        public static string[] Tokenize(string line)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            bool inToken = false;
            foreach (char c in line ?? "")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    // Setting inToken on a quote makes an empty pair "" yield an empty token: -M
                    // "a b" "" gives -M, a b and the empty string.
                    inToken = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (inToken) tokens.Add(current.ToString());
                    current.Clear();
                    inToken = false;
                }
                else
                {
                    current.Append(c);
                    inToken = true;
                }
            }
            if (inToken) tokens.Add(current.ToString());
            return tokens.ToArray();
        }
    }
}

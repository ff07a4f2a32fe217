/*
 * Reads CSS files into rules and looks up a property's value by exact selector. BasicReader strips
 * block comments, splits the text at closing braces, then splits each block's head on commas into
 * selectors and its body on semicolons into declarations. Each selector becomes its own CssRule,
 * linked to a CssStyleFile with the sheet's name and path. GetValue scans rules newest first, so
 * later rules and later sheets win.
 */
using System.Collections.Generic;
using System.IO;

namespace Flow.Common.CssReader
{    
    /// <summary>
    /// Declarations are kept sorted by property name, so source order is lost and each property
    /// name can hold only one value.
    /// </summary>
    public class CssRule
    {
        /// <summary>
        /// Stays null unless a caller assigns it.
        /// </summary>
        public CssStyleFile SourceFile;

        private string _selector = string.Empty;
        public string Selector
        {
            get { return _selector; }
            set { _selector = value; }
        }

        private SortedList<string, string> _declarations = new SortedList<string, string>();
        public SortedList<string, string> Declarations
        {
            get { return _declarations; }
            set { _declarations = value; }
        }
    }

    public class CssStyleFile
    {
        private string _name = string.Empty;
        private string _path = string.Empty;

        public CssStyleFile(){

        }

        public CssStyleFile(string fileName, string filePath)
        {            
            _name = fileName;
            _path = filePath;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }        
    }

    /// <summary>
    /// Reads style sheets into rules and answers a property of a selector, the last rule that
    /// sets it winning as in the browser, or the given default.
    /// </summary>
    public class BasicReader
    {
        /// <summary>
        /// Rules in read order across all added sheets; GetValue depends on this order.
        /// </summary>
        private readonly List<CssRule> _rules = new List<CssRule>();

        public void AddStyleSheet(string name, string path)
        {
            CssStyleFile file = new CssStyleFile(name, path);
            // Comments go first so braces, commas or colons inside them cannot split blocks;
            // Singleline lets a comment span lines.
            string text = System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(path), @"/\*.*?\*/", "", System.Text.RegularExpressions.RegexOptions.Singleline);
            foreach (string block in text.Split('}'))
            {
                int open = block.IndexOf('{');
                // Text after the last closing brace, or any piece without an opening brace, is
                // skipped.
                if (open < 0) continue;
                SortedList<string, string> declarations = new SortedList<string, string>();
                foreach (string declaration in block.Substring(open + 1).Split(';'))
                {
                    int colon = declaration.IndexOf(':');
                    // Pieces with no colon or an empty name are dropped; splitting at the first
                    // colon keeps a value's own colons. Example: " Color : Red " stores "color" as
                    // "Red".
                    if (colon > 0)
                    {
                        declarations[declaration.Substring(0, colon).Trim().ToLowerInvariant()] = declaration.Substring(colon + 1).Trim();
                    }
                }
                // "h1, h2" yields two rules sharing one declarations list.
                foreach (string selector in block.Substring(0, open).Split(','))
                {
                    _rules.Add(new CssRule { SourceFile = file, Selector = selector.Trim(), Declarations = declarations });
                }
            }
        }

        public string GetValue(string selector, string property, string defaultValue)
        {
            string value;
            for (int i = _rules.Count - 1; i >= 0; i--)
            {
                // Selectors must match exactly and case-sensitively; the property is lowercased to
                // match stored keys.
                if (_rules[i].Selector == selector && _rules[i].Declarations.TryGetValue(property.ToLowerInvariant(), out value))
                {
                    return value;
                }
            }
            return defaultValue;
        }
    }
}

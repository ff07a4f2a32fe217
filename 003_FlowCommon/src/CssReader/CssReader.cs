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
}

/*
 * English inspector. Text letters are ASCII a–z and A–Z, stemming uses PorterEn, and a word counts
 * as a news word when it appears in a verb list loaded once from an embedded resource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Clusters
{
    public class LanguageInspectorEn : LanguageInspector
    {
        private Dictionary<string, int> verbs;
        object sync = new object();

        public LanguageInspectorEn()
            : base("en")
        {
           
        }

        /// <summary>
        /// Double-checked load, so only one thread reads the resource. The dictionary is assigned
        /// only once filled, so another thread never sees it part-full.
        /// </summary>
        private void InitVerbs()
        {
            if (verbs == null)
            {
                lock (sync)
                {
                    if (verbs == null)
                    {
                        Dictionary<string, int> table = new Dictionary<string, int>();
                        using (Stream stream = GetType().Assembly.GetManifestResourceStream("Clusters.Verbs.en_verbs.txt"))
                        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            while (!reader.EndOfStream)
                            {
                                string s = reader.ReadLine().Trim();
                                if (!string.IsNullOrEmpty(s))
                                {
                                    // The indexer, unlike Add, lets a repeated line overwrite its
                                    // entry instead of throwing.
                                    table[s] = 1;
                                }
                            }
                        }
                        verbs = table;
                    }
                }
            }
        }      
            
        /// <summary>
        /// Loads the list on first use. The lookup is an exact, case-sensitive match against the
        /// trimmed, non-empty lines of the resource.
        /// </summary>
        protected override bool TestNewsWord(string text)
        {
            if (verbs == null)
            {
                InitVerbs();
            }
            return verbs.ContainsKey(text);
        }    

        public override Porter CreatePorter()
        {
            return new PorterEn();
        }

        public override bool IsTextChar(char ch)
        {
            return (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z');
        }
    }
}

/*
 * Russian inspector. Text letters are Cyrillic а–я and А–Я, stemming uses PorterRu, and the domain
 * test accepts only "ru".
 */
namespace Clusters
{
    public class LanguageInspectorRu : LanguageInspector
    {
        public LanguageInspectorRu() : base("ru") 
        {
            
        }

        public override Porter CreatePorter()
        {
            return new PorterRu();
        }

        public override bool IsTextChar(char ch)
        {
            return (ch >= 'а' && ch <= 'я') || (ch >= 'А' && ch <= 'Я');
        }

        /// <summary>
        /// Accepts Latin and Cyrillic letters and rejects everything else. The two curly quotes are
        /// accepted but turned into char 0 so the caller drops them, and 'ё' becomes 'е' because it
        /// lies outside the а–я range.
        /// </summary>
        public override bool Validate(ref char ch)
        {
            switch (ch)
            {
                case '“':  
                case '”':
                    {
                        ch = (char)0;
                        return true;
                    }
                case 'ё':
                    {
                        ch = 'е';
                        return true;
                    }
            }           
            if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z'))
            {
                return true;
            }
            else
            {
                if(!IsTextChar(ch)) return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the word from the accepted characters, skipping char-0 markers. It returns null
        /// when no character is accepted, for example for a word made only of curly quotes.
        /// </summary>
        public override string Validate(string word)
        {
            string newWord = null;
            for (int i = 0; i < word.Length; i++)
            {
                char ch = word[i];
                if (Validate(ref ch))
                {
                    if (ch != (char)0)
                    {
                        newWord += ch;
                    }
                }
            }
            return newWord;
        }

        public override bool TestDomain(string domain)
        {
            return domain == "ru";
        }    
    }
}

/*
 * Static helpers for scanning page markup and addresses. A byte table built once in the static
 * constructor flags characters whose codes match Operator values; GetChar, GetOperator and
 * GetDomain use it to find separators. GetContent extracts meta content values, which GetTitle and
 * GetDescription request for the og:title and og:description keys. IsNewsUrl checks a lowercased
 * address for any of the listed fragments.
 */
namespace Clusters
{
    public class ParserHelper
    {
        static byte[] operators;
        static string[] ignoredTags = { "img"};
        static string[] newsData = { "news", "novost", "today", "media",
            "theguardian", "politic", "sport", "gadget", "auto", "attach",
            "market", "financ", "busi", "economi", "legisl", "incid",
            "crimin", "forbes", "press" };

        static ParserHelper()
        {
            // One slot per byte value; 1 marks a character cast from an Operator value.
            operators = new byte[256];
            foreach (Operator val in System.Enum.GetValues(typeof(Operator)))
            {
                operators[(byte)val] = 1;
            }

        }

        public static bool IsIgnoredTag(string name)
        {
            for (int i = 0; i < ignoredTags.Length; i++)
            {
                if (ignoredTags[i] == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Steps from index in direction dir past spaces and '\n' and returns the first other
        /// character. If an edge comes first, the last character read is returned even when blank.
        /// An index out of range gives '\0'; in "a  b", index 1 with dir 1 gives 'b'.
        /// </summary>
        public static char GetChar(string data, int index, int dir)
        {
            if (index >= 0 && index < data.Length)
            {
                char ch = data[index];
                while ((ch == ' ' || ch == '\n') && index + dir >= 0 && index + dir < data.Length)
                {
                    ch = data[index += dir];
                }
                return ch;
            }
            return (char)0;
        }

        public static Operator GetOperator(string data, int index, int dir)
        {
            char ch = GetChar(data, index, dir);
            if (IsOperatorChar(ch))
                return (Operator)ch;
            return Operator.None;
        }

        public static bool IsOperatorChar(char ch)
        {
            // Characters above 255 bypass the table; the curly double quotes count as operators
            // too.
            return (ch < 256 && operators[(byte)ch] == 1) || ch == '“' || ch == '”';
        }

        /// <summary>
        /// Finds key, then the next "content=" after it, and collects characters up to '&gt;' or
        /// the quote that opened the value, dropping every other quote. A trailing '/' before
        /// '&gt;' is cut off. Returns null when nothing is found or the value is blank.
        /// </summary>
        public static string GetContent(string attributes, string key)
        {
            int index = attributes.IndexOf(key);
            if (index != -1)
            {
                index = attributes.IndexOf("content=", index);
                if (index != -1)
                {
                    string text = null;
                    for (int i = index + 8; i < attributes.Length; i++)
                    {
                        char ch = attributes[i];
                        // Ends at a later quote equal to the one right after "content=". For
                        // content="Hello" the leading quote is skipped, "Hello" is collected, and
                        // the closing quote stops the loop.
                        if (i > index + 8 && ch == attributes[index + 8] && (ch == '"' || ch == '\''))
                            break;
                        switch (ch)
                        {
                            case '"':
                            case '\'':
                                continue;
                        }
                        if (ch == '>')
                        {
                            // For content=abc/> the collected "abc/" loses its '/' and gives
                            // "abc".
                            if (text != null && attributes[i - 1] == '/')
                                text = text.Substring(0, text.Length - 1);
                            break;
                        }
                        text += ch;
                    }
                    if (text == null)
                        return null;
                    // &quot; entities are dropped and &amp; becomes &.
                    text = text.Replace("&quot;", "").Replace("&amp;", "&");
                    text = text.Trim();
                    if (text == "")
                        return null;
                    return text;
                }
            }
            return null;
        }

        public static bool IsNewsUrl(string url)
        {
            if (url == null)
                return false;
            var res = url.ToLower();
            for (int i = 0; i < newsData.Length; i++)
            {
                if (res.IndexOf(newsData[i]) != -1)
                    return true;
            }
            return false;
        }

        public static string GetDomain(string url)
        {
            string domain = null;
            int i = url == null ? -1 : url.IndexOf('.');
            if (i > 0)
            {
                for (int j = i + 1; j < url.Length; j++)
                {
                    char ch = url[j];
                    // Each dot of the host starts its next part, so the top-level domain is kept.
                    if (ch == '.')
                        domain = null;
                    else if (IsOperatorChar(ch))
                        return domain;
                    else
                        domain += ch;
                }
            }
            return domain;
        }

        public static string GetTitle(string attributes)
        {

            return GetContent(attributes, "og:title");

        }

        public static WordsCombination GetDescription(string attributes)
        {

            // The content is null when the tag is absent or blank, and it is passed to
            // WordsCombination.Parse as it is.
            return WordsCombination.Parse(GetContent(attributes, "og:description"));

        }
    }
}

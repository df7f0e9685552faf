/*
 * Reads an HTML file into a tree of HtmlElement nodes and, along the way, picks out the page's
 * URL, domain, title, description, published time and language, and whether it is news.
 * HtmlPage.Parse scans the characters once, opening an element at each tag name and passing each
 * element that closes to IsValid. IsValid reads meta attributes and, when head closes, chooses a
 * language and asks TestCommand whether to stop. How far parsing goes depends on the command taken
 * from the helper at construction. HtmlPageTitleMode fills the same fields without building a
 * tree, searching the whole file text directly.
 */
using System;
using System.Globalization;
using System.IO;

namespace Clusters
{
    /// <summary>
    /// Tree node that collects attribute text until its tag closes and then passes content
    /// characters to WordsCombination.Add. A node made with ignoreData keeps neither.
    /// </summary>
    public class HtmlElement : WordsCombination
    {
        public readonly string name;
        private bool ignoreData;
        private string attributes;
        private bool attributesClosed = false;
        private HtmlElement parent;
        /// <summary>
        /// -1 means "not computed"; GetWeight never returns -1, so the cache fills on the first
        /// read.
        /// </summary>
        private float weight = -1;

        public HtmlElement(string name, bool ignoreData)
        {
            this.name = name;
            this.ignoreData = ignoreData;
        }

        public float Weight
        {
            get
            {
                if (weight == -1)
                {
                    weight = GetWeight(name);
                }
                return weight;
            }
        }

        public string Attributes
        {
            get
            {
                return attributes;
            }
            set
            {
                attributes = value;
            }
        }

        public bool AttributesClosed
        {
            get
            {
                return attributesClosed;
            }
            set
            {
                attributesClosed = value;
            }
        }

        public HtmlElement Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        public override void Add(char ch)
        {
            if (!ignoreData)
            {
                if (attributesClosed)
                {
                    base.Add(ch);
                }
                else
                {
                    attributes += ch.ToString();
                }
            }
        }

        /// <summary>
        /// Fixed weight per tag name, from 0.2 for span up to 0.7 for h1 and mark. Any other name
        /// gets 0, including uppercase names, since the match is case-sensitive.
        /// </summary>
        private static float GetWeight(string tag)
        {
            switch (tag)
            {
                case "span":
                    return 0.2f;
                case "b":
                case "td":
                    return 0.4f;
                case "h6":
                case "h5":
                case "h4":
                    return 0.5f;
                case "h3":
                case "h2":
                    return 0.6f;
                case "h1":
                case "mark":
                    return 0.7f;
                case "p":
                case "blockquote":
                case "i":
                case "li":
                case "u":
                    return 0.3f;
            }
            return 0;
        }

        /// <summary>
        /// An element with children prints them between open and close tags, as in &lt;p
        /// class=x&gt;...&lt;/p&gt;; one without children prints as &lt;p class=x/&gt;.
        /// </summary>
        public override string ToString()
        {
            string res = "<" + name;
            if (!string.IsNullOrEmpty(attributes))
            {
                res += " " + attributes;
            }
            if (Elements.Count > 0)
            {
                res += ">" + base.ToString() + "</" + name + ">";
            }
            else
            {
                res += "/>";
            }
            return res;
        }
    }

    /// <summary>
    /// Properties are filled only by Parse; a field left null or MinValue means parsing stopped
    /// before it was found.
    /// </summary>
    public class HtmlPage : Disposable, IHtmlPage
    {
        private Command command;
        private IHtmlPageHelper helper;
        private string fileName;

        private HtmlElement root;

        private bool isNews;
        private LanguageInspector language;
        private string titleText;
        private WordsCombination title;
        private WordsCombination description;
        private string url;
        private string domain;
        /// <summary>
        /// MinValue means "not read yet"; IsValid looks for a published time only while it is still
        /// MinValue.
        /// </summary>
        private DateTime time = DateTime.MinValue;

        public HtmlPage(IHtmlPageHelper helper, string fileName)
        {
            this.helper = helper;
            this.fileName = fileName;
            command = this.helper.GetCommand();
            // The root ignores data, so text outside any tag is dropped.
            root = new HtmlElement("root", true);
        }

        protected override void OnDisposed()
        {
            root.Dispose();
            if(description != null) description.Dispose();
            base.OnDisposed();
        }

        public HtmlElement Root
        {
            get
            {
                return root;
            }
        }

        public bool IsNews
        {
            get
            {
                return isNews;
            }
        }

        public LanguageInspector Language
        {
            get
            {
                return language;
            }
        }

        public string TitleText
        {
            get
            {
                return titleText;
            }
        }

        public WordsCombination Title
        {
            get
            {
                return title;
            }
        }

        public WordsCombination Description
        {
            get
            {
                return description;
            }
        }

        public string Url
        {
            get
            {
                return url;
            }
        }

        public string Domain
        {
            get
            {
                return domain;
            }
        }

        public DateTime Time
        {
            get
            {
                return time;
            }
        }

        /// <summary>
        /// Returns MinValue when the property is absent. TryParseExact also leaves MinValue when
        /// the value does not match, for example one without a zzz offset. With an offset,
        /// DateTimeStyles.None converts the result to local time.
        /// </summary>
        private static DateTime GetTime(string data)
        {
            string rest = ParserHelper.GetContent(data, "article:published_time");
            if (rest != null)
            {
                DateTime t = DateTime.MaxValue;
                DateTime.TryParseExact(rest,
                                             "yyyy-MM-dd'T'HH:mm:sszzz",
                                             null,
                                             DateTimeStyles.None,
                                             out t);
                return t;
            }
            return DateTime.MinValue;
        }

        private void GetLanguage()
        {
            
        }

        /// <summary>
        /// Returns false to stop parsing at the end of the head. A page without a language stops
        /// here, and so does every page for Languages and a page found to be news for News; later
        /// commands read on into the body.
        /// </summary>
        private bool TestCommand()
        {
            if (language == null)
            {
                return false;
            }
            if (command == Command.Languages)
            {
                return false;
            }
            // Only commands ordered after Languages need the news flag.
            if (command > Command.Languages)
            {
                // The title is checked only until the page is marked news, so a news URL found
                // earlier in a meta tag skips this check.
                if (!isNews && title != null && language != null)
                {
                    isNews = language.IsNews(title);
                }
                
                if (command == Command.News && isNews)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Called for each element as it closes; a false result stops Parse. Only head can return
        /// false. For meta, the URL, title, description and time are tried in that order, and each
        /// is tried only if no earlier one succeeded, so one tag fills at most one of them.
        /// </summary>
        private bool IsValid(HtmlElement element)
        {           
            switch (element.name)
            {
                case "head":
                    {
                        // The language is taken from text only when the domain did not already
                        // give it. The longer of description and title is used, or whichever
                        // exists, with ties going to title. Example: a 5-word title and a 12-word
                        // description use the description. With fewer than seven words the
                        // language stays null and TestCommand stops parsing.
                        if (language == null)
                        {
                            WordsCombination wc = null;
                            if (description == null || title == null)
                            {
                                wc = (description == null) ? title : description;
                            }
                            else if (description.Elements.Count > title.Elements.Count)
                            {
                                wc = description;
                            }
                            else
                            {
                                wc = title;
                            }
                            if (wc != null && wc.Elements.Count >= 7)
                            {
                                language = helper.GetLanguage(wc);
                            }
                        }
                        return TestCommand();
                    }  
                case "meta":
                    {
                        bool res = false;
                        if (url == null)
                        {
                            url = ParserHelper.GetContent(element.Attributes, "og:url");
                            if (url != null)
                            {
                                res = true;
                                domain = ParserHelper.GetDomain(url);

                                // Only the "ru" domain decides the language directly; any other
                                // domain leaves it to the head text.
                                if (domain == "ru")
                                {
                                    language = helper.GetLanguage(domain);
                                }

                                // TestCommand can still set the flag from the title if the URL
                                // does not.
                                if (command > Command.Languages)
                                {
                                    isNews = ParserHelper.IsNewsUrl(url);
                                }

                            }
                        }
                        if (!res && title == null)
                        {
                            titleText = ParserHelper.GetTitle(element.Attributes);
                            title = WordsCombination.Parse(titleText);
                            res = title != null;
                        }
                        if (!res && description == null)
                        {
                            description = ParserHelper.GetDescription(element.Attributes);
                            res = description != null;
                        }
                        // The time is read only for commands ordered after News, and only from a
                        // meta tag that gave none of the earlier fields.
                        if (!res && command > Command.News)
                        {
                            if (time == DateTime.MinValue)
                            {
                                time = GetTime(element.Attributes);
                            }
                        }                           
                        break;
                    }              
            }
            return true;
        }

        /// <summary>
        /// text is null outside a tag name and collects the name after '&lt;'. The next operator
        /// character ends the name and opens a child of the current element, which then becomes
        /// current. A '&gt;' closes the current element through IsValid when text matches its name,
        /// as in &lt;/p&gt;, or is null after attributes ending in '/&gt;'. A self-closing tag such
        /// as &lt;br/&gt; is left at once without IsValid.
        /// </summary>
        public void Parse()
        {
            string data = File.ReadAllText(fileName);
            // Starts after the first '>', so the file's opening tag, such as a doctype, never
            // becomes an element. With no '>' at all, IndexOf gives -1 and the scan starts at 0.
            int i = data.IndexOf('>') + 1;
            HtmlElement element = root;
            string text = null;
            for (; i < data.Length; i++)
            {
                char ch = data[i];
                if (ParserHelper.IsOperatorChar(ch))
                {
                    Operator op = (Operator)ch;
                    switch (op)
                    {
                        case Operator.Less:
                            // An empty string, not null, marks that a tag name is being read.
                            text = "";
                            continue;
                        case Operator.Greater:
                            {
                                // From here on, characters go to the current element's content
                                // rather than its attributes.
                                element.AttributesClosed = true;
                                // m steps back over the name to reach the '/'. Example: for </p>,
                                // text is "p", m is 2, and the character two before '>' is '/'.
                                // With null text, m is 1 and it checks the character just before
                                // '>'.
                                if (text == null || text == element.name)
                                {
                                    int m = 1;
                                    if (text != null)
                                    {
                                        m = text.Length + 1;
                                    }
                                    Operator prevOp = ParserHelper.GetOperator(data, i - m, -1);
                                    if (prevOp == Operator.Div)
                                    {
                                        // Returning leaves the rest of the file unread; this is
                                        // how a false result from TestCommand ends parsing at the
                                        // head.
                                        if (!IsValid(element))
                                        {
                                            return;
                                        }                                        
	                                    element = element.Parent;
                                        text = null;
                                    }
                                }
                                break;
                            }                            
                        case Operator.Div:
                            {
                                // A '/' right after '<' is skipped so that </p collects the bare
                                // name. A '/' right before '>' is left for the Greater case, which
                                // handles the close.
                                Operator prevOp = ParserHelper.GetOperator(data, i - 1, -1);
                                if (prevOp == Operator.Less)
                                { 
                                    continue;
                                }
                                Operator nextOp = ParserHelper.GetOperator(data, i + 1, -1);
                                if (nextOp == Operator.Greater)
                                { 
                                    continue;
                                }
                                break;
                            }                          
                    }
                    // The element opened here gets its attributes marked closed at once when the
                    // name ended with '>'. Otherwise the characters up to the next '>' become its
                    // attributes.
                    if (text != null)
                    {
                        HtmlElement newElement = element;
                        element = new HtmlElement(text, ParserHelper.IsIgnoredTag(text));
                        element.Parent = newElement;
                        newElement.Elements.Add(element);

                        if (op == Operator.Greater)
                        {
                            element.AttributesClosed = true;
                        }
                        Operator prevOp = ParserHelper.GetOperator(data, i - 1, -1);
                        if (prevOp == Operator.Div) //Для случая когда f2 / dd с пробелом здесь не будем проверяли остальные случаи
                        {
                            element = element.Parent; 
                        }                        
                        text = null;
                    }
                    else if (op != Operator.Greater)
                    {
                        // Operator characters outside a tag name, other than '>', are kept as data
                        // of the current element.
                        element.Add(ch);
                    }
                }
                else if (ch != '\n')
                {
                    // Newlines are dropped everywhere, including inside tag names.
                    if (text != null)
                    {
                        text += ch.ToString(); 
                    }
                    else
                    {
                        element.Add(ch);
                    }
                }
            }
        }

        public override string ToString()
        {
            return language + " " + title;
        }
    }
    
    /// <summary>
    /// Gives the same results as HtmlPage without a tree: Root and Description return null, and
    /// Parse reads everything from the whole file text in one pass. If no title is found, nothing
    /// else is read.
    /// </summary>
    public class HtmlPageTitleMode : Disposable, IHtmlPage
    {
        private Command command;
        private IHtmlPageHelper helper;
        private string fileName;

        private bool isNews;
        private LanguageInspector language;
        private string titleText;
        private WordsCombination title;
        private string url;
        private string domain;
        private DateTime time = DateTime.MinValue;

        public HtmlPageTitleMode(IHtmlPageHelper helper, string fileName)
        {
            this.helper = helper;
            this.fileName = fileName;
            command = this.helper.GetCommand();
        }

        protected override void OnDisposed()
        {
            base.OnDisposed();
        }

        public HtmlElement Root
        {
            get
            {
                return null;
            }
        }

        public bool IsNews
        {
            get
            {
                return isNews;
            }
        }

        public LanguageInspector Language
        {
            get
            {
                return language;
            }
        }

        public string TitleText
        {
            get
            {
                return titleText;
            }
        }

        public WordsCombination Title
        {
            get
            {
                return title;
            }
        }

        public WordsCombination Description
        {
            get
            {
                return null;
            }
        }

        public DateTime Time
        {
            get
            {
                return time;
            }
        }

        public string Url
        {
            get
            {
                return url;
            }
        }

        public string Domain
        {
            get
            {
                return domain;
            }
        }

        private static DateTime GetTime(string data)
        {
            string rest = ParserHelper.GetContent(data, "article:published_time");
            if (rest != null)
            {
                DateTime t = DateTime.MaxValue;
                DateTime.TryParseExact(rest,
                                             "yyyy-MM-dd'T'HH:mm:sszzz",
                                             null,
                                             DateTimeStyles.None,
                                             out t);
                return t;
            }
            return DateTime.MinValue;
        }

        public void Parse()
        {
            string data = File.ReadAllText(fileName);
            
            titleText = ParserHelper.GetTitle(data);
            if (!string.IsNullOrEmpty(titleText))
            {
                title = WordsCombination.Parse(titleText);
                
                url = ParserHelper.GetContent(data, "og:url");
                // The domain decides the language only when it is "ru"; otherwise the title words
                // are used.
                domain = ParserHelper.GetDomain(url);
                if (domain == "ru")
                {
                    language = helper.GetLanguage(domain);
                }

                if (language == null)
                {
                    language = helper.GetLanguage(title);
                }

                // With no language, isNews stays false and time stays MinValue. For commands after
                // Languages the URL is checked first and the title only if the URL does not mark
                // news. The time is read only for commands after News.
                if (language != null)
                {
                    if (command > Command.Languages)
                    {
                        isNews = ParserHelper.IsNewsUrl(url);
                        if (!isNews)
                        {
                            isNews = language.IsNews(title);
                        }
                    }
                    if (command > Command.News)
                    {
                        time = GetTime(data);
                    }
                }
            }
        }
    }
}

/*
 * Reads a directory tree of saved pages, groups them by language into documents, and then,
 * depending on the command, into categories and chapters; OutHelper formats the result. Execute
 * drives two phases. First, ReadDir queues one pool job per directory, whose files ReadPage
 * parses, and Wait blocks until all are read. Second, per-language calculations run as one job
 * each, and Wait again precedes merging their results. Pages share each inspector's Documents and
 * Cells, so writes to them are locked, and numDocuments advances through Interlocked. The class
 * also serves pages as their IHtmlPageHelper and acts as the comparer for sorting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Clusters
{
    public class ValtaBex : Disposable, IHtmlPageHelper, IComparer<Chapter>, IComparer<Document>
    {
        private string directory;
        private Command command;
        private bool titleMode;
        private int numFiles;    
        private int numDocuments;
        private List<Category> categories;
        private List<Chapter> chapters;
        /// <summary>
        /// At most 8 jobs run at once; further jobs wait in the pool's queue.
        /// </summary>
        private ThreadPool pool = new ThreadPool(8);
        private UDict<LanguageInspector> languages = new UDict<LanguageInspector>();
        public ValtaBex(string directory, Command command, bool titleMode)
        {
            this.directory = directory;
            this.command = command;
            this.titleMode = titleMode;
            // Order matters: GetLanguage tries inspectors in this order and returns the first
            // match, and merged categories take the ID of the first language that has that index.
            languages.Add(new LanguageInspectorEn());
            languages.Add(new LanguageInspectorRu());
        }
        public UDict<LanguageInspector> Languages
        {
            get
            {
                return languages;
            }
        }
        public List<Category> Categories
        {
            get
            {
                return categories;
            }
        }
        public List<Chapter> Chapters
        {
            get
            {
                return chapters;
            }
        }
        public Command GetCommand()
        {
            return command;
        }
        /// <summary>
        /// Returns the first inspector whose TestDomain accepts the domain, or null when none
        /// accepts it.
        /// </summary>
        public LanguageInspector GetLanguage(string domain)
        {
            for(int i = 0; i < languages.Count; i++)
            {
                if (languages[i].TestDomain(domain))
                    return languages[i];
            }
            return null;
        }
        /// <summary>
        /// A language qualifies when enough of the first ten words consist only of its text
        /// characters; LangDetector must then confirm it on those words' text. Example: with 12
        /// elements, 12/3 is 4 in integer division, so at least 3 such words are needed (2*3 &gt;
        /// 4); with 6 elements, at least 2. The first qualifying language whose ID equals the
        /// detector's answer wins; the result is null when none does or the sentence is null.
        /// </summary>
        public LanguageInspector GetLanguage(WordsCombination sentence)
        {
            if (sentence != null)
            {
                byte[] a = new byte[languages.Count];
                int count = Math.Min(10, sentence.Elements.Count);
                for (int i = 0; i < count; i++)
                {
                    Word w = sentence.Elements[i] as Word;
                    // b[j] counts the characters of this word that language j accepts; a[j] rises
                    // only when that count equals the word length, that is, when every character
                    // fits.
                    byte[] b = new byte[languages.Count];
                    string s = w.Text;
                    foreach (char ch in s)
                    {
                        for (int j = 0; j < languages.Count; j++)
                        {
                            if (languages[j].IsTextChar(ch))
                            {
                                b[j]++;
                            }
                        }
                    }
                    for (int j = 0; j < a.Length; j++)
                    {
                        if (b[j] == s.Length)
                        {
                            a[j]++;
                        }
                    }
                }
                for (int i = 0; i < a.Length; i++)
                {
                    if (2 * a[i] > sentence.Elements.Count / 3)
                    {
                        string k = LangDetector.Instance.Detect(sentence.GetText(count));
                        if (k != null && k == languages[i].ID)
                            return languages[i];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Normalizes a word to a stem and records the document in that stem's cell. The text is
        /// lowercased, Validate may reject it with null, and stems that are stop words or at most 2
        /// characters long are dropped.
        /// </summary>
        private static void AddWord(Document document, LanguageInspector lang, Word word)
        {
            string text = word.Text.ToLower();
            text = lang.Validate(text);
            if (text != null)
            {
                string st = lang.Porter.Transform(text);
                if (!lang.IsStopWord(st) && st.Length > 2)
                {
                    Cell c = null;
                    // Lookup and creation share one lock, so concurrent pages never create two
                    // cells for the same stem.
                    lock (lang.Cells)
                    {
                        c = lang.Cells[st];
                        if (c == null)
                        {
                            c = new Cell(st, lang);
                            lang.Cells.Add(c);
                        }
                    }
                    c.Add(document);
                    lang.MaxOccurrence = c.OccurrenceNumber;
                }

            }
        }
        private static void AddWords(Document document, List<Element> elements, LanguageInspector lang)
        {
            foreach (object o in elements)
            {
                if (o is Word)
                {
                    AddWord(document, lang, o as Word);
                }
            }
        }
        /// <summary>
        /// Walks the element tree depth-first. Words come only from elements weighted above 0.4,
        /// but children are visited whatever their parent's weight, so a heavy block inside a light
        /// one still counts.
        /// </summary>
        private static void AddCells(Document document, HtmlElement element, LanguageInspector lang)
        {
            if (element != null)
            {
                if (element.Weight > 0.4f)
                {
                    AddWords(document, element.Elements, lang);
                }
                foreach (object o in element.Elements)
                {

                    if (o is HtmlElement)
                        AddCells(document, o as HtmlElement, lang);
                }
            }
        }
        /// <summary>
        /// Title and description words are added before the body tree, so a word found in several
        /// of them reaches AddWord once per occurrence.
        /// </summary>
        private static void AddCells(IHtmlPage page, Document document, LanguageInspector lang)
        {
            WordsCombination wc = page.Title;
            if (wc != null)
            {
                AddWords(document, wc.Elements, lang);
            }
            wc = page.Description;
            if (wc != null)
            {
                AddWords(document, wc.Elements, lang);
            }
            AddCells(document, page.Root, lang);
        }

        /// <summary>
        /// Runs on pool threads. Pages with no detected language are dropped; the rest become
        /// documents only under the Languages command or when the page is news.
        /// </summary>
        private void ReadPage(string fileName)
        {
            IHtmlPage page = null;
            if (titleMode)
            {
                page = new HtmlPageTitleMode(this, fileName);
            }
            else
            {
                page = new HtmlPage(this, fileName);
            }
            page.Parse();            
            if (page.Language != null)
            {
                if (command == Command.Languages || page.IsNews)
                {
                    LanguageInspector inspector = page.Language;
                    Document document = null;
                    // The index is counted across all languages, so it stays unique when the
                    // categories merge the documents of every language.
                    lock (inspector.Documents)
                    {
                        document = new Document(fileName, inspector.ID, page.TitleText, page.Title, page.Time, System.Threading.Interlocked.Increment(ref numDocuments));
                        inspector.Documents.Add(document);
                    }
                    // Only the clustering commands need word cells; Languages and News stop at the
                    // document list.
                    switch (command)
                    {
                        case Command.Categories:
                        case Command.Threads:
                        case Command.Top: AddCells(page, document, inspector); break;
                    }
                }
            }
            page.Dispose();
        }
        /// <summary>
        /// Merges categories across languages by position, so category j of every language lands in
        /// categories[j]. Each merged category takes the ID of the first language that has a
        /// category j. Example: English with 3 categories and Russian with 5 gives 5 merged ones,
        /// the last two named from Russian.
        /// </summary>
        private void CategoryUnionDocuments()
        {
            categories = new List<Category>();
            for (int i = 0; i < languages.Count; i++)
            {
                LanguageInspector inspector = languages[i];
                for (int j = 0; j < inspector.Categories.Count; j++)
                {
                    CategoryCalc calc = inspector.Categories[j];
                    Category c = null;
                    // Since j rises by one and each step leaves Count above j, a new category is
                    // always appended exactly at index j.
                    if (categories.Count > j)
                    {
                        c = categories[j];
                    }
                    if (c == null)
                    {
                        c = new Category(calc.ID);
                        categories.Add(c);
                    }
                    foreach (Document d in calc.Documents.Values)
                        c.Documents.Add(d);
                }
            }

        }
        /// <summary>
        /// Uses the same positional merge as CategoryUnionDocuments, but for chapters, and also
        /// collects every language's chapters into one list. Both are sorted with Chapter.CompareTo
        /// through this class.
        /// </summary>
        private void CategoryUnionChapters()
        {
            chapters = new List<Chapter>();
            categories = new List<Category>();
            for (int i = 0; i < languages.Count; i++)
            {
                LanguageInspector inspector = languages[i];
                for (int j = 0; j < inspector.Categories.Count; j++)
                {
                    CategoryCalc calc = inspector.Categories[j];
                    Category c = null;
                    if (categories.Count > j)
                    {
                        c = categories[j];
                    }
                    if (c == null)
                    {
                        c = new Category(calc.ID);
                        categories.Add(c);
                    }
                    foreach (Chapter d in calc.Chapters.Values)
                        c.Chapters.Add(d, d);
                }
                for (int j = 0; j < inspector.Chapters.Count; j++)
                    chapters.Add(inspector.Chapters[j]);
            }
            foreach (Category c in categories)
                c.Chapters.Sort(this);
            chapters.Sort(this);
        }
        int IComparer<Chapter>.Compare(Chapter x, Chapter y)
        {
            return x.CompareTo(y);
        }
        int IComparer<Document>.Compare(Document x, Document y)
        {
            return x.CompareTo(y);
        }
        /// <summary>
        /// Recurses depth-first, and every file of a directory, whatever its extension, goes into
        /// one pool job. An exception from one page therefore ends the rest of that directory's
        /// job, and the pool swallows it.
        /// </summary>
        private void ReadDir(string path)
        {
            string[] names = Directory.GetFiles(path);
            if(names.Length > 0)
            {
                // numFiles is updated here on the calling thread, not inside the jobs.
                numFiles += names.Length;
                pool.Add(names, delegate (object param) 
                {
                    string[] ns = param as string[];
                    foreach(string name in ns)
                    {
                        ReadPage(name);
                    }
                }
                );
            }
            string[] dirs = Directory.GetDirectories(path);
            foreach(string dir  in dirs)
            {
                ReadDir(dir);
            }
        }
        /// <summary>
        /// ReadDir only queues work, so the first Wait makes sure every page is read before any
        /// inspector calculates. Each command then runs one job per language and waits again before
        /// merging; Languages and News go straight to output.
        /// </summary>
        public string Execute()
        {
            ReadDir(directory);
            pool.Wait();
            switch (command)
            {
                case Command.Categories:
                    for (int i = 0; i < languages.Count; i++)
                    {
                        LanguageInspector inspector = languages[i];
                        pool.Add(inspector, delegate (object param)
                        {
                            (param as LanguageInspector).CalculateCategories(false);
                        });
                    }
                    pool.Wait();
                    CategoryUnionDocuments();
                    break;
                case Command.Threads:
                    for (int i = 0; i < languages.Count; i++)
                    {
                        LanguageInspector inspector = languages[i];
                        pool.Add(inspector, delegate (object param)
                        {
                            LanguageInspector li = param as LanguageInspector;
                            li.CalculateThreads();
                            // Each language's chapters are sorted within its own job, so Threads
                            // needs no merge step after Wait.
                            li.Chapters.Sort(this);
                        });
                    }
                    pool.Wait();
                    break;
                case Command.Top:
                    for (int i = 0; i < languages.Count; i++)
                    {
                        LanguageInspector inspector = languages[i];
                        // CategoryUnionChapters later reads both the chapters and the category
                        // chapters this job produces.
                        pool.Add(inspector, delegate (object param)
                        {
                            (param as LanguageInspector).CalculateThreads();
                            (param as LanguageInspector).CalculateCategories(true);
                        });
                    }
                    pool.Wait();
                    CategoryUnionChapters();
                    break;
            }
            return OutHelper.GetOutput(this);
        }
    }
}

/*
 * Base for per-language analysis that holds the shared cell table and document list, groups
 * documents into chapters and assigns them to categories. Stop words, verbs and category
 * definitions are read lazily from embedded text resources named after the inspector's id.
 * Category keywords are stemmed with the Porter from CreatePorter and looked up among the cells,
 * so cells must be filled before the first CalculateCategories call. CalculateThreads seeds
 * chapters from documents that share heavily weighted cells, working in four parallel slices, then
 * merges the slices and attaches remaining free documents. The instance itself also serves as the
 * comparer for chapter documents and for the suffix-ordered verb list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Clusters
{
    public abstract class LanguageInspector : IUnique, IComparer<Document>, IComparer<string>
    {
        string id;
        Hashtable stopWords;
        List<string> verbs;
        Porter porter;
        UHash<Cell> cells = new UHash<Cell>();
        int maxOccurrence = 0;
        List<Document> documents = new List<Document>();
        /// <summary>
        /// Created and filled on the first CalculateCategories call; null before that call.
        /// </summary>
        List<CategoryCalc> categories;
        /// <summary>
        /// Replaced with a new list by each CalculateThreads call.
        /// </summary>
        List<Chapter> chapters;
        /// <summary>
        /// Guards the lazy loading of word lists and the claiming of documents while chapters are
        /// built.
        /// </summary>
        object sync = new object();

        protected LanguageInspector(string id)
        {
            this.id = id;
        }

        public string ID
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Created on first read through CreatePorter and kept for later reads.
        /// </summary>
        public Porter Porter
        {
            get
            {
                if (porter == null)
                    porter = CreatePorter();
                return porter;
            }
        }

        public int MaxOccurrence
        {
            get
            {
                return maxOccurrence;
            }
            // Only raises the value; smaller assignments are ignored. Page readers set it from
            // several threads, so the comparison and the write share a lock.
            set
            {
                lock (cells)
                {
                    maxOccurrence = Math.Max(maxOccurrence, value);
                }
            }
        }

        public UHash<Cell> Cells
        {
            get
            {
                return cells;
            }
        }

        public List<Document> Documents
        {
            get
            {
                return documents;
            }
        }

        public List<CategoryCalc> Categories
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

        /// <summary>
        /// Double-checked: the outer test skips the lock once the table is loaded, and the inner
        /// test stops a thread that waited on the lock from loading it again. Every trimmed line
        /// becomes a key, blank lines included.
        /// </summary>
        void InitStopWords()
        {
            if (stopWords == null)
            {
                lock (sync)
                {
                    if (stopWords == null)
                    {
                        Hashtable table = new Hashtable();
                        using (Stream stream = GetType().Assembly.GetManifestResourceStream("Clusters.StopWords." + id + ".txt"))
                        {
                            using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                            {
                                while (!sr.EndOfStream)
                                {
                                    string l = sr.ReadLine().Trim();
                                    table[l] = 1;
                                }
                            }
                        }
                        // Assigned only once filled, so that other threads never see a part-read
                        // table.
                        stopWords = table;
                    }
                }
            }
        }

        /// <summary>
        /// Loads non-blank trimmed lines and sorts them with this instance's suffix comparer.
        /// Because verbs is still null during the sort, entries with a common ending are ordered
        /// shorter first, so "ed" comes before "ked".
        /// </summary>
        void InitVerbs()
        {
            if (verbs == null)
            {
                lock (sync)
                {
                    if (verbs == null)
                    {
                        List<string> list = new List<string>();

                        using (Stream stream = GetType().Assembly.GetManifestResourceStream("Clusters.Verbs." + id + ".txt"))
                        {
                            using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                            {
                                while (!sr.EndOfStream)
                                {
                                    string l = sr.ReadLine().Trim();
                                    if (!string.IsNullOrEmpty(l))
                                        list.Add(l);
                                }
                            }
                        }

                        list.Sort(this);

                        verbs = list;
                    }
                }
            }
        }

        /// <summary>
        /// True when the shorter length exceeds 5, more than 3 positions hold equal characters and
        /// the matching share tops 0.8. For length 6, five matches give 0.83 and pass, while four
        /// matches give 0.67 and fail.
        /// </summary>
        static bool CompareID(string key, string id)
        {
            int l = Math.Min(key.Length, id.Length);
            if (l > 5)
            {
                int count = 0;
                for (int i = 0; i < l; i++)
                {
                    if (key[i] == id[i])
                        count++;
                }
                if (count > 3)
                    return ((float)count / l) > 0.8f;
            }

            return false;
        }

        /// <summary>
        /// Parses one "name:{key,key,...}" block starting at index and returns the position just
        /// after its closing brace. A name starting with "//" skips the whole block, and a key
        /// starting with "//" skips that key. Keys whose stemmed form has no cell are dropped.
        /// </summary>
        int ReadCategory(string text, int index)
        {
            int i1 = text.IndexOf(':', index);
            string cat = text.Substring(index, i1 - index);
            int i2 = text.IndexOf("{", i1);
            int i3 = text.IndexOf("}", i2);
            if (cat.StartsWith("//"))
                return i3 + 1;

            string[] keys = text.Substring(i2 + 1, i3 - i2 - 1).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<Cell> cs = new List<Cell>();
            for (int i = 0; i < keys.Length; i++)
            {
                string k = keys[i].Trim();

                if (!k.StartsWith("//"))
                {
                    string key = Porter.Transform(k);
                    Cell c = cells[key];
                    if (c != null)
                    {
                        cs.Add(c);
                    }
                }
            }

            CategoryCalc cg = new CategoryCalc(cat, cs);
            categories.Add(cg);

            return i3 + 1;
        }

        void InitCategories()
        {
            using (Stream stream = GetType().Assembly.GetManifestResourceStream("Clusters.Categories." + id + ".txt"))
            {
                using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                {

                    // Line breaks and tabs are removed, so the blocks read as one run of text.
                    string text = sr.ReadToEnd().Replace("\r\n", "").Replace("\t", "");

                    int index = 0;
                    do
                    {
                        index = ReadCategory(text, index);
                    }
                    while (index < text.Length);
                }
            }
        }

        public bool IsStopWord(string text)
        {
            if (stopWords == null)
                InitStopWords();
            return stopWords.ContainsKey(text);
        }

        protected virtual bool TestNewsWord(string text)
        {
            return false;
        }

        /// <summary>
        /// Matches each lowercased word against the verb list by its ending, then gives subclasses
        /// a chance through TestNewsWord.
        /// </summary>
        public virtual bool IsNews(WordsCombination words)
        {
            if (verbs == null)
                InitVerbs();

            if (verbs.Count > 0)
            {
                for (int i = 0; i < words.Elements.Count; i++)
                {
                    string word = ((Word)words.Elements[i]).Text.ToLower();

                    // The suffix comparer returns 0 once the shorter string runs out, and verbs is
                    // set by now. A hit therefore means the word ends with a listed entry, or an
                    // entry ends with the word: "walked" hits an entry "ed".
                    int id = verbs.BinarySearch(word, this);
                    if (id >= 0)
                    {
                        return true;
                    }

                    // On a miss, id is the bitwise complement of the insertion index, so -id is
                    // one past that index. For example, id -3 means insertion at 2, and verbs[3]
                    // is tested as an ending of the word.
                    if (-id < verbs.Count)
                    {
                        string gold = verbs[-id];
                        if (word.Length >= gold.Length)
                        {
                            string end = word.Substring(word.Length - gold.Length);
                            if (end == gold)
                                return true;
                        }
                    }

                    if (TestNewsWord(word))
                        return true;

                }
            }
            return false;
        }

        public abstract bool IsTextChar(char ch);

        public virtual bool Validate(ref char ch)
        {
            return true;
        }

        public virtual string Validate(string text)
        {
            return text;
        }

        public abstract Porter CreatePorter();

        public virtual bool TestDomain(string domain)
        {
            return false;
        }

        /// <summary>
        /// Runs Calculate on the categories from startIndex through startIndex + count - 1.
        /// </summary>
        void CalculateCategories(int startIndex, int count, bool chapters)
        {
            for (int i = startIndex; i < startIndex + count; i++)
            {
                categories[i].Calculate(chapters);
            }
        }

        /// <summary>
        /// Splits categories into four slices for parallel calculation; the last slice takes the
        /// remainder. Then every document, or with chapters every busy document's chapter, left
        /// without a category goes to the "other" category, made on the first call.
        /// </summary>
        public void CalculateCategories(bool chapters)
        {
            CategoryCalc cg = null;
            if (categories == null)
            {
                categories = new List<CategoryCalc>();
                InitCategories();
            }
            else
            {
                // A later call takes the "other" of the first out of the parallel pass and fills
                // it again, so there is one.
                cg = categories[categories.Count - 1];
                categories.RemoveAt(categories.Count - 1);
            }

            ThreadPool tp = new ThreadPool(4);

            // With 10 categories count is 2, giving slices 0-1, 2-3, 4-5 and 6-9. With fewer than
            // 4 categories the first three slices are empty and the last holds them all.
            var count = categories.Count / 4;
            tp.Add(0, delegate (object param)
            {
                CalculateCategories(0, count, chapters);
            });
            tp.Add(0, delegate (object param)
            {
                CalculateCategories(count, count, chapters);
            });
            tp.Add(0, delegate (object param)
            {
                CalculateCategories(count * 2, count, chapters);
            });
            tp.Add(0, delegate (object param)
            {
                CalculateCategories(count * 3, categories.Count - count * 3, chapters);
            });
            tp.Wait();

            if (cg == null)
                cg = new CategoryCalc("other", null);
            Categories.Add(cg);

            foreach (var doc in Documents)
            {

                if (chapters)
                {
                    if (doc.IsBusy && doc.Chapter.Categories.Count == 0)
                    {
                        // Several documents share one chapter, so it is added only once, keyed by
                        // itself.
                        if (!cg.Chapters.Contains(doc.Chapter))
                            cg.Chapters.Add(doc.Chapter, doc.Chapter);
                    }
                }
                else if (doc.Categories.Count == 0)
                {
                    cg.Documents.Add(doc);
                    doc.Categories.Add(cg);
                }
            }
        }

        public void CalculateThreads()
        {
            chapters = new List<Chapter>();
            OnCalculateThreads();
        }

        /// <summary>
        /// Tally for one candidate document: how many of the seed's heavy cells it shares, and
        /// their summed weight.
        /// </summary>
        class DocCount : IIndex
        {
            public readonly Document document;
            public int wordsCount;
            public float weight;
            public DocCount(Document document)
            {
                this.document = document;
            }

            public int Index
            {
                get
                {
                    return document.Index;
                }
            }

            /// <summary>
            /// Mean weight per shared cell.
            /// </summary>
            public float AvgWeight
            {
                get
                {
                    return this.weight / wordsCount;
                }
            }

            public override string ToString()
            {
                return "" + wordsCount + " " + AvgWeight;
            }
        }

        /// <summary>
        /// Orders documents by ascending cell count.
        /// </summary>
        class DocumentCellsCountComparer : IComparer<Document>
        {
            public int Compare(Document x, Document y)
            {
                return x.Cells.Count.CompareTo(y.Cells.Count);
            }
        }

        /// <summary>
        /// Scores the overlap from the smaller set: the weights of its cells that are also in the
        /// larger set, divided by half its count. Four cells with three shared, weighing 0.6, 0.8
        /// and 1.0, give 2.4 / 2 = 1.2, so scores can exceed 1. A smaller set under minCount scores
        /// 0. Shared cells are added to compareCells when it is given.
        /// </summary>
        public static float Compare(IDict<Cell> a, IDict<Cell> b, IDict<Cell> compareCells, int minCount)
        {
            IDict<Cell> min = a;
            IDict<Cell> max = b;
            if (max.Count < min.Count)
            {
                min = b;
                max = a;
            }

            if (min.Count >= minCount)
            {
                float sw = 0;
                float w = 0;
                for (int i = 0; i < min.Count; i++)
                {
                    Cell c = min[i];
                    float wt = c.Weight;
                    if (max.Contains(c))
                    {
                        if (compareCells != null)
                            compareCells.Add(c);
                        sw += wt;
                    }
                    w += 0.5f;
                }

                if (w > 0)
                    return sw / w;
            }

            return 0;
        }

        /// <summary>
        /// Threshold bounds: a pair whose smaller set has minCount cells needs a score above 1, and
        /// one with maxCount or more needs only 0.3.
        /// </summary>
        static int minCount = 4;
        static int maxCount = 30;
        static float maxThreshold = 1f;
        static float minThreshold = 0.3f;
        static float dThreshold = maxThreshold - minThreshold;
        static int dmaxCount = maxCount - minCount;

        /// <summary>
        /// Falls linearly with the smaller cell count as 1 - min(26, count - 4) * 0.7 / 26. So 4
        /// cells give 1.0, 17 cells give 0.65, and 30 or more give 0.3.
        /// </summary>
        static float GetThreshold(IDict<Cell> cells1, IDict<Cell> cells2)
        {
            int count = Math.Min(cells1.Count, cells2.Count);

            int rcount = Math.Min(dmaxCount, count - minCount);

            return maxThreshold - rcount * dThreshold / dmaxCount;
        }

        /// <summary>
        /// Builds chapters seeded by free documents in one slice of the sorted list. Each other
        /// document reached through a seed cell weighing over 0.5 is tallied in dc.
        /// </summary>
        List<Chapter> CalcThreads(int startIndex, int count)
        {
            List<Chapter> res = new List<Chapter>();

            for (int i = startIndex; i < startIndex + count; i++)
            {
                var doc = documents[i];
                if (!doc.IsBusy && doc.Cells.Count >= minCount)
                {
                    Chapter chapter = new Chapter(this);
                    Hash<int, DocCount> dc = new Hash<int, DocCount>();
                    for (int j = 0; j < doc.Cells.Count; j++)
                    {
                        var cell = doc.Cells[j];
                        var w = cell.Weight;
                        if (w > 0.5)
                        {
                            for (int k = 0; k < cell.Documents.Count; k++)
                            {
                                var document = cell.Documents[k];
                                if (!ReferenceEquals(doc, document) && !document.IsBusy && document.Cells.Count >= minCount)
                                {
                                    var d = dc[document.Index];
                                    if (d == null)
                                    {
                                        d = new DocCount(document);
                                        dc.Add(document.Index, d);
                                    }
                                    d.wordsCount++;
                                    d.weight += w;
                                }
                            }
                        }
                    }

                    // Workers of other slices reach the same documents through shared cells, so
                    // the seed and the documents that join it are claimed under one lock, each
                    // only while still free.
                    lock (sync)
                    {
                        if (doc.IsBusy)
                            continue;
                        foreach (DocCount d in dc)
                        {
                            var document = d.document;
                            // Joining needs at least minCount shared heavy cells and a share of
                            // the smaller cell count above GetThreshold. With 10 and 20 cells the
                            // threshold is about 0.84, so 9 shared cells (0.9) join and 8 (0.8) do
                            // not.
                            if (d.wordsCount >= minCount && !document.IsBusy)
                            {
                                float threshold = GetThreshold(document.Cells, doc.Cells);
                                if ((float)d.wordsCount / Math.Min(document.Cells.Count, doc.Cells.Count) > threshold)
                                {
                                    // Called for its side effect of copying the shared cells into
                                    // the chapter; the returned score is not used.
                                    Compare(doc.Cells, document.Cells, chapter.Cells, minCount);

                                    chapter.Documents.Add(document);
                                    document.Chapter = chapter;
                                }
                            }
                        }

                        // The seed joins last, and only when at least one other document did, so a
                        // lone document forms no chapter.
                        if (chapter.Documents.Count > 0)
                        {
                            doc.Chapter = chapter;
                            chapter.Documents.Add(doc);
                            res.Add(chapter);
                        }
                    }
                }
            }

            return res;
        }

        protected virtual void OnCalculateThreads()
        {
            // Sorted by ascending cell count, so the earlier slices hold the documents with the
            // fewest cells.
            documents.Sort(new DocumentCellsCountComparer());

            var tp = new ThreadPool(4);
            List<Chapter> cs1 = null;
            List<Chapter> cs2 = null;
            List<Chapter> cs3 = null;
            List<Chapter> cs4 = null;

            // The slices cover 40%, 30%, 20% and the rest; 100 documents give 0-39, 40-69, 70-89
            // and 90-99.
            var l = documents.Count / 10;
            tp.Add(0, delegate (object param)
            {
                cs1 = CalcThreads(0, l * 4);
            });
            tp.Add(0, delegate (object param)
            {
                cs2 = CalcThreads(l * 4, l * 3);
            });
            tp.Add(0, delegate (object param)
            {
                cs3 = CalcThreads(l * 7, l * 2);
            });
            tp.Add(0, delegate (object param)
            {
                cs4 = CalcThreads(l * 9, documents.Count - l * 9);
            });
            tp.Wait();

            // Merged in slice order, so chapters from later slices are tested against those
            // already gathered from earlier ones.
            Union(cs1, chapters);
            Union(cs2, chapters);
            Union(cs3, chapters);
            Union(cs4, chapters);

            // Second pass: free documents reached through a chapter's cells join when their
            // overlap with its top-weight document passes the threshold. Chapters that gained
            // documents are collected and sorted once at the end.
            Hash<Chapter, Chapter> deferred = new Hash<Chapter, Chapter>();
            foreach (var ch in chapters)
            {
                for (int i = 0; i < ch.Cells.Count; i++)
                {
                    var cell = ch.Cells[i];
                    for (int j = 0; j < cell.Documents.Count; j++)
                    {
                        var doc = cell.Documents[j];
                        if (!doc.IsBusy && doc.Cells.Count >= minCount)
                        {
                            float threshold = GetThreshold(ch.TopWeightDocument.Cells, doc.Cells);
                            var compareWeight = Compare(ch.TopWeightDocument.Cells, doc.Cells, null, minCount);
                            if (compareWeight > threshold)
                            {
                                ch.Documents.Add(doc);
                                doc.Chapter = ch;
                                deferred.Add(ch, ch);
                            }
                        }
                    }
                }
            }

            foreach (Chapter ch in deferred)
                ch.Documents.Sort(this);
        }

        /// <summary>
        /// Each incoming chapter is sorted, then either absorbed into the first existing chapter
        /// whose top-weight document overlaps its own above threshold, or appended. A null list
        /// adds nothing.
        /// </summary>
        void Union(List<Chapter> clist, List<Chapter> res)
        {
            if (clist != null)
            {
                foreach (var ch in clist)
                {
                    ch.Documents.Sort(this);
                    bool found = false;
                    foreach (var ch1 in res)
                    {
                        float threshold = GetThreshold(ch1.TopWeightDocument.Cells, ch.TopWeightDocument.Cells);
                        var compareWeight = Compare(ch1.TopWeightDocument.Cells, ch.TopWeightDocument.Cells, null, minCount);
                        if (compareWeight > threshold)
                        {
                            ch1.Union(ch);
                            ch1.Documents.Sort(this);
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                        res.Add(ch);
                }
            }
        }

        /// <summary>
        /// Orders cells by ID.
        /// </summary>
        class CellComparer : IComparer<Cell>
        {
            public int Compare(Cell x, Cell y)
            {
                return x.ID.CompareTo(y.ID);
            }
        }

        /// <summary>
        /// Orders documents by Document.CompareTo, for sorting chapter documents.
        /// </summary>
        int IComparer<Document>.Compare(Document x, Document y)
        {
            return x.CompareTo(y);
        }

        public override string ToString()
        {
            return id;
        }

        /// <summary>
        /// Compares characters from the end of both strings, so words with a common ending sort
        /// together. When the shorter string runs out, the result is a length comparison while
        /// verbs is null (during the sort) and 0 afterwards (during lookups).
        /// </summary>
        int IComparer<string>.Compare(string x, string y)
        {
            int l = Math.Min(x.Length, y.Length);
            for (int i = 0; i < l; i++)
            {
                int c = x[x.Length - i - 1].CompareTo(y[y.Length - i - 1]);
                if (c != 0)
                    return c;
            }
            if (verbs == null)
                return x.Length.CompareTo(y.Length);
            return 0;
        }
    }
}

/*
 * Holds the clustering model and the collections it is built on. Each Cell counts how often its
 * term was added and links itself both ways with the documents that contain it. A Chapter groups
 * documents together with the union of their cells, and a Category gathers documents or chapters
 * reached through a chosen list of cells. Cell.Add, Chapter.Union and CategoryCalc.Calculate each
 * update the object on the other side of a link as well as their own. Dict keeps an
 * insertion-ordered list beside a dictionary, so items can be read by position and found by key;
 * IDict keys them by Index and UDict by ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Clusters
{
    /// <summary>
    /// Named bucket for results. Documents is keyed by document Index and Chapters by the chapter
    /// reference itself, since Chapter does not override Equals, so adding the same document or
    /// chapter twice leaves one entry.
    /// </summary>
    public class Category
    {
        private string name;
        private IDict<Document> documents = new IDict<Document>();
        private Dict<Chapter, Chapter> chapters = new Dict<Chapter, Chapter>();

        public Category(string name)
        {
            this.name = name;
        }

        public string ID
        {
            get
            {
                return name;
            }
        }

        public IDict<Document> Documents
        {
            get
            {
                return documents;
            }
        }

        public Dict<Chapter, Chapter> Chapters
        {
            get
            {
                return chapters;
            }
        }

        /// <summary>
        /// Counts appear only when nonzero: a category named x with three documents and no chapters
        /// prints as "x Docs(3)".
        /// </summary>
        public override string ToString()
        {
            string s = name;
            if (documents.Count > 0) s += " Docs(" + documents.Count + ")";
            if (chapters.Count > 0) s += " Chap(" + chapters.Count + ")";
            return s;
        }
    }

    /// <summary>
    /// Fills the inherited Documents or Chapters from the cells given at construction; null entries
    /// in that list are skipped.
    /// </summary>
    public class CategoryCalc : Category
    {
        private List<Cell> cells;

        public CategoryCalc(string name, List<Cell> cells)
            : base(name)
        {
            this.cells = cells;
        }

        /// <summary>
        /// With chapters false, every document in any listed cell is added once and records this
        /// category in its own Categories. With chapters true, only documents already assigned to a
        /// chapter count, and their chapter is added only if it also holds the cell being scanned.
        /// Example: cells [A, null, B], document d in both A and B, and d's chapter c holding only
        /// B. Then c is passed over at A, added at B, and not added again afterwards.
        /// </summary>
        public void Calculate(bool chapters)
        {
            for (int i = 0; i < cells.Count; i++)
            {
                Cell cell = cells[i];
                if (cell != null)
                {
                    for (int j = 0; j < cell.Documents.Count; j++)
                    {
                        Document doc = cell.Documents[j];
                        if (chapters)
                        {
                            if (doc.IsBusy)
                            {
                                Chapter chapter = doc.Chapter;
                                // The Contains test on Chapters is what keeps chapter.Categories
                                // free of repeats, because List.Add accepts duplicates.
                                if (!Chapters.Contains(chapter) && chapter.Cells.Contains(cell))
                                {
                                    Chapters.Add(chapter, chapter);
                                    chapter.Categories.Add(this);
                                }
                            }
                        }
                        else if (!Documents.Contains(doc))
                        {
                            // Same guard for documents: a document reached through several cells
                            // gets this category in doc.Categories only once.
                            Documents.Add(doc);
                            doc.Categories.Add(this);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// One term, looked up in the inspector by a Porter-transformed word. Its index is the size of
    /// inspector.Cells at construction, so indexes stay distinct only if each cell is put into that
    /// collection before the next one is built.
    /// </summary>
    public class Cell : IUnique, IIndex
    {
        private string name;
        private int index;
        private LanguageInspector inspector;
        /// <summary>
        /// Raised on every Add, including repeats of a document already linked, so it can exceed
        /// Documents.Count.
        /// </summary>
        private int occurrenceNumber;
        private IDict<Document> documents = new IDict<Document>();

        public Cell(string name, LanguageInspector inspector)
        {
            this.name = name;
            this.inspector = inspector;
            index = inspector.Cells.Count;
        }

        public string ID 
        { 
            get 
            {
                return name;
            } 
        }

        public int Index 
        { 
            get 
            {
                return index;
            } 
        }

        public int OccurrenceNumber
        {
            get
            {
                return occurrenceNumber;
            }
        }

        /// <summary>
        /// Falls as the term gets more frequent. With MaxOccurrence 10 and 4 occurrences the weight
        /// is 1 - 0.4 = 0.6, and a cell whose count equals MaxOccurrence gets 0.
        /// </summary>
        public float Weight
        {
            get
            {
                return 1 - ((float)occurrenceNumber / inspector.MaxOccurrence);
            }
        }    

        public IDict<Document> Documents
        {
            get
            {
                return documents;
            }
        } 

        public void Add(Document document)
        {
            // Several threads add words to the same cell, so the check, the link and the count
            // share the lock.
            lock (documents)
            {
                if (!documents.Contains(document))
                {
                    documents.Add(document);

                    // The document's Cells is locked as well, since several cells can link to the
                    // same document at once; the order here is this cell's Documents first, then
                    // the document's Cells.
                    lock (document.Cells)
                    {
                        document.Cells.Add(this);
                    }
                }
                // Counted outside the Contains test, so a word repeated in one document still
                // raises OccurrenceNumber.
                occurrenceNumber++;
            }
        }

        public override string ToString()
        {
            return name + " " + occurrenceNumber + " Docs(" + documents.Count + ")";                  
        }
    }

    /// <summary>
    /// Cluster of documents and the cells they share. Title and TopWeightDocument are cached, and
    /// Union clears both caches.
    /// </summary>
    public class Chapter
    {
        private LanguageInspector inspector;
        private string title;
        private Document topWeightDocument;
        private IDict<Document> documents = new IDict<Document>();
        private IDict<Cell> cells = new IDict<Cell>();
        private List<CategoryCalc> categories = new List<CategoryCalc>();

        public Chapter(LanguageInspector inspector)            
        {
            this.inspector = inspector;
        }

        public LanguageInspector Inspector
        {
            get
            {
                return inspector;
            }
        }

        public IDict<Document> Documents
        {
            get
            {
                return documents;
            }
        }

        public IDict<Cell> Cells
        {
            get
            {
                return cells;
            }
        }

        public List<CategoryCalc> Categories
        {
            get
            {
                return categories;
            }
        }

        public string Title
        {
            get
            {
                if (title == null)
                {
                    title = GetTitle();
                }
                return title;
            }
        }

        /// <summary>
        /// Takes the first document with the highest NumberOfMatches. Scores [0, 0.5, 0.5] pick the
        /// second document, and if no score is above 0, the document at position 0 is used. Needs
        /// at least one document.
        /// </summary>
        public Document TopWeightDocument
        {
            get
            {
                if (topWeightDocument == null)
                {
                    int index = 0;
                    float max = 0;
                    for (int i = 0; i < documents.Count; i++)
                    {
                        Document document = documents[i];
                        if (document.NumberOfMatches > max)
                        {
                            max = document.NumberOfMatches;
                            index = i;
                        }
                    }
                    topWeightDocument = documents[index];
                }
                return topWeightDocument;
            }
        }

        /// <summary>
        /// Reads the document at list position 0, so it needs a non-empty chapter.
        /// </summary>
        public DateTime Time
        {
            get
            {
                return documents[0].Time;
            }
        }
        /// <summary>
        /// Integer division makes "much larger" mean at least twice the size, rounded down. With 5
        /// against 2 documents, 5/2 = 2 &gt;= 2, so the rule applies: it returns 1 if b is more
        /// than a day newer, otherwise -1. With 3 against 2 documents, 3/2 = 1 &lt; 2, so it
        /// returns 0.
        /// </summary>
        static private int Compare(Chapter a, Chapter b)
        {
            if (a.Documents.Count / 2 >= b.Documents.Count)
            {
                if ((b.Time - a.Time).TotalDays > 1)
                    return 1;
                else
                    return -1;
            }
            return 0;
        }
        /// <summary>
        /// Applies the size rule both ways, flipping the sign of the second result, and otherwise
        /// sorts newer chapters first. As a result, a much larger chapter sorts ahead unless the
        /// smaller one is more than a day newer.
        /// </summary>
        public int CompareTo(Chapter c)
        {
            if (this == c)
            {
                return 0;
            }
            int res = Compare(this, c);
            if (res != 0) return res;
            res = Compare(c, this);
            if (res != 0) return -res;

            return Time.CompareTo(c.Time) * -1;
        }

        /// <summary>
        /// Moves the other chapter's documents here and repoints each doc.Chapter, which also
        /// clears that document's cached score. It then merges the cells; IDict.Add skips indexes
        /// that are already present. The cached title and top document are dropped first so they
        /// are recomputed from the merged set. The other chapter's own lists are left as they were.
        /// </summary>
        public void Union(Chapter chapter)
        {
            topWeightDocument = null;
            title = null;
            for (int i = 0; i < chapter.documents.Count; i++)
            {
                Document doc = chapter.documents[i];
                doc.Chapter = this;
                documents.Add(doc);
            }
            for (int i = 0; i < chapter.Cells.Count; i++)
            {
                cells.Add(chapter.Cells[i]);
            }
        }

        private string GetTitle()
        {
            return TopWeightDocument.Title;
        }

        public override string ToString()
        {
            return Time + " cells(" + cells.Count + ") docs(" + documents.Count + ") " + Title;
        }
    }

    /// <summary>
    /// Runs OnDisposed at most once, from either Dispose or the finalizer; after an explicit
    /// Dispose the finalizer is suppressed.
    /// </summary>
    public class Disposable : IDisposable
    {
        [NonSerialized]
        private bool disposed;

        ~Disposable()
        {
            Dispose();
        }

        protected virtual void OnDisposed()
        {
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                OnDisposed();
                GC.SuppressFinalize(this);
            }
        }

        public bool IsDisposed
        {
            get
            {
                return disposed;
            }
        }
    }

    /// <summary>
    /// One parsed article. ID is the file name taken from path, and NumberOfMatches scores how well
    /// its title words fit its chapter.
    /// </summary>
    public class Document : IIndex
    {
        private string path;
        private string lang;
        private string title;
        private WordsCombination titleWords;
        private string id;
        private DateTime time;
        private int index;

        private Chapter chapter;
        private List<CategoryCalc> categories = new List<CategoryCalc>();
        private IDict<Cell> cells = new IDict<Cell>();
        /// <summary>
        /// -1 means "not yet computed"; the Chapter setter sets it back to -1.
        /// </summary>
        private float numberOfMatches = -1;

        public Document(string path, string lang, string title, WordsCombination titleWords, DateTime time, int index)
        {
            this.path = path;
            this.lang = lang;
            this.time = time;
            this.title = title;
            this.titleWords = titleWords;
            this.index = index;
            id = System.IO.Path.GetFileName(this.path);
        }

        public string Path
        {
            get
            {
                return path;
            }
        }

        public string Lang
        {
            get
            {
                return lang;
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
        }

        public WordsCombination TitleWords
        {
            get
            {
                return titleWords;
            }
        }

        public string ID
        {
            get
            {
                return id;
            }
        }

        public DateTime Time
        {
            get
            {
                return time;
            }
        }

        public int Index
        {
            get
            {
                return index;
            }
        }

        public List<CategoryCalc> Categories
        {
            get
            {
                return categories;
            }
        }

        public IDict<Cell> Cells
        {
            get
            {
                return cells;
            } 
        }

        /// <summary>
        /// Share of the title's eligible words whose cell belongs to the chapter. A word is
        /// eligible when its Porter-transformed form has a cell occurring in at most half of
        /// MaxOccurrence. Example: five title words, three eligible, two of those in the chapter's
        /// cells gives 2/3, about 0.67. The score stays 0 when there are no title words, no
        /// chapter, or no eligible word.
        /// </summary>
        public float NumberOfMatches
        {
            get
            {
                if (numberOfMatches == -1)
                {
                    numberOfMatches = 0;
                    if (titleWords != null && chapter != null)
                    {
                        float maxScore = 0.5f;
                        int counter = 0;
                        int maxCounter = 0;
                        LanguageInspector insp = chapter.Inspector;
                        int sourceItems =  insp.MaxOccurrence;
                        for (int i = 0; i < titleWords.Elements.Count; i++)
                        {
                            Word word = titleWords.Elements[i] as Word;
                            string str = insp.Porter.Transform(word.Text);
                            Cell cell = insp.Cells[str];
                            // The float cast keeps the ratio from truncating to 0 or 1 under
                            // integer division.
                            if (cell != null && (float)cell.OccurrenceNumber / sourceItems <= maxScore)
                            {
                                counter++;
                                if (chapter.Cells.Contains(cell))
                                {
                                    maxCounter++;
                                }
                            }
                        }
                        if (counter > 0)
                        {
                            numberOfMatches = (float)maxCounter / counter;
                        }                        
                    }
                }
                return numberOfMatches;
            }
        }

        public Chapter Chapter
        {
            get
            {
                return chapter;
            }
            set
            {
                chapter = value;
                // Reset so the next read of NumberOfMatches is computed against the new chapter's
                // cells.
                numberOfMatches = -1;
            }
        }

        public bool IsBusy
        {
            get
            {
                return chapter != null;
            }
        }

       
        /// <summary>
        /// Documents a day or more apart sort newest first. Within a day, if this document has a
        /// chapter, the higher NumberOfMatches sorts first, and ties fall back to newer first.
        /// Example: two documents three hours apart scoring 0.8 and 0.5: the 0.8 one comes first
        /// whatever their times.
        /// </summary>
        public int CompareTo(Document d)
        {
            int res = 0;
            if ((d.time - time).TotalDays >= 1)
                return 1;
            if ((time - d.time).TotalDays >= 1)
                return -1;
            if (chapter != null)
            {
                res = this.NumberOfMatches.CompareTo(d.NumberOfMatches);
                if (res != 0)
                {
                    return res * -1;
                }
            }
            res = time.CompareTo(d.time) * -1;
            return res;
        }

        public override string ToString()
        {
            return id;
        }
    }

    public class Element : Disposable
    {
        private ElementType type;

        public Element(ElementType type)
        {
            this.type = type;
        }

        public ElementType GetElementType()
        {
            return type;
        }
    }

    /// <summary>
    /// Values live both in a list, in insertion order unless Sort is called, and in a dictionary by
    /// key. Count and the int indexer use the list, while Values and Get use the dictionary.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(CollectionDebugView<,>))]
    public class Dict<K, V>
    {
        private List<V> items = new List<V>();
        private Dictionary<K, V> hash = new Dictionary<K, V>();

        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        public Dictionary<K, V>.ValueCollection Values
        {
            get
            {
                return hash.Values;
            }
        }

        public V this[int index]
        {
            get
            {
                return items[index];
            }
            set
            {
                // Replaces the list entry only; the dictionary keeps the value it had for that
                // key.
                items[index] = value;
            }
        }

        public V Get(K key)
        {
            V element;
            if (hash.TryGetValue(key, out element))
            {
                return element;
            }
            return default(V);
        }

        /// <summary>
        /// Returns false and changes nothing when the key is already present, so the list never
        /// gets a second value for a key.
        /// </summary>
        public bool Add(K key, V element)
        {
            if (!hash.ContainsKey(key))
            {
                hash.Add(key, element);
                items.Add(element);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Skips the presence test. Dictionary.Add throws ArgumentException on a duplicate key
        /// before the list is touched, so the list and dictionary stay in step.
        /// </summary>
        public void AddCore(K key, V element)
        {
            hash.Add(key, element);
            items.Add(element);
        }

        /// <summary>
        /// A null key returns false instead of reaching ContainsKey, which throws
        /// ArgumentNullException on null.
        /// </summary>
        public bool Contains(K key)
        {
            return key != null && hash.ContainsKey(key);
        }

        public V[] ToArray()
        {
            return items.ToArray();
        }

        /// <summary>
        /// Reorders the list only; lookup by key is unaffected.
        /// </summary>
        public void Sort(IComparer<V> comparer)
        {
            items.Sort(comparer);
        }
    }

    /// <summary>
    /// Keys by element.Index, so two elements with the same Index count as one.
    /// </summary>
    public class IDict<T> : Dict<int, T> where T : IIndex
    {
        public void Add(T element)
        {
            Add(element.Index, element);
        }

        public void AddCore(T element)
        {
            AddCore(element.Index, element);
        }

        public bool Contains(T element)
        {
            return Contains(element.Index);
        }
    }

    /// <summary>
    /// Keys by ID. The string indexer returns default, which is null for reference types, when the
    /// key is missing.
    /// </summary>
    public class UDict<T> : Dict<string, T> where T : IUnique
    {
        public T this[string key]
        {
            get
            {
                return Get(key);
            }
        }

        public void Add(T element)
        {
            Add(element.ID, element);
        }

        public bool Contains(T element)
        {
            return Contains(element.ID);
        }
    }

    /// <summary>
    /// Debugger proxy named in Dict's DebuggerTypeProxy attribute. It shows the list in position
    /// order, with the root row hidden so items appear directly.
    /// </summary>
    public class CollectionDebugView<K, V>
    {
        private Dict<K, V> collection;

        public CollectionDebugView(Dict<K, V> collection)
        {
            this.collection = collection;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public V[] Items
        {
            get
            {
                return collection.ToArray();
            }
        }
    }

    /// <summary>
    /// Dictionary without the ordered list. The indexer returns default on a miss and its setter
    /// overwrites, while Add keeps the first value. Enumeration and ToArray yield values, not
    /// key-value pairs.
    /// </summary>
    public class Hash<K, V> : IEnumerable
    {
        private Dictionary<K, V> hash = new Dictionary<K, V>();

        public int Count
        {
            get
            {
                return hash.Count;
            }
        }

        public V this[K key]
        {
            get
            {
                V element;
                if (hash.TryGetValue(key, out element))
                {
                    return element;
                }
                return default(V);
            }
            set
            {
                hash[key] = value;
            }
        }

        public bool Add(K key, V element)
        {
            if (!hash.ContainsKey(key))
            {
                hash.Add(key, element);
                return true;
            }
            return false;
        }

        public bool Contains(K key)
        {
            return key != null && hash.ContainsKey(key);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return hash.Values.GetEnumerator();
        }

        public V[] ToArray()
        {
            V[] array = new V[this.Count];
            hash.Values.CopyTo(array, 0);
            return  array;
        }

        public override string ToString()
        {
            return "Count = " + Count;
        }
    }

    public class UHash<T> : Hash<string, T> where T : IUnique
    {
        public void Add(T element)
        {
            Add(element.ID, element);
        }
    }
}

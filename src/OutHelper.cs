/*
 * Turns the results held by a ValtaBex into JSON text, shaped by its command. The shapes are
 * language codes with article IDs, one flat news list, categories with their documents, threads
 * with titles and documents, or top threads overall and per category. Each builder writes commas
 * only between items, either by comparing the index with the last one or by a first flag. Titles
 * go through Escape; IDs and category names are written as they are.
 */
using System.Text;

namespace Clusters
{
    public static class OutHelper
    {
        private const string newLine = "";
        private const string space = "";
        private const string sp1 = "";
        private const string sp2 = "";
        private const string sp3 = "";
        private const string sp4 = "";
        private const string sp5 = "";

        /// <summary>
        /// Escapes backslash, double quote and control characters. It is applied to titles; IDs are
        /// written as they are.
        /// </summary>
        private static string Escape(string text)
        {
            if (text == null) return text;
            StringBuilder sb = new StringBuilder();
            foreach (char ch in text.Replace("\\", "\\\\").Replace("\"", "\\\""))
            {
                if (ch < ' ')
                    sb.Append("\\u" + ((int)ch).ToString("x4"));
                else
                    sb.Append(ch);
            }
            return sb.ToString();
        }

        private static string GetLanguageOut(ValtaBex valtaBex)
        {
            StringBuilder sb = new StringBuilder(1000000);
            sb.Append("[");
            for (int i = 0; i < valtaBex.Languages.Count; i++)
            {
                LanguageInspector lang = valtaBex.Languages[i];
                sb.Append("{");
                sb.Append("\"lang_code\": \"" + lang.ID + "\"," + newLine);
                sb.Append("\"articles\": [");
                for (int j = 0; j < lang.Documents.Count; j++)
                {
                    Document doc = lang.Documents[j];
                    sb.Append("\"" + doc.ID + "\"");
                    if (j < lang.Documents.Count - 1)
                    {
                        sb.Append(",");
                    }                    
                }
                sb.Append("]");
                sb.Append("}");
                if (i < valtaBex.Languages.Count - 1)
                {
                    sb.Append(",");
                }
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// All languages' documents go into one articles array inside a single object. The first
        /// flag places the commas because a language may have no documents, so the loop indexes
        /// cannot tell where the list starts.
        /// </summary>
        private static string GetNewsOut(ValtaBex valtaBex)
        {
            StringBuilder sb = new StringBuilder(1000000);
            sb.Append("[");
            sb.Append("{");
            sb.Append("\"articles\": [");
            bool first = true;
            for (int i = 0; i < valtaBex.Languages.Count; i++)
            {
                LanguageInspector lang = valtaBex.Languages[i];
                for (int j = 0; j < lang.Documents.Count; j++)
                {
                    Document doc = lang.Documents[j];
                    if (!first)
                    {
                        sb.Append(",");
                    }
                    sb.Append("\"" + doc.ID + "\"");
                    first = false;
                }
            }
            sb.Append("]");
            sb.Append("}");
            sb.Append("]");
            return sb.ToString();
        }

        private static string GetCategoriesOut(ValtaBex valtaBex)
        {
            StringBuilder sb = new StringBuilder(1000000);
            sb.Append("[");
            for (int i = 0; i < valtaBex.Categories.Count; i++)
            {
                Category cat = valtaBex.Categories[i];
                sb.Append("{");
                sb.Append("\"category\": \"" + cat.ID + "\"," + newLine);
                sb.Append("\"articles\": [");
                for (int j = 0; j < cat.Documents.Count; j++)
                {
                    Document doc = cat.Documents[j];
                    // Appending the document uses its ToString, which returns the same ID as
                    // doc.ID.
                    sb.Append("\"" + doc + "\"");
                    if (j < cat.Documents.Count - 1)
                    {                        
                        sb.Append(",");
                    }
                }
                sb.Append("]");
                sb.Append("}");
                if (i < valtaBex.Categories.Count - 1)
                {
                    sb.Append(",");
                }
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Threads from all languages form one array, in each language's chapter order; commas are
        /// placed by the first flag for the same reason as in GetNewsOut.
        /// </summary>
        private static string GetThreadsOut(ValtaBex valtaBex)
        {
            StringBuilder sb = new StringBuilder(1000000);
            sb.Append("[");
            bool first = true;
            for (int i = 0; i < valtaBex.Languages.Count; i++)
            {
                LanguageInspector lang = valtaBex.Languages[i];
                for (int j = 0; j < lang.Chapters.Count; j++)
                {
                    Chapter chapter = lang.Chapters[j];
                    if (!first)
                    {
                        sb.Append(",");
                    }
                    first = false;
                    sb.Append("{");
                    sb.Append("\"title\": \"" + Escape(chapter.Title) + "\"," + newLine);
                    sb.Append("\"articles\": [");

                    for (int k = 0; k < chapter.Documents.Count; k++)
                    {
                        Document doc = chapter.Documents[k];
                        sb.Append("\"" + doc + "\"");
                        if (k < chapter.Documents.Count - 1)
                        {
                            sb.Append(",");
                        }
                    }
                    sb.Append("]");
                    sb.Append("}");
                }
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// The first object is the "any" category holding the ValtaBex's own chapter list. It is
        /// followed by one object per category with that category's chapters.
        /// </summary>
        private static string GetTopOut(ValtaBex valtaBex)
        {
            StringBuilder sb = new StringBuilder(1000000);
            sb.Append("[");

            sb.Append("{");
            sb.Append("\"category\": \"any\",");

            sb.Append("\"threads\": [");
            for (int i = 0; i < valtaBex.Chapters.Count; i++)
            {
                Chapter chapter = valtaBex.Chapters[i];
                sb.Append("{");
                sb.Append("\"title\": \"" + Escape(chapter.Title) + "\"," + newLine);
                sb.Append("\"articles\": [");

                for (int j = 0; j < chapter.Documents.Count; j++)
                {
                    Document doc = chapter.Documents[j];
                    sb.Append("\"" + doc + "\"");
                    if (j < chapter.Documents.Count - 1)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append("]");
                sb.Append("}");
                if (i < valtaBex.Chapters.Count - 1)
                {
                    sb.Append(",");
                }
            }
            sb.Append("]");
            sb.Append("},");
            for (int i = 0; i < valtaBex.Categories.Count; i++)
            {
                Category category = valtaBex.Categories[i];
                sb.Append("{");
                sb.Append("\"category\": \"" + category.ID + "\"," + newLine);
                sb.Append("\"threads\": [");

                for (int j = 0; j < category.Chapters.Count; j++)
                {
                    Chapter chapter = category.Chapters[j];
                    sb.Append("{");
                    sb.Append("\"title\": \"" + Escape(chapter.Title) + "\"," + newLine);
                    sb.Append("\"articles\": [");

                    for (int k = 0; k < chapter.Documents.Count; k++)
                    {
                        Document doc = chapter.Documents[k];
                        sb.Append("\"" + doc + "\"");
                        if (k < chapter.Documents.Count - 1)
                        {
                            sb.Append(",");
                        }
                    }
                    sb.Append("]");
                    sb.Append("}");
                    if (j < category.Chapters.Count - 1)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append("]");
                sb.Append("}");
                if (i < valtaBex.Categories.Count - 1)
                {
                    sb.Append(",");
                }
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Any command not matched here gives null.
        /// </summary>
        public static string GetOutput(ValtaBex valtaBex)
        {            
            switch (valtaBex.GetCommand())
            {
                case Command.Languages: return GetLanguageOut(valtaBex);
                case Command.News: return GetNewsOut(valtaBex);
                case Command.Categories: return GetCategoriesOut(valtaBex);
                case Command.Threads: return GetThreadsOut(valtaBex);
                case Command.Top: return GetTopOut(valtaBex);
            }
            return null;
        }
    }
}

/*
 * Splits a character stream into words for language detection and word indexing. Parse feeds each
 * character to Add, which extends or ends the current word, and GetText rejoins the words with
 * single spaces. Disposing also disposes every contained element.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Clusters
{
    public class WordsCombination : Element
    {
        private Word lastWord = null;
        private List<Element> elements = new List<Element>();
        public WordsCombination() : base(ElementType.Html) { }
        protected override void OnDisposed()
        {
            lastWord = null;
            foreach(Element e in elements)
            {
                e.Dispose();
            }
            elements.Clear();
            base.OnDisposed();
        }
        public List<Element> Elements
        {
            get
            {
                return elements;
            }
        }
        public string Text
        {
            get
            {
                return GetText();
            }
        }
        /// <summary>
        /// Joins at most count elements, clamped to the list size; a count of zero or less gives an
        /// empty string.
        /// </summary>
        public string GetText(int count)
        {
            string s = "";
            count = Math.Min(count, elements.Count);
            for (int i = 0; i < count; i++)
            {
                if (i > 0) s += " ";
                s += elements[i].ToString();
            }
            return s;
        }
        public string GetText()
        {
            return GetText(elements.Count);
        }
        /// <summary>
        /// Digits are dropped without ending a word, so "ab1c" gives "abc". An operator character
        /// other than '-' ends the current word, and any operator character seen between words is
        /// skipped, while '-' never ends a word.
        /// </summary>
        public virtual void Add(char ch)
        {
            Word word = lastWord;
            if (Char.IsDigit(ch))
            {
                return;
            }
            bool opChar = ParserHelper.IsOperatorChar(ch);
            if (word != null)
            {
                if (opChar && ch != '-')
                {
                    // A word "quot" is removed when an operator character ends it; one that ends
                    // the text is kept.
                    if (word.Text == "quot")
                    {
                        elements.RemoveAt(elements.Count - 1);
                    }
                    lastWord = null;
                    return;
                }
            }
            else
            {
                if (opChar)
                {
                    return;
                }
                word = new Word();
                elements.Add(word);
            }
            if (word != null)
            {
                word.Add(ch);
                lastWord = word;
            }
        }
        /// <summary>
        /// Returns null for null or empty text rather than an empty combination.
        /// </summary>
        public static WordsCombination Parse(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                WordsCombination words = new WordsCombination();
                for (int i = 0; i < text.Length; i++)
                {
                    words.Add(text[i]);
                }
                return words;
            }
            return null;
        }
        public override string ToString()
        {
            return GetText();
        }
    }

}

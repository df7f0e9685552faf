/*
 * A single word built one character at a time; its text stays null until the first Add.
 */
namespace Clusters
{
    public class Word : Element
    {
        private string text;
        public Word() : base(ElementType.Word) { }
        protected override void OnDisposed()
        {
            text = null;
            base.OnDisposed();
        }
        public string Text
        {
            get
            {
                return text;
            }
        }
        /// <summary>
        /// Concatenating onto null yields just the character, so Add('a') on a new word sets text
        /// to "a".
        /// </summary>
        public void Add(char ch)
        {
            text += ch.ToString();
        }
        public override string ToString()
        {
            return text;
        }
    }
}

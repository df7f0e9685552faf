/*
 * Declares the word transform that LanguageInspector applies to category keywords before looking
 * up cells.
 */
namespace Clusters
{
    public abstract class Porter
    {
        public abstract string Transform(string word);
    }
}

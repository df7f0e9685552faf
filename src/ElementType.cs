/*
 * Tags parsed elements: a Word uses Word, while WordsCombination tags itself Html.
 */
namespace Clusters
{
    public enum ElementType { Word, Html }
}

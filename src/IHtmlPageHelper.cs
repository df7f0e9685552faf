/*
 * Serves pages their language, found by domain or by words, and the run's command.
 */
namespace Clusters
{
    public interface IHtmlPageHelper
    {
        LanguageInspector GetLanguage(string domain);
        LanguageInspector GetLanguage(WordsCombination sentence);
        Command GetCommand();
    }
}

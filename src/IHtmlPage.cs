using System;

namespace Clusters
{
    /// <summary>
    /// ValtaBex calls Parse before reading any other member and disposes the page afterwards; a null
    /// Language makes it skip the page.
    /// </summary>
    public interface IHtmlPage : IDisposable
    {
        LanguageInspector Language { get; }
        bool IsNews { get; }
        WordsCombination Title { get; }
        WordsCombination Description { get; }
        HtmlElement Root { get; }
        string TitleText { get; }
        DateTime Time { get; }
        void Parse();
    }
}

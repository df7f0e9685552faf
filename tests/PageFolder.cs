/*
 * Gives each test its own fresh temporary folder, writes minimal HTML pages into it that carry the
 * fields the program reads (og:url, og:title, og:description, article:published_time and an h1
 * heading), runs a command over the whole folder and parses the JSON it prints. Articles pulls the
 * file names out of one output entry. Dispose deletes the folder with everything in it, so tests
 * wrap the object in using.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Clusters.Tests
{
    /// <summary>
    /// A temp folder of saved pages that the tests write, and runs of the program's commands on
    /// it.
    /// </summary>
    public class PageFolder : IDisposable
    {
        /// <summary>
        /// Created when the object is built; callers must create any subfolders themselves before
        /// adding pages into them.
        /// </summary>
        private string path = Directory.CreateTempSubdirectory("valtabex").FullName;

        public string Path
        {
            get
            {
                return path;
            }
        }

        /// <summary>
        /// time defaults to one fixed instant with a +00:00 offset; the returned full path lets
        /// tests build an HtmlPage from the file.
        /// </summary>
        public string Add(string name, string url, string title, string description, string heading,
            string time = "2026-12-01T10:00:00+00:00")
        {
            string file = System.IO.Path.Combine(path, name);
            File.WriteAllText(file, "<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\"/>\n"
                + "<meta property=\"og:url\" content=\"" + url + "\"/>\n"
                + "<meta property=\"og:title\" content=\"" + title + "\"/>\n"
                + "<meta property=\"og:description\" content=\"" + description + "\"/>\n"
                + "<meta property=\"article:published_time\" content=\"" + time + "\"/>\n"
                + "</head>\n<body>\n<h1>" + heading + "</h1>\n<p>Text of the page.</p>\n</body>\n</html>\n");
            return file;
        }

        public JsonElement Run(Command command, bool titleMode = false)
        {
            // Execute returns the JSON text, which is parsed here so tests can index the entries.
            return JsonDocument.Parse(new ValtaBex(path, command, titleMode).Execute()).RootElement;
        }

        public static string[] Articles(JsonElement entry)
        {
            return entry.GetProperty("articles").EnumerateArray().Select(a => a.GetString()).ToArray();
        }

        public void Dispose()
        {
            // A recursive delete, which also removes the subfolders the tests create.
            Directory.Delete(path, true);
        }
    }
}

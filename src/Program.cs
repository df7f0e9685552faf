/*
 * Console entry point that checks the arguments and then runs ValtaBex. The first argument maps to
 * a Command, the second must name an existing directory, and an optional third switches to
 * title-only parsing. ValtaBex then runs and its whole output is written to standard output. Any
 * bad argument prints the usage text and ends without running.
 */
using System;
using System.IO;

namespace Clusters
{
    class Program
    {
        static string dirru = @"E:\Contest\C++\Cluster\DataClusteringDatasetRu\";
        static void Help()
        {
            Console.WriteLine("usage: valtabex");
            Console.WriteLine("1 parameter\tlanguages, news, categories, threads, top");
            Console.WriteLine("2 parameter\tsource_dir");
            Console.WriteLine("3 parameter\ttitle (optional) 'Header only processing mode. The default is full mode.'");
        }
        static void Main(string[] args)
        {
            if (args.Length < 2) { Help(); return; }
            Command command = Command.Top;
            // Matching ignores case, so "TOP" also selects Command.Top; the initial Top value is
            // overwritten by every accepted word, and unknown words exit.
            switch(args[0].ToLower())
            {
                case "languages": command = Command.Languages; break;
                case "news": command = Command.News; break;
                case "categories": command = Command.Categories; break;
                case "threads": command = Command.Threads; break;
                case "top": command = Command.Top; break;
                default: Help(); return;     
            }
            // Quote characters are stripped so a path wrapped in stray quotes still resolves,
            // while the error message shows the raw argument.
            string directory = args[1].Replace("\"","").Replace("'", "");
            if (!Directory.Exists(directory))
            {
                Console.WriteLine("Directory does not exist: " + args[1]);
                Help(); return;
            }
            bool titleMode = false;
            // A third argument other than "title" (in any case) is rejected rather than ignored.
            if(args.Length > 2)
            {
                string s = args[2].ToLower();
                if (s == "title")
                {
                    titleMode = true;
                }
                else
                {
                    Help(); return;
                }
            }

            ValtaBex valtaBex = new ValtaBex(directory, command, titleMode);
            string output = valtaBex.Execute();
            Console.Write(output);
        }
    }
}

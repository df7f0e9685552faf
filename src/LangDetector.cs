/*
 * Identifies the language of a text by sampling its three-character grams against frequency
 * profiles read from embedded resources. The private constructor runs once for the shared
 * Instance. It reads every resource whose name begins with "Clusters.Lang" into a LangProfile and
 * builds a table giving each gram's probability in each profile. Detect runs several seeded random
 * trials. Each trial starts from equal probabilities, multiplies them by the smoothed
 * probabilities of sampled grams and renormalizes. The trial results are averaged, and the name of
 * the highest-scoring profile is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Clusters
{
    public class LangProfile
    {
        string name;

        public string Name
        {
            get
            {
                return name;
            }
        }

        public Dictionary<string, int> Frequencies;
        /// <summary>
        /// Totals indexed by gram length minus one; the constructor divides a gram's frequency by
        /// the entry for that gram's length.
        /// </summary>
        public int[] WordCount;

        /// <summary>
        /// Reads a profile in this order: the name, an entry count followed by that many string and
        /// Int32 pairs, then a length followed by that many Int32 totals. Disposing the reader at
        /// the end of the using block also closes the given stream.
        /// </summary>
        public static LangProfile FromStream(Stream stream)
        {
            LangProfile prof = new LangProfile();
            using (BinaryReader br = new BinaryReader(stream))
            {
                prof.name = br.ReadString();

                int freqCount = br.ReadInt32();
                prof.Frequencies = new Dictionary<string, int>(freqCount);
                for (int i = 0; i < freqCount; ++i)
                    prof.Frequencies.Add(br.ReadString(), br.ReadInt32());

                int n_words_length = br.ReadInt32();
                prof.WordCount = new int[n_words_length];
                for (int i = 0; i < n_words_length; i++)
                    prof.WordCount[i] = br.ReadInt32();
            }
            return prof;
        }

        public override string ToString()
        {
            return name;
        }

    }

    public class LangDetector
    {
        List<LangProfile> profiles = new List<LangProfile>();
        Dictionary<string, Dictionary<LangProfile, double>> wordLangProbs = new Dictionary<string, Dictionary<LangProfile, double>>();

        double alpha;
        double alphaWidth;
        int baseFrequency;
        double convergenceThreshold;
        int trials;
        double probabilityThreshold;
        int maxIterations;
        int gramLength;

        private LangDetector()
        {
            alphaWidth = 0.05;
            alpha = 0.5;
            baseFrequency = 10000;
            convergenceThreshold = 0.99999;
            trials = 7;
            probabilityThreshold = 0.1;
            maxIterations = 1000;
            gramLength = 3;

            Assembly assembly = typeof(LangProfile).Assembly;
            string[] resNames = assembly.GetManifestResourceNames();
            foreach (string resName in resNames)
            {
                if (resName.StartsWith("Clusters.Lang"))
                {
                    var stream = assembly.GetManifestResourceStream(resName);
                    LangProfile profile = LangProfile.FromStream(stream);
                    profiles.Add(profile);

                    foreach (string key in profile.Frequencies.Keys)
                    {
                        // With gramLength 3 both bounds meet, so only three-character keys enter
                        // the table.
                        if (key.Length >= 3 && key.Length <= gramLength)
                        {
                            if (!wordLangProbs.ContainsKey(key))
                                wordLangProbs[key] = new Dictionary<LangProfile, double>();
                            // A gram's frequency over the total for its length; a three-character
                            // key uses WordCount[2], so a frequency of 50 over a total of 10000
                            // gives 0.005.
                            double prob = (double)profile.Frequencies[key] / profile.WordCount[key.Length - 1];
                            wordLangProbs[key][profile] = prob;
                        }
                    }
                }
            }
        }

        double[] InitProbs()
        {
            double[] probs = new double[profiles.Count];
            for (int j = 0; j < probs.Length; j++)
            {
                probs[j] = 1.0 / profiles.Count;
            }
            return probs;
        }

        void UpdateProbs(double[] prob, string word, double alpha)
        {
            if (word == null)
                return;

            if (!wordLangProbs.ContainsKey(word))
                return;

            var langProbMap = wordLangProbs[word];
            // This smoothing term is added to every factor, so a profile lacking the gram is
            // scaled down rather than zeroed. With alpha 0.52 and baseFrequency 10000 it is
            // 0.000052. A gram found in no profile never reaches this point, because of the early
            // return above.
            double weight = alpha / baseFrequency;
            for (int i = 0; i < prob.Length; ++i)
            {
                LangProfile prof = profiles[i];

                prob[i] *= weight + (langProbMap.ContainsKey(prof) ? langProbMap[prof] : 0);
            }
        }

        /// <summary>
        /// Scales probs in place so they sum to one and returns the largest scaled value, which
        /// DetectAll compares with convergenceThreshold.
        /// </summary>
        static double NormProbs(double[] probs)
        {
            double maxp = 0;
            double sump = 0;
            for (int i = 0; i < probs.Length; i++)
                sump += probs[i];
            for (int i = 0; i < probs.Length; i++)
            {
                double p = probs[i] / sump;
                if (maxp < p)
                    maxp = p;
                probs[i] = p;
            }
            return maxp;
        }

        string MaxProbName(double[] probs, string text)
        {
            int maxIndex = -1;
            double maxValue = Double.MinValue;
            for (int j = 0; j < probs.Length; j++)
            {
                double p = probs[j];
                // The strict comparison keeps the first index on ties.
                if (p > maxValue)
                {
                    maxValue = p;
                    maxIndex = j;
                }
            }

            return profiles[maxIndex].Name;
        }

        public string Detect(string text)
        {
            return DetectAll(text);
        }

        private static string GetGram(string text, string[] ngrams, int index)
        {
            // Each gram is cut on first use and cached by its start position, so later draws of
            // the same position reuse the string.
            if (ngrams[index] == null)
                ngrams[index] = text.Substring(index, 3);
            return ngrams[index];
        }

        private string DetectAll(string text)
        {
            if (text.Length < gramLength)
                return null;

            // One slot per start position: a five-character text such as "hello" has three grams.
            string[] ngrams = new string[text.Length - 2];
            double[] probs = new double[profiles.Count];

            Random rand = new Random(1); // make output deterministic

            for (int t = 0; t < trials; ++t)
            {
                double[] p = InitProbs();
                // Each trial draws its own alpha in [0.5, 0.55), which varies the smoothing weight
                // between trials.
                double a = alpha + rand.NextDouble() * alphaWidth;

                int i = 0;
                while (true)
                {
                    int r = rand.Next(ngrams.Length);
                    string ch = GetGram(text, ngrams, r);

                    UpdateProbs(p, ch, a);
                    // Normalizing every fifth step (i = 0, 5, 10, ...) keeps the products from
                    // shrinking toward zero. The loop ends once one profile exceeds 0.99999, or
                    // once i reaches 1000 at a check.
                    if ((i % 5) == 0)
                    {
                        if (NormProbs(p) > convergenceThreshold || i >= maxIterations)
                            break;
                    }
                    i++;
                }
                for (int j = 0; j < probs.Length; ++j)
                {
                    // Dividing by trials makes probs the mean of the trial results.
                    probs[j] += p[j] / trials;
                }
            }

            return MaxProbName(probs, text);
        }

        public readonly static LangDetector Instance = new LangDetector();
    }
}

using System;
using System.Collections.Generic;

namespace Dordebex.Util
{
    public class KeywordParser
    {
        /// <summary>
        /// Function that will parse out keywords from the search terms. Uses the comma character as a delimiter
        /// </summary>
        /// <param name="searchTerms">Search terms as a whole string</param>
        /// <returns>List of Strings containing keywords</returns>
        public static List<string> ParseKeywords(string searchTerms)
        {
            // Only commas split, so "red shoes, blue" gives "red shoes" and "blue".
            string[] delimiters = {","};
            return ParseKeywords(searchTerms, delimiters);
        }
        /// <summary>
        /// Function that will parse out keywords from the search terms using the specified delimiters
        /// </summary>
        /// <param name="searchTerms">Search terms as a whole string</param>
        /// <param name="delimiters">Delimiters as a String parameter array</param>
        /// <returns>List of Strings containing keywords</returns>
        public static List<string> ParseKeywords(string searchTerms, string[] delimiters)
        {
            List<string> keywords = new List<string>();

            // A null searchTerms throws here. Empty pieces are removed before trimming, so "a, ,b"
            // yields "a", "" and "b".
            string[] words = searchTerms.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

            if (words != null)
            {
                foreach (string word in words)
                {
                    keywords.Add(word.Trim());
                }
            }

            return keywords;
        }

    }
}

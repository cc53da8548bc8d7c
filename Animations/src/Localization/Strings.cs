/*
 * Stores localized text as a list of ids, each with per-language values. Get falls back to
 * returning the id itself when the id or the language is missing. Set replaces every entry for an
 * id. Before storing Arabic, Set runs the text through a line-order and character-order reversal
 * around ArabicFixer. Import parses tab-separated text whose header row names the language of each
 * column from the third onward, and passes each row to Set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Localization
{
    public class Strings : ScriptableObject
    {
        public string uiSheetURI;

        [SerializeField]
        private Languages languages;

        [SerializeField]
        private List<StringsByLanguageWithId> strings;

        public string Get(string id, string language = null)
        {
            // A null language or "auto" falls back to the language id in Config.languageData.
            if (language == null || language == "auto")
            {
                language = Config.languageData.id;
            }
            StringsByLanguageWithId languagesByIdIndex = 
                strings.Find(x => x.id == id);
            if (languagesByIdIndex == null)
            {
                // Returning the id keeps a visible placeholder instead of null, so a missing key
                // shows up as its own text.
                return id;
            }
            StringWithLanguage valueWithLanguage =
                languagesByIdIndex.languages.Find(x => x.language == language);
            if (valueWithLanguage == null)
            {
                return id;
            }
            return valueWithLanguage.value;
        }

        public void Set(string id, List<(string language, string value)> stringsByLanguage)
        {
            // Existing entries for the id are removed first, so calling Set repeatedly never
            // leaves duplicates.
            strings.RemoveAll(x => x.id == id);
            // A new list is built here, so the caller may clear and reuse the list it passed in,
            // as Import does.
            var languages = new List<StringWithLanguage>();
            foreach ((string language, string value) in stringsByLanguage)
            {
                if (language == "ar")
                {
                    // The line order is reversed before ArabicFixer.Fix and the characters are
                    // reversed after it. If the fixer left the text unchanged, "ab\ncd" would
                    // become "ba\ndc": each line is reversed, but the lines keep their original
                    // order.
                    string[] lines = value.Split('\n');
                    Array.Reverse(lines);
                    var fixedLines =
                        ArabicSupport.ArabicFixer.Fix(String.Join("\n", lines));

                    char[] chars = fixedLines.ToCharArray();
                    Array.Reverse(chars);
                    languages.Add(
                        new StringWithLanguage { 
                            language = language, value = new string(chars) 
                        }
                    );
                }
                else
                {
                    languages.Add(
                        new StringWithLanguage { 
                            language = language, value = value 
                        }
                    );
                }
            }
            this.strings.Add(
                new StringsByLanguageWithId { id = id, languages = languages }
            );
        }

        public void Import(string tsv) 
        {
            string[] lines = tsv.Split('\n');
            // Input with fewer than two lines, such as an empty string, imports nothing.
            if (lines.Length < 2)
            {
                return;
            }
            var header = lines[0].Split('\t');
            for (int i = 0; i < header.Length; i++)
            {
                header[i] = header[i].Trim('\r', '\n');
            }
            var stringsByLanguage = new List<(string language, string value)>();
            for (int iLine = 0; iLine < lines.Length; iLine++)
            {
                stringsByLanguage.Clear();
                var line = lines[iLine].Split('\t');
                // Row 0 is skipped only when its first cell is "Line ID".
                if (iLine == 0 && line[0] == "Line ID")
                {
                    continue;
                }
                // Rows with fewer than three cells carry no language values and are skipped.
                if (line.Length < 3)
                {
                    continue;
                }
                string id = line[0];
                // The second column is ignored, and each cell from the third onward is paired with
                // the header cell at the same index.
                for (int iCell = 2; iCell < line.Length; iCell++)
                {
                    stringsByLanguage.Add(
                        (
                            language: header[iCell],
                            value: line[iCell].Trim('\r', '\n').Replace('¬', '\n')
                        )
                    );
                }
                Set(id, stringsByLanguage);
            }
        }

        [System.Serializable]
        private class StringsByLanguageWithId
        {
            public string id;
            public List<StringWithLanguage> languages;
        }

        [System.Serializable]
        private class StringWithLanguage
        {
            public string language;
            public string value;
        }
    }
}

// Stand-in for I2 Localization's LocalizationManager (I2.Loc): terms read from the game's Resources/I2Languages.txt (header: Term, then "Language|code" columns).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static List<string> _languages;
        static List<string> _codes;
        static Dictionary<string, string[]> _terms;
        static int _current;

        static void Load()
        {
            if (_terms != null)
                return;
            _languages = new List<string>();
            _codes = new List<string>();
            _terms = new Dictionary<string, string[]>();
            var asset = Resources.Load("I2Languages", typeof(TextAsset)) as TextAsset;
            if (asset == null)
            {
                Debug.LogError("I2Languages terms data not found");
                return;
            }
            var lines = asset.text.Replace("\r", "").Split('\n');
            var header = lines[0].Split('\t');
            for (int i = 1; i < header.Length; i++)
            {
                var parts = header[i].Split('|');
                _languages.Add(parts[0]);
                _codes.Add(parts.Length > 1 ? parts[1] : string.Empty);
            }
            for (int i = 1; i < lines.Length; i++)
            {
                var cells = lines[i].Split('\t');
                if (cells[0].Length > 0)
                    _terms[cells[0]] = cells;
            }
        }

        public static string CurrentLanguage
        {
            get
            {
                Load();
                return _current < _languages.Count ? _languages[_current] : string.Empty;
            }
            set
            {
                Load();
                var i = _languages.IndexOf(value);
                if (i >= 0)
                    _current = i;
            }
        }

        public static string CurrentLanguageCode
        {
            get
            {
                Load();
                return _current < _codes.Count ? _codes[_current] : string.Empty;
            }
        }

        public static string GetTermTranslation(string Term)
        {
            Load();
            string[] cells;
            if (Term == null || !_terms.TryGetValue(Term, out cells) || cells.Length <= _current + 1)
                return string.Empty;
            return cells[_current + 1].Replace("\\n", "\n");
        }
    }
}

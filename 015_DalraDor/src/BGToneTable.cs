/*
 * Maps background file names to RGB tones read from a text table. LoadTable strips // comments,
 * tabs and spaces from each line, and GetNameAndColor decides whether the line is a tone header of
 * the form #name(r,g,b) or a file name. Regist stores each file line under the most recent header.
 * Both dictionaries use lowercased keys, and GetFromFile resolves a background to its tone name
 * and then, through GetFromTable, to a color, falling back to DefaultTone.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DalraDor
{
    public class BGToneTable
    {
        /// <summary>
        /// Returns false only when the file could not be read; otherwise entries add to what
        /// earlier loads stored, and the first entry for a key is kept. A non-numeric or
        /// out-of-range color value makes byte.Parse throw.
        /// </summary>
        public bool LoadTable(string tableFile)
        {
            string textData = SingletonClass<global::DalraDor.File.FileManager>.Instance.ReadString("TABLE", tableFile);
            if (textData == null)
            {
                return false;
            }
            StringReader reader = new StringReader(textData);
            string srcLine = null;
            // File lines that come before any header are registered under this name with
            // DefaultTone.
            string lastName = "__UNKNOWN__";
            Color32 lastColor;
            // Headers overwrite only r, g and b, so every stored tone keeps the alpha of 100
            // copied here.
            lastColor = DefaultTone;
            while ((srcLine = reader.ReadLine()) != null)
            {
                int pos = srcLine.IndexOf("//");
                if (pos != -1)
                {
                    srcLine = srcLine.Remove(pos);
                }
                srcLine = srcLine.Replace("\t", "");
                srcLine = srcLine.Replace(" ", "");
                if (srcLine.Length > 0)
                {
                    // A line that is not a complete header counts as a file name:
                    // "#night(40,40,80)" followed by "bg01" stores night = (40,40,80,100) and bg01
                    // -> night.
                    if (GetNameAndColor(srcLine, ref lastName, ref lastColor) == false)
                    {
                        Regist(lastName, lastColor, srcLine);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Unknown names give DefaultTone (100,100,100,100); the lookup is case-insensitive because
        /// the key is lowercased.
        /// </summary>
        public Color32 GetFromTable(string toneName)
        {
            Color32 color = DefaultTone;
            if (ToneTable == null)
            {
                return color;
            }
            string key = toneName.ToLower();
            if (ToneTable.ContainsKey(key) == false)
            {
                return color;
            }
            return ToneTable[key];
        }

        /// <summary>
        /// Returns false with DefaultTone when the background was never listed; otherwise returns
        /// true with the tone of the header it was listed under.
        /// </summary>
        public bool GetFromFile(string bgName, out Color32 tone)
        {
            Color32 color = DefaultTone;
            tone = color;
            if (BGCollenction == null)
            {
                return false;
            }
            string key = bgName.ToLower();
            if (BGCollenction.ContainsKey(key) == false)
            {
                return false;
            }
            tone = GetFromTable(BGCollenction[key]);
            return true;
        }

        /// <summary>
        /// Adds the tone and the file mapping separately, each only if its lowercased key is new,
        /// so a repeated header keeps its first color and a file listed twice keeps its first tone.
        /// </summary>
        bool Regist(string name, Color32 tone, string file)
        {
            if (ToneTable == null)
            {
                return false;
            }
            if (BGCollenction == null)
            {
                return false;
            }
            string lowerName = name.ToLower();
            string lowerFile = file.ToLower();
            if (ToneTable.ContainsKey(lowerName) == false)
            {
                ToneTable.Add(lowerName, tone);
            }
            if (BGCollenction.ContainsKey(lowerFile) == false)
            {
                BGCollenction.Add(lowerFile, lowerName);
            }
            return true;
        }

        /// <summary>
        /// Parses from the first '#': the text up to '(' without the '#' becomes the name, r and g
        /// end at commas and b ends at ')'. Returns false if there is no '#' or a delimiter is
        /// missing; text before '#' and after ')' is ignored.
        /// </summary>
        private bool GetNameAndColor(string srcLine, ref string toneName, ref Color32 tone)
        {
            int line = 0;
            int moji;
            string word = "";
            for (moji = 0; moji < srcLine.Length; ++moji)
            {
                if (srcLine[moji] == '#')
                {
                    break;
                }
            }
            if (srcLine.Length <= moji)
            {
                return false;
            }
            line = 0;
            while (moji < srcLine.Length)
            {
                if (srcLine[moji] == '(')
                {
                    break;
                }
                word += srcLine[moji];
                ++moji;
                ++line;
            }
            if (srcLine.Length <= moji)
            {
                return false;
            }
            toneName = word.Substring(1);
            word = "";
            ++moji;
            line = 0;
            while (moji < srcLine.Length)
            {
                if (srcLine[moji] == ',')
                {
                    break;
                }
                word += srcLine[moji];
                ++moji;
                ++line;
            }
            if (srcLine.Length <= moji)
            {
                return false;
            }
            tone.r = byte.Parse(word);
            word = "";
            ++moji;
            line = 0;
            while (moji < srcLine.Length)
            {
                if (srcLine[moji] == ',')
                {
                    break;
                }
                word += srcLine[moji];
                ++moji;
                ++line;
            }
            if (srcLine.Length <= moji)
            {
                return false;
            }
            tone.g = byte.Parse(word);
            word = "";
            ++moji;
            line = 0;
            while (moji < srcLine.Length)
            {
                if (srcLine[moji] == ')')
                {
                    break;
                }
                word += srcLine[moji];
                ++moji;
                ++line;
            }
            if (srcLine.Length <= moji)
            {
                return false;
            }
            tone.b = byte.Parse(word);
            return true;
        }

        private Dictionary<string, Color32> ToneTable = new Dictionary<string, Color32>();
        private Dictionary<string, string> BGCollenction = new Dictionary<string, string>();
        private Color32 DefaultTone = new Color32(100, 100, 100, 100);
    }
}

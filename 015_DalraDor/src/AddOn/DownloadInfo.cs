/*
 * Builds a lookup of downloadable files from an XML manifest that is read relative to the current
 * data path. Each child tag under the document root becomes a DownloadSet holding its MD5 bytes,
 * size, and OUT and IN values, keyed by the bare file name of IN. A missing or unreadable manifest
 * leaves dlList empty.
 */
using System.Collections.Generic;
using System;
using System.IO;

namespace DalraDor.AddOn
{
    public class DownloadInfo
    {
        public class DownloadSet {
            public Byte[]   hash;
            public int      size;
            public String   outfile;
            public String   infile;
        }
        public Dictionary<String, DownloadSet> dlList = new Dictionary<String, DownloadSet>();

        public DownloadInfo(String configFile = "install.xml")
        {
            string text = FileAcc.Read(configFile);
            if (text != null) {
                // FileAcc.Read has already decoded the bytes as UTF-8, so the declared encoding is
                // rewritten to match before the text is parsed.
                text = text.Replace("encoding=\"Shift_JIS\"", "encoding =\"UTF-8\"");
                XmlReader xml = new XmlReader(text, "document");
                if (xml != null) {
                    foreach (String name in xml.GetChildTag("")) {
                        DownloadSet     set = new DownloadSet();
                        set.hash = ReadBytes(xml, name, "MD5");
                        set.size = ReadInt(xml, name, "SIZE");
                        set.outfile = ReadString(xml, name, "OUT");
                        set.infile = ReadString(xml, name, "IN");
                        // Directories are stripped, so "data/a.pak" becomes the key "a.pak"; two
                        // entries with the same file name make Dictionary.Add throw.
                        set.infile = Path.GetFileName(set.infile);
                        dlList.Add(set.infile, set);
                    }
                }
            }
        }

        private string ReadString(XmlReader reader, String rootname, String infoname)
        {
            String[]    keys = new String[2] { rootname, infoname };
            return reader.GetString(keys, "");
        }

        private Byte[] ReadBytes(XmlReader reader, String rootname, String infoname)
        {
            char[] chs = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
            String text = ReadString(reader, rootname, infoname);
            if (text == null)
                return null;

            // Each pair of lowercase hex digits yields one byte: "3f" gives h = 3 and l = 15, and
            // 3 << 4 | 15 = 63.
            Byte[]  bytes = new Byte[text.Length / 2];
            int j = 0;
            for (int i = 0; i < text.Length; i += 2) {
                Byte h = (Byte)Array.IndexOf(chs, text[i]);
                Byte l = (Byte)Array.IndexOf(chs, text[i+1]);
                bytes[j] = (Byte)(h << 4 | l);
                j++;
            }
            return bytes;
        }

        private int ReadInt(XmlReader reader, String rootname, String infoname)
        {
            String text = ReadString(reader, rootname, infoname);
            // A missing or empty value reads as 0; any other text goes to Int32.Parse, which
            // throws if it is not a number.
            if (String.IsNullOrEmpty(text))
                return 0;

            return Int32.Parse(text);
        }
    }
}

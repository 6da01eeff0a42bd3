/*
 * Reads typed values from XML text by walking element paths below a chosen root, and falls back to
 * a caller-supplied default when the root, any step of the path, or the conversion fails. Each
 * query type has three public overloads, taking a slash-separated string, an array or a list. Each
 * overload builds a fresh List<string> path and passes it to a private recursive helper. The
 * helper descends one child element per call and removes the consumed name from the front of the
 * list. The parsed document and its root are set only in the constructor and are only read
 * afterward.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace DalraDor {
public class XmlReader {
    /// <summary>
    /// Both fields are assigned only by the constructor; every public query checks them first and
    /// returns its default, false or an empty list when either is null.
    /// </summary>
    private XDocument xDocument;
    private XElement rootElement;

    /// <summary>
    /// XDocument.Parse throws on malformed text, so a reader is never built over bad XML. With a
    /// non-null rootName, xDocument.Element matches only when the top element has exactly that
    /// name; otherwise rootElement stays null and every later query returns its fallback.
    /// </summary>
    public XmlReader(string xmlText, string rootName = "document") {
        xDocument = XDocument.Parse(xmlText);
        if(xDocument != null) {
            if(rootName == null) {
                rootElement = xDocument.Root;
            } else {
                rootElement = xDocument.Element(rootName);
            }
        }
    }

    public bool IsExistTag(string tag) {
        if(xDocument == null || rootElement == null) return false;
        var path = SplitPath(tag);
        return IsExistTag(in rootElement, ref path);
    }

    public bool IsExistTag(string[] tag) {
        if(xDocument == null || rootElement == null) return false;
        // The array or list is copied because the helper calls RemoveAt on the path, which would
        // otherwise shrink the caller's collection.
        var path = new List<string>(tag);
        return IsExistTag(in rootElement, ref path);
    }

    public bool IsExistTag(List<string> tag) {
        if(xDocument == null || rootElement == null) return false;
        var path = new List<string>(tag);
        return IsExistTag(in rootElement, ref path);
    }

    /// <summary>
    /// Example: path ["a","b"] finds child a, drops "a", then looks for b under a. Element returns
    /// only the first child with a given name, so repeated siblings after the first are never
    /// reached. An empty path list fails at path[0] with an out-of-range exception, because nothing
    /// checks the count.
    /// </summary>
    private bool IsExistTag(in XElement element, ref List<string> path) {
        var target = element.Element(path[0]);
        if(target == null) {
            return false;
        }
        if(path.Count > 1) {
            path.RemoveAt(0);
            return IsExistTag(in target, ref path);
        } else {
            return true;
        }
    }

    public int GetInt(string tag, int def) {
        if(xDocument == null || rootElement == null) return def;
        var path = SplitPath(tag);
        return GetInt(in rootElement, ref path, def);
    }

    public int GetInt(string[] tag, int def) {
        if(xDocument == null || rootElement == null) return def;
        var path = new List<string>(tag);
        return GetInt(in rootElement, ref path, def);
    }

    public int GetInt(List<string> tag, int def) {
        if(xDocument == null || rootElement == null) return def;
        var path = new List<string>(tag);
        return GetInt(in rootElement, ref path, def);
    }

    private int GetInt(in XElement element, ref List<string> path, int def) {
        var target = element.Element(path[0]);
        if(target == null) {
            return def;
        }
        if(path.Count > 1) {
            path.RemoveAt(0);
            return GetInt(in target, ref path, def);
        } else {
            // TryParse uses the current culture and integer number styles, so surrounding
            // whitespace is accepted. Value joins all descendant text, so "<n>12</n>" yields 12
            // while "1.5" or "" yields def.
            if(int.TryParse(target.Value, out var result)) {
                return result;
            }
            return def;
        }
    }

    public float GetFloat(string tag, float def) {
        if(xDocument == null || rootElement == null) return def;
        var path = SplitPath(tag);
        return GetFloat(in rootElement, ref path, def);
    }

    public float GetFloat(string[] tag, float def) {
        if(xDocument == null || rootElement == null) return def;
        var path = new List<string>(tag);
        return GetFloat(in rootElement, ref path, def);
    }

    public float GetFloat(List<string> tag, float def) {
        if(xDocument == null || rootElement == null) return def;
        var path = new List<string>(tag);
        return GetFloat(in rootElement, ref path, def);
    }

    private float GetFloat(in XElement element, ref List<string> path, float def) {
        var target = element.Element(path[0]);
        if(target == null) {
            return def;
        }
        if(path.Count > 1) {
            path.RemoveAt(0);
            return GetFloat(in target, ref path, def);
        } else {
            // Parsing follows the current culture, so whether "1.5" or "1,5" parses depends on the
            // thread's culture settings.
            if(float.TryParse(target.Value, out var result)) {
                return result;
            }
            return def;
        }
    }

    public string GetString(string tag, string def) {
        if(xDocument == null || rootElement == null) return def;
        var path = SplitPath(tag);
        return GetString(in rootElement, ref path, def);
    }

    public string GetString(string[] tag, string def) {
        if(xDocument == null || rootElement == null) return def;
        var path = new List<string>(tag);
        return GetString(in rootElement, ref path, def);
    }

    public string GetString(List<string> tag, string def) {
        if(xDocument == null || rootElement == null) return def;
        var path = new List<string>(tag);
        return GetString(in rootElement, ref path, def);
    }

    private string GetString(in XElement element, ref List<string> path, string def) {
        var target = element.Element(path[0]);
        if(target == null) {
            return def;
        }
        if(path.Count > 1) {
            path.RemoveAt(0);
            return GetString(in target, ref path, def);
        } else {
            // An element that is present but empty returns "", not def; def is returned only when
            // some step of the path is missing.
            return target.Value;
        }
    }

    public bool GetBool(string tag, bool def) {
        if(xDocument == null || rootElement == null) return def;
        var path = SplitPath(tag);
        return GetBool(in rootElement, ref path, def);
    }

    public bool GetBool(string[] tag, bool def) {
        if(xDocument == null || rootElement == null) return def;
        var path = new List<string>(tag);
        return GetBool(in rootElement, ref path, def);
    }

    public bool GetBool(List<string> tag, bool def) {
        if(xDocument == null || rootElement == null) return def;
        var path = new List<string>(tag);
        return GetBool(in rootElement, ref path, def);
    }

    private bool GetBool(in XElement element, ref List<string> path, bool def) {
        var target = element.Element(path[0]);
        if(target == null) {
            return def;
        }
        if(path.Count > 1) {
            path.RemoveAt(0);
            return GetBool(in target, ref path, def);
        } else {
            // The comparison ignores case, so "TRUE" and "False" match. Any other text falls
            // through to integer parsing: "0" gives false, "2" or "-1" gives true, and "yes" gives
            // def.
            if(string.Compare(target.Value, "true", true) == 0) {
                return true;
            } else if(string.Compare(target.Value, "false", true) == 0) {
                return false;
            }
            if(int.TryParse(target.Value, out var result)) {
                return result != 0;
            }
            return def;
        }
    }

    public char GetChar(string tag, char def) {
        if(xDocument == null || rootElement == null) return def;
        var path = SplitPath(tag);
        return GetChar(in rootElement, ref path, def);
    }

    public char GetChar(string[] tag, char def) {
        if(xDocument == null || rootElement == null) return def;
        var path = new List<string>(tag);
        return GetChar(in rootElement, ref path, def);
    }

    public char GetChar(List<string> tag, char def) {
        if(xDocument == null || rootElement == null) return def;
        var path = new List<string>(tag);
        return GetChar(in rootElement, ref path, def);
    }

    private char GetChar(in XElement element, ref List<string> path, char def) {
        var target = element.Element(path[0]);
        if(target == null) {
            return def;
        }
        if(path.Count > 1) {
            path.RemoveAt(0);
            return GetChar(in target, ref path, def);
        } else {
            // An empty element gives def; otherwise only the first character is returned, so "xyz"
            // yields 'x'.
            if(target.Value.Length == 0) {
                return def;
            }
            return target.Value[0];
        }
    }

    private List<string> SplitPath(string src) {
        // Split keeps empty pieces: "a//b" gives ["a","","b"], "/items" gives ["","items"], and ""
        // gives [""]. The result therefore always has at least one entry.
        var slices = src.Split('/');
        var path = new List<string>();
        for(var i = 0; i < slices.Length; ++i) {
            path.Add(slices[i]);
        }
        return path;
    }

    public List<string> GetChildTag(string tag) {
        if(xDocument == null || rootElement == null) return new List<string>();
        var path = SplitPath(tag);
        return GetChildTag(in rootElement, ref path);
    }

    public List<string> GetChildTag(string[] tag) {
        if(xDocument == null || rootElement == null) return new List<string>();
        var path = new List<string>(tag);
        return GetChildTag(in rootElement, ref path);
    }

    public List<string> GetChildTag(List<string> tag) {
        if(xDocument == null || rootElement == null) return new List<string>();
        var path = new List<string>(tag);
        return GetChildTag(in rootElement, ref path);
    }

    /// <summary>
    /// An empty segment keeps the current element instead of descending. GetChildTag("") therefore
    /// lists the root's children, and "/items" first stays on the root and then enters items.
    /// </summary>
    private List<string> GetChildTag(in XElement element, ref List<string> path) {
        XElement target;
        if(string.IsNullOrEmpty(path[0])) {
            target = element;
        } else {
            target = element.Element(path[0]);
        }
        if(target == null) {
            return new List<string>();
        }
        if(path.Count > 1) {
            path.RemoveAt(0);
            return GetChildTag(in target, ref path);
        } else {
            var list = new List<string>();
            // Each direct child adds one entry, so repeated child names appear repeatedly, in
            // document order. XName.ToString writes namespaced names in "{namespace}local" form.
            foreach(var n in target.Elements()) {
                list.Add(n.Name.ToString());
            }
            return list;
        }
    }
}
}

/*
 * Loads an emotion-icon table from text read through the file manager and answers placement
 * queries from it. Load clears three in-memory lists and then fills them in turn: size entries (a
 * scale per size plus one shared texture scale), character entries (each pose may pull its offset
 * rows from a second table file) and emoticon entries. GetInfo combines a size entry with an
 * emoticon entry to produce a scaled position, a texture size and the texture name to use.
 * GetOffset looks up an offset by character, pose and emotion. Every lookup is a linear scan that
 * returns the first entry with a matching id or name.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Particle.Cs2Particle {
public class EmotionInfo{
/// <summary>
/// Returns false only when the table text cannot be read. The lists are cleared first, so a failed
/// load leaves them empty instead of keeping the previous table.
/// </summary>
public bool Load(string file)
{
    bool ret = false;

    // Clearing is needed because each Load_ step appends to its list.
    Clear();
    var xml = LoadXml(file);
    if(xml != null)
    {
        Load_Size(xml);
        Load_Ch(xml);
        Load_Emocon(xml);
        ret = true;
    }

    return ret;
}

public void Clear()
{
    eSize.list.Clear();
    eCh.list.Clear();
    eEmocon.list.Clear();
}

/// <summary>
/// Returns false with zeroed outputs if sizeid or name is unknown. All the arithmetic is integer
/// percentages, so each /100 truncates.
/// </summary>
public bool GetInfo(string name, int sizeid, int ox, int oy, out int x, out int y, out int t, out string tex)
{
    x = 0;
    y = 0;
    t = 0;
    tex = "";

    var size = FindSize(sizeid);
    if(size == null)
    {
        return false;
    }
    var emocon = FindEmocon(name);
    if(emocon == null)
    {
        return false;
    }

    // Example: pos.x 40, ox 10 and size scale 50 give (40 + 10) * 50 / 100 = 25.
    x = (emocon.pos.x + ox) * size.scale / 100;
    y = (emocon.pos.y + oy) * size.scale / 100;

    // s is a texture size percentage: the size scale times the shared texscale times the
    // emoticon's own scale. Example: 50 * 80 / 100 = 40, then 40 * 100 / 100 = 40.
    int s = size.scale * eSize.texscale / 100;
    s = s * emocon.scale / 100;
    // When s is below 50 and half is set, the s texture is used and t is doubled (40 gives 80).
    // Otherwise the l texture is used and t equals s.
    if(s < 50 && emocon.tex.half == true)
    {
        t = s * 2;
        tex = emocon.tex.s;
    }
    else
    {
        t = s;
        tex = emocon.tex.l;
    }

    return true;
}

public int GetEmoconCount()
{
    return eEmocon.list.Count;
}

public string GetEmoconName(int idx)
{
    // An index at or past the end returns null.
    if(eEmocon.list.Count <= idx)
    {
        return null;
    }
    return eEmocon.list[idx].name;
}

public string GetEmoconLabel(int idx)
{
    if(eEmocon.list.Count <= idx)
    {
        return null;
    }
    return eEmocon.list[idx].label;
}

public string GetEmoconStopLabel()
{
    return eEmocon.stoplabel;
}

/// <summary>
/// The outputs stay 0,0 when the character, the pose or the emotion id is not found. The first
/// offset row with a matching id wins.
/// </summary>
public void GetOffset(int chid, int poseid, int emoid, out int x, out int y)
{
    x = 0;
    y = 0;
    var pose = FindPose(chid, poseid);
    if(pose != null)
    {
        for(int i = 0; i < pose.offset.list.Count; i++)
        {
            if(pose.offset.list[i].id == emoid)
            {
                x = pose.offset.list[i].pos.x;
                y = pose.offset.list[i].pos.y;
                break;
            }
        }
    }
}

/// <summary>
/// Returns null when the file manager yields no text for this file under the EMOTIONTABLE group.
/// Callers treat null as nothing to load.
/// </summary>
XmlReader LoadXml(string file)
{
    XmlReader xml = null;
    string buf = SingletonClass<global::DalraDor.File.FileManager>.Instance.ReadString("EMOTIONTABLE", file);
    if(buf != null)
    {
        xml = new XmlReader(buf, "document");
    }
    return xml;
}

/// <summary>
/// Reads size/s01, size/s02 and so on. The stack holds the element path: each key is pushed before
/// its read and popped after, so the path must be back at its parent before the next sibling is
/// read.
/// </summary>
void Load_Size(XmlReader xml)
{
    int num = 1;
    var stack = new List<string>();
    stack.Add("size");
    for(;;)
    {
        stack.Add(string.Format("s{0:00}", num));
        var node = new EmotionInfo_Size.Node();
        stack.Add("prefix");
        node.prefix = xml.GetString(stack, "");
        // An empty prefix (the supplied default) marks the end of the numbered entries.
        if(node.prefix == "")
        {
            stack.RemoveAt(stack.Count - 1);
            break;
        }
        stack.RemoveAt(stack.Count - 1);
        stack.Add("id");
        node.id = xml.GetInt(stack, 0);
        stack.RemoveAt(stack.Count - 1);
        stack.Add("scale");
        node.scale = xml.GetInt(stack, 100);
        eSize.list.Add(node);
        stack.RemoveAt(stack.Count - 1);
        stack.RemoveAt(stack.Count - 1);
        ++num;
    }
    // On exit the stack is [size, sNN]. Dropping sNN lets texscale be read as size/texscale, which
    // defaults to 100 percent.
    stack.RemoveAt(stack.Count - 1);
    stack.Add("texscale");
    eSize.texscale = xml.GetInt(stack, 100);
}

/// <summary>
/// Walks ch/c01, ch/c02 and so on until an id reads as -1. Inside each character it walks poses
/// p01, p02 and so on the same way.
/// </summary>
void Load_Ch(XmlReader xml)
{
    int num = 1;
    var stack = new List<string>();
    stack.Add("ch");
    for(;;)
    {
        stack.Add(string.Format("c{0:00}", num));
        var node = new EmotionInfo_Ch.Id();
        stack.Add("id");
        node.id = xml.GetInt(stack, -1);
        stack.RemoveAt(stack.Count - 1);
        if(node.id == -1)
        {
            break;
        }
        int pp_num = 1;
        for(;;)
        {
            EmotionInfo_Ch.Pose pp_node = new EmotionInfo_Ch.Pose();
            stack.Add(string.Format("p{0:00}", pp_num));
            stack.Add("id");
            pp_node.id = xml.GetInt(stack, -1);
            stack.RemoveAt(stack.Count - 1);
            if(pp_node.id == -1)
            {
                stack.RemoveAt(stack.Count - 1);
                break;
            }
            // A pose's table value names another file, whose rows are loaded into the pose's
            // offset list. An empty value leaves the list empty.
            stack.Add("table");
            string p = xml.GetString(stack, "");
            stack.RemoveAt(stack.Count - 1);
            if(p != "")
            {
                Load_Offset(p, pp_node.offset);
            }
            node.pose.Add(pp_node);
            ++pp_num;
            stack.RemoveAt(stack.Count - 1);
        }
        eCh.list.Add(node);
        stack.RemoveAt(stack.Count - 1);
        ++num;
    }
}

/// <summary>
/// The stop label is read from its own fixed path. Entries then run em01, em02 and so on until an
/// id reads as -1. Missing pos values default to 100, scale defaults to -1 and half defaults to
/// false.
/// </summary>
void Load_Emocon(XmlReader xml)
{
    {
        var stack = new List<string>();
        stack.Add("emocon");
        stack.Add("stop");
        stack.Add("label");
        eEmocon.stoplabel = xml.GetString(stack, "");
    }
    int num = 1;
    var stack2 = new List<string>();
    stack2.Add("emocon");
    for(;;)
    {
        var node = new EmotionInfo_Emocon.Node();
        stack2.Add(string.Format("em{0:00}", num));
        stack2.Add("id");
        node.id = xml.GetInt(stack2, -1);
        stack2.RemoveAt(stack2.Count - 1);
        if(node.id == -1)
        {
            break;
        }
        stack2.Add("name");
        node.name = xml.GetString(stack2, "");
        stack2.RemoveAt(stack2.Count - 1);
        stack2.Add("label");
        node.label = xml.GetString(stack2, "");
        stack2.RemoveAt(stack2.Count - 1);
        stack2.Add("pos");
        stack2.Add("x");
        node.pos.x = xml.GetInt(stack2, 100);
        stack2.RemoveAt(stack2.Count - 1);
        stack2.Add("y");
        node.pos.y = xml.GetInt(stack2, 100);
        stack2.RemoveAt(stack2.Count - 1);
        stack2.RemoveAt(stack2.Count - 1);
        stack2.Add("scale");
        node.scale = xml.GetInt(stack2, -1);
        stack2.RemoveAt(stack2.Count - 1);
        stack2.Add("tex");
        stack2.Add("half");
        // half is stored as a number, and any nonzero value counts as true.
        node.tex.half = xml.GetInt(stack2, 0) != 0;
        stack2.RemoveAt(stack2.Count - 1);
        stack2.Add("l");
        node.tex.l = xml.GetString(stack2, "");
        stack2.RemoveAt(stack2.Count - 1);
        stack2.Add("s");
        node.tex.s = xml.GetString(stack2, "");
        stack2.RemoveAt(stack2.Count - 1);
        stack2.RemoveAt(stack2.Count - 1);
        stack2.RemoveAt(stack2.Count - 1);
        eEmocon.list.Add(node);
        ++num;
    }
}

/// <summary>
/// Reads a separate table whose rows sit at top-level em01, em02 and so on. If the file cannot be
/// read, the pose keeps no offsets.
/// </summary>
void Load_Offset(string table, EmotionInfo_Offset offset)
{
    var xml = LoadXml(table);
    if(xml == null)
    {
        return;
    }
    int num = 1;
    var stack = new List<string>();
    for(;;)
    {
        var node = new EmotionInfo_Offset.Node();
        stack.Add(string.Format("em{0:00}", num));
        stack.Add("id");
        node.id = xml.GetInt(stack, -1);
        stack.RemoveAt(stack.Count - 1);
        if(node.id == -1)
        {
            break;
        }
        stack.Add("name");
        node.name = xml.GetString(stack, "");
        stack.RemoveAt(stack.Count - 1);
        stack.Add("offset");
        stack.Add("x");
        node.pos.x = xml.GetInt(stack, 0);
        stack.RemoveAt(stack.Count - 1);
        stack.Add("y");
        node.pos.y = xml.GetInt(stack, 0);
        stack.RemoveAt(stack.Count - 1);
        stack.RemoveAt(stack.Count - 1);
        stack.Add("scale");
        node.scale = xml.GetInt(stack, 100);
        stack.RemoveAt(stack.Count - 1);
        stack.RemoveAt(stack.Count - 1);
        offset.list.Add(node);
        ++num;
    }
}

/// <summary>
/// Each Find method returns the first entry with a matching key, or null. Later entries that repeat
/// an id are never reached.
/// </summary>
EmotionInfo_Size.Node FindSize(int id)
{
    for(int i = 0; i < eSize.list.Count; i++)
    {
        if(eSize.list[i].id == id)
        {
            return eSize.list[i];
        }
    }
    return null;
}

EmotionInfo_Emocon.Node FindEmocon(int id)
{
    for(int i = 0; i < eEmocon.list.Count; i++)
    {
        if(eEmocon.list[i].id == id)
        {
            return eEmocon.list[i];
        }
    }
    return null;
}

EmotionInfo_Emocon.Node FindEmocon(string name)
{
    for(int i = 0; i < eEmocon.list.Count; i++)
    {
        if(eEmocon.list[i].name == name)
        {
            return eEmocon.list[i];
        }
    }
    return null;
}

EmotionInfo_Ch.Id FindChID(int chid)
{
    for(int i = 0; i < eCh.list.Count; i++)
    {
        if(eCh.list[i].id == chid)
        {
            return eCh.list[i];
        }
    }
    return null;
}

/// <summary>
/// Resolves the character first. Returns null if either the character or the pose id is missing.
/// </summary>
EmotionInfo_Ch.Pose FindPose(int chid, int poseid)
{
    var ch = FindChID(chid);
    if(ch == null)
    {
        return null;
    }
    for(int i = 0; i < ch.pose.Count; i++)
    {
        if(ch.pose[i].id == poseid)
        {
            return ch.pose[i];
        }
    }
    return null;
}

/// <summary>
/// Size settings: a scale percentage per entry and one texscale percentage shared by all entries.
/// </summary>
class EmotionInfo_Size
{
    public class Node
    {
        public int id;
        public string prefix;
        public int scale;
    }

    public int texscale;
    public List<Node> list = new List<Node>();
}

class EmotionInfo_Offset
{
    public class Pos
    {
        public int x;
        public int y;
    }

    public class Node
    {
        public int id;
        public string name;
        public Pos pos = new Pos();
        public int scale;
    }

    public List<Node> list = new List<Node>();
}

/// <summary>
/// Character tree: characters by id, each with poses by id, and each pose with its own offset
/// table.
/// </summary>
class EmotionInfo_Ch
{
    public class Pose
    {
        public int id;
        public EmotionInfo_Offset offset = new EmotionInfo_Offset();
    }

    public class Id
    {
        public int id;
        public List<Pose> pose = new List<Pose>();
    }

    public List<Id> list = new List<Id>();
}

/// <summary>
/// Emoticon definitions plus the stop label. tex.l and tex.s are the two texture names that GetInfo
/// chooses between.
/// </summary>
class EmotionInfo_Emocon
{
    public class Pos
    {
        public int x;
        public int y;
    }

    public class Tex
    {
        public bool half;
        public string l;
        public string s;
    }

    public class Node
    {
        public int id;
        public string name;
        public string label;
        public Pos pos = new Pos();
        public int scale;
        public Tex tex = new Tex();
    }

    public string stoplabel;
    public List<Node> list = new List<Node>();
}

private EmotionInfo_Size eSize = new EmotionInfo_Size();
private EmotionInfo_Ch eCh = new EmotionInfo_Ch();
private EmotionInfo_Emocon eEmocon = new EmotionInfo_Emocon();
}
}

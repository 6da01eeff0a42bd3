/*
 * Holds inertia settings read from an ETLib document and gives them protobuf-net contracts.
 * ReadInfo scans the document for eight tag kinds, and for each occurrence of a tag reads rows
 * until the block ends, appending to the matching list or dictionary. Material rows fill
 * materialMid, materialMin or materialMax; inertia_ud and inertia_lr rows give single targets;
 * inertia_lv and inertia_enable build named groups; inertia_dif rows pair a target and a src with
 * two numbers. Nothing is cleared first, so a second ReadInfo call appends to what the first
 * produced.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;
namespace DalraDor.Emote
{
    [ProtoContract]
	public class Inertia
	{
        /// <summary>
        /// One nine-value row from a material, material_min or material_max block; the ProtoMember
        /// numbers follow the column order.
        /// </summary>
        [ProtoContract]
		public class Material
		{
            [ProtoMember(1)]
            public string var;
            [ProtoMember(2)]
            public float mass;
            [ProtoMember(3)]
            public float k;
            [ProtoMember(4)]
            public float reg;
            [ProtoMember(5)]
            public float dt;
            [ProtoMember(6)]
            public float r;
            [ProtoMember(7)]
            public bool rev;
            [ProtoMember(8)]
            public float scale;
            [ProtoMember(9)]
            public float shift;
        }
        /// <summary>
        /// Single-target row from an inertia_ud or inertia_lr block.
        /// </summary>
        [ProtoContract]
        public class Iner
        {
            [ProtoMember(1)]
            public string target;
        }
        /// <summary>
        /// Four-value row from an inertia_dif block: target, src, then pow and max parsed as
        /// floats.
        /// </summary>
        [ProtoContract]
        public class InerDif
        {
            [ProtoMember(1)]
            public string target;
            [ProtoMember(2)]
            public string src;
            [ProtoMember(3)]
            public float pow;
            [ProtoMember(4)]
            public float max;
        }
		/// <summary>
		/// These lists and dictionaries carry no ProtoMember tag, so protobuf-net leaves them out;
		/// only the eight integer index fields are in the contract.
		/// </summary>
		public List<Material> materialMid = new List<Material>();
        public List<Material> materialMin = new List<Material>();
        public List<Material> materialMax = new List<Material>();
        public List<InerDif> inerDif = new List<InerDif>();
        public List<Iner> inerLR = new List<Iner>();
        public List<Iner> inerUD = new List<Iner>();
        [ProtoMember(1)]
        public int materialMidIndex;
        [ProtoMember(2)]
        public int materialMinIndex;
        [ProtoMember(3)]
        public int materialMaxIndex;
        [ProtoMember(4)]
        public int inerLRIndex;
        [ProtoMember(5)]
        public int inerUDIndex;
        [ProtoMember(6)]
        public int inerDifIndex;
        [ProtoMember(7)]
        public int inerLVIndex;
        [ProtoMember(8)]
        public int inerEnableIndex;
        public Dictionary<string, List<string>> inerLV = new Dictionary<string, List<string>>();
        public Dictionary<string, List<string>> inerEnable = new Dictionary<string, List<string>>();

        public void ReadInfo(ETLib et)
        {
            int index;
            int count = 0;
            int i;
            // SearchTag is called with a growing occurrence count, so every material block is read
            // in document order until it returns -1; rows start on the line after the tag and stop
            // where IsBlockEnd is true.
            while ((index = et.SearchTag("material", count)) != -1)
            {
                i = index + 1;
                for (; !et.IsBlockEnd(i); ++i)
                {
                    string[] nodes;
                    et.GetNodeArray(i, out nodes);
                    // Rows with fewer than nine nodes are skipped and extra nodes are ignored. A
                    // row such as arm 1 0.5 0.1 0.016 2 1 1 0 gives var arm, mass 1, k 0.5, reg
                    // 0.1, dt 0.016, r 2, rev true (any nonzero value), scale 1 and shift 0.
                    if (nodes.Length < 9) continue;
                    var val = new Inertia.Material();
                    val.var = nodes[0];
                    // float.Parse and int.Parse use the current culture and throw on text that is
                    // not a number, which stops the whole read.
                    val.mass = float.Parse(nodes[1]);
                    val.k = float.Parse(nodes[2]);
                    val.reg = float.Parse(nodes[3]);
                    val.dt = float.Parse(nodes[4]);
                    val.r = float.Parse(nodes[5]);
                    val.rev = int.Parse(nodes[6]) != 0;
                    val.scale = float.Parse(nodes[7]);
                    val.shift = float.Parse(nodes[8]);
                    materialMid.Add(val);
                }
                ++count;
            }
            count = 0;
            // Same row layout as the material block, collected into materialMin; the next loop
            // does the same for materialMax.
            while ((index = et.SearchTag("material_min", count)) != -1)
            {
                i = index + 1;
                for (; !et.IsBlockEnd(i); ++i)
                {
                    string[] nodes;
                    et.GetNodeArray(i, out nodes);
                    if (nodes.Length < 9) continue;
                    var val = new Inertia.Material();
                    val.var = nodes[0];
                    val.mass = float.Parse(nodes[1]);
                    val.k = float.Parse(nodes[2]);
                    val.reg = float.Parse(nodes[3]);
                    val.dt = float.Parse(nodes[4]);
                    val.r = float.Parse(nodes[5]);
                    val.rev = int.Parse(nodes[6]) != 0;
                    val.scale = float.Parse(nodes[7]);
                    val.shift = float.Parse(nodes[8]);
                    materialMin.Add(val);
                }
                ++count;
            }
            count = 0;
            while ((index = et.SearchTag("material_max", count)) != -1)
            {
                i = index + 1;
                for (; !et.IsBlockEnd(i); ++i)
                {
                    string[] nodes;
                    et.GetNodeArray(i, out nodes);
                    if (nodes.Length < 9) continue;
                    var val = new Inertia.Material();
                    val.var = nodes[0];
                    val.mass = float.Parse(nodes[1]);
                    val.k = float.Parse(nodes[2]);
                    val.reg = float.Parse(nodes[3]);
                    val.dt = float.Parse(nodes[4]);
                    val.r = float.Parse(nodes[5]);
                    val.rev = int.Parse(nodes[6]) != 0;
                    val.scale = float.Parse(nodes[7]);
                    val.shift = float.Parse(nodes[8]);
                    materialMax.Add(val);
                }
                ++count;
            }
            count = 0;
            while ((index = et.SearchTag("inertia_ud", count)) != -1)
            {
                i = index + 1;
                for (; !et.IsBlockEnd(i); ++i)
                {
                    string[] nodes;
                    et.GetNodeArray(i, out nodes);
                    // Only the first node of each nonempty row is kept as a target; the UD blocks
                    // are read before the LR blocks.
                    if (nodes.Length < 1) continue;
                    var val = new Inertia.Iner();
                    val.target = nodes[0];
                    inerUD.Add(val);
                }
                ++count;
            }
            count = 0;
            while ((index = et.SearchTag("inertia_lr", count)) != -1)
            {
                i = index + 1;
                for (; !et.IsBlockEnd(i); ++i)
                {
                    string[] nodes;
                    et.GetNodeArray(i, out nodes);
                    if (nodes.Length < 1) continue;
                    var val = new Inertia.Iner();
                    val.target = nodes[0];
                    inerLR.Add(val);
                }
                ++count;
            }
            count = 0;
            while ((index = et.SearchTag("inertia_lv", count)) != -1)
            {
                i = index + 1;
                // The group list is null until the first pattern row, so plain rows before any
                // pattern row are dropped.
                List<string> list = null;
                for (; !et.IsBlockEnd(i); ++i)
                {
                    string[] nodes;
                    et.GetNodeArray(i, out nodes);

                    if (et.IsPattern(i))
                    {
                        list = null;
                        // The first character of the pattern row's first node is dropped to form
                        // the group name; a name seen again, in this block or a later one, reuses
                        // its existing list and appends to it.
                        var name = nodes[0].Substring(1);
                        if (inerLV.ContainsKey(name))
                        {
                            list = inerLV[name];
                        }
                        else
                        {
                            var dic = new List<string>();
                            inerLV.Add(name, dic);
                            list = inerLV[name];
                        }
                    }
                    else if (nodes.Length != 0 && list != null)
                    {
                        // Each plain row adds its first node to the current group.
                        list.Add(nodes[0]);
                    }
                }
                ++count;
            }
            count = 0;
            // Same grouping as inertia_lv, filling inerEnable.
            while ((index = et.SearchTag("inertia_enable", count)) != -1)
            {
                i = index + 1;
                List<string> list = null;
                for (; !et.IsBlockEnd(i); ++i)
                {
                    string[] nodes;
                    et.GetNodeArray(i, out nodes);

                    if (et.IsPattern(i))
                    {
                        list = null;
                        var name = nodes[0].Substring(1);
                        if (inerEnable.ContainsKey(name))
                        {
                            list = inerEnable[name];
                        }
                        else
                        {
                            var dic = new List<string>();
                            inerEnable.Add(name, dic);
                            list = inerEnable[name];
                        }
                    }
                    else if (nodes.Length != 0 && list != null)
                    {
                        list.Add(nodes[0]);
                    }
                }
                ++count;
            }
            count = 0;
            while ((index = et.SearchTag("inertia_dif", count)) != -1)
            {
                i = index + 1;
                for (; !et.IsBlockEnd(i); ++i)
                {
                    string[] nodes;
                    et.GetNodeArray(i, out nodes);
                    // Rows need at least four nodes; a row eyeL headX 0.5 10 gives target eyeL,
                    // src headX, pow 0.5 and max 10.
                    if (nodes.Length < 4) continue;
                    var val = new Inertia.InerDif();
                    val.target = nodes[0];
                    val.src = nodes[1];
                    val.pow = float.Parse(nodes[2]);
                    val.max = float.Parse(nodes[3]);
                    inerDif.Add(val);
                }
                ++count;
            }
        }
	}
}

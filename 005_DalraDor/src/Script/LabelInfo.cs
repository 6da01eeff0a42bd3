/*
 * Tree of label entries, each with a scene name, a file path and child entries keyed by name,
 * marked for protobuf serialization. FindSubLabel walks the children one name at a time, so [a, b]
 * returns subLabels[a].subLabels[b]. The node it is called on is never matched itself, and any
 * missing name gives null.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace DalraDor.Script {
    [ProtoContract]
    public class LabelInfo {
        [ProtoMember(2)]
        public string SceneName { get; set; }

        [ProtoMember(3)]
        public string FilePath { get; set; }

        [ProtoMember(1)]
        public Dictionary<string, LabelInfo> subLabels { get; set; }

        public LabelInfo (string name, string path) {
            SceneName = name;
            FilePath = path;
            subLabels = new Dictionary<string, LabelInfo>();
        }

        public LabelInfo FindSubLabel (string[] labelNames) {
            if (labelNames == null || labelNames.Length == 0) {
                return null;
            }
            var labels = new List<string>(labelNames);
            // The list enumerator is boxed once into this interface variable, so every recursive
            // call advances the same position.
            IEnumerator<string> enumerator = labels.GetEnumerator();
            enumerator.MoveNext();
            return FindSubLabel(enumerator);
        }

        public LabelInfo FindSubLabel (IEnumerator<string> labelNames) {
            // The enumerator must already be on the first name; on the last match this returns
            // the child that was found.
            if (subLabels.TryGetValue (labelNames.Current, out LabelInfo labelInfo)) {
                if (labelNames.MoveNext()) {
                    return labelInfo.FindSubLabel (labelNames);
                } else {
                    return labelInfo;
                }
            }
            return null;
        }
    }
}

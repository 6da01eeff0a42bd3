/*
 * Sets the x and y of the target's anchor from two parameter values, or from the default status
 * anchor when no parameters are given, and keeps the current z. Initialize applies the value at
 * construction. Update applies it again and then ends at once.
 */
using DalraDor.File;
using DalraDor.Status;
using ProtoBuf;
using UnityEngine;

namespace DalraDor.Motion;

[ProtoBuf.ProtoContract]
public class Motion_base : CsMotionFix
{
    [ProtoBuf.ProtoMember(1)]
    private Vector3 Anchor;

    public Motion_base()
    {
    }

    public Motion_base(CommonVisualStatusSet status, string[] param)
        : base(status, param)
    {
    }

    public override bool Update(float timeSecond, bool terminate)
    {
        Vector3 anchor = TargetStatus.Anchor;
        anchor.x = Anchor.x;
        anchor.y = Anchor.y;
        TargetStatus.Anchor = anchor;
        // Setting IsTerminate before returning makes Update report false after a single call.
        IsTerminate = true;
        return !IsTerminate;
    }

    protected override bool Initialize(string[] param)
    {
        if (param.Length == 0)
        {
            Anchor = DefaultStatus.Anchor;
        }
        else
        {
            // The current anchor is passed as the default, and a length of 2 reads only x and y.
            Anchor = GetParamVector3(TargetStatus.Anchor, param, 0, 2);
        }

        Vector3 anchor = TargetStatus.Anchor;
        anchor.x = Anchor.x;
        anchor.y = Anchor.y;
        TargetStatus.Anchor = anchor;
        return true;
    }

    protected override void Serialize(System.IO.Stream stream)
    {
        Serializer.Serialize(stream, this);
    }

    protected override CsMotion Deserialize(System.IO.Stream stream)
    {
        return Serializer.Deserialize<Motion_base>(stream);
    }

    protected override void Serialize(SerializeBuffer buffer)
    {
        base.Serialize(buffer);
        // Anchor is written as a float array after the base fields. Deserialize and
        // DebugDeserialize read it back from the same position, and the debug text labels it
        // position.
        buffer.Write(VectorExtention.ToArray(Anchor));
    }

    protected override void Deserialize(SerializeBuffer buffer)
    {
        base.Deserialize(buffer);
        Anchor = VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>());
    }

    protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
    {
        base.DebugDeserialize(buffer, text);
        text.Add($"{"position"} : {VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>())}");
    }
}

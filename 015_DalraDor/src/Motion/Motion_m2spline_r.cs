/*
 * Builds as a Motion_spline_r through the base constructor, then marks itself Continue. Its Stream
 * overloads name this type, so protobuf data comes back as this class.
 */
using DalraDor.Status;
using ProtoBuf;

namespace DalraDor.Motion;

[ProtoContract]
public class Motion_m2spline_r : Motion_spline_r
{
    public Motion_m2spline_r()
    {
    }

    public Motion_m2spline_r(CommonVisualStatusSet status, string[] param)
        : base(status, param)
    {
        Type = MotionType.Continue;
    }

    protected override void Serialize(System.IO.Stream stream)
    {
        Serializer.Serialize(stream, this);
    }

    protected override CsMotion Deserialize(System.IO.Stream stream)
    {
        return Serializer.Deserialize<Motion_m2spline_r>(stream);
    }
}

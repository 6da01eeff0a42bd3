/*
 * Base for motions set up entirely in the constructor. The status-taking constructor links the
 * visual set and immediately calls Initialize, which derived classes override to parse params and
 * apply their value; the base Initialize does nothing. Both constructors set Type to OneShot.
 * Dispose runs one last Update with terminate set, then unlinks the target.
 */
using DalraDor.File;
using DalraDor.Status;
using ProtoBuf;

namespace DalraDor.Motion;

[ProtoBuf.ProtoContract]
[ProtoBuf.ProtoInclude(101, typeof(Motion_base))]
[ProtoBuf.ProtoInclude(102, typeof(Motion_blend))]
[ProtoBuf.ProtoInclude(103, typeof(Motion_color))]
[ProtoBuf.ProtoInclude(104, typeof(Motion_disp))]
[ProtoBuf.ProtoInclude(105, typeof(Motion_pos))]
[ProtoBuf.ProtoInclude(106, typeof(Motion_pri))]
[ProtoBuf.ProtoInclude(107, typeof(Motion_rot))]
[ProtoBuf.ProtoInclude(108, typeof(Motion_scale))]
[ProtoBuf.ProtoInclude(109, typeof(Motion_shift))]
public class CsMotionFix : CsMotion
{
    public CsMotionFix()
    {
        Type = MotionType.OneShot;
    }

    public CsMotionFix(CommonVisualStatusSet status, string[] param)
    {
        Type = MotionType.OneShot;
        TargetStatusSet = status;
        Initialize(param);
    }

    public override void Dispose()
    {
        if (TargetStatus != null)
        {
            Update(0f, true);
            TargetStatusSet = null;
        }
    }

    protected virtual bool Initialize(string[] param)
    {
        return false;
    }
}

/*
 * Drives one-shot visual motions that move a target status from its current position along an
 * eased curve or an arc over a fixed duration, and can scale it to suggest depth when positions
 * are 2D. Update advances a shared clock (NowTime) and hands it to the subclass's Lerp, which
 * writes into TargetStatus; End and Dispose force the final pose through Lerp(EndTime).
 * Constructors parse script parameters through Initialize before any Update call. Each type
 * supports two persistence paths: protobuf-net over a Stream, and a manual SerializeBuffer path
 * whose write and read orders must match field for field.
 */
using System.IO;
using DalraDor.Status;
using ProtoBuf;
using UnityEngine;

namespace DalraDor.Motion
{
    /// <summary>
    /// The ProtoInclude numbers identify each subtype in protobuf data, so changing or reusing one
    /// makes previously stored motions deserialize as the wrong type or fail.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(201, typeof(Motion_move))]
    [ProtoInclude(202, typeof(Motion_arc))]
    [ProtoInclude(203, typeof(Motion_mscale))]
    [ProtoInclude(204, typeof(Motion_mrot))]
    [ProtoInclude(205, typeof(Motion_pend))]
    [ProtoInclude(206, typeof(Motion_cfade))]
    [ProtoInclude(207, typeof(Motion_fade))]
    [ProtoInclude(209, typeof(Motion_mbase))]
    [ProtoInclude(210, typeof(Motion_quake))]
    [ProtoInclude(211, typeof(Motion_shake))]
    [ProtoInclude(212, typeof(Motion_spline))]
    [ProtoInclude(213, typeof(Motion_spline_r))]
    [ProtoInclude(214, typeof(Motion_spline_s))]
    [ProtoInclude(250, typeof(CsMotionOneShot_amove))]
    [ProtoInclude(260, typeof(CsMotionOneShot_ascale))]
    [ProtoInclude(270, typeof(CsMotionOneShot_arot))]
    public class CsMotionOneShot : CsMotion
    {
        /// <summary>
        /// When true, termination snaps to EndTime through End(); when false, termination only
        /// clamps the clock and applies one more Lerp.
        /// </summary>
        [ProtoMember(1)]
        protected bool TerminateOnEndPoint = true;

        /// <summary>
        /// Parameterless constructor for deserialization; it sets the motion type but parses no
        /// parameters and assigns no target.
        /// </summary>
        public CsMotionOneShot()
        {
            Type = MotionType.OneShot;
        }

        /// <summary>
        /// The target must be assigned before Initialize runs, because subclass Initialize methods
        /// read TargetStatus.Position.
        /// </summary>
        public CsMotionOneShot(CommonVisualStatusSet status, string[] param)
        {
            Type = MotionType.OneShot;

            TargetStatusSet = status;

            // A parameter failure marks the motion terminated at once, so its first Update returns
            // false.
            if(!Initialize(param))
                IsTerminate = true;
        }

        /// <summary>
        /// Returns true while the motion is still running; a true terminate argument ends it early
        /// regardless of elapsed time.
        /// </summary>
        public override bool Update(float timeSecond, bool terminate = false)
        {
            // On the first call Start() runs and the elapsed time is discarded, so the curve
            // begins exactly at time 0.
            if (!IsStart)
            {
                Start();
                IsStart = true;

                timeSecond = 0f;
            }

            NowTime += timeSecond;

            // The comparison is strict, so NowTime equal to EndTime still runs a normal Lerp; the
            // flag is OR-ed so termination is never undone by a later call.
            IsTerminate |= terminate || EndTime < NowTime;

            if (IsTerminate)
            {
                // Example with EndTime 2 and NowTime 2.1: NowTime becomes 2 and End() applies
                // Lerp(2), the exact end pose.
                if (TerminateOnEndPoint)
                {
                    NowTime = EndTime;
                    End();
                }
                else
                {
                    // An early terminate before EndTime keeps the current time, so the target
                    // stays where it was rather than jumping to the end.
                    if (EndTime < NowTime)
                        NowTime = EndTime;

                    Lerp(NowTime);
                }
            }
            else
            {
                Lerp(NowTime);
            }

            return !IsTerminate;
        }

        /// <summary>
        /// Subclasses compute the pose for a time between 0 and EndTime and apply it to
        /// TargetStatus.
        /// </summary>
        protected virtual void Lerp(float nowTime)
        {
        }

        protected virtual void Start()
        {
        }

        /// <summary>
        /// Subclasses that override End must call this base so the final pose is applied and the
        /// flag set.
        /// </summary>
        protected virtual void End()
        {
            Lerp(EndTime);
            IsTerminate = true;
        }

        /// <summary>
        /// Default accepts any parameters; subclasses return false to reject them.
        /// </summary>
        protected virtual bool Initialize(string[] param)
        {
            return true;
        }

        /// <summary>
        /// Disposing a motion that still has a target snaps it to its end pose first, whatever
        /// TerminateOnEndPoint is.
        /// </summary>
        public override void Dispose()
        {
            if (TargetStatus is null)
                return;

            End();

            TargetStatusSet = null;
        }

        /// <summary>
        /// Base fields are written first, then the flag; Deserialize and DebugDeserialize read in
        /// the same sequence.
        /// </summary>
        protected override void Serialize(File.SerializeBuffer buffer)
        {
            base.Serialize(buffer);
            buffer.Write(TerminateOnEndPoint);
        }

        protected override void Deserialize(File.SerializeBuffer buffer)
        {
            base.Deserialize(buffer);
            TerminateOnEndPoint = buffer.Read<bool>();
        }

        /// <summary>
        /// Consumes the same values as Deserialize but prints them instead of storing them, so it
        /// must stay in step with Serialize or every later value is misread.
        /// </summary>
        protected override void DebugDeserialize(File.SerializeBuffer buffer, File.SaveDebugText text)
        {
            base.DebugDeserialize(buffer, text);

            text.Add($"{strEndPoint} : {buffer.Read<bool>()}");
        }
    }

    /// <summary>
    /// Shared state for the eased moves; the subclasses differ only in the easing curve applied in
    /// Lerp.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(251, typeof(Motion_amovefs))]
    [ProtoInclude(253, typeof(Motion_amovesf))]
    [ProtoInclude(255, typeof(Motion_amovess))]
    public class CsMotionOneShot_amove : CsMotionOneShot
    {
        /// <summary>
        /// Target position captured when the motion is initialized.
        /// </summary>
        [ProtoMember(1)]
        protected Vector3 StartPosition;

        /// <summary>
        /// Full offset from the start to the requested target; each Lerp scales it by a 0-to-1
        /// easing factor per axis.
        /// </summary>
        [ProtoMember(2)]
        protected Vector3 DeltaPosition;

        /// <summary>
        /// Set to zero on initialization and used as the depth reference for projection scaling.
        /// </summary>
        [ProtoMember(3)]
        protected Vector3 EndPosition;

        /// <summary>
        /// Running total of projection scale already added to the target, starting at 1, so each
        /// Lerp adds only the difference from the previous frame.
        /// </summary>
        [ProtoMember(4)]
        protected float EndScale;

        public CsMotionOneShot_amove()
        {
        }

        public CsMotionOneShot_amove(CommonVisualStatusSet status, string[] param) : base(status, param)
        {
        }

        /// <summary>
        /// The write order is Start, End, Delta, which differs from the ProtoMember numbering; the
        /// two read methods must follow this order. EndScale follows, so the running scale total
        /// continues after a load.
        /// </summary>
        protected override void Serialize(File.SerializeBuffer buffer)
        {
            base.Serialize(buffer);

            buffer.Write(StartPosition.ToArray());
            buffer.Write(EndPosition.ToArray());
            buffer.Write(DeltaPosition.ToArray());
            buffer.Write(EndScale);
        }

        protected override void Deserialize(File.SerializeBuffer buffer)
        {
            base.Deserialize(buffer);

            StartPosition = StartPosition.FromArray(buffer.Read<float[]>());
            EndPosition = EndPosition.FromArray(buffer.Read<float[]>());
            DeltaPosition = DeltaPosition.FromArray(buffer.Read<float[]>());
            EndScale = buffer.Read<float>();
        }

        /// <summary>
        /// Reads Start, End, Delta, then EndScale, matching Serialize.
        /// </summary>
        protected override void DebugDeserialize(File.SerializeBuffer buffer, File.SaveDebugText text)
        {
            base.DebugDeserialize(buffer, text);

            text.Add(
                $"{strStartPosition} : {StartPosition.FromArray(buffer.Read<float[]>())}");
            text.Add(
                $"{strEndPosition} : {EndPosition.FromArray(buffer.Read<float[]>())}");
            text.Add(
                $"{strDeltaPosition} : {DeltaPosition.FromArray(buffer.Read<float[]>())}");
            text.Add($"{strEndScale} : {buffer.Read<float>()}");
        }
    }

    /// <summary>
    /// Holds the start, delta and end rotation for eased rotation motions; only persistence is
    /// implemented at this level.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(271, typeof(Motion_arotfs))]
    [ProtoInclude(273, typeof(Motion_arotsf))]
    [ProtoInclude(275, typeof(Motion_arotss))]
    public class CsMotionOneShot_arot : CsMotionOneShot
    {
        [ProtoMember(1)]
        protected Vector3 StartRotate;

        [ProtoMember(2)]
        protected Vector3 DeltaRotate;

        [ProtoMember(3)]
        protected Vector3 EndRotate;

        public CsMotionOneShot_arot()
        {
        }

        public CsMotionOneShot_arot(CommonVisualStatusSet status, string[] param) : base(status, param)
        {
        }

        /// <summary>
        /// Order is Start, End, Delta, unlike the ProtoMember numbering; both read methods depend
        /// on it.
        /// </summary>
        protected override void Serialize(File.SerializeBuffer buffer)
        {
            base.Serialize(buffer);

            buffer.Write(StartRotate.ToArray());
            buffer.Write(EndRotate.ToArray());
            buffer.Write(DeltaRotate.ToArray());
        }

        protected override void Deserialize(File.SerializeBuffer buffer)
        {
            base.Deserialize(buffer);

            StartRotate = StartRotate.FromArray(buffer.Read<float[]>());
            EndRotate = EndRotate.FromArray(buffer.Read<float[]>());
            DeltaRotate = DeltaRotate.FromArray(buffer.Read<float[]>());
        }

        protected override void DebugDeserialize(File.SerializeBuffer buffer, File.SaveDebugText text)
        {
            base.DebugDeserialize(buffer, text);

            text.Add($"{strStartRotate} : {StartRotate.FromArray(buffer.Read<float[]>())}");
            text.Add($"{strEndRotate} : {EndRotate.FromArray(buffer.Read<float[]>())}");
            text.Add($"{strDeltaRotate} : {DeltaRotate.FromArray(buffer.Read<float[]>())}");
        }
    }

    /// <summary>
    /// Holds the start, delta and end scale for eased scale motions; only persistence is
    /// implemented at this level.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(261, typeof(Motion_ascalefs))]
    [ProtoInclude(263, typeof(Motion_ascalesf))]
    [ProtoInclude(265, typeof(Motion_ascaless))]
    public class CsMotionOneShot_ascale : CsMotionOneShot
    {
        [ProtoMember(1)]
        protected Vector3 StartScale;

        [ProtoMember(2)]
        protected Vector3 DeltaScale;

        /// <summary>
        /// Unlike the float EndScale in the move motion, this is a full Vector3 end scale.
        /// </summary>
        [ProtoMember(3)]
        protected Vector3 EndScale;

        public CsMotionOneShot_ascale()
        {
        }

        public CsMotionOneShot_ascale(CommonVisualStatusSet status, string[] param) : base(status, param)
        {
        }

        /// <summary>
        /// Written as Start, End, Delta; Deserialize and DebugDeserialize follow the same order.
        /// </summary>
        protected override void Serialize(File.SerializeBuffer buffer)
        {
            base.Serialize(buffer);

            buffer.Write(StartScale.ToArray());
            buffer.Write(EndScale.ToArray());
            buffer.Write(DeltaScale.ToArray());
        }

        protected override void Deserialize(File.SerializeBuffer buffer)
        {
            base.Deserialize(buffer);

            StartScale = StartScale.FromArray(buffer.Read<float[]>());
            EndScale = EndScale.FromArray(buffer.Read<float[]>());
            DeltaScale = DeltaScale.FromArray(buffer.Read<float[]>());
        }

        protected override void DebugDeserialize(File.SerializeBuffer buffer, File.SaveDebugText text)
        {
            base.DebugDeserialize(buffer, text);

            text.Add($"{strStartScale} : {StartScale.FromArray(buffer.Read<float[]>())}");
            text.Add($"{strEndScale} : {EndScale.FromArray(buffer.Read<float[]>())}");
            text.Add($"{strDeltaScale} : {DeltaScale.FromArray(buffer.Read<float[]>())}");
        }
    }

    /// <summary>
    /// Eased move whose speed is highest at the start and falls to zero at the end.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(252, typeof(Motion_amovefsp))]
    [ProtoInclude(351, typeof(Motion_m2amovefs))]
    public class Motion_amovefs : CsMotionOneShot_amove
    {
        public Motion_amovefs()
        {
        }

        public Motion_amovefs(CommonVisualStatusSet status, string[] param) : base(status, param)
        {
        }

        /// <summary>
        /// Each axis maps time through a quarter cosine or sine wave that rises from 0 to 1, then
        /// multiplies by DeltaPosition; at time 0.5 the factor is cos(pi/4), about 0.707, so 70.7%
        /// of the distance is covered.
        /// </summary>
        protected override void Lerp(float nowTime)
        {
            float f, a, b;
            // Initialize guarantees EndTime is non-zero, and Update keeps nowTime within EndTime,
            // so the ratio stays within 0 to 1.
            var time = nowTime / EndTime;

            a = Mathf.PI * 0.5f;
            b = 0f;

            f = Mathf.Lerp(a, b, time);


            Vector3 pos;
            pos.x = (Mathf.Cos(f) - Mathf.Cos(a)) * DeltaPosition.x;

            // The y axis uses -(sin f - sin pi) over pi to 1.5pi, which gives the same 0-to-1
            // shape as the x axis, so a positive delta moves positively.
            a = Mathf.PI;
            b = Mathf.PI * 1.5f;

            f = Mathf.Lerp(a, b, time);

            pos.y = (-(Mathf.Sin(f) - Mathf.Sin(a))) * DeltaPosition.y;


            a = Mathf.PI * 0.5f;
            b = 0f;

            f = Mathf.Lerp(a, b, time);

            pos.z = (Mathf.Cos(f) - Mathf.Cos(a)) * DeltaPosition.z;

            // Without 3D positions, depth is shown only as scale: z is dropped from the position
            // and the projection scale change is applied to x and y scale.
            if (!TargetStatusSet.IsPosition3D)
            {
                // Only the change since the previous call is added; with EndScale starting at 1,
                // the first call adds the projection scale minus 1, and EndScale then holds the
                // last projection value.
                var scale = GetProjectionScale(pos.z - EndPosition.z) - EndScale;

                pos.z = 0;
                TargetStatus.Position += pos;

                var s = new Vector3(scale, scale, 0f);

                TargetStatus.Scale += s;
                EndScale += scale;
            }
            else
            {
                TargetStatus.Position += pos;
            }
        }

        /// <summary>
        /// Expects a time in param[0] and target coordinates from index 1 onward; fewer than two
        /// parameters or an unreadable time rejects the motion.
        /// </summary>
        protected override bool Initialize(string[] param)
        {
            if (param.Length < 2)
                return false;

            if (!CalculateParamTime(param[0], out EndTime))
                return false;

            // A zero duration is replaced by a small positive value so the division in Lerp never
            // divides by zero.
            if (EndTime == 0f)
                EndTime = 0.016666668f;

            // The start is taken from the target at construction time, not when the motion first
            // updates.
            StartPosition = TargetStatus.Position;
            var pos = GetParamVector3(StartPosition, param, 1, 3);

            DeltaPosition = pos - StartPosition;
            EndPosition = Vector3.zero;
            EndScale = 1f;

            return true;
        }

        protected override void End()
        {
            base.End();
        }

        /// <summary>
        /// Each concrete class overrides both stream methods so protobuf-net writes and reads its
        /// own type, including its ProtoInclude subtypes.
        /// </summary>
        protected override void Serialize(Stream stream)
        {
            Serializer.Serialize(stream, this);
        }

        protected override CsMotion Deserialize(Stream stream)
        {
            return Serializer.Deserialize<Motion_amovefs>(stream);
        }
    }

    /// <summary>
    /// Same curve as its base, but termination leaves the target at its current point instead of
    /// snapping to the end.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(352, typeof(Motion_m2amovefsp))]
    public class Motion_amovefsp : Motion_amovefs
    {
        public Motion_amovefsp()
        {
        }

        public Motion_amovefsp(CommonVisualStatusSet status, string[] param) : base(status, param)
        {
            // Set after the base constructor has parsed the parameters; it only affects how Update
            // handles termination.
            TerminateOnEndPoint = false;
        }

        protected override void Serialize(Stream stream)
        {
            Serializer.Serialize(stream, this);
        }

        protected override CsMotion Deserialize(Stream stream)
        {
            return Serializer.Deserialize<Motion_amovefsp>(stream);
        }
    }

    /// <summary>
    /// Eased move that starts at zero speed and is fastest at the end.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(254, typeof(Motion_amovesfp))]
    [ProtoInclude(353, typeof(Motion_m2amovesf))]
    public class Motion_amovesf : CsMotionOneShot_amove
    {
        public Motion_amovesf()
        {
        }

        public Motion_amovesf(CommonVisualStatusSet status, string[] param) : base(status, param)
        {
        }

        /// <summary>
        /// Angles run from pi to pi/2 (and pi/2 to pi for y), so the factor is 1 + cos f; at time
        /// 0.5 that is 1 - 0.707, about 0.293, so 29.3% of the distance is covered.
        /// </summary>
        protected override void Lerp(float nowTime)
        {
            float f, a, b;
            var time = nowTime / EndTime;

            a = Mathf.PI;
            b = Mathf.PI * 0.5f;

            f = Mathf.Lerp(a, b, time);

            Vector3 pos;
            pos.x = (Mathf.Cos(f) - Mathf.Cos(a)) * DeltaPosition.x;

            a = Mathf.PI * 0.5f;
            b = Mathf.PI;

            f = Mathf.Lerp(a, b, time);

            pos.y = (-(Mathf.Sin(f) - Mathf.Sin(a))) * DeltaPosition.y;

            a = Mathf.PI;
            b = Mathf.PI * 0.5f;

            f = Mathf.Lerp(a, b, time);

            pos.z = (Mathf.Cos(f) - Mathf.Cos(a)) * DeltaPosition.z;

            if (!TargetStatusSet.IsPosition3D)
            {
                var scale = GetProjectionScale(pos.z - EndPosition.z) - EndScale;

                pos.z = 0;
                TargetStatus.Position += pos;

                var s = new Vector3(scale, scale, 0f);

                TargetStatus.Scale += s;
                EndScale += scale;
            }
            else
            {
                TargetStatus.Position += pos;
            }
        }

        /// <summary>
        /// Same parameter layout and defaults as the fast-start move: time, then target
        /// coordinates.
        /// </summary>
        protected override bool Initialize(string[] param)
        {
            if (param.Length < 2)
                return false;

            if (!CalculateParamTime(param[0], out EndTime))
                return false;

            if (EndTime == 0f)
                EndTime = 0.016666668f;

            StartPosition = TargetStatus.Position;
            var pos = GetParamVector3(StartPosition, param, 1, 3);

            DeltaPosition = pos - StartPosition;
            EndPosition = Vector3.zero;
            EndScale = 1f;

            return true;
        }

        protected override void Serialize(Stream stream)
        {
            Serializer.Serialize(stream, this);
        }

        protected override CsMotion Deserialize(Stream stream)
        {
            return Serializer.Deserialize<Motion_amovesf>(stream);
        }
    }

    /// <summary>
    /// Slow-start move whose termination does not snap to the end point.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(354, typeof(Motion_m2amovesfp))]
    public class Motion_amovesfp : Motion_amovesf
    {
        public Motion_amovesfp()
        {
        }

        public Motion_amovesfp(CommonVisualStatusSet status, string[] param) : base(status, param)
        {
            TerminateOnEndPoint = false;
        }

        protected override void Serialize(Stream stream)
        {
            Serializer.Serialize(stream, this);
        }

        protected override CsMotion Deserialize(Stream stream)
        {
            return Serializer.Deserialize<Motion_amovesfp>(stream);
        }
    }

    /// <summary>
    /// Eased move that starts and ends at zero speed, fastest at the midpoint.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(256, typeof(Motion_amovessp))]
    [ProtoInclude(355, typeof(Motion_m2amovess))]
    public class Motion_amovess : CsMotionOneShot_amove
    {
        public Motion_amovess()
        {
        }

        public Motion_amovess(CommonVisualStatusSet status, string[] param) : base(status, param)
        {
        }

        /// <summary>
        /// Each axis sweeps a half wave, so the raw factor runs from 0 to 2 and is halved; at time
        /// 0.5 the x factor is (cos(pi/2) + 1) * 0.5 = 0.5, exactly halfway.
        /// </summary>
        protected override void Lerp(float nowTime)
        {
            float f, a, b;
            var time = nowTime / EndTime;

            a = Mathf.PI;
            b = 0f;

            f = Mathf.Lerp(a, b, time);

            Vector3 pos;
            pos.x = (Mathf.Cos(f) - Mathf.Cos(a)) * DeltaPosition.x * 0.5f;

            a = Mathf.PI * 0.5f;
            b = Mathf.PI * 1.5f;

            f = Mathf.Lerp(a, b, time);

            pos.y = (-(Mathf.Sin(f) - Mathf.Sin(a))) * DeltaPosition.y * 0.5f;

            a = Mathf.PI;
            b = 0f;

            f = Mathf.Lerp(a, b, time);

            pos.z = (Mathf.Cos(f) - Mathf.Cos(a)) * DeltaPosition.z * 0.5f;

            if (!TargetStatusSet.IsPosition3D)
            {
                var scale = GetProjectionScale(pos.z - EndPosition.z) - EndScale;

                pos.z = 0;
                TargetStatus.Position += pos;

                var s = new Vector3(scale, scale, 0f);

                TargetStatus.Scale += s;
                EndScale += scale;
            }
            else
            {
                TargetStatus.Position += pos;
            }
        }

        /// <summary>
        /// Same parameter layout and defaults as the other eased moves.
        /// </summary>
        protected override bool Initialize(string[] param)
        {
            if (param.Length < 2)
                return false;

            if (!CalculateParamTime(param[0], out EndTime))
                return false;

            if (EndTime == 0f)
                EndTime = 0.016666668f;

            StartPosition = TargetStatus.Position;
            var pos = GetParamVector3(StartPosition, param, 1, 3);

            DeltaPosition = pos - StartPosition;
            EndPosition = Vector3.zero;
            EndScale = 1f;

            return true;
        }

        protected override void Serialize(Stream stream)
        {
            Serializer.Serialize(stream, this);
        }

        protected override CsMotion Deserialize(Stream stream)
        {
            return Serializer.Deserialize<Motion_amovess>(stream);
        }
    }

    /// <summary>
    /// Ease-in-out move whose termination does not snap to the end point.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(356, typeof(Motion_m2amovessp))]
    public class Motion_amovessp : Motion_amovess
    {
        public Motion_amovessp()
        {
        }

        public Motion_amovessp(CommonVisualStatusSet status, string[] param) : base(status, param)
        {
            TerminateOnEndPoint = false;
        }

        protected override void Serialize(Stream stream)
        {
            Serializer.Serialize(stream, this);
        }

        protected override CsMotion Deserialize(Stream stream)
        {
            return Serializer.Deserialize<Motion_amovessp>(stream);
        }
    }

    /// <summary>
    /// Moves the target along an elliptical arc whose per-axis radii and angle range come from the
    /// parameters, measured relative to the starting angle.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(302, typeof(Motion_m2arc))]
    public class Motion_arc : CsMotionOneShot
    {
        // 開始位置
        [ProtoMember(1)]
        private Vector3 StartPosition;

        // 終点位置
        [ProtoMember(2)]
        private Vector3 EndPosition;

        // 各軸の半径
        [ProtoMember(3)]
        private Vector3 Radius;

        // 開始角
        [ProtoMember(4)]
        private float StartAngle;

        // 終了角
        [ProtoMember(5)]
        private float EndAngle;

        // 終了位置のスケール
        [ProtoMember(6)]
        private float EndScale;

        public Motion_arc()
        {
        }

        public Motion_arc(CommonVisualStatusSet status, string[] param) : base(status, param)
        {
        }

        /// <summary>
        /// The angle advances linearly with time; each axis offset is the radius times how far the
        /// cosine or sine has moved from its value at StartAngle.
        /// </summary>
        protected override void Lerp(float nowTime)
        {
            // This equals nowTime; t is the fraction of the duration elapsed.
            var diffTime = EndTime - (EndTime - nowTime);

            float t;
            // Guards the division; Initialize already replaces a zero EndTime, so this covers
            // instances that were not initialized through it.
            if (EndTime == 0f)
                t = 1f;
            else
                t = diffTime / EndTime;

            // Example: StartAngle 0, EndAngle pi/2, t 0.5 gives pi/4.
            var currentAngle = (EndAngle - StartAngle) * t + StartAngle;

            // With Radius (100, 100, 0), StartAngle 0 and the angle at pi/2, x is 100 * (0 - 1) =
            // -100 and y is -100 * (1 - 0) = -100; z follows the cosine like x.
            var pos = Radius;
            pos.x *= Mathf.Cos(currentAngle) - Mathf.Cos(StartAngle);
            pos.y *= -(Mathf.Sin(currentAngle) - Mathf.Sin(StartAngle));
            pos.z *= Mathf.Cos(currentAngle) - Mathf.Cos(StartAngle);

            // Same 2D depth handling as the eased moves: z is dropped and its projection scale
            // change is applied incrementally.
            if (!TargetStatusSet.IsPosition3D)
            {
                var scale = GetProjectionScale(pos.z - EndPosition.z) - EndScale;

                pos.z = 0;
                TargetStatus.Position += pos;

                var s = new Vector3(scale, scale, 0f);

                TargetStatus.Scale += s;
                EndScale += scale;
            }
            else
            {
                TargetStatus.Position += pos;
            }
        }

        /// <summary>
        /// Requires time, start angle, end angle and x radius; y and z radii are optional.
        /// </summary>
        protected override bool Initialize(string[] param)
        {
            var paraLen = param.Length;
            if (paraLen < 4)
                return false;

            if (!CalculateParamTime(param[0], out EndTime))
                return false;

            if (EndTime == 0f)
                EndTime = 0.016666668f;

            // Unsupplied radii stay zero, so those axes do not move.
            Radius.y = 0;
            Radius.z = 0;

            StartPosition = TargetStatus.Position;
            // Angles are converted with ToRadian because Lerp passes them straight to Mathf.Cos
            // and Mathf.Sin.
            StartAngle = CalculateParamFloatAt(0f, param[1]) * ToRadian;
            EndAngle = CalculateParamFloatAt(0f, param[2]) * ToRadian;
            Radius.x = CalculateParamFloatAt(0f, param[3]);

            if (paraLen >= 5)
                Radius.y = CalculateParamFloatAt(0f, param[4]);

            if (paraLen >= 6)
                Radius.z = CalculateParamFloatAt(0f, param[5]);

            EndPosition = Vector3.zero;
            EndScale = 1f;

            return true;
        }

        protected override void Serialize(Stream stream)
        {
            Serializer.Serialize(stream, this);
        }

        protected override CsMotion Deserialize(Stream stream)
        {
            return Serializer.Deserialize<Motion_arc>(stream);
        }

        /// <summary>
        /// Writes the arc state after the base fields in declaration order; the two read methods
        /// follow the same order.
        /// </summary>
        protected override void Serialize(File.SerializeBuffer buffer)
        {
            base.Serialize(buffer);

            buffer.Write(StartPosition.ToArray());
            buffer.Write(EndPosition.ToArray());
            buffer.Write(Radius.ToArray());
            buffer.Write(StartAngle);
            buffer.Write(EndAngle);
            buffer.Write(EndScale);
        }

        protected override void Deserialize(File.SerializeBuffer buffer)
        {
            base.Deserialize(buffer);

            StartPosition = StartPosition.FromArray(buffer.Read<float[]>());
            EndPosition = EndPosition.FromArray(buffer.Read<float[]>());
            Radius = Radius.FromArray(buffer.Read<float[]>());
            StartAngle = buffer.Read<float>();
            EndAngle = buffer.Read<float>();
            EndScale = buffer.Read<float>();
        }

        /// <summary>
        /// Prints the values in the order Serialize writes them, without storing them.
        /// </summary>
        protected override void DebugDeserialize(File.SerializeBuffer buffer, File.SaveDebugText text)
        {
            base.DebugDeserialize(buffer, text);

            text.Add($"{strStartPosition} : {StartPosition.FromArray(buffer.Read<float[]>())}");
            text.Add($"{strEndPosition} : {EndPosition.FromArray(buffer.Read<float[]>())}");
            text.Add($"{strRadius} : {Radius.FromArray(buffer.Read<float[]>())}");
            text.Add($"{strStartAngle} : {buffer.Read<float>()}");
            text.Add($"{strEndAngle} : {buffer.Read<float>()}");
            text.Add($"{strEndScale} : {buffer.Read<float>()}");
        }
    }
}

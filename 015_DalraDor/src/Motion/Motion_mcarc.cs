/*
 * Loop motion that moves the target along an elliptical arc, sweeping from a start angle to an end
 * angle once per period and then starting over. Initialize reads the period, the two angles in
 * degrees and one to three radii; Lerp turns the wrapped elapsed time into an angle and the angle
 * into an offset measured from the point on the ellipse at the start angle. That offset is added
 * to the target's position on each call and also summed into LastPosition.
 */
using System.IO;
using DalraDor.File;
using DalraDor.Status;
using UnityEngine;
using ProtoBuf;

namespace DalraDor.Motion
{
	/// <summary>
	/// 図形パターンで円形に移動します
	/// </summary>
	[ProtoContract]
    public class Motion_mcarc : CsMotionLoop
    {
		[ProtoMember(1)]
        //移動開始した位置
        private Vector3 StartPosition;

		[ProtoMember(2)]
		//回転半径
		private Vector3 Radius;

		[ProtoMember(3)]
		//開始位置の角度
		private float AngleStart;

		[ProtoMember(4)]
		//終了位置の角度
		private float AngleEnd;

		[ProtoMember(5)]
		//最後に描画した座標
		private Vector3 LastPosition;


        public Motion_mcarc() : base()
        {
        }

        public Motion_mcarc(CommonVisualStatusSet status, string[] param)
            : base(status, param)
        { }

        protected override void Lerp(float nowTime)
        {
            nowTime = CsMotion.Modulo(nowTime, EndTime);

            // The rate is forced to 1 when EndTime is zero, which avoids a division by zero.
            float rate = ((EndTime == 0) ? 1 : nowTime / EndTime);
            // Linear in time: with AngleStart 0, AngleEnd π and rate 0.5 the angle is π/2.
            float nowAngle = (AngleEnd - AngleStart) * rate + AngleStart;
            
			// 楕円を求める計算
			// x = RX * (COS(nowAngle) - COS(AngleStart))
			// y = RY * -(SIN(nowAngle) - SIN(AngleStart))
			// z = RZ * (COS(nowAngle) - COS(AngleStart))

			var moveValue = Radius;
            // Continuing that example with Radius (100, 50, 0): x = 100 * (cos π/2 - cos 0) = -100
            // and y = 50 * -(sin π/2 - sin 0) = -50; at rate 0 the offset is zero on every axis.
            moveValue.x *= Mathf.Cos(nowAngle) - Mathf.Cos(AngleStart);
            moveValue.y *= -(Mathf.Sin(nowAngle) - Mathf.Sin(AngleStart));
            moveValue.z *= Mathf.Cos(nowAngle) - Mathf.Cos(AngleStart);
			var moveValueSubd = moveValue;
            
            TargetStatus.Position += moveValueSubd;
            LastPosition += moveValueSubd;
        }

        protected override bool Initialize(string[] param)
        {
            int paramLength = param.Length;

            // Fewer than four parameters (time, start angle, end angle, x radius) make Initialize
            // fail, which terminates the motion in the constructor.
            if (paramLength < 4)
                return false;

            if (!CalculateParamTime(param[0], out EndTime))
                return false;

            // The y and z radii default to 0, so a motion given only an x radius moves along x
            // only.
            Radius.y = 0;
            Radius.z = 0;
            StartPosition = TargetStatus.Position;

            ////角度をラジアンに変換する
            ////AngleEnd - AngleStartの数値がそのまま角度になるように

            AngleStart = CalculateParamFloatAt(0, param[1]) * ToRadian;
            AngleEnd = CalculateParamFloatAt(0, param[2]) * ToRadian;

            Radius.x = CalculateParamFloatAt(0, param[3]);

            if (paramLength >= 5)
                Radius.y = CalculateParamFloatAt(0, param[4]);

            if (paramLength >= 6)
                Radius.z = CalculateParamFloatAt(0, param[5]);

			// LastPosition starts at zero and collects every offset Lerp adds.
			LastPosition = Vector3.zero;

            return true;
        }

        protected override void Serialize(Stream stream)
        {
            ProtoBuf.Serializer.Serialize(stream, this);
        }

        protected override CsMotion Deserialize(Stream stream)
        {
            return ProtoBuf.Serializer.Deserialize<Motion_mcarc>(stream);
        }

        protected override void Serialize(SerializeBuffer buffer)
        {
            // Write order is StartPosition, Radius, AngleStart, AngleEnd, LastPosition;
            // Deserialize reads back in the same order.
            base.Serialize(buffer);
            buffer.Write(StartPosition.ToArray());
            buffer.Write(Radius.ToArray());

            buffer.Write(AngleStart);
            buffer.Write(AngleEnd);
            buffer.Write(LastPosition.ToArray());
        }

        protected override void Deserialize(SerializeBuffer buffer)
        {
            base.Deserialize(buffer);
            StartPosition = VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>());
            Radius = VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>());

            AngleStart = buffer.Read<float>();
            AngleEnd = buffer.Read<float>();
            LastPosition = VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>());
        }
    }
}

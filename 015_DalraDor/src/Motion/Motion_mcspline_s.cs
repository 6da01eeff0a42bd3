/*
 * Scales a visual status along a cubic spline whose values are stored as offsets from the starting
 * scale. Initialize hands the spline reader the scale multiplied by 100 and multiplies the
 * returned knot values by 0.01. Lerp wraps time past EndTime, finds the segment, evaluates the
 * cubic per axis and adds the result to the scale. Binary data is written as start, end and spline
 * array, and must be read back in that order.
 */
using System.IO;
using ProtoBuf;
using UnityEngine;
using DalraDor.File;
using DalraDor.Status;

namespace DalraDor.Motion
{
	[ProtoContract]
	public class Motion_mcspline_s : CsMotionLoop
	{
		[ProtoMember(1)]
		ParamSpline[] splineData;
		[ProtoMember(2)]
		Vector3 StartScale;
		[ProtoMember(3)]
		Vector3 EndScale;

		// -------------------------------------------------
		// コンストラクタ
		// -------------------------------------------------
		public Motion_mcspline_s()
		{
		}
		public Motion_mcspline_s(CommonVisualStatusSet status, string[] param) : base(status, param)
		{
		}
		protected override void Lerp(float nowTime)
		{
			int SPLNNUM = splineData.Length;
			if (nowTime >= this.EndTime) {
				// With an even count such as 4 knots, the middle index is (4-1)/2 = 1.
				nowTime = CsMotion.Modulo(nowTime, this.splineData[(SPLNNUM - 1) / 2].x[0]);
				nowTime += this.splineData[(SPLNNUM - 1) / 2].x[0];
			}
			int i;
			for (i = 0; i < splineData.Length; i++) {
				if (nowTime < splineData[i].x[0]) {
					break;
				}
			}
			// A time at or past the last knot is clamped there and evaluated with X = 0.
			if (i >= splineData.Length) {
				i = splineData.Length;
				nowTime = splineData[splineData.Length - 1].x[0];
			}

			if (i > 0) {
				i--;
			}

			float X = nowTime - this.splineData[i].x[0];
			float XX = X * X;
			float XXX = X * X * X;

			Vector3 vector;
			// 座標
			vector.x = this.splineData[i].y[0] + this.splineData[i].b[0] * X + this.splineData[i].c[0] * XX + this.splineData[i].d[0] * XXX;
			vector.y = this.splineData[i].y[1] + this.splineData[i].b[1] * X + this.splineData[i].c[1] * XX + this.splineData[i].d[1] * XXX;
			vector.z = this.splineData[i].y[2] + this.splineData[i].b[2] * X + this.splineData[i].c[2] * XX + this.splineData[i].d[2] * XXX;
			Vector3 scale = vector;

			// Added to the scale the player has just reset to its start, so the result is start
			// scale plus curve value.
			TargetStatus.Scale += scale;
			this.EndScale += scale;
		}
		protected override bool Initialize(string[] param)
		{
			if (param.Length == 0) {
				return false;
			}
			this.StartScale = TargetStatus.Scale;
			// The current scale is passed ×100, matching the 0.01 factor applied to the knots
			// below.
			Vector3 a = TargetStatus.Scale; a *= 100;
			// 引数を取得する
			splineData = this.GetSplineDataForOneshot(param, a);
			for (int i = 1; i < splineData.Length; i++) {
				// Worked example: start scale 1 and a knot value of 150 give 1.5, then an offset
				// of 0.5.
				splineData[i].y[0] *= 0.01f;
				splineData[i].y[1] *= 0.01f;
				splineData[i].y[2] *= 0.01f;
				splineData[i].y[0] -= this.StartScale.x;
				splineData[i].y[1] -= this.StartScale.y;
				splineData[i].y[2] -= this.StartScale.z;
			}

			CsMotion.Spline(ref splineData);

			// EndTime is the last knot's time, taken after Spline has run.
			this.EndTime = splineData[splineData.Length - 1].x[0];
			this.EndScale = Vector3.zero;

			return true;
		}
		protected override void Serialize (Stream stream)
		{
			Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize (Stream stream)
		{
			return Serializer.Deserialize<Motion_mcspline_s>(stream);
		}

		// バイナリシリアイズ
		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);
			buffer.Write(StartScale.ToArray());
			buffer.Write(EndScale.ToArray());
			buffer.Write(splineData);
		}

		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			StartScale = new Vector3().FromArray(buffer.Read<float[]>());
			EndScale = new Vector3().FromArray(buffer.Read<float[]>());
			splineData = buffer.Read<ParamSpline[]>();
		}

		//デバッグ用デシリアライズ
		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add(string.Format("{0} : {1}", strStartScale, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strEndScale, new Vector3().FromArray(buffer.Read<float[]>())));
			// Consumed only to keep the buffer in step; its contents are not logged.
			buffer.Read<ParamSpline[]>();
			text.Add("spline params");
		}
	}
}

/*
 * Animates a visual's scale along a cubic spline. Initialize turns the parameters into spline
 * knots, makes every knot after the first an offset from the starting scale, runs the spline
 * calculation and takes the last knot's time as EndTime. Lerp finds the segment for the current
 * time, evaluates its cubic per axis and adds the result to the target scale and to EndScale. The
 * motion can be saved as protobuf members or through a SerializeBuffer, and Motion_m2spline_s is
 * registered as a protobuf subtype.
 */
using System.IO;
using DalraDor.Status;
using DalraDor.File;
using ProtoBuf;
using UnityEngine;

namespace DalraDor.Motion
{
	/// <summary>
	/// スケールのスプライン補間
	/// </summary>
	[ProtoContract]
	[ProtoInclude(314, typeof(Motion_m2spline_s))]
	public class Motion_spline_s : CsMotionOneShot
	{
		#region SerializeParam
		/// <summary>
		/// The protobuf member numbers identify these fields in saved data.
		/// </summary>
		[ProtoMember(1)]
		private ParamSpline[] splineData = null;

		[ProtoMember(2)]
		private Vector3 StartScale;

		[ProtoMember(3)]
		private Vector3 EndScale;
		#endregion -- SerializeParam --

		public Motion_spline_s() { }
		public Motion_spline_s(CommonVisualStatusSet status, string[] param) : base(status, param) { }


		protected override void Lerp(float nowTime)
		{
			// 現在時刻の取得
			int idx = 0;
			// Stops at the first knot whose time is later than nowTime, and the step back below
			// picks the segment that starts at or before it. Example with knots at 0 and 1 and
			// nowTime 0.5: the loop stops at index 1, so segment 0 is used with dx 0.5. Before the
			// first knot, segment 0 is used with a negative dx.
			while (idx < splineData.Length)
			{
				if (nowTime < splineData[idx].x[0])
					break; // 現在の秒数とテーブルの秒数が一致したらフレームとフレーム間のパラメーターの位置を検出
				++idx;
			}
			// Past the last knot, time is clamped to that knot and the last segment is used.
			if (idx >= splineData.Length) // 最後の命令にくっついてたら最後の値を参照する
			{
				idx = splineData.Length;
				nowTime = splineData[(splineData.Length - 1)].x[0];
			}
			if (idx > 0) idx--;

			// 補正値を取得(src)
			{
				var dx = (nowTime - splineData[idx].x[0]);
				var dx2 = dx * dx;
				var dx3 = dx * dx * dx;

				Vector3 v = new Vector3();
				// Each axis evaluates y + b·dx + c·dx² + d·dx³ for the chosen segment.
				v.x = splineData[idx].y[0] + splineData[idx].b[0] * dx + splineData[idx].c[0] * dx2 + splineData[idx].d[0] * dx3;
				v.y = splineData[idx].y[1] + splineData[idx].b[1] * dx + splineData[idx].c[1] * dx2 + splineData[idx].d[1] * dx3;
				v.z = splineData[idx].y[2] + splineData[idx].b[2] * dx + splineData[idx].c[2] * dx2 + splineData[idx].d[2] * dx3;

				// 補正値を反映
				TargetStatus.Scale += v;
				// The value is added to the current scale rather than assigned; EndScale
				// accumulates the same amounts from zero.
				EndScale += v;
			}
		}

		/// <summary>
		/// モーションのパラメータで初期化する
		/// </summary>
		/// <param name="param">ロードした時に使われるパラメーター列</param>
		protected override bool Initialize(string[] param)
		{
			// An empty parameter list fails initialization.
			if (param.Length == 0) return false;

			StartScale = TargetStatus.Scale;

			{
				Vector3 addWork = TargetStatus.Scale;
				// The current scale is passed to the spline builder multiplied by 100.
				addWork = addWork * 100.0f;

				// スプレッド
				splineData = GetSplineDataForOneshot(param, addWork);

				// 差分にして終点ベースにして使えるようにする
				for (int i = 1; i < splineData.Length; i++)
				{
					// Knots from index 1 are scaled by 0.01 and made relative to StartScale: a
					// knot value of 150 with a start x of 1.0 becomes 1.5 - 1.0 = 0.5. Knot 0 is
					// left unchanged.
					splineData[i].y[0] *= 0.01f;
					splineData[i].y[1] *= 0.01f;
					splineData[i].y[2] *= 0.01f;
					splineData[i].y[0] -= StartScale.x;
					splineData[i].y[1] -= StartScale.y;
					splineData[i].y[2] -= StartScale.z;
				}

				// スプライン
				CsMotion.Spline(ref splineData);
			}

			// 終点を計算
			EndTime = splineData[splineData.Length - 1].x[0];
			// EndScale starts at zero and is built up by Lerp.
			EndScale = Vector3.zero;

			return true;
		}

		protected override void Serialize(Stream stream)
		{
			// This is the protobuf path, covering only the ProtoMember fields.
			Serializer.Serialize<Motion_spline_s>(stream, this);
		}
		protected override CsMotion Deserialize(Stream stream)
		{
			return Serializer.Deserialize<Motion_spline_s>(stream);
		}


		// ======================================================================
		//	セーブ時の処理
		// ======================================================================
		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);
			// The write order StartScale, EndScale, splineData must match both readers.
			buffer.Write(StartScale.ToArray());
			buffer.Write(EndScale.ToArray());
			buffer.Write(splineData);
		}

		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			StartScale = default(Vector3).FromArray(buffer.Read<float[]>());
			EndScale = default(Vector3).FromArray(buffer.Read<float[]>());
			splineData = buffer.Read<ParamSpline[]>();
		}

		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add(string.Format("{0} : {1}", strStartScale, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strEndScale, default(Vector3).FromArray(buffer.Read<float[]>())));
			// The spline data is read and discarded only to keep the buffer in step.
			buffer.Read<ParamSpline[]>();
			text.Add(string.Format("spline params"));
		}
	}
}

/*
 * One-shot motions that each set a single display property of the target: visibility, drawing
 * priority on two different scales, position, rotation, scale or shift. Every class follows one
 * pattern: Initialize turns the script parameters into a value, using DefaultStatus when none are
 * given and the current TargetStatus value as the base otherwise, and writes it immediately;
 * Update writes it again and returns false on its first call. Each class serializes either whole
 * through protobuf-net or field by field through SerializeBuffer, where read order has to match
 * write order.
 */
using System.IO;
using DalraDor.File;
using DalraDor.Status;
using UnityEngine;
using ProtoBuf;

namespace DalraDor.Motion
{
	/// <summary>
	/// 表示のOn/Off
	/// </summary>
	[ProtoContract]
    public class Motion_disp : CsMotionFix
    {
		[ProtoMember(1)]
        private bool Disp;

        public Motion_disp() : base()
        {
        }

        public Motion_disp(CommonVisualStatusSet status, string[] param)
            : base(status, param)
        { }

        /// <summary>
        /// Writes the value fixed by Initialize; setting IsTerminate makes this the only frame the
        /// motion runs.
        /// </summary>
        public override bool Update(float timeSecond, bool terminate)
        {
            TargetStatus.IsDisplay = Disp;
            IsTerminate = true;
            return !IsTerminate;
        }

        protected override bool Initialize(string[] param)
        {
            // Without a parameter visibility returns to the default; with one, the first parameter
            // is evaluated with the current visibility as its base value.
            if (param.Length == 0)
                Disp = DefaultStatus.IsDisplay;
            else
            {
                var defaultValue = TargetStatus.IsDisplay;
                Disp = CalculateParamBoolAt(defaultValue, param[0]);
            }
            TargetStatus.IsDisplay = Disp;
			return true;
        }

        protected override void Serialize(Stream stream)
        {
            ProtoBuf.Serializer.Serialize(stream, this);
        }

        protected override CsMotion Deserialize(Stream stream)
        {
            return ProtoBuf.Serializer.Deserialize<Motion_disp>(stream);
        }
        
        protected override void Serialize(SerializeBuffer buffer)
        {
            base.Serialize(buffer);
            buffer.Write(Disp);
        }

        protected override void Deserialize(SerializeBuffer buffer)
        {
            base.Deserialize(buffer);
            Disp = buffer.Read<bool>();
        }

        protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
        {
            base.DebugDeserialize(buffer, text);
            text.Add(string.Format("{0} : {1}", strIsDisplay, buffer.Read<bool>()));
        }
    }

	/// <summary>
	/// プライオリティを変更します。
	/// </summary>
	[ProtoContract]
	public class Motion_imgpri : CsMotionFix
	{
		/// <summary>
		/// Anchor is rebuilt from the target in both Initialize and Update, which is why
		/// SerializeBuffer stores only Pri.
		/// </summary>
		[ProtoMember(1)]
		private Vector3 Anchor;
		[ProtoMember(2)]
		private float Pri;

		public Motion_imgpri() : base()
		{
		}

		public Motion_imgpri(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{ }

		public override bool Update(float timeSecond, bool terminate)
		{
			// Only Anchor.z carries the priority; x and y are taken fresh from the target so
			// anchor changes made by other motions survive.
			Anchor = TargetStatus.Anchor;
			Anchor.z = Pri;
			TargetStatus.Anchor = Anchor;
			IsTerminate = true;
			return !IsTerminate;
		}

		protected override bool Initialize(string[] param)
		{
			// The default z is stored directly, without the 500 - value conversion that a given
			// parameter goes through.
			if (param.Length == 0)
				Pri = DefaultStatus.Anchor.z;
			else
			{
				Pri = CalculateParamFloatAt(TargetStatus.Anchor.z, param[0]);
				Pri = GetPriority(Pri);
			}
			Anchor = TargetStatus.Anchor;
			Anchor.z = Pri;
			TargetStatus.Anchor = Anchor;

			return true;
		}

		/// <summary>
		/// Beyond the two cases described below, 120 gives 380 and -100 gives 600; the result is
		/// not clamped.
		/// </summary>
		private float GetPriority(float pri)
		{
            /* 値とプライオリティの関係は以下の通り。
             * 値として500が来た場合、500-500で0になり、アルファチャートが優先される。
             * 値として0が来た場合、500-0で500になり、アルファチャートは後に描画される。
             * アルファイメージが0、透明なおかつ、アルファチャートの後にイメージ描写すると、
             * 真っ黒な四角にイメージが隠れてしまう。
             * そのため、インジケータ側で上記用途とした。
             */
			return 500 - pri;
        }


		protected override void Serialize(Stream stream)
		{
			ProtoBuf.Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize(Stream stream)
		{
			return ProtoBuf.Serializer.Deserialize<Motion_imgpri>(stream);
		}

		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);
			buffer.Write(Pri);
		}

		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			Pri = buffer.Read<float>();
		}

		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add(string.Format("{0} : {1}", strPriority, buffer.Read<float>()));
		}
	}

	/// <summary>
	/// 座標を変更します。
	/// </summary>
	[ProtoContract]
	public class Motion_pos : CsMotionFix
	{
		[ProtoMember(1)]
		private Vector3 Pos;

		public Motion_pos() : base()
		{
		}

		public Motion_pos(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{ }

		/// <summary>
		/// Writes the position resolved by Initialize, including the depth rule applied there.
		/// </summary>
		public override bool Update(float timeSecond, bool terminate)
		{
			TargetStatus.Position = Pos;
			IsTerminate = true;
			return !IsTerminate;
		}

		protected override bool Initialize(string[] param)
		{
			int paramLength = param.Length;
            // Captured before any change so both the single-parameter case and the 2D case keep
            // the current depth.
            float defaultZ = TargetStatus.Position.z;

            // The parameter count decides which axes change: none restores the default position;
            // one sets x only, with y from the default and z kept; two and three go through
            // GetParamVector3 with two or three components, and longer lists are passed with a
            // count of 3.
            if (paramLength == 0)
				Pos = DefaultStatus.Position;
			else if (paramLength < 2)
			{
				Pos.y = DefaultStatus.Position.y;
				Pos.z = defaultZ;
				// The current x is truncated to int before use, so an x of 12.7 becomes a base of
				// 12.
				Pos.x = CalculateParamIntAt((int)TargetStatus.Position.x, param[0]);
			}
			else if (paramLength < 3)
				Pos = GetParamVector3(TargetStatus.Position, param, 0, 2);
			else
				Pos = GetParamVector3(TargetStatus.Position, param, 0, 3);
            // For targets not flagged as 3D the depth is restored here, so a z given in the
            // parameters has no effect on them.
            if(!TargetStatusSet.IsPosition3D)
                Pos.z = defaultZ;
			TargetStatus.Position = Pos;

			return true;
		}


		protected override void Serialize(Stream stream)
		{
			ProtoBuf.Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize(Stream stream)
		{
			return ProtoBuf.Serializer.Deserialize<Motion_pos>(stream);
		}

		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			buffer.Write(Pos.ToArray());
		}

		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			Pos = VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>());
		}

		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add(string.Format("{0} : {1}", strPosition, VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>())));
		}
	}

	[ProtoContract]
	public class Motion_pri : CsMotionFix
	{
		[ProtoMember(1)]
		private Vector3 Anchor;
		[ProtoMember(2)]
		private float Pri;

		public Motion_pri() : base()
		{
		}

		public Motion_pri(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{ }

		public override bool Update(float timeSecond, bool terminate)
		{
			// Same pattern as Motion_imgpri: only z of the current anchor is replaced.
			Anchor = TargetStatus.Anchor;
			Anchor.z = Pri;
			TargetStatus.Anchor = Anchor;
			IsTerminate = true;
			return !IsTerminate;
		}

		protected override bool Initialize(string[] param)
		{
			if (param.Length == 0)
				Pri = DefaultStatus.Anchor.z;
			else
			{
				Pri = CalculateParamFloatAt(TargetStatus.Anchor.z, param[0]);
				// Converts the script value to a depth of zero or below for inputs up to 65000:
				// 65000 gives 0, 64000 gives -10 and 0 gives -650; the default branch above stores
				// the default z without this conversion.
				Pri = -((65000 - Pri) / 100);
			}
			Anchor = TargetStatus.Anchor;
			Anchor.z = Pri;
			TargetStatus.Anchor = Anchor;

			return true;
		}


		protected override void Serialize(Stream stream)
		{
			ProtoBuf.Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize(Stream stream)
		{
			return ProtoBuf.Serializer.Deserialize<Motion_pri>(stream);
		}

		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			buffer.Write(Pri);
		}

		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			Pri = buffer.Read<float>();
		}

		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add(string.Format("{0} : {1}", strPriority, buffer.Read<float>()));
		}
	}

	/// <summary>
	/// 傾きを変更します
	/// </summary>
	[ProtoContract]
	public class Motion_rot : CsMotionFix
	{
		[ProtoMember(1)]
		private Vector3 Rotate;

		public Motion_rot() : base()
		{
		}

		public Motion_rot(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{ }

		public override bool Update(float timeSecond, bool terminate)
		{
			// Writes the whole rotation vector, overriding any rotation applied since Initialize.
			TargetStatus.Rotate = Rotate;
			IsTerminate = true;
			return !IsTerminate;
		}

		protected override bool Initialize(string[] param)
		{
			// Parameters supply up to three components with the current rotation as the base; none
			// restores the default rotation.
			if (param.Length == 0)
				Rotate = DefaultStatus.Rotate;
			else
				Rotate = GetParamVector3(TargetStatus.Rotate, param, 0, 3);
			TargetStatus.Rotate = Rotate;

			return true;
		}

		protected override void Serialize(Stream stream)
		{
			ProtoBuf.Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize(Stream stream)
		{
			return ProtoBuf.Serializer.Deserialize<Motion_rot>(stream);
		}

		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			buffer.Write(Rotate.ToArray());
		}

		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			Rotate = VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>());
		}

		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add(string.Format("{0} : {1}", strRotate, VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>())));
		}
	}

	/// <summary>
	/// 拡大率を変更します
	/// </summary>
	[ProtoContract]
	public class Motion_scale : CsMotionFix
	{
		[ProtoMember(1)]
		private Vector3 Scale;

		public Motion_scale() : base()
		{
		}

		public Motion_scale(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{ }

		public override bool Update(float timeSecond, bool terminate)
		{
			TargetStatus.Scale = Scale;
			IsTerminate = true;
			return !IsTerminate;
		}

		protected override bool Initialize(string[] param)
		{
			// Each given parameter sets one axis in x, y, z order, starting from the current
			// scale, so unspecified axes keep their present value; parameters after the third are
			// ignored.
			int paramCount = param.Length;

			if (paramCount == 0)
				Scale = DefaultStatus.Scale;
			else
			{
				Scale = TargetStatus.Scale;
				if (paramCount >= 1)
					Scale.x = GetParam(param[0]);
				if (paramCount >= 2)
					Scale.y = GetParam(param[1]);
				if (paramCount >= 3)
					Scale.z = GetParam(param[2]);
			}
			TargetStatus.Scale = Scale;

			return true;

		}

		/// <summary>
		/// Accepts an optional trailing percent sign and turns a percentage into a factor, with 100
		/// as the base value: if the remaining text evaluates to 150 the axis becomes 1.5. The
		/// string must be non-empty because its last character is inspected first.
		/// </summary>
		private float GetParam(string param)
		{
			if (param[param.Length - 1] == '%')
				param = param.Remove(param.Length - 1);
			// Dividing by 100f keeps the fraction; integer division would turn 150 into 1.
			return CalculateParamIntAt(100, param) / 100f;
		}

		protected override void Serialize(Stream stream)
		{
			ProtoBuf.Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize(Stream stream)
		{
			return ProtoBuf.Serializer.Deserialize<Motion_scale>(stream);
		}

		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			buffer.Write(Scale.ToArray());
		}

		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			Scale = VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>());
		}

		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add(string.Format("{0} : {1}", strScale, VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>())));
		}
	}

	/// <summary>
	/// 絶対座標 (イメージの場合 左上基準。AnmaZoの場合 プライオリティ、表示基準座標は無視)
	/// </summary>
	[ProtoContract]
	public class Motion_shift : CsMotionFix
	{
		[ProtoMember(1)]
		private Vector3 Shift;

		public Motion_shift() : base()
		{
		}

		public Motion_shift(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{ }

		public override bool Update(float timeSecond, bool terminate)
		{
			// Writes the whole shift vector on the single frame this motion runs.
			TargetStatus.Shift = Shift;
			IsTerminate = true;
			return !IsTerminate;
		}

		protected override bool Initialize(string[] param)
		{
			// Only two components come from the parameters, with the current shift as the base for
			// the rest; none restores the default shift.
			if (param.Length == 0)
				Shift = DefaultStatus.Shift;
			else
				Shift = GetParamVector3(TargetStatus.Shift, param, 0, 2);
			TargetStatus.Shift = Shift;

			return true;

		}

		protected override void Serialize(Stream stream)
		{
			ProtoBuf.Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize(Stream stream)
		{
			return ProtoBuf.Serializer.Deserialize<Motion_shift>(stream);
		}

		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			buffer.Write(Shift.ToArray());
		}

		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			Shift = VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>());
		}

		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add(string.Format("{0} : {1}", strShift, VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>())));
		}
	}
}

/*
 * One-shot motions that set the drawing colour of a target: Motion_blend replaces only the alpha,
 * Motion_color the whole RGBA value. Initialize works out the value from its parameters, falling
 * back to DefaultStatus when none are given, and writes it to TargetStatus straight away; Update
 * writes it once more and reports completion on its first call. Each type can be stored whole
 * through protobuf-net or field by field through SerializeBuffer, where reads must follow the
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
	/// アルファを変更します
	/// </summary>
	[ProtoContract]
    public class Motion_blend : CsMotionFix
    {
		[ProtoMember(1)]
		private Color32 Color;
		[ProtoMember(2)]
		private byte Alpha;

		public Motion_blend() : base()
        {
        }

        public Motion_blend(CommonVisualStatusSet status, string[] param)
            : base(status, param)
        { }

		/// <summary>
		/// Rereads the current colour so RGB changes made by other motions since Initialize are
		/// kept and only alpha is forced; setting IsTerminate makes this first call return false.
		/// </summary>
		public override bool Update(float timeSecond, bool terminate)
		{
			Color = TargetStatus.Color;
			Color.a = Alpha;
			TargetStatus.Color = Color;
			IsTerminate = true;
			return !IsTerminate;
		}

        protected override bool Initialize(string[] param)
        {
            // No parameter restores the default alpha; otherwise the first parameter is evaluated
            // with the current alpha as its base value, and any further parameters are ignored.
            if (param.Length == 0)
                Alpha = DefaultStatus.Color.a;
            else
                Alpha = CalculateParamByteAt(TargetStatus.Color.a, param[0]);
			Color = TargetStatus.Color;
			Color.a = Alpha;
			TargetStatus.Color = Color;
			return true;
        }

        protected override void Serialize(Stream stream)
        {
            ProtoBuf.Serializer.Serialize(stream, this);
        }

        protected override CsMotion Deserialize(Stream stream)
        {
            return ProtoBuf.Serializer.Deserialize<Motion_blend>(stream);
        }
        
        protected override void Serialize(SerializeBuffer buffer)
        {
            base.Serialize(buffer);

            // Color is written before Alpha; Deserialize and DebugDeserialize read them back in
            // that order.
            buffer.Write(Color.ToArray());
			buffer.Write(Alpha);
        }

        protected override void Deserialize(SerializeBuffer buffer)
        {
            base.Deserialize(buffer);
            Color = ColorExtension.FromArray(default(Color32), buffer.Read<byte[]>());
			Alpha = buffer.Read<byte>();
        }

        protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
        {
            base.DebugDeserialize(buffer, text);
            text.Add(string.Format("{0} : {1}", strColor, ColorExtension.FromArray(default(Color32), buffer.Read<byte[]>())));
            text.Add(string.Format("{0} : {1}", strAlpha, buffer.Read<byte>()));
        }
    }

	/// <summary>
	/// 描画色を変更します
	/// </summary>
	[ProtoContract]
	public class Motion_color : CsMotionFix
	{
		[ProtoMember(1)]
		private Color32 Color;

		public Motion_color() : base()
		{
		}

		public Motion_color(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{ }

		/// <summary>
		/// Unlike Motion_blend this writes the stored colour whole, so any alpha or RGB change made
		/// after Initialize is overwritten.
		/// </summary>
		public override bool Update(float timeSecond, bool terminate)
		{
			TargetStatus.Color = Color;
			IsTerminate = true;
			return !IsTerminate;
		}

		protected override bool Initialize(string[] param)
		{
			// With parameters the colour is read from index 0 onward with the current colour as
			// the base; with none the default colour is restored.
			if (param.Length == 0)
				Color = DefaultStatus.Color;
			else
				Color = GetParamHexColor(TargetStatus.Color, param, 0);
			TargetStatus.Color = Color;
			return true;
		}

		protected override void Serialize(Stream stream)
		{
			ProtoBuf.Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize(Stream stream)
		{
			return ProtoBuf.Serializer.Deserialize<Motion_color>(stream);
		}

		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			buffer.Write(Color.ToArray());
		}

		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			Color = ColorExtension.FromArray(default(Color32), buffer.Read<byte[]>());
		}

		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add(string.Format("{0} : {1}", strColor, ColorExtension.FromArray(default(Color32), buffer.Read<byte[]>())));
		}
	}
}

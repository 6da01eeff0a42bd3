/*
 * Wraps a Cs2Particle system. Start creates and plays it, attaches it to a plane and records its
 * arguments in a serializable ParticleParam. Each Update forwards the attached plane's anchor,
 * position and display state, and can tween the particle alpha. After a load, OnAfterLoad restarts
 * the particle from its stored parameters, or terminates it when no name is stored.
 */
using DalraDor;
using DalraDor.Controller;
using DalraDor.Particle.Cs2Particle;
using DalraDor.Status;
using ProtoBuf;
using UnityEngine;

namespace DalraDor.Module.DalraDor2;

public class GlobalMotionParticle : GlobalMotionBase
{
	/// <summary>
	/// Serializable with protobuf; member numbers 1 to 6 identify the fields in stored data.
	/// </summary>
	[ProtoContract]
	public class ParticleParam
	{
		[ProtoMember(1)]
		public string prmParticleName = "";

		[ProtoMember(2)]
		public string prmTexture = "";

		[ProtoMember(3)]
		public int prmParticleCount;

		[ProtoMember(4)]
		public float prmPriority;

		[ProtoMember(5)]
		public int prmAttachPl;

		[ProtoMember(6)]
		public float[] prmParam;

		public void Initialize()
		{
			if (prmParam == null)
			{
				// The 32-slot array is allocated once and then zeroed in place on later calls.
				prmParam = new float[32];
			}
			prmParticleName = "";
			prmTexture = "";
			prmParticleCount = 0;
			prmPriority = 0f;
			prmAttachPl = 0;
			for (int i = 0; i < prmParam.Length; i++)
			{
				prmParam[i] = 0f;
			}
		}
	}

	private Cs2Particle cs2Particle;

	private CsPlaneBase AttachPlane;

	private double fadeAlphaPassTime;

	private float fadeAlphaTime;

	private bool fadeAlpha;

	private byte fadeAlphaTarget = byte.MaxValue;

	private byte fadeAlphaStart = byte.MaxValue;

	public ParticleParam particleParam = new ParticleParam();

	public GlobalMotionParticle(GlobalMotionManager manager)
		: base(manager)
	{
		InitPrm();
	}

	~GlobalMotionParticle()
	{
	}

	private void InitPrm()
	{
		particleParam.Initialize();
	}

	public override void Dispose()
	{
		InitPrm();
		if (cs2Particle != null)
		{
			cs2Particle.Dispose();
			cs2Particle = null;
		}
		base.Dispose();
	}

	public bool Start(string particleName, string texture, int particleCount, float priority, int attachPl, float[] param)
	{
		InitPrm();
		if (cs2Particle != null)
		{
			cs2Particle.Dispose();
			cs2Particle = null;
		}
		cs2Particle = Cs2Particle.Create();
		// When initialization fails, the particle is released and the motion marked not running,
		// so the manager disposes it on its next Update.
		if (!cs2Particle.Initialize(particleName, texture, particleCount, priority, attachPl, param))
		{
			cs2Particle.Dispose();
			cs2Particle = null;
			AttachPlane = null;
			execMotion = false;
			return false;
		}
		cs2Particle.Play();
		// Plane keys are built from the number, so attachPl 3 looks up "pl 3". A missing plane
		// leaves AttachPlane null and skips the per-frame tracking.
		AttachPlane = SingletonClass<PlaneController>.Instance.GetPlaneFromKey($"pl {attachPl}");
		particleParam.prmParticleName = particleName;
		particleParam.prmTexture = texture;
		particleParam.prmParticleCount = particleCount;
		particleParam.prmPriority = priority;
		particleParam.prmAttachPl = attachPl;
		// Copies at most 32 values; a shorter param array leaves the remaining slots at 0 from
		// InitPrm.
		for (int i = 0; i < particleParam.prmParam.Length && i < param.Length; i++)
		{
			particleParam.prmParam[i] = param[i];
		}
		execMotion = true;
		return true;
	}

	private bool Restart()
	{
		// Copies the values first because Start calls InitPrm, which zeroes prmParam before it
		// would be read.
		float[] array = new float[32];
		for (int i = 0; i < 32; i++)
		{
			array[i] = particleParam.prmParam[i];
		}
		return Start(particleParam.prmParticleName, particleParam.prmTexture, particleParam.prmParticleCount, particleParam.prmPriority, particleParam.prmAttachPl, array);
	}

	public void ChangeParam(float[] param)
	{
		if (cs2Particle != null)
		{
			cs2Particle.ChangeParam(param);
		}
	}

	public override bool Update(float deltaTime)
	{
		if (execMotion)
		{
			if (AttachPlane != null)
			{
				CommonVisualStatus status = AttachPlane.Status;
				cs2Particle.UpdateAttachPlaneStatus(status.Anchor, status.Position, status.IsDisplay);
			}
			if (fadeAlpha)
			{
				fadeAlphaPassTime += deltaTime;
				byte targetAlpha;
				if ((float)fadeAlphaPassTime >= fadeAlphaTime)
				{
					targetAlpha = fadeAlphaTarget;
					fadeAlpha = true;
				}
				else
				{
					// With a 1 s fade from 0 to 255, at 0.5 s Lerp gives 127.5 and the byte cast
					// truncates it to 127.
					targetAlpha = (byte)Mathf.Lerp(fadeAlphaStart, fadeAlphaTarget, (float)fadeAlphaPassTime / fadeAlphaTime);
				}
				SetAlpha(targetAlpha);
			}
		}
		return execMotion;
	}

	public override bool IsExecMotion()
	{
		return execMotion;
	}

	public override void TerminateMotion()
	{
		execMotion = false;
		isDestroy = true;
		InitPrm();
	}

	public void SetAlpha(byte alpha)
	{
		if (cs2Particle != null)
		{
			cs2Particle.SetAlpha(alpha);
		}
	}

	public void FadeAlpha(float time, byte fromAlpha, byte toAlpha)
	{
		fadeAlphaTime = time;
		fadeAlphaTarget = toAlpha;
		fadeAlphaStart = fromAlpha;
		fadeAlphaPassTime = 0.0;
		fadeAlpha = true;
	}

	public override void Active(bool active)
	{
		if (cs2Particle != null)
		{
			cs2Particle.Active(active);
		}
	}

	/// <summary>
	/// Reads 32 values from src.prmParam, so the source array must hold at least that many.
	/// </summary>
	public void CopyPrm(ParticleParam src)
	{
		particleParam.prmParticleName = src.prmParticleName;
		particleParam.prmTexture = src.prmTexture;
		particleParam.prmParticleCount = src.prmParticleCount;
		particleParam.prmPriority = src.prmPriority;
		particleParam.prmAttachPl = src.prmAttachPl;
		for (int i = 0; i < particleParam.prmParam.Length; i++)
		{
			particleParam.prmParam[i] = src.prmParam[i];
		}
	}

	/// <summary>
	/// An empty particle name marks a slot that was never started or was terminated.
	/// </summary>
	public bool OnAfterLoad()
	{
		if (!string.IsNullOrEmpty(particleParam.prmParticleName))
		{
			Restart();
		}
		else
		{
			TerminateMotion();
		}
		return true;
	}
}

/*
 * Three sprite effects built on Cs2ParticleBaseEx share one pattern. Init allocates a PARAM_T per
 * particle once, binds them with Attach, reads position, scale and per-state frame counts from
 * p.param, and lays each particle out through a reset helper. Exec then advances each particle's
 * small state machine by the frame delta, with most states interpolating scale and alpha through
 * LinearInt over the frames elapsed since age_temp was stamped at the last state change. After
 * that, every particle is shifted by the gap between vAttachPLPos and the screen centre, so the
 * effect follows the attach point.
 */
using System;
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle;

/// <summary>
/// Runs one sprite through a state loop: it fades in while shrinking from triple size, then
/// alternates between a shake phase (state 1) and a still phase (state 2) indefinitely.
/// </summary>
public class em_double : Cs2ParticleBaseEx
{
	private cs2ParticleVector3 m_pos;

	/// <summary>
	/// Picks the tilt sign in ResetPos: 0 gives -0.4 and any other value gives +0.4.
	/// </summary>
	private int m_flip;

	/// <summary>
	/// Percent from p.param converted to a factor, so 100 gives 1.0; it is clamped to at least
	/// 0.001, so zero or negative input never produces a zero or negative scale.
	/// </summary>
	private float m_scale;

	private int m_state0frame;

	private int m_state1frame;

	private int m_state2frame;

	private int m_state3frame;

	private int m_state4frame;

	private PARAM_T[] m_pParam;

	private int m_num;

	/// <summary>
	/// Multiplies the shake amplitude, so sprites taller than 256 shake twice as far as shorter
	/// ones.
	/// </summary>
	private float m_halfsize;

	/// <summary>
	/// Offset from the screen centre to the attach position, added after each state has placed the
	/// particle; with a 640x480 screen and the attach point at (400,300), it becomes (80,60).
	/// </summary>
	private cs2ParticleVector3 m_vAdjust;

	private cs2ParticleVector3 m_vTemp;

	/// <summary>
	/// Screen centre, used as the origin that vAttachPLPos is measured against.
	/// </summary>
	private cs2ParticleVector3 m_vPlaneBase;

	public em_double()
	{
		m_pParam = null;
	}

	~em_double()
	{
	}

	public override void Init(INITPARAM p)
	{
		int idx;
		// Allocates the PARAM_T objects only on the first Init, so a later Init hands the same
		// objects to Attach again.
		if (m_pParam == null)
		{
			m_pParam = new PARAM_T[p.count];
			for (idx = 0; idx < p.count; idx++)
			{
				m_pParam[idx] = new PARAM_T();
			}
		}
		// All setup below depends on Attach succeeding; if it fails, m_pBase can stay null, and
		// Exec then returns at once.
		if (Attach(p.count, 1, m_pParam))
		{
			m_pos.x = p.param[0];
			m_pos.y = p.param[1];
			m_pos.z = 0f;
			m_flip = (int)p.param[2];
			m_scale = p.param[3] / 100f;
			if (m_scale < 0.001f)
			{
				m_scale = 0.001f;
			}
			m_state0frame = (int)p.param[4];
			m_state1frame = (int)p.param[5];
			m_state2frame = (int)p.param[6];
			m_state3frame = (int)p.param[7];
			m_state4frame = (int)p.param[8];
			// p.height is the sprite height, not the screen height, which comes from
			// p.screen_height.
			if (p.height > 256f)
			{
				m_halfsize = 1f;
			}
			else
			{
				m_halfsize = 0.5f;
			}
			// Half the screen size; with 640x480 this is (320,240).
			m_vPlaneBase.x = p.screen_width / 2f;
			m_vPlaneBase.y = p.screen_height / 2f;
			m_vPlaneBase.z = 0f;
			if (m_pBase != null)
			{
				for (int i = 0; i < m_numBase; i++)
				{
					ResetPos(i, p.width, p.height);
				}
			}
		}
	}

	public override void Exec(EXECPARAM p, int before, int frame)
	{
		if (m_pBase == null)
		{
			return;
		}
		// Frames that passed since the previous call; each particle's age advances by this amount,
		// so ages count frames, not calls.
		float delta = frame - before;
		m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
		m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;
		for (int i = 0; i < m_numBase; i++)
		{
			PARAM_T param = (PARAM_T)m_pBase[i].pParam;
			PARTICLE pPtcl = m_pBase[i].pPtcl;
			switch (param.state)
			{
			case 0:
			{
				// Frames spent in the current state, measured from age_temp, which each transition
				// sets to the age at which it happened.
				int elapsed = param.age - param.age_temp;
				pPtcl.pos.x = m_pos.x;
				pPtcl.pos.y = m_pos.y;
				// Scale runs from 3×m_scale down to m_scale over m_state0frame frames while alpha
				// rises from 0 to 255, so the sprite drops in as it appears.
				float value = LinearInt(m_scale * 3f, m_scale, 0f, m_state0frame, elapsed);
				pPtcl.scale.y = value;
				value = LinearInt(m_scale * 3f, m_scale, 0f, m_state0frame, elapsed);
				pPtcl.scale.x = value;
				byte alpha = (byte)(int)LinearInt(0f, 255f, 0f, m_state0frame, elapsed);
				pPtcl.col.a = alpha;
				// Uses a strict comparison, so the state lasts until elapsed passes m_state0frame
				// rather than just reaching it.
				if (elapsed > m_state0frame)
				{
					param.state = 1;
					param.age_temp = param.age;
				}
				break;
			}
			case 1:
			{
				int elapsed = param.age - param.age_temp;
				// Shake amplitude starts at 35×m_scale×m_halfsize and falls to 0 over
				// m_state1frame; with m_scale 1 and m_halfsize 0.5, that is 17.5 units.
				float value = LinearInt(35f * m_scale * m_halfsize, 0f, 0f, m_state1frame, elapsed);
				// elapsed modulo 4 picks one of four diagonal offsets, so consecutive frames jump
				// between corners; elapsed 0,1,2,3 give (-v,-v), (+v,+v), (+v,-v), (-v,+v). If
				// delta is 2 every call, only cases 0 and 2 ever occur.
				switch (elapsed % 4)
				{
				case 0:
					pPtcl.pos.x = m_pos.x - value;
					pPtcl.pos.y = m_pos.y - value;
					break;
				case 1:
					pPtcl.pos.x = m_pos.x + value;
					pPtcl.pos.y = m_pos.y + value;
					break;
				case 2:
					pPtcl.pos.x = m_pos.x + value;
					pPtcl.pos.y = m_pos.y - value;
					break;
				case 3:
					pPtcl.pos.x = m_pos.x - value;
					pPtcl.pos.y = m_pos.y + value;
					break;
				}
				if (elapsed > m_state1frame)
				{
					param.state = 2;
					param.age_temp = param.age;
				}
				break;
			}
			case 2:
			{
				int elapsed = param.age - param.age_temp;
				pPtcl.pos.x = m_pos.x;
				pPtcl.pos.y = m_pos.y;
				// Returns to state 1 rather than moving on, so shaking and resting repeat for as
				// long as Exec runs.
				if (elapsed > m_state2frame)
				{
					param.state = 1;
					param.age_temp = param.age;
				}
				break;
			}
			// Any state outside 0–2 re-lays the particle through ResetPos; age is then incremented
			// below, so it restarts at delta, not 0.
			default:
				ResetPos(i, p.width, p.height);
				break;
			}
			pPtcl.pos.x += m_vAdjust.x;
			pPtcl.pos.y += m_vAdjust.y;
			param.age += (int)delta;
		}
	}

	public override void Stop(STOPPARAM p)
	{
	}

	/// <summary>
	/// Lays out one particle and restarts its state machine at state 0 with age 0 and alpha 0.
	/// </summary>
	private void ResetPos(long no, float tx, float ty)
	{
		PARAM_T param = (PARAM_T)m_pBase[no].pParam;
		PARTICLE pPtcl = m_pBase[no].pPtcl;
		// Builds a quad centred on the particle origin; with tx 128 and ty 64 the corners are
		// (-64,-32), (64,-32), (-64,32) and (64,32).
		pPtcl.p[0].v.x = (0f - tx) / 2f;
		pPtcl.p[0].v.y = (0f - ty) / 2f;
		pPtcl.p[0].v.z = 0f;
		pPtcl.p[1].v.x = tx / 2f;
		pPtcl.p[1].v.y = (0f - ty) / 2f;
		pPtcl.p[1].v.z = 0f;
		pPtcl.p[2].v.x = (0f - tx) / 2f;
		pPtcl.p[2].v.y = ty / 2f;
		pPtcl.p[2].v.z = 0f;
		pPtcl.p[3].v.x = tx / 2f;
		pPtcl.p[3].v.y = ty / 2f;
		pPtcl.p[3].v.z = 0f;
		pPtcl.pos.x = m_pos.x;
		pPtcl.pos.y = m_pos.y;
		pPtcl.pos.z = 0f;
		// Starts at 3×m_scale to match the first frame of state 0's shrink.
		pPtcl.scale.x = m_scale * 3f;
		pPtcl.scale.y = m_scale * 3f;
		pPtcl.scale.z = 1f;
		if (m_flip == 0)
		{
			param.rot = -0.4f;
		}
		else
		{
			param.rot = 0.4f;
		}
		pPtcl.rot.z = param.rot;
		// Rotates the unit vector (0,-1,0) by the same angle as the sprite's Z rotation and stores
		// the point 20 units along it from m_pos.
		cs2ParticleVector3 vec = new cs2ParticleVector3(0f, -1f, 0f);
		cs2ParticleMatrix3 matrix = new cs2ParticleMatrix3();
		matrix.setZRotation(param.rot);
		matrix.transform(vec, out vec);
		param.vec = vec * 20f + m_pos;
		pPtcl.col.a = 0;
		param.age = 0;
		param.age_temp = 0;
		param.state = 0;
	}

	private class PARAM_T
	{
		public int age;

		public int age_temp;

		public int state;

		public float rot;

		public cs2ParticleVector3 vec;
	}
}
/// <summary>
/// Particle 0 is a fading shade sprite placed at m_pos plus an offset, and particles 1 onward are a
/// row of bars that are revealed one at a time and grow in.
/// </summary>
public class em_down : Cs2ParticleBaseEx
{
	private cs2ParticleVector3 m_pos;

	private int m_flip;

	private float m_scale;

	private float m_length;

	/// <summary>
	/// Offset of the layer 1 shade sprite from m_pos, read from p.param[3] and p.param[4].
	/// </summary>
	private cs2ParticleVector3 m_shadepos;

	private int m_state0frame;

	private int m_state1frame;

	private int m_state2frame;

	private int m_state3frame;

	private int m_state4frame;

	private int m_state5frame;

	private PARAM_T[] m_pParam;

	/// <summary>
	/// How many particles, counted from index 0, are currently being animated; it starts at 1, so
	/// only the shade sprite runs at first.
	/// </summary>
	private int m_num;

	/// <summary>
	/// Exec calls since m_num last grew; together with m_interval it paces the reveal of each bar.
	/// </summary>
	private int m_count;

	private int m_interval;

	private cs2ParticleVector3 m_vAdjust;

	private cs2ParticleVector3 m_vTemp;

	private cs2ParticleVector3 m_vPlaneBase;

	/// <summary>
	/// UV origins used by the reset helpers: index 1 is (0.25,0.5), used by the shade sprite, and
	/// index 0 is (0,0), used by the bars.
	/// </summary>
	private Vector2[] tbl_uv;

	public em_down()
	{
		m_pParam = null;
		tbl_uv = new Vector2[4];
		tbl_uv[0] = new Vector2(0f, 0f);
		tbl_uv[1] = new Vector2(0.25f, 0.5f);
		tbl_uv[2] = new Vector2(0.25f, 0f);
		tbl_uv[3] = new Vector2(0f, 0f);
	}

	~em_down()
	{
	}

	public override void Init(INITPARAM p)
	{
		int idx;
		if (m_pParam == null)
		{
			m_pParam = new PARAM_T[p.count];
			for (idx = 0; idx < p.count; idx++)
			{
				m_pParam[idx] = new PARAM_T();
			}
		}
		if (Attach(p.count, 1, m_pParam))
		{
			m_pos.x = p.param[0];
			m_pos.y = p.param[1];
			m_pos.z = 0f;
			m_scale = p.param[2] / 100f;
			if (m_scale < 0.001f)
			{
				m_scale = 0.001f;
			}
			m_shadepos.x = p.param[3];
			m_shadepos.y = p.param[4];
			m_state0frame = (int)p.param[5];
			m_state1frame = (int)p.param[6];
			m_state2frame = (int)p.param[7];
			m_state3frame = (int)p.param[8];
			m_state4frame = (int)p.param[9];
			m_state5frame = (int)p.param[10];
			// These three values set the reveal pace, starting from the shade sprite alone.
			m_count = 0;
			m_interval = 5;
			m_num = 1;
			m_vPlaneBase.x = p.screen_width / 2f;
			m_vPlaneBase.y = p.screen_height / 2f;
			m_vPlaneBase.z = 0f;
			if (m_pBase != null)
			{
				// Index 0 is set up as the shade sprite and every later index as a bar.
				ResetLayer1(0L, p.width, p.height);
				for (int i = 1; i < m_numBase; i++)
				{
					ResetLayer2(i, p.width, p.height);
				}
			}
		}
	}

	public override void Exec(EXECPARAM p, int before, int frame)
	{
		if (m_pBase == null)
		{
			return;
		}
		float delta = frame - before;
		// Because m_count is tested before it is incremented, the first bar starts on the 7th Exec
		// call and each later one 6 calls after the previous; m_num never exceeds m_numBase.
		if (m_count > m_interval)
		{
			m_num++;
			m_count = 0;
			if (m_num > m_numBase)
			{
				m_num = m_numBase;
			}
		}
		m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
		m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;
		ExecLayer1(p, delta);
		// Bars at index m_num or above are skipped, so they keep their reset state with alpha 0
		// and age 0 until their turn.
		for (int i = 1; i < m_num; i++)
		{
			ExecLayer2(i, p, delta);
		}
		m_count++;
	}

	/// <summary>
	/// Drives the shade sprite from its total age rather than a per-state elapsed count, so states
	/// 0 and 1 form one continuous ramp over m_state0frame+m_state1frame frames.
	/// </summary>
	private void ExecLayer1(EXECPARAM p, float f)
	{
		int alpha;
		float scale;
		PARAM_T param = (PARAM_T)m_pBase[0].pParam;
		PARTICLE pPtcl = m_pBase[0].pPtcl;
		switch (param.state)
		{
		case 0:
			pPtcl.pos.x = param.pos.x;
			pPtcl.pos.y = param.pos.y;
			// Width grows from 0.01× to 2.5× m_scale and height to 1.8×, while alpha rises only to
			// 128, giving a wide half-transparent shade.
			scale = LinearInt(m_scale * 0.01f, m_scale * 2.5f, 0f, m_state0frame + m_state1frame, param.age);
			pPtcl.scale.x = scale;
			scale = LinearInt(m_scale * 0.01f, m_scale * 1.8f, 0f, m_state0frame + m_state1frame, param.age);
			pPtcl.scale.y = scale;
			alpha = (int)LinearInt(0f, 128f, 0f, m_state0frame + m_state1frame, param.age);
			pPtcl.col.a = (byte)alpha;
			// Leaving state 0 changes nothing visible, because state 1 runs the same
			// interpolation; only its exit test differs.
			if (param.age > m_state0frame)
			{
				param.state = 1;
				param.age_temp = param.age;
			}
			break;
		case 1:
			pPtcl.pos.x = param.pos.x;
			pPtcl.pos.y = param.pos.y;
			scale = LinearInt(m_scale * 0.01f, m_scale * 2.5f, 0f, m_state0frame + m_state1frame, param.age);
			pPtcl.scale.x = scale;
			scale = LinearInt(m_scale * 0.01f, m_scale * 1.8f, 0f, m_state0frame + m_state1frame, param.age);
			pPtcl.scale.y = scale;
			alpha = (int)LinearInt(0f, 128f, 0f, m_state0frame + m_state1frame, param.age);
			pPtcl.col.a = (byte)alpha;
			if (param.age > m_state0frame + m_state1frame)
			{
				param.state = 2;
				param.age_temp = param.age;
			}
			break;
		case 2:
			pPtcl.pos.x = param.pos.x;
			pPtcl.pos.y = param.pos.y;
			break;
		// Other states place the sprite at m_pos, without the shade offset.
		default:
			pPtcl.pos.x = m_pos.x;
			pPtcl.pos.y = m_pos.y;
			break;
		}
		pPtcl.pos.x += m_vAdjust.x;
		pPtcl.pos.y += m_vAdjust.y;
		param.age += (int)f;
	}

	/// <summary>
	/// Animates one bar, identified by index i, using frames elapsed since its last state change.
	/// </summary>
	private void ExecLayer2(int i, EXECPARAM p, float f)
	{
		int alpha;
		float scale;
		PARAM_T param = (PARAM_T)m_pBase[i].pParam;
		PARTICLE pPtcl = m_pBase[i].pPtcl;
		// Recomputes the same offset that Exec already set for this call.
		m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
		m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;
		int elapsed;
		switch (param.state)
		{
		case 0:
			elapsed = param.age - param.age_temp;
			pPtcl.pos.x = param.pos.x;
			pPtcl.pos.y = param.pos.y;
			scale = LinearInt(m_scale * 0.025f, m_scale * 0.25f, 0f, m_state0frame, elapsed);
			pPtcl.scale.x = scale;
			// Height overshoots to 1.2× the bar's random target height from ResetLayer2 while
			// alpha rises to 255.
			scale = LinearInt(m_scale * 0.1f, param.scale.y * 1.2f, 0f, m_state0frame, elapsed);
			pPtcl.scale.y = scale;
			alpha = (int)LinearInt(0f, 255f, 0f, m_state0frame, elapsed);
			pPtcl.col.a = (byte)alpha;
			if (elapsed > m_state0frame)
			{
				param.state = 1;
				param.age_temp = param.age;
			}
			break;
		case 1:
			elapsed = param.age - param.age_temp;
			pPtcl.pos.x = param.pos.x;
			pPtcl.pos.y = param.pos.y;
			// Settles the height from 1.2×m_scale to the target height over m_state1frame.
			scale = LinearInt(m_scale * 1.2f, param.scale.y, 0f, m_state1frame, elapsed);
			pPtcl.scale.y = scale;
			if (elapsed > m_state1frame)
			{
				param.state = 2;
				param.age_temp = param.age;
			}
			break;
		// State 2 has no exit, so a bar stays at its resting size and position from then on.
		case 2:
			elapsed = param.age - param.age_temp;
			pPtcl.pos.x = param.pos.x;
			pPtcl.pos.y = param.pos.y;
			break;
		// States 3 and 4 ignore the bar's own position, centring on m_pos and pulsing the uniform
		// scale up to 1.05× and back. Their interpolation span is m_state1frame, while their exit
		// tests use m_state3frame and m_state4frame.
		case 3:
			elapsed = param.age - param.age_temp;
			pPtcl.pos.x = m_pos.x;
			pPtcl.pos.y = m_pos.y;
			scale = LinearInt(m_scale, m_scale * 1.05f, 0f, m_state1frame, elapsed);
			pPtcl.scale.x = scale;
			pPtcl.scale.y = scale;
			if (elapsed > m_state3frame)
			{
				param.state = 4;
				param.age_temp = param.age;
			}
			break;
		case 4:
			elapsed = param.age - param.age_temp;
			pPtcl.pos.x = m_pos.x;
			pPtcl.pos.y = m_pos.y;
			scale = LinearInt(m_scale * 1.05f, m_scale, 0f, m_state1frame, elapsed);
			pPtcl.scale.x = scale;
			pPtcl.scale.y = scale;
			if (elapsed > m_state4frame)
			{
				param.state = 5;
				param.age_temp = param.age;
			}
			break;
		default:
			pPtcl.pos.x = m_pos.x;
			pPtcl.pos.y = m_pos.y;
			break;
		}
		pPtcl.pos.x += m_vAdjust.x;
		pPtcl.pos.y += m_vAdjust.y;
		param.age += (int)f;
	}

	public override void Stop(STOPPARAM p)
	{
	}

	/// <summary>
	/// Lays out the shade sprite with its anchor at the centre of the tx by ty area, fully
	/// transparent, at m_pos plus m_shadepos.
	/// </summary>
	private void ResetLayer1(long no, float tx, float ty)
	{
		PARAM_T param = (PARAM_T)m_pBase[no].pParam;
		PARTICLE pPtcl = m_pBase[no].pPtcl;
		pPtcl.anchor.x = tx * 0.5f;
		pPtcl.anchor.y = ty * 0.5f;
		int uvIndex = 1;
		// The UV rectangle spans 0.75 across and 0.5 down from (0.25,0.5), which covers u 0.25–1.0
		// and v 0.5–1.0.
		pPtcl.p[0].tx.x = tbl_uv[uvIndex].x;
		pPtcl.p[0].tx.y = tbl_uv[uvIndex].y;
		pPtcl.p[1].tx.x = tbl_uv[uvIndex].x + 0.75f;
		pPtcl.p[1].tx.y = tbl_uv[uvIndex].y;
		pPtcl.p[2].tx.x = tbl_uv[uvIndex].x;
		pPtcl.p[2].tx.y = tbl_uv[uvIndex].y + 0.5f;
		pPtcl.p[3].tx.x = tbl_uv[uvIndex].x + 0.75f;
		pPtcl.p[3].tx.y = tbl_uv[uvIndex].y + 0.5f;
		param.pos.x = m_pos.x + m_shadepos.x;
		param.pos.y = m_pos.y + m_shadepos.y;
		pPtcl.pos.x = param.pos.x;
		pPtcl.pos.y = param.pos.y;
		pPtcl.pos.z = 0f;
		pPtcl.scale.x = m_scale;
		pPtcl.scale.y = m_scale;
		pPtcl.scale.z = 1f;
		pPtcl.col.a = 0;
	}

	/// <summary>
	/// Lays out one bar with its anchor horizontally centred and at full height ty, starting thin
	/// and transparent.
	/// </summary>
	private void ResetLayer2(long no, float tx, float ty)
	{
		PARAM_T param = (PARAM_T)m_pBase[no].pParam;
		PARTICLE pPtcl = m_pBase[no].pPtcl;
		pPtcl.anchor.x = tx * 0.5f;
		pPtcl.anchor.y = ty * 1f;
		int uvIndex = 0;
		// Each bar samples a strip 0.25 wide and 1.0 tall from (0,0).
		pPtcl.p[0].tx.x = tbl_uv[uvIndex].x;
		pPtcl.p[0].tx.y = tbl_uv[uvIndex].y;
		pPtcl.p[1].tx.x = tbl_uv[uvIndex].x + 0.25f;
		pPtcl.p[1].tx.y = tbl_uv[uvIndex].y;
		pPtcl.p[2].tx.x = tbl_uv[uvIndex].x;
		pPtcl.p[2].tx.y = tbl_uv[uvIndex].y + 1f;
		pPtcl.p[3].tx.x = tbl_uv[uvIndex].x + 0.25f;
		pPtcl.p[3].tx.y = tbl_uv[uvIndex].y + 1f;
		// Bars are spaced 50×m_scale apart by index, so with m_scale 1 bar 3 sits 150 units right
		// of m_pos; its y is raised by a random share of 20×m_scale.
		param.pos.x = m_pos.x + (float)no * 50f * m_scale;
		param.pos.y = m_pos.y - 20f * m_scale * frand();
		pPtcl.pos.x = param.pos.x;
		pPtcl.pos.y = param.pos.y;
		// Each bar gets its own depth (bar 3 gets -0.3), so overlapping bars have a fixed order.
		pPtcl.pos.z = (0f - (float)no) * 0.1f;
		param.scale.x = 1f * m_scale;
		// Random target height that ExecLayer2 grows toward; if frand returns 0.5, it is
		// 0.95×m_scale.
		param.scale.y = (0.8f + frand() * 0.3f) * m_scale;
		pPtcl.scale.x = m_scale * 0.025f;
		pPtcl.scale.y = m_scale * 0.1f;
		pPtcl.scale.z = 1f;
		pPtcl.col.a = 0;
	}

	private cs2ParticleVector3 amove1(cs2ParticleVector3 start, cs2ParticleVector3 end, float frame, float endframe)
	{
		cs2ParticleVector3 result = default(cs2ParticleVector3);
		float current = frame;
		if (frame < 1f)
		{
			current = 1f;
		}
		if (endframe > (float)(int)current)
		{
			float from = 1.57079637f;
			float to = 0f;
			float range = end.x - start.x;
			double angle = LinearInt(from, to, 0f, endframe, current);
			result.x += (float)((Math.Cos(angle) - Math.Cos(from)) * (double)range) + start.x;
			from = (float)Math.PI;
			to = 4.712389f;
			range = end.y - start.y;
			angle = LinearInt(from, to, 0f, endframe, current);
			result.y += (float)(0.0 - (Math.Sin(angle) - Math.Sin(from))) * range + start.y;
			from = 1.57079637f;
			to = 0f;
			range = end.z - start.z;
			angle = LinearInt(from, to, 0f, endframe, current);
			result.z += (float)((Math.Cos(angle) - Math.Cos(from)) * (double)range) + start.z;
		}
		else
		{
			result = end;
		}
		return result;
	}

	private cs2ParticleVector3 amove2(cs2ParticleVector3 start, cs2ParticleVector3 end, float frame, float endframe)
	{
		cs2ParticleVector3 result = default(cs2ParticleVector3);
		float current = frame;
		if (frame < 1f)
		{
			current = 1f;
		}
		if (endframe > (float)(int)current)
		{
			float from = (float)Math.PI;
			float to = 1.57079637f;
			float range = end.x - start.x;
			double angle = LinearInt(from, to, 0f, endframe, current);
			result.x += (float)((Math.Cos(angle) - Math.Cos(from)) * (double)range) + start.x;
			from = 1.57079637f;
			to = (float)Math.PI;
			range = end.y - start.y;
			angle = LinearInt(from, to, 0f, endframe, current);
			result.y += (float)(0.0 - (Math.Sin(angle) - Math.Sin(from))) * range + start.y;
			from = (float)Math.PI;
			to = 1.57079637f;
			range = end.z - start.z;
			angle = LinearInt(from, to, 0f, endframe, current);
			result.z += (float)((Math.Cos(angle) - Math.Cos(from)) * (double)range) + start.z;
		}
		else
		{
			result = end;
		}
		return result;
	}

	private cs2ParticleVector3 amove3(cs2ParticleVector3 start, cs2ParticleVector3 end, float frame, float endframe)
	{
		cs2ParticleVector3 result = default(cs2ParticleVector3);
		float current = frame;
		if (frame < 1f)
		{
			current = 1f;
		}
		if (endframe > (float)(int)current)
		{
			float from = (float)Math.PI;
			float to = 0f;
			float range = (end.x - start.x) * 0.5f;
			double angle = LinearInt(from, to, 0f, endframe, current);
			result.x += (float)((Math.Cos(angle) - Math.Cos(from)) * (double)range) + start.x;
			from = 1.57079637f;
			to = 4.712389f;
			range = (end.y - start.y) * 0.5f;
			angle = LinearInt(from, to, 0f, endframe, current);
			result.y += (float)(0.0 - (Math.Sin(angle) - Math.Sin(from))) * range + start.y;
			from = (float)Math.PI;
			to = 0f;
			range = (end.z - start.z) * 0.5f;
			angle = LinearInt(from, to, 0f, endframe, current);
			result.z += (float)((Math.Cos(angle) - Math.Cos(from)) * (double)range) + start.z;
		}
		else
		{
			result = end;
		}
		return result;
	}

	private class PARAM_T
	{
		public int age;

		public int age_temp;

		public int state;

		public cs2ParticleVector3 pos;

		public cs2ParticleVector3 scale;
	}
}
/// <summary>
/// A single sprite hops out along a tilted direction and back with a squash-and-stretch, slides to
/// a resting point, and then alternates between holding still and swinging about Y.
/// </summary>
public class em_exclamation : Cs2ParticleBaseEx
{
	private cs2ParticleVector3 m_pos;

	private int m_flip;

	private float m_scale;

	private int m_state0frame;

	private int m_state1frame;

	private int m_state2frame;

	private int m_state3frame;

	private int m_state4frame;

	private PARAM_T[] m_pParam;

	private int m_num;

	private cs2ParticleVector3 m_vAdjust;

	private cs2ParticleVector3 m_vTemp;

	/// <summary>
	/// Screen centre, subtracted from vAttachPLPos to get the follow offset applied to each
	/// particle.
	/// </summary>
	private cs2ParticleVector3 m_vPlaneBase;

	public em_exclamation()
	{
		m_pParam = null;
	}

	~em_exclamation()
	{
	}

	public override void Init(INITPARAM p)
	{
		int idx;
		if (m_pParam == null)
		{
			m_pParam = new PARAM_T[p.count];
			for (idx = 0; idx < p.count; idx++)
			{
				m_pParam[idx] = new PARAM_T();
			}
		}
		if (Attach(p.count, 1, m_pParam))
		{
			m_pos.x = p.param[0];
			m_pos.y = p.param[1];
			m_pos.z = 0f;
			m_flip = (int)p.param[2];
			m_scale = p.param[3] / 100f;
			if (m_scale < 0.001f)
			{
				m_scale = 0.001f;
			}
			m_state0frame = (int)p.param[4];
			m_state1frame = (int)p.param[5];
			m_state2frame = (int)p.param[6];
			m_state3frame = (int)p.param[7];
			m_state4frame = (int)p.param[8];
			m_vPlaneBase.x = p.screen_width / 2f;
			m_vPlaneBase.y = p.screen_height / 2f;
			m_vPlaneBase.z = 0f;
			if (m_pBase != null)
			{
				for (int i = 0; i < m_numBase; i++)
				{
					ResetPos(i, p.width, p.height);
				}
			}
		}
	}

	public override void Exec(EXECPARAM p, int before, int frame)
	{
		if (m_pBase == null)
		{
			return;
		}
		float delta = frame - before;
		m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
		m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;
		for (int i = 0; i < m_numBase; i++)
		{
			PARAM_T param = (PARAM_T)m_pBase[i].pParam;
			PARTICLE pPtcl = m_pBase[i].pPtcl;
			switch (param.state)
			{
			case 0:
			{
				int elapsed = param.age - param.age_temp;
				// Moves from m_pos toward vec1, 100 units along the tilt direction, while
				// stretching to 1.5× height, narrowing to 0.6× width and fading in to alpha 128.
				m_vTemp.x = LinearInt(m_pos.x, param.vec1.x, 0f, m_state0frame, elapsed);
				pPtcl.pos.x = m_vTemp.x;
				m_vTemp.y = LinearInt(m_pos.y, param.vec1.y, 0f, m_state0frame, elapsed);
				pPtcl.pos.y = m_vTemp.y;
				float value = LinearInt(m_scale, m_scale * 1.5f, 0f, m_state0frame, elapsed);
				pPtcl.scale.y = value;
				value = LinearInt(m_scale, m_scale * 0.6f, 0f, m_state0frame, elapsed);
				pPtcl.scale.x = value;
				byte alpha = (byte)(int)LinearInt(0f, 128f, 0f, m_state0frame, elapsed);
				pPtcl.col.a = alpha;
				if (elapsed > m_state0frame)
				{
					param.state = 1;
					param.age_temp = param.age;
				}
				break;
			}
			case 1:
			{
				int elapsed = param.age - param.age_temp;
				// Returns to m_pos and flips the stretch into a squash (height 0.5×, width 1.8×)
				// while alpha finishes rising to 255.
				m_vTemp.x = LinearInt(param.vec1.x, m_pos.x, 0f, m_state1frame, elapsed);
				pPtcl.pos.x = m_vTemp.x;
				m_vTemp.y = LinearInt(param.vec1.y, m_pos.y, 0f, m_state1frame, elapsed);
				pPtcl.pos.y = m_vTemp.y;
				float value = LinearInt(m_scale * 1.5f, m_scale * 0.5f, 0f, m_state1frame, elapsed);
				pPtcl.scale.y = value;
				value = LinearInt(m_scale * 0.6f, m_scale * 1.8f, 0f, m_state1frame, elapsed);
				pPtcl.scale.x = value;
				byte alpha = (byte)(int)LinearInt(128f, 255f, 0f, m_state1frame, elapsed);
				pPtcl.col.a = alpha;
				if (elapsed > m_state1frame)
				{
					param.state = 2;
					param.age_temp = param.age;
				}
				break;
			}
			case 2:
			{
				int elapsed = param.age - param.age_temp;
				// Slides toward vec2, 40 units out. The position uses m_state0frame as its span,
				// while the scale recovery and the exit test use m_state2frame.
				m_vTemp.x = LinearInt(m_pos.x, param.vec2.x, 0f, m_state0frame, elapsed);
				pPtcl.pos.x = m_vTemp.x;
				m_vTemp.y = LinearInt(m_pos.y, param.vec2.y, 0f, m_state0frame, elapsed);
				pPtcl.pos.y = m_vTemp.y;
				float value = LinearInt(m_scale * 0.5f, m_scale, 0f, m_state2frame, elapsed);
				pPtcl.scale.y = value;
				value = LinearInt(m_scale * 1.8f, m_scale, 0f, m_state2frame, elapsed);
				pPtcl.scale.x = value;
				if (elapsed > m_state2frame)
				{
					param.state = 3;
					param.age_temp = param.age;
				}
				break;
			}
			case 3:
			{
				int elapsed = param.age - param.age_temp;
				pPtcl.pos.x = param.vec2.x;
				pPtcl.pos.y = param.vec2.y;
				// Rests at vec2 for m_state4frame frames before swinging.
				if (elapsed > m_state4frame)
				{
					param.state = 4;
					param.age_temp = param.age;
				}
				break;
			}
			case 4:
			{
				int elapsed = param.age - param.age_temp;
				pPtcl.pos.x = param.vec2.x;
				pPtcl.pos.y = param.vec2.y;
				// The sine term is added to rot.y on every call, so the rotation accumulates; with
				// m_state4frame 10 and elapsed 5, the step is sin(π/2)/2 = 0.5.
				float swing = Mathf.Sin((float)Math.PI / (float)m_state4frame * (float)elapsed) / 2f;
				pPtcl.rot.y += swing;
				// After m_state3frame frames, the swing ends and rot.y is zeroed, so each rest
				// starts upright and states 3 and 4 repeat indefinitely.
				if (elapsed > m_state3frame)
				{
					param.state = 3;
					pPtcl.rot.y = 0f;
					param.age_temp = param.age;
				}
				break;
			}
			default:
				ResetPos(i, p.width, p.height);
				break;
			}
			pPtcl.pos.x += m_vAdjust.x;
			pPtcl.pos.y += m_vAdjust.y;
			param.age += (int)delta;
		}
	}

	public override void Stop(STOPPARAM p)
	{
	}

	/// <summary>
	/// Resets one particle to a centred quad at m_pos with base scale, zero alpha and state 0, and
	/// precomputes both hop targets.
	/// </summary>
	private void ResetPos(long no, float tx, float ty)
	{
		PARAM_T param = (PARAM_T)m_pBase[no].pParam;
		PARTICLE pPtcl = m_pBase[no].pPtcl;
		pPtcl.p[0].v.x = (0f - tx) / 2f;
		pPtcl.p[0].v.y = (0f - ty) / 2f;
		pPtcl.p[0].v.z = 0f;
		pPtcl.p[1].v.x = tx / 2f;
		pPtcl.p[1].v.y = (0f - ty) / 2f;
		pPtcl.p[1].v.z = 0f;
		pPtcl.p[2].v.x = (0f - tx) / 2f;
		pPtcl.p[2].v.y = ty / 2f;
		pPtcl.p[2].v.z = 0f;
		pPtcl.p[3].v.x = tx / 2f;
		pPtcl.p[3].v.y = ty / 2f;
		pPtcl.p[3].v.z = 0f;
		pPtcl.pos.x = m_pos.x;
		pPtcl.pos.y = m_pos.y;
		pPtcl.pos.z = 0f;
		pPtcl.scale.x = m_scale;
		pPtcl.scale.y = m_scale;
		pPtcl.scale.z = 1f;
		if (m_flip == 0)
		{
			param.rot = -0.4f;
		}
		else
		{
			param.rot = 0.4f;
		}
		pPtcl.rot.z = param.rot;
		cs2ParticleVector3 vec = new cs2ParticleVector3(0f, -1f, 0f);
		cs2ParticleMatrix3 matrix = new cs2ParticleMatrix3();
		matrix.setZRotation(param.rot);
		matrix.transform(vec, out vec);
		// Both targets lie on the tilted direction: vec1, 100 units out, is the hop peak and vec2,
		// 40 units out, is the resting point, so m_flip decides which side they fall on.
		param.vec1 = vec * 100f + m_pos;
		param.vec2 = vec * 40f + m_pos;
		pPtcl.col.a = 0;
		param.age = 0;
		param.age_temp = 0;
		param.state = 0;
	}

	private class PARAM_T
	{
		public int age;

		public int age_temp;

		public int state;

		public float rot;

		public cs2ParticleVector3 vec1;

		public cs2ParticleVector3 vec2;
	}
}

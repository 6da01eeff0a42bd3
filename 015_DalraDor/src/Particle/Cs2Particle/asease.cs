/*
 * Runs a particle effect in which particles appear around a point, spread left and right within an
 * angle, grow and fade in, shrink back from an oversized scale, and then respawn. Init allocates
 * one PARAM_T per particle, attaches them to the base class, reads the settings and resets every
 * particle with ResetPos. Each Exec call advances the active particles through state 0, then state
 * 1, then back to ResetPos, writing position, scale and alpha into each PARTICLE. Particles become
 * active gradually through m_num, and all of them are shifted by the attach point's offset from
 * the screen centre.
 */
namespace DalraDor.Particle.Cs2Particle
{
	public class asease : Cs2ParticleBaseEx
	{
		/// <summary>
		/// age counts frames since spawn; age_temp holds the age at the last state change, so state
		/// 1 measures its time from that point.
		/// </summary>
		class PARAM_T
		{
			public int age;
			public int age_temp;
			public int state;
			public float scale;
			public cs2ParticleVector3 pos;
			public int state0frame;		// 出現してから変化が止まるまでの時間
			public int state1frame;		// 出現してから変化が止まるまでの時間
		}

		/// <summary>
		/// Number of particles Exec currently updates, grown from 0 up to m_numBase.
		/// </summary>
		int m_num;
		cs2ParticleVector3 m_pos;
		float m_scale;
		float m_width;
		float m_angle;
		float m_state0frame;
		float m_state1frame;
		PARAM_T[] m_pParam;
		/// <summary>
		/// Offset of the attach point from the screen centre, added to every particle position in
		/// Exec.
		/// </summary>
		cs2ParticleVector3 m_vAdjust;
		cs2ParticleVector3 m_vTemp;
		cs2ParticleVector3 m_vPlaneBase;

		public asease()
		{
			m_pParam = null;
		}

		~asease()
		{
		}

		public override void Init(Cs2ParticleBase.INITPARAM p)
		{
			// The PARAM_T array is created only on the first Init; later calls reuse it.
			if (m_pParam == null)
			{
				m_pParam = new PARAM_T[p.count];
				for (int i = 0; i < p.count; i++)
					m_pParam[i] = new PARAM_T();
			}
			if (!(Attach(p.count, 1, m_pParam)))
			{
				return;
			}
			// param holds, in order: centre x and y, scale in percent (150 gives 1.5), spawn
			// distance, spread angle in degrees, and the frame lengths of states 0 and 1.
			m_pos.x = p.param[0];
			m_pos.y = p.param[1];
			m_pos.z = 0.0f;
			m_scale = p.param[2] / 100.0f;
			m_width = p.param[3];
			m_angle = p.param[4];
			m_state0frame = p.param[5];
			m_state1frame = p.param[6];

			// Local Params
			m_vPlaneBase.x = p.screen_width / 2.0f;
			m_vPlaneBase.y = p.screen_height / 2.0f;
			m_vPlaneBase.z = 0.0f;

			// すべてのパーティクルを再初期化
			if (m_pBase != null)
			{
				m_num = 0;
				for (int i = 0; i < m_numBase; i++)
					ResetPos((long)i, p.width, p.height);
			}

		}

		public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
		{
			if (m_pBase != null)
			{
				// Frames elapsed since the last call. Each active particle's age grows by this
				// after its update, so its first update sees age 0.
				float spd = frame - before;
				m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
				m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;

				// Activates one more particle when rand() % 2 is 0, capped at m_numBase.
				if (rand() % 2 == 0)
					m_num++;
				if (m_num > m_numBase) m_num = m_numBase;

				for (int i = 0; i < m_num; ++i)
				{
					PARAM_T pt = (PARAM_T)m_pBase[i].pParam;
					Cs2ParticleBase.PARTICLE ptc = m_pBase[i].pPtcl;
					switch (pt.state)
					{
						case 0:
							int age;
							float scale;
							int alpha;
							age = pt.age - pt.age_temp;

							ptc.pos.x = pt.pos.x;
							ptc.pos.y = pt.pos.y;
							ptc.pos.z = pt.pos.z;

							// Passes 0 and pt.scale as end values and 0..m_state0frame as the age
							// range to LinearInt, and alpha uses 0..255 the same way; once age
							// passes m_state0frame the particle moves to state 1.
							scale = LinearInt(0, pt.scale * 1.0f, 0, m_state0frame, pt.age);
							ptc.scale.x = scale;
							ptc.scale.y = scale;
							ptc.scale.z = 1.0f;

							alpha = (int)LinearInt(0, 255, 0, m_state0frame, pt.age);
							ptc.col.a = (byte)alpha;

							if (pt.age > m_state0frame)
							{
								pt.state = 1;
								pt.age_temp = pt.age;
							}
							break;

						case 1:
							age = pt.age - pt.age_temp;

							ptc.pos.x = pt.pos.x;
							ptc.pos.y = pt.pos.y;
							ptc.pos.z = pt.pos.z;

							// State 1 uses age since it began. With m_state0frame 10 and one-frame
							// steps, the switch happens at age 11, so age_temp is 11 and state 1
							// starts at 0, taking the scale from 130% back to pt.scale.
							scale = LinearInt(pt.scale * 1.3f, pt.scale, 0, m_state1frame, age);
							ptc.scale.x = scale;
							ptc.scale.y = scale;
							ptc.scale.z = 1.0f;

							if (age > m_state1frame)
							{
								// Any state other than 0 or 1 respawns the particle on the next
								// Exec.
								pt.state = 10;
								pt.age_temp = pt.age;
							}
							break;

						default:
							ResetPos(i, p.width, p.height);
							break;
					}
					// In states 0 and 1, ptc.pos was just reassigned from pt.pos, so the offset is
					// applied once per frame and does not build up.
					ptc.pos.x += m_vAdjust.x;
					ptc.pos.y += m_vAdjust.y;

					pt.age += (int)spd;
				}
			}
		}

		public override void Stop(Cs2ParticleBase.STOPPARAM p)
		{

		}

		/// <summary>
		/// Respawns one particle: anchor at half the given width and height, scale and alpha 0, a
		/// target scale of m_scale*0.8 plus m_scale*0.2*frand(), and a position away from m_pos.
		/// </summary>
		void ResetPos(long no, float tx, float ty)
		{
			PARAM_T pt = (PARAM_T)m_pBase[no].pParam;
			Cs2ParticleBase.PARTICLE ptc = m_pBase[no].pPtcl;

			ptc.anchor.x = tx * 0.5f;
			ptc.anchor.y = ty * 0.5f;

			// ポインタの中心からランダムな位置に生まれる
			pt.scale = m_scale * frand() * 0.2f + m_scale * 0.8f;
			ptc.scale.x = 0.0f;
			ptc.scale.y = 0.0f;
			ptc.scale.z = 1.0f;

			pt.state0frame = (int)(m_state0frame * frand() * 0.5f + m_state0frame * 0.5f);
			pt.state1frame = (int)(m_state1frame * frand() * 0.5f + m_state1frame * 0.5f);

			ptc.col.a = 0;

			cs2ParticleVector3 v;
			// Even slots spawn to the right (+x) and odd slots to the left.
			if (no % 2 == 0)
			{
				v.x = 1;
			}
			else
			{
				v.x = -1;
			}
			v.y = 0;
			v.z = 0;
			float angl = m_angle;
			cs2ParticleVector3 vec = new cs2ParticleVector3();

			// angle で計算した２点の角度で囲まれた領域にパーティクルを生成する
			cs2ParticleVector3 va = new cs2ParticleVector3();
			// va and vb are v rotated by −angle and +angle, and the spread on each axis is the
			// absolute difference of their components. For v (1,0) and angle 30, va is
			// (0.866,−0.5) and vb is (0.866,0.5), so x gets no spread and y gets frand()−0.5. For
			// frand() in 0..1, that gives directions within about ±26.6° after normalize.
			va.x = v.x * cos(Deg2Rad(-angl)) - v.y * sin(Deg2Rad(-angl));
			va.y = v.x * sin(Deg2Rad(-angl)) + v.y * cos(Deg2Rad(-angl));
			va.z = 0;
			cs2ParticleVector3 vb = new cs2ParticleVector3();
			vb.x = v.x * cos(Deg2Rad(angl)) - v.y * sin(Deg2Rad(angl));
			vb.y = v.x * sin(Deg2Rad(angl)) + v.y * cos(Deg2Rad(angl));
			vb.z = 0;

			float end;
			end = sqrt(pow((vb.x - va.x), 2));
			vec.x = (float)(frand() * end - end / 2);
			vec.x += v.x;
			end = sqrt(pow((vb.y - va.y), 2));
			vec.y = (float)(frand() * end - end / 2);
			vec.y += v.y;
			vec.z = 0;

			vec.normalize();

			// The distance from m_pos is m_width plus m_width times frand().
			v = vec * (frand() * m_width + m_width);
			v.x += m_pos.x;
			v.y += m_pos.y;
			v.z += m_pos.z;

			pt.pos = v;
			pt.age = 0;
			pt.age_temp = 0;
			pt.state = 0;
		}
	}
}

/*
 * Runs a looping emitter of fading, slowly spinning particles around (param[0], param[1]). Init
 * attaches m_pBase, stores the emitter settings and resets every particle. Each Exec computes
 * m_vAdjust from the attach position's offset to screen centre. ExecLayer1 then steps a
 * per-particle state machine (fade in, hold, fade out, respawn) over the first m_L1num particles
 * and releases one more every fifth call. Each particle's PARAM_T is reached through
 * m_pBase[i].pParam, so both share an index. A second layer has its own reset and step methods; it
 * spawns particles on a ring and sends them outward.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	public class dark : Cs2ParticleBaseEx
	{
		private Vector2[] tbl_uv = new Vector2[]
		{
			new Vector2(0.0f,0.0f),
			new Vector2(0.5f,0.0f),
			new Vector2(0.0f,0.5f),
			new Vector2(0.5f,0.5f)
		};

		/// <summary>
		/// Per-particle state: age counts elapsed frames, age_temp is the age at which the current
		/// state began, and pos/vel are offsets from m_pos rather than screen coordinates.
		/// </summary>
		class PARAM_T
		{
			public int age;
			public int age_temp;

			public int state;

			public cs2ParticleVector3 vel;
			public cs2ParticleVector3 pos;

			public int state0frame;
			public int state1frame;
			public int state2frame;

			public int lifetime;

			public float rotval;
			public cs2ParticleSpline spline = new cs2ParticleSpline();
		}

		private PARAM_T[] m_pParam = null;
		private int m_alpha;
		private float m_scale;
		private int m_state0frame;
		private int m_state1frame;
		private int m_state2frame;

		private cs2ParticleVector3 m_pos;
		private cs2ParticleVector3 m_gravity;

		private int m_age;

		/// <summary>
		/// Release counters: layer 1 shows m_L1num of its m_L1numAll slots, and m_L1count counts
		/// calls since the last release; the L2 fields serve ExecLayer2 the same way.
		/// </summary>
		int m_L1count;
		int m_L1interval;
		int m_L1numAll;
		int m_L1num;
		int m_L2count;
		int m_L2interval;
		int m_L2num;
		int m_L2numAll;

		/// <summary>
		/// m_vAdjust is the attach point's offset from m_vPlaneBase (screen centre) and is added to
		/// every particle after it is positioned.
		/// </summary>
		cs2ParticleVector3 m_vAdjust;
		cs2ParticleVector3 m_vTemp;
		cs2ParticleVector3 m_vPlaneBase;

		public dark()
		{
			m_pParam = null;
		}

		~dark()
		{

		}

		public override void Init( INITPARAM p )
		{
			if( m_pParam==null ) {
				m_pParam = new PARAM_T[p.count];
				for( int i=0; i<p.count; i++ ) {
					m_pParam[i] = new PARAM_T();
				}
			}

			// m_pBase is only usable once Attach succeeds; on failure the settings below are left
			// unset.
			if( !Attach( p.count,1,m_pParam ) ) {
				return;
			}

			m_pos.x = p.param[0];
			m_pos.y = p.param[1];
			m_gravity.x = 0.0f;
			// Gravity is param[2] in thousandths per call: 50 adds 0.05 to vel.y each step.
			// param[3] is peak alpha and param[4] is a scale percent.
			m_gravity.y = p.param[2]/1000.0f;
			m_alpha = (int)p.param[3];
			m_scale = p.param[4]/100.0f;
			if( p.param[5]!=0 ) {
				BlendMode = BLENDMODE.BM_ADD1;
			}

			m_L1num = 1;
			m_L1count = 0;
			m_L1interval = 3;
			m_L1numAll = m_numBase;

			m_L2num = 0;
			m_L2count = 0;
			m_L2interval = 1;
			m_L2numAll = 0;

			m_age = 0;

			m_vPlaneBase.x = p.screen_width/2.0f;
			m_vPlaneBase.y = p.screen_height/2.0f;
			m_vPlaneBase.z = 0.0f;

			if( m_pBase!=null ) {
				for( int i=0; i<m_L1numAll; i++ ) {
					ResetLayer1( i,p.width,p.height );
				}

				for( int i=m_L1numAll; i<m_numBase; i++ ) {
					ResetLayer2( i,p.width,p.height );
				}
			}
		}

		public override void Exec( EXECPARAM p, int before, int frame )
		{
			if( m_pBase!=null ) {
				// f is the frame count since the previous call; it advances ages, but velocity and
				// spin are applied once per call regardless of f.
				float f = frame-before;
				m_vAdjust.x = vAttachPLPos.x-m_vPlaneBase.x;
				m_vAdjust.y = vAttachPLPos.y-m_vPlaneBase.y;
				ExecLayer1( p,f );
				m_age += (int)f;
			}
		}

		private void ExecLayer1( EXECPARAM p, float f )
		{
			// Trace with interval 3: the count runs 0,1,2,3 over four calls, and the fifth sees
			// 4>3. That call releases one more particle and resets the count, so one joins every
			// five calls until m_L1numAll is reached.
			if( m_L1count>m_L1interval ) {
				m_L1num++;
				m_L1count = 0;
				if( m_L1num>m_L1numAll ) {
					m_L1num = m_L1numAll;
				}
			}

			int alpha;
			float scale;
			int nowframe;

			for( int i=0; i<m_L1num; i++ ) {
				PARAM_T prm = (PARAM_T)m_pBase[i].pParam;
				PARTICLE ptcl = m_pBase[i].pPtcl;
				int state = prm.state;
				switch( state ) {
				case 0:
					// nowframe is time spent in the current state; fade-in alpha runs from 0 at
					// nowframe 0 to m_alpha at state0frame, while scale follows total age from
					// m_scale to twice m_scale over lifetime.
					nowframe = prm.age-prm.age_temp;

					prm.vel.y += m_gravity.y;

					prm.pos.x += prm.vel.x;
					prm.pos.y += prm.vel.y;

					// The screen position is rebuilt from m_pos on every call, so the m_vAdjust
					// added at the end of the loop does not accumulate.
					ptcl.pos.x = m_pos.x+prm.pos.x;
					ptcl.pos.y = m_pos.y+prm.pos.y;
					ptcl.pos.z = m_pos.z;

					scale = LinearInt( m_scale*1.0f,m_scale*2.0f,0.0f,prm.lifetime,prm.age );
					ptcl.scale.x = scale;
					ptcl.scale.y = scale;
					alpha = (int)LinearInt( 0.0f,(float)m_alpha,0.0f,(float)prm.state0frame,(float)nowframe );

					ptcl.rot.z += prm.rotval;

					ptcl.p[0].col.a = (byte)alpha;
					ptcl.p[1].col.a = (byte)alpha;
					ptcl.p[2].col.a = (byte)alpha;
					ptcl.p[3].col.a = (byte)alpha;
					// The strict > keeps a particle in this state for state0frame+1 frames of age;
					// setting age_temp restarts nowframe at 0 for the next state.
					if( nowframe>prm.state0frame ) {
						prm.state = 1;
						prm.age_temp = prm.age;
					}
					break;

				// Hold state: alpha keeps its last fade-in value, and only motion, spin and scale
				// continue.
				case 1:
					nowframe = prm.age-prm.age_temp;

					prm.vel.y += m_gravity.y;

					prm.pos.x += prm.vel.x;
					prm.pos.y += prm.vel.y;

					ptcl.pos.x = m_pos.x+prm.pos.x;
					ptcl.pos.y = m_pos.y+prm.pos.y;
					ptcl.pos.z = m_pos.z;

					ptcl.rot.z += prm.rotval;

					scale = LinearInt( m_scale*1.0f,m_scale*2.0f,0.0f,prm.lifetime,prm.age );
					ptcl.scale.x = scale;
					ptcl.scale.y = scale;
					if( nowframe>prm.state1frame ) {
						prm.state = 2;
						prm.age_temp = prm.age;
					}
					break;

				case 2:
					nowframe = prm.age-prm.age_temp;

					prm.vel.y += m_gravity.y;

					prm.pos.x += prm.vel.x;
					prm.pos.y += prm.vel.y;

					ptcl.pos.x = m_pos.x+prm.pos.x;
					ptcl.pos.y = m_pos.y+prm.pos.y;
					ptcl.pos.z = m_pos.z;

					scale = LinearInt( m_scale*1.0f,m_scale*2.0f,0.0f,prm.lifetime,prm.age );
					ptcl.scale.x = scale;
					ptcl.scale.y = scale;
					// Fade-out mirrors the fade-in, from m_alpha at nowframe 0 down to 0 at
					// state2frame.
					alpha = (int)LinearInt( (float)m_alpha,0.0f,0.0f,(float)prm.state2frame,(float)nowframe );

					ptcl.rot.z += prm.rotval;

					ptcl.p[0].col.a = (byte)alpha;
					ptcl.p[1].col.a = (byte)alpha;
					ptcl.p[2].col.a = (byte)alpha;
					ptcl.p[3].col.a = (byte)alpha;
					if( nowframe>prm.state2frame ) {
						prm.state = 3;
						prm.age_temp = prm.age;
					}
					break;

				// State 3 or above: the particle snaps to the emitter and is respawned by
				// ResetLayer1, which sets its state back to 0 and its alpha to 0.
				default:
					ptcl.pos.x = m_pos.x;
					ptcl.pos.y = m_pos.y;
					ResetLayer1( i,p.width,p.height );
					break;
				}
				ptcl.pos.x = ptcl.pos.x+m_vAdjust.x;
				ptcl.pos.y = ptcl.pos.y+m_vAdjust.y;
				prm.age += (int)f;
			}


			m_L1count++;
		}

		/// <summary>
		/// Same state machine for the slots from m_L1num to m_numBase, but with no gravity and with
		/// scale growing only to 1.5 times m_scale.
		/// </summary>
		private void ExecLayer2( EXECPARAM p, float f )
		{
			if( m_L2count>m_L2interval ) {
				m_L2num++;
				m_L2count = 0;
				if( m_L2num>m_L2numAll ) {
					m_L2num = m_L2numAll;
				}
			}

			int alpha;
			float scale;
			int nowframe;

			for( int i=m_L1num; i<m_numBase; i++ ) {
				PARAM_T prm = (PARAM_T)m_pBase[i].pParam;
				PARTICLE ptcl = m_pBase[i].pPtcl;
				int state = prm.state;
				switch( state ) {
				case 0:
					nowframe = prm.age-prm.age_temp;

					prm.pos.x += prm.vel.x;
					prm.pos.y += prm.vel.y;

					ptcl.pos.x = m_pos.x+prm.pos.x;
					ptcl.pos.y = m_pos.y+prm.pos.y;
					ptcl.pos.z = m_pos.z;

					scale = LinearInt( m_scale*1.0f,m_scale*1.5f,0.0f,prm.lifetime,prm.age );
					ptcl.scale.x = scale;
					ptcl.scale.y = scale;

					alpha = (int)LinearInt( 0.0f,(float)m_alpha,0.0f,(float)prm.state0frame,(float)nowframe );

					ptcl.rot.z += prm.rotval;

					ptcl.p[0].col.a = (byte)alpha;
					ptcl.p[1].col.a = (byte)alpha;
					ptcl.p[2].col.a = (byte)alpha;
					ptcl.p[3].col.a = (byte)alpha;
					if( nowframe>prm.state0frame ) {
						prm.state = 1;
						prm.age_temp = prm.age;
					}
					break;

				case 1:
					nowframe = prm.age-prm.age_temp;

					prm.pos.x += prm.vel.x;
					prm.pos.y += prm.vel.y;

					ptcl.pos.x = m_pos.x+prm.pos.x;
					ptcl.pos.y = m_pos.y+prm.pos.y;
					ptcl.pos.z = m_pos.z;


					ptcl.rot.z += prm.rotval;
					scale = LinearInt( m_scale*1.0f,m_scale*1.5f,0.0f,prm.lifetime,prm.age );
					ptcl.scale.x = scale;
					ptcl.scale.y = scale;

					if( nowframe>prm.state1frame ) {
						prm.state = 2;
						prm.age_temp = prm.age;
					}
					break;

				case 2:
					nowframe = prm.age-prm.age_temp;

					prm.pos.x += prm.vel.x;
					prm.pos.y += prm.vel.y;

					ptcl.pos.x = m_pos.x+prm.pos.x;
					ptcl.pos.y = m_pos.y+prm.pos.y;
					ptcl.pos.z = m_pos.z;

					scale = LinearInt( m_scale*1.0f,m_scale*1.5f,0.0f,prm.lifetime,prm.age );
					ptcl.scale.x = scale;
					ptcl.scale.y = scale;

					alpha = (int)LinearInt( (float)m_alpha,0.0f,0.0f,(float)prm.state2frame,(float)nowframe );
					ptcl.rot.z += prm.rotval;

					ptcl.p[0].col.a = (byte)alpha;
					ptcl.p[1].col.a = (byte)alpha;
					ptcl.p[2].col.a = (byte)alpha;
					ptcl.p[3].col.a = (byte)alpha;
					if( nowframe>prm.state2frame ) {
						prm.state = 3;
						prm.age_temp = prm.age;
					}
					break;

				default:
					ptcl.pos.x = m_pos.x;
					ptcl.pos.y = m_pos.y;
					ResetLayer2( i,p.width,p.height );
					break;
				}
				ptcl.pos.x = ptcl.pos.x+m_vAdjust.x;
				ptcl.pos.y = ptcl.pos.y+m_vAdjust.y;
				prm.age += (int)f;
			}

			m_L2count++;
		}

		public override void Stop(STOPPARAM p)
		{

		}

		/// <summary>
		/// Maps frand() from the 0..1 range onto -1..1.
		/// </summary>
		private float RANDOM_MINUS1_1()
		{
			return 2.0f*frand()-1.0f;
		}

		private void ResetLayer1( int no,float tx,float ty )
		{
			PARAM_T prm = (PARAM_T)m_pBase[no].pParam;
			Cs2ParticleBase.PARTICLE ptcl = m_pBase[no].pPtcl;

			ptcl.anchor.x = tx*0.5f;
			ptcl.anchor.y = ty*0.5f;

			int tbl_no = rand()%4;
			ptcl.p[0].tx.x = tbl_uv[tbl_no].x;
			ptcl.p[0].tx.y = tbl_uv[tbl_no].y;
			ptcl.p[1].tx.x = tbl_uv[tbl_no].x+0.5f;
			ptcl.p[1].tx.y = tbl_uv[tbl_no].y;
			ptcl.p[2].tx.x = tbl_uv[tbl_no].x;
			ptcl.p[2].tx.y = tbl_uv[tbl_no].y+0.5f;
			ptcl.p[3].tx.x = tbl_uv[tbl_no].x+0.5f;
			ptcl.p[3].tx.y = tbl_uv[tbl_no].y+0.5f;

			prm.pos.x = 0.0f;
			prm.pos.y = 0.0f;
			prm.pos.z = 0.0f;

			ptcl.scale.x = m_scale;
			ptcl.scale.y = m_scale;
			ptcl.scale.z = 1.0f;

			ptcl.rot.z = 6.2831855f*frand();

			prm.rotval = 0.01f * RANDOM_MINUS1_1();

			// Each component is frand() times a signed value, normalised, then scaled to a speed
			// of 0.75 to 0.775 per call.
			prm.vel.x = frand()*RANDOM_MINUS1_1();
			prm.vel.y = frand()*RANDOM_MINUS1_1();
			prm.vel.z = 0.0f;
			prm.vel.normalize();
			prm.vel *= (0.75f+0.025f*frand());

			prm.state = 0;
			prm.age = 0;
			prm.age_temp = 0;

			// Durations: fade-in of about 15 to 45, hold of 30, fade-out of about 40 to 80. For
			// example, 30+30+60 gives a lifetime of 120, the span over which the scale grows.
			prm.state0frame = 30+(int)(15.0f*RANDOM_MINUS1_1());
			prm.state1frame = 30;
			prm.state2frame = 60+(int)(20.0f*RANDOM_MINUS1_1());
			prm.lifetime = prm.state0frame+prm.state1frame+prm.state2frame;

			for( int j=0; j<4; j++ ) {
				ptcl.p[j].col.r = 255;
				ptcl.p[j].col.g = 255;
				ptcl.p[j].col.b = 255;
				// Alpha starts at 0, so a respawned particle stays invisible until the fade-in
				// raises it.
				ptcl.p[j].col.a = (byte)(0);
			}
		}

		private void ResetLayer2( int no,float tx,float ty )
		{
			PARAM_T prm = (PARAM_T)m_pBase[no].pParam;
			Cs2ParticleBase.PARTICLE ptcl = m_pBase[no].pPtcl;

			ptcl.anchor.x = tx*0.5f;
			ptcl.anchor.y = ty*0.5f;

			// Layer 2 always uses the top-right texture cell.
			int tbl_no = 1;
			ptcl.p[0].tx.x = tbl_uv[tbl_no].x;
			ptcl.p[0].tx.y = tbl_uv[tbl_no].y;
			ptcl.p[1].tx.x = tbl_uv[tbl_no].x+0.5f;
			ptcl.p[1].tx.y = tbl_uv[tbl_no].y;
			ptcl.p[2].tx.x = tbl_uv[tbl_no].x;
			ptcl.p[2].tx.y = tbl_uv[tbl_no].y+0.5f;
			ptcl.p[3].tx.x = tbl_uv[tbl_no].x+0.5f;
			ptcl.p[3].tx.y = tbl_uv[tbl_no].y+0.5f;

			ptcl.scale.x = m_scale;
			ptcl.scale.y = m_scale;
			ptcl.scale.z = 1.0f;

			ptcl.rot.z = 6.2831855f*frand();

			prm.rotval = 0.005f;

			prm.vel.x = frand()*RANDOM_MINUS1_1();
			prm.vel.y = frand()*RANDOM_MINUS1_1();
			prm.vel.z = 0.0f;
			prm.vel.normalize();

			cs2ParticleVector3 v0 = new cs2ParticleVector3( -1.0f,0.0f,0.0f );
			cs2ParticleVector3 v1 = new cs2ParticleVector3( 0.0f,-1.0f,0.0f );

			// acos of vel·(0,-1) is the angle from negative y, 0 to pi; it is negated when vel has
			// a negative x component, and then 90 degrees is added.
			float arc = (float)acos(prm.vel.dot(v1));
			if( prm.vel.dot(v0)>0.0f ) {
				arc = arc*(-1.0f);
			}
			ptcl.rot.z = arc+1.5707964f;

			// Starts 200*m_scale from the emitter along its direction (200 units at scale 1), then
			// moves outward at only 0.1 to 0.2 per call.
			prm.pos.x = (float)(prm.vel.x*200.0f*m_scale);
			prm.pos.y = (float)(prm.vel.y*200.0f*m_scale);
			prm.pos.z = 0.0f;

			prm.vel *= (0.1f+0.1f*frand());

			prm.state = 0;
			prm.age = 0;
			prm.age_temp = 0;

			prm.state0frame = 40+(int)(20.0f*RANDOM_MINUS1_1());
			// No hold: a fade-in of about 20 to 60 frames passes straight into a fade-out of about
			// 40 to 120.
			prm.state1frame = 0;
			prm.state2frame = 80+(int)(40.0f*RANDOM_MINUS1_1());
			prm.lifetime = prm.state0frame+prm.state1frame+prm.state2frame;

			for( int j=0; j<4; j++ ) {
				ptcl.p[j].col.r = 255;
				ptcl.p[j].col.g = 255;
				ptcl.p[j].col.b = 255;
				ptcl.p[j].col.a = (byte)(0);
			}
		}
	}
}// namespace DalraDor.Particle.Cs2Particle

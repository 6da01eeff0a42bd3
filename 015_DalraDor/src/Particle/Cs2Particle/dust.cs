/*
 * Moves dust particles along three-point spline paths. Each path starts at y 900 at a random x up
 * to 1280, rises to y 300–600 while drifting sideways, and returns to y 900. Init attaches m_pBase
 * and builds every particle's path. Exec samples each spline at the particle's age, spins
 * particles in state 0, and stops moving a particle once its age passes the spline's end frame.
 * Ages advance by the frames elapsed since the previous call.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	public class dust : Cs2ParticleBaseEx
	{
		private Vector2[] tbl_uv = new Vector2[]
		{
			new Vector2(0.0f,0.0f),
			new Vector2(0.5f,0.0f),
			new Vector2(0.0f,0.5f),
			new Vector2(0.5f,0.5f)
		};

		private class PARAM_T
		{
			public int age;
			public int age_temp;

			public int state;

			public float rot;

			public cs2ParticleSpline spline = new cs2ParticleSpline();
		}

		private PARAM_T[] m_pParam = null;

		private float m_scale;
		private float m_frame;


		public dust()
		{
			m_pParam = null;
		}

		~dust()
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

			if( !Attach( p.count,1,m_pParam ) ) {
				return;
			}

			// param[2] is a scale percent and param[3] the base travel time in frames.
			m_scale = p.param[2] / 100.0f;
			m_frame = p.param[3];

			if( m_pBase!=null ) {
				for( int i=0; i<m_numBase; i++ ) {
					ResetPos( i,p.width,p.height );
				}
			}
		}

		public override void Exec( EXECPARAM p, int before, int frame )
		{
			if( m_pBase!=null ) {
				float f = frame-before;
				cs2ParticleVector3 v;
				int state;

				for( int i=0; i<m_numBase; i++ ) {
					PARAM_T prm = (PARAM_T)m_pBase[i].pParam;
					PARTICLE ptcl = m_pBase[i].pPtcl;
					state = prm.state;
					switch( state ) {
					case 0:
					// States 0 and 1 follow the spline, and only state 0 spins. Any other state is
					// skipped, so the particle keeps its last position while its age still
					// advances.
					case 1:
						v = prm.spline.getPosition( prm.age );
						ptcl.pos.x = v.x;
						ptcl.pos.y = v.y;
						ptcl.pos.z = v.z;

						if( state==0 ) {
							ptcl.rot.z += prm.rot;
						}

						if( prm.age>prm.spline.getEndframe() ) {
							if( state==0 ) {
								prm.state = 3;
								prm.age_temp = prm.age;
							} else {
								prm.state = 2;
								prm.age_temp = prm.age;
							}
						}
						break;

					}

					prm.age += (int)f;
				}
			}
		}

		public override void Stop( STOPPARAM p )
		{

		}

		private void ResetPos( int no,float tx,float ty )
		{
			PARAM_T prm = (PARAM_T)m_pBase[no].pParam;
			PARTICLE ptcl = m_pBase[no].pPtcl;

			ptcl.pos = m_pBase[no].pPtcl.pos;
			ptcl.pos.z = 0.0f;

			// Remainders 4 to 9 fold into cell 0, so the top-left cell is picked far more often
			// than the other three.
			uint tbl_no = (uint)(rand()%10);
			if( tbl_no>3 ) {
				tbl_no = 0;
			}

			ptcl.p[0].tx.x = tbl_uv[tbl_no].x;
			ptcl.p[0].tx.y = tbl_uv[tbl_no].y;
			ptcl.p[1].tx.x = tbl_uv[tbl_no].x+0.5f;
			ptcl.p[1].tx.y = tbl_uv[tbl_no].y;
			ptcl.p[2].tx.x = tbl_uv[tbl_no].x;
			ptcl.p[2].tx.y = tbl_uv[tbl_no].y+0.5f;
			ptcl.p[3].tx.x = tbl_uv[tbl_no].x+0.5f;
			ptcl.p[3].tx.y = tbl_uv[tbl_no].y+0.5f;

			ptcl.anchor.x = tx*0.5f;
			ptcl.anchor.y = ty*0.5f;

			// Scale is random between half of m_scale and m_scale, e.g. 0.5 to 1.0 when param[2]
			// is 100.
			ptcl.scale.x = (float)(m_scale/2.0f+frand()*(m_scale/2.0f));
			ptcl.scale.y = ptcl.scale.x;
			ptcl.scale.z = 1.0f;

			ptcl.pos.x = frand()*1280.0f;
			ptcl.pos.y = 900.0f;
			ptcl.pos.z = frand()*50.0f;

			ptcl.rot.x = 0.0f;
			ptcl.rot.y = 0.0f;
			ptcl.rot.z = 0.0f;

			for( int j=0; j<4; j++ ) {
				ptcl.p[j].col.r = 255;
				ptcl.p[j].col.g = 255;
				ptcl.p[j].col.b = 255;
				ptcl.p[j].col.a = 255;
			}

			// Spin of 0.02 to 0.04 per call, with a random sign.
			prm.rot = (0.02f+frand()*0.02f) * ( (rand()%2!=0) ? 1 : (-1) );

			prm.age = 0;
			prm.state = 0;
			prm.spline.reset();
			cs2ParticleVector3 v;
			v.x = ptcl.pos.x;
			v.y = ptcl.pos.y;
			v.z = ptcl.pos.z;
			prm.spline.addSpline( v );
			// The same signed offset r (20 to 120) is added twice, so the path ends 2r to the side
			// of its start, back at the starting height.
			float r = (100.0f*frand()+20.0f) * ( ( rand()%2!=0 ) ? 1 : (-1) );
			v.x = v.x+r;
			v.y = 300.0f+300.0f*frand();
			prm.spline.addSpline( v );

			v.x = v.x+r;
			v.y = ptcl.pos.y;
			prm.spline.addSpline( v );
			// Travel time is m_frame plus 0 to 59 frames, e.g. 120+30=150, and 0.55 of it (82.5)
			// is passed as build's second argument.
			float frame = m_frame+rand()%60;
			prm.spline.build( frame,frame*0.55f );
		}
	}
}// namespace DalraDor.Particle.Cs2Particle

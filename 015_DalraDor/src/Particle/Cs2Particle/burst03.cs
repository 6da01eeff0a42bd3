/*
 * Fires a one-shot burst of particles. Init places every particle at (param[0], param[1]) with a
 * random texture cell, a random spin and an outward velocity. Each Exec then moves the particles
 * by that velocity, damps it and lowers their alpha. Exec calls Exit once the frame count reaches
 * param[7]. Per-particle velocity is kept in m_pParam, indexed in step with lpParticle.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	public class burst03 : Cs2ParticleBaseEx
	{
		/// <summary>
		/// Top-left UV corners of the four half-size cells of a 2x2 texture sheet; ResetPos adds
		/// 0.5 to these to reach the other corners.
		/// </summary>
		private Vector2[] tbl_uv = new Vector2[]
		{
			new Vector2(0.0f,0.0f),
			new Vector2(0.5f,0.0f),
			new Vector2(0.0f,0.5f),
			new Vector2(0.5f,0.5f)
		};

		private PARAM_T[] m_pParam = null;

		private class PARAM_T
		{
			public float vec_x;
			public float vec_y;
		}

		public burst03()
		{
			m_pParam = null;
		}

		~burst03()
		{

		}

		public override void Init( INITPARAM p )
		{
			// Allocated only on the first Init; later calls reuse the array and just re-randomise
			// every particle.
			if( m_pParam==null ) {
				m_pParam = new PARAM_T[p.count];
				for( int i=0; i<p.count; i++ ) {
					m_pParam[i] = new PARAM_T();
				}
			}

			for( int i=0; i<p.count; i++ ) {
				ResetPos( i,p.param,p.width,p.height );
			}
		}

		public override void Exec( EXECPARAM p, int before, int frame )
		{
			float[] prm = p.param;

			int rate, alpha;
			float rot;

			for( int i=0; i<p.count; i++ ) {
				// param[5] is the alpha each particle loses per call, not per elapsed frame.
				rate = (int)prm[5];

				lpParticle[i].pos.x += m_pParam[i].vec_x;
				lpParticle[i].pos.y += m_pParam[i].vec_y;
				lpParticle[i].pos.z += prm[6];

				// Velocity is multiplied by param[4] percent on every call: with 90, 0.9 of the
				// speed is kept each time, so particles coast to a stop.
				rot = prm[4] * 0.01f;
				m_pParam[i].vec_x *= rot;
				m_pParam[i].vec_y *= rot;

				alpha = lpParticle[i].p[0].col.a;
				alpha -= rate;
				// Clamped so the byte cast below never wraps a negative value back to a high
				// alpha.
				if( alpha<0 ) {
					alpha = 0;
				}
				lpParticle[i].p[0].col.a = (byte)alpha;
				lpParticle[i].p[1].col.a = (byte)alpha;
				lpParticle[i].p[2].col.a = (byte)alpha;
				lpParticle[i].p[3].col.a = (byte)alpha;
			}

			if( frame>=(int)prm[7] ) {
				Exit();
			}
		}

		public override void Stop( STOPPARAM p )
		{

		}

		private void ResetPos( int no, float[] reg, float tx, float ty )
		{
			float r,rad,length;
			float x,y;

			int tbl_no = rand()%4;
			lpParticle[no].p[0].tx.x = tbl_uv[tbl_no].x;
			lpParticle[no].p[0].tx.y = tbl_uv[tbl_no].y;
			lpParticle[no].p[1].tx.x = tbl_uv[tbl_no].x+0.5f;
			lpParticle[no].p[1].tx.y = tbl_uv[tbl_no].y;
			lpParticle[no].p[2].tx.x = tbl_uv[tbl_no].x;
			lpParticle[no].p[2].tx.y = tbl_uv[tbl_no].y+0.5f;
			lpParticle[no].p[3].tx.x = tbl_uv[tbl_no].x+0.5f;
			lpParticle[no].p[3].tx.y = tbl_uv[tbl_no].y+0.5f;

			// Speed is uniform between param[2] and param[3]: with 2 and 6 and frand() at 0.5, r =
			// 2 + 4*0.5 = 4.
			r = reg[3]-reg[2];
			r = r*frand();
			r = r+reg[2];
			rad =  Deg2Rad(reg[8]);
			// Direction is spread over param[8] degrees centred on param[9]-90; param[9]=90 and
			// param[8]=60 give angles within 30 degrees either side of zero, and y uses -sin.
			length = frand()*rad-rad*0.5f+Deg2Rad(reg[9]-90.0f);
			m_pParam[no].vec_x = r*cos(length);
			m_pParam[no].vec_y = r*(-sin(length));

			// Shifts all four vertices by minus half the quad's width (p0 to p1) and height (p0 to
			// p2); the random Z rotation below then turns them about the local origin.
			x = (float)(lpParticle[no].p[1].v.x-lpParticle[no].p[0].v.x);
			y = (float)(lpParticle[no].p[2].v.y-lpParticle[no].p[0].v.y);
			lpParticle[no].p[0].v = VecTrans( lpParticle[no].p[0].v,-x/2.0f,-y/2.0f,0.0f );
			lpParticle[no].p[1].v = VecTrans( lpParticle[no].p[1].v,-x/2.0f,-y/2.0f,0.0f );
			lpParticle[no].p[2].v = VecTrans( lpParticle[no].p[2].v,-x/2.0f,-y/2.0f,0.0f );
			lpParticle[no].p[3].v = VecTrans( lpParticle[no].p[3].v,-x/2.0f,-y/2.0f,0.0f );

			lpParticle[no].pos.x = reg[0];
			lpParticle[no].pos.y = reg[1];

			float scale = reg[10] * 0.01f;
			lpParticle[no].scale.x = scale;
			lpParticle[no].scale.y = scale;
			lpParticle[no].scale.z = 1.0f;

			r = frand()*3.1415927f*2.0f;
			lpParticle[no].p[0].v = VecRotateZ( lpParticle[no].p[0].v,r );
			lpParticle[no].p[1].v = VecRotateZ( lpParticle[no].p[1].v,r );
			lpParticle[no].p[2].v = VecRotateZ( lpParticle[no].p[2].v,r );
			lpParticle[no].p[3].v = VecRotateZ( lpParticle[no].p[3].v,r );
		}
	}
}// namespace DalraDor.Particle.Cs2Particle

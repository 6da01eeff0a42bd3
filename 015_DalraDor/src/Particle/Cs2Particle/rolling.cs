/*
 * Moves a row of base particles from start to end, spinning each one, and lets each emit trailing
 * sub-particles that wander along random splines. Each base particle steps through fade-in over
 * m_visibleframe, movement over m_moveframe, and fade-out over m_outframe, then stops in state 3.
 * While a base particle is in state 1, at most one idle sub is emitted per Exec call. Active subs
 * follow their spline by age, shrink and fade, and return to idle after numSub frames. Init reads
 * the parameters once, and ResetPos spreads the base particles by the width and height values.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.Particle.Cs2Particle {
public class rolling : Cs2ParticleBaseEx
{
	/// <summary>
	/// The same PARAM_T type is attached to both base and sub particles. Base particles use start,
	/// end and rot; subs use spline.
	/// </summary>
	private PARAM_T[] m_pParam;
	class PARAM_T {
        public int		age;
        public int		age_temp;
        public int		state;
		public float rot;
		public cs2ParticleVector3 start;
		public cs2ParticleVector3 end;

		public cs2ParticleSpline spline = new cs2ParticleSpline();
	};
	/// <summary>
	/// Start and end of base particle 0; each later particle is offset from these in ResetPos.
	/// </summary>
	private cs2ParticleVector3 m_start;
	private cs2ParticleVector3 m_end;

	private float m_scale;
	private float m_visibleframe;
	private float m_moveframe;
	private float m_outframe;
	/// <summary>
	/// Total spread across all base particles, divided evenly by index.
	/// </summary>
	private float m_width;
	private float m_height;

	public rolling() {
		m_pParam = null;
	}

	~rolling()
	{
	}
	
	private Vector2[] tbl_uv = new Vector2[] {
		new Vector2( 0.0f, 0.0f ),new Vector2(0.5f,0.0f),
		new Vector2( 0.0f ,0.5f ),new Vector2(0.5f,0.5f)
	};
	public override void Init (INITPARAM p)
	{
		int i;

		if( m_pParam == null )
		{
			m_pParam = new PARAM_T [p.count];
			for(i=0;i<p.count;i++)
			{
				m_pParam [i] = new PARAM_T ();
			}
		}

		// [0]=ページ,[1]-[2]=startXY , [3]-[4]=endXY , [5]=scale , [6]-[8]=frame , [9]-[10]=width , height
		if (! Attach (p.count, (int)p.param [0], m_pParam)) return;

		// Additive blending is applied to the whole effect.
		BlendMode = BLENDMODE.BM_ADD1;

		m_start.x = p.param [1];
		m_start.y = p.param [2];
		m_end.x = p.param [3];
		m_end.y = p.param [4];
		// Scale is given as a percentage: a value of 150 gives 1.5.
		m_scale = p.param [5] / 100;
		m_visibleframe = p.param [6];
		m_moveframe = p.param [7];
		m_outframe = p.param [8];
		m_width = p.param [9];
		m_height = p.param [10];

		//サブの初期化
		if (m_pBase != null) 
		{
			for (i = 0; i < m_numBase; i++)
				ResetPos (i, p.width, p.height);
		}
	}

	public override void Exec ( EXECPARAM p , int before , int frame)
	{
		if (m_pBase == null) return;

		int i, j;
		PARAM_T pParam;
		PARAM_T pParam2;
 		PARTICLE pPart;

		var a = frame - before;

		for(i=0;i<m_numBase;i++)
		{
 			pParam = (PARAM_T)m_pBase[i].pParam;
			pPart = m_pBase[i].pPtcl;

			int x, y;
 			switch (pParam.state)
 			{
			case 0:
 				// Fade in toward alpha 128, not 255, which is also the peak for the subs.
 				x = (int)LinearInt (0,128,0,m_visibleframe, pParam.age);
 				pPart.p[0].col.a = (byte)x;
 				pPart.p[1].col.a = (byte)x;
 				pPart.p[2].col.a = (byte)x;
 				pPart.p[3].col.a = (byte)x;
 				// The comparison is strict, so the state changes on the first age past
 				// m_visibleframe.
 				if (pParam.age > m_visibleframe) {
 					pParam.state++;
 					pParam.age_temp = pParam.age;
 				}
				break;
			case 1:
 				y = pParam.age - pParam.age_temp;
 				// Position is set outright from the age in this state rather than accumulated, so
 				// a large jump in frames cannot overshoot the path.
 				pPart.pos.x = LinearInt (pParam.start.x , pParam.end.x , 0 , m_moveframe , y);
 				pPart.pos.y = LinearInt (pParam.start.y , pParam.end.y , 0 , m_moveframe , y);
 				// The spin is added once per call regardless of the elapsed frames a.
 				pPart.rot.z += pParam.rot;
 				if( y > m_moveframe ){
 					pParam.state++;
 					pParam.age_temp = pParam.age;
 				}
				break;
			case 2:
 				y = pParam.age - pParam.age_temp;
 				pPart.rot.z += pParam.rot;
 				x = (int)LinearInt (128,0,0, m_outframe, y );
 				pPart.p[0].col.a = (byte)x;
 				pPart.p[1].col.a = (byte)x;
 				pPart.p[2].col.a = (byte)x;
 				pPart.p[3].col.a = (byte)x;
 				// On leaving this state alpha is forced to 0. State 3 has no case, so the particle
 				// stays hidden and still.
 				if (y > m_outframe) {
 					pParam.state++;
 					pParam.age_temp = pParam.age;
 					pPart.p[0].col.a = 0;
 					pPart.p[1].col.a = 0;
 					pPart.p[2].col.a = 0;
 					pPart.p[3].col.a = 0;
 				}
				break;
 			}
			//サブのエミット
			for(j=0;j<m_pBase[i].numSub;j++)
			{
				pParam2 = (PARAM_T)m_pBase[i].pSub[j].pParam;
				// Emission happens only while the parent is moving.
				if( pParam.state != 1 )break;
				// Only the first idle sub is emitted, and the break further down limits emission
				// to one sub per base particle per call.
				if( pParam2.state == 0)
				{
					//放出！
					m_pBase[i].pSub[j].pPtcl.pos.x = pPart.pos.x;
					m_pBase[i].pSub[j].pPtcl.pos.y = pPart.pos.y;
					m_pBase[i].pSub[j].pPtcl.pos.z = pPart.pos.z;
					m_pBase[i].pSub[j].pPtcl.rot.z = pPart.rot.z;
					
					cs2ParticleVector3 v1;
					// The spline has four points: the parent's current position, then three points
					// each offset by random amounts. The first offset is frand()*60-30 in x and
					// frand()*20 in y, and each later point adds frand()*80-40 and frand()*40-20
					// to the one before.
					v1.x = m_pBase[i].pSub[j].pPtcl.pos.x;
					v1.y = m_pBase[i].pSub[j].pPtcl.pos.y;
					v1.z = m_pBase[i].pSub[j].pPtcl.pos.z;
					pParam2.spline.reset ();
					pParam2.spline.addSpline (v1);
					v1.x = pPart.pos.x + (frand() * 60 - 30);
					v1.y = pPart.pos.y + (frand() * 20);
					v1.z = 0;
					pParam2.spline.addSpline (v1);
					v1.x += (frand() * 80 - 40);
					v1.y += (frand() * 40 - 20);
					v1.z = 0;
					pParam2.spline.addSpline (v1);
					v1.x += (frand() * 80 - 40);
					v1.y += (frand() * 40 - 20);
					v1.z = 0;
					pParam2.spline.addSpline (v1);
					// numSub is also the age limit used below, so the spline is sampled at ages
					// 0..numSub-1.
					pParam2.spline.build (m_pBase[i].numSub, 20f);
					m_pBase[i].pSub[j].pPtcl.anchor = pPart.anchor;
					m_pBase[i].pSub[j].pPtcl.scale = pPart.scale;
					m_pBase[i].pSub[j].pPtcl.scale.x *= 0.4f;
					m_pBase[i].pSub[j].pPtcl.scale.y *= 0.4f;
					// Each emission gives the parent a new spin rate, so its rotation changes at
					// every emission.
					pParam.rot = frand() * Mathf.PI - Mathf.PI * 0.5f;
					pParam2.state = 1;
					break;
				}
			}


			//サブの終了判定
			for (j = 0; j < m_pBase[i].numSub; j++) 
			{
				pParam2 = (PARAM_T)m_pBase[i].pSub[j].pParam;
				if (pParam2.state == 0) continue;
				// Shrinks by 0.999 per call: after 100 calls the scale is about 0.905 of its value
				// at emission.
				m_pBase[i].pSub[j].pPtcl.scale.x *= 0.999f;
				m_pBase[i].pSub[j].pPtcl.scale.y *= 0.999f;
				cs2ParticleVector3 v = pParam2.spline.getPosition (pParam2.age);
				m_pBase[i].pSub[j].pPtcl.pos.x = v.x;
				m_pBase[i].pSub[j].pPtcl.pos.y = v.y;
				m_pBase[i].pSub[j].pPtcl.pos.z = v.z;
				m_pBase[i].pSub[j].pPtcl.rot.z += pParam2.rot;
				
				// Fade from 128 to 0 across the same numSub-frame lifetime.
				x=(int)LinearInt(128,0,0,m_pBase[i].numSub,pParam2.age);
				m_pBase[i].pSub[j].pPtcl.p[0].col.a = (byte)x;
				m_pBase[i].pSub[j].pPtcl.p[1].col.a = (byte)x;
				m_pBase[i].pSub[j].pPtcl.p[2].col.a = (byte)x;
				m_pBase[i].pSub[j].pPtcl.p[3].col.a = (byte)x;
				pParam2.age += (int)a;
				// Once its lifetime ends the sub is hidden and marked idle, so the emitter loop
				// above can reuse it.
				if (pParam2.age >= m_pBase[i].numSub) {
					pParam2.age = 0;
					pParam2.state = 0;
					m_pBase[i].pSub[j].pPtcl.p[0].col.a = 0;
					m_pBase[i].pSub[j].pPtcl.p[1].col.a = 0;
					m_pBase[i].pSub[j].pPtcl.p[2].col.a = 0;
					m_pBase[i].pSub[j].pPtcl.p[3].col.a = 0;
				}
			}
 			
			pParam.age += (int)a;
		}
	}

	public override void Stop ( STOPPARAM p )
	{
	}

	//--------------------------------------
	private void ResetPos ( int no , float tx , float ty )
	{
		PARAM_T pParam = (PARAM_T)m_pBase[no].pParam;
		PARTICLE pPart = m_pBase[no].pPtcl;
		int i,j;

		// The anchor is half the width and height passed in, for base and sub particles alike.
		pPart.anchor.x = tx * 0.5f;
		pPart.anchor.y = ty * 0.5f;
		// Base particles use the cell starting at tbl_uv[1] (u 0.5..1, v 0..0.5), while subs use
		// tbl_uv[3] (u 0.5..1, v 0.5..1).
		int v_no = 1;
		pPart.p[0].tx.x = tbl_uv[v_no].x;
		pPart.p[0].tx.y = tbl_uv[v_no].y;
		pPart.p[1].tx.x = tbl_uv[v_no].x + 0.5f;
		pPart.p[1].tx.y = tbl_uv[v_no].y;
		pPart.p[2].tx.x = tbl_uv[v_no].x;
		pPart.p[2].tx.y = tbl_uv[v_no].y + 0.5f;
		pPart.p[3].tx.x = tbl_uv[v_no].x + 0.5f;
		pPart.p[3].tx.y = tbl_uv[v_no].y + 0.5f;

		pPart.scale.x = m_scale;
		pPart.scale.y = pPart.scale.x;
		pPart.scale.z = 1;

		pPart.p[0].col.a = 128;
		pPart.p[1].col.a = 128;
		pPart.p[2].col.a = 128;
		pPart.p[3].col.a = 128;
		
		// Particle no is offset by no/m_numBase of the spread. For example, with width 300 and 3
		// particles, particle 2 starts 200 further along x.
		pParam.start.x = m_start.x + m_width / m_numBase * (float)no;
		pParam.start.y = m_start.y + m_height / m_numBase * (float)no;
		pParam.end.x = m_end.x + m_width / m_numBase * (float)no;
		pParam.end.y = m_end.y + m_height / m_numBase * (float)no;
		
		pPart.pos.x = pParam.start.x;
		pPart.pos.y = pParam.start.y;
		pPart.pos.z = 0;

		pParam.age = 0;
		pParam.state = 0;
		pParam.rot = frand() * Mathf.PI - Mathf.PI * 0.5f;


		//放出組の初期化
		for(i=0;i<m_pBase[no].numSub;i++)
		{
			PARAM_T pParam2 = (PARAM_T)m_pBase[no].pSub[i].pParam;
			pParam2.age = 0;
			pParam2.state = 0;
			// Subs start at the parent's position, take its colour, and stay invisible until they
			// are emitted.
			m_pBase[no].pSub[i].pPtcl.pos = m_pBase[no].pPtcl.pos;
			for(j=0;j<4;j++)
			{
				m_pBase[no].pSub[i].pPtcl.p[j].col.r = pPart.p[j].col.r;
				m_pBase[no].pSub[i].pPtcl.p[j].col.g = pPart.p[j].col.g;
				m_pBase[no].pSub[i].pPtcl.p[j].col.b = pPart.p[j].col.b;
				m_pBase[no].pSub[i].pPtcl.p[j].col.a = 0;

				m_pBase[no].pSub[i].pPtcl.anchor.x = tx * 0.5f;
				m_pBase[no].pSub[i].pPtcl.anchor.y = ty * 0.5f;
				m_pBase[no].pSub[i].pPtcl.p[0].tx.x = tbl_uv[3].x;
				m_pBase[no].pSub[i].pPtcl.p[0].tx.y = tbl_uv[3].y;
				m_pBase[no].pSub[i].pPtcl.p[1].tx.x = tbl_uv[3].x + 0.5f;
				m_pBase[no].pSub[i].pPtcl.p[1].tx.y = tbl_uv[3].y;
				m_pBase[no].pSub[i].pPtcl.p[2].tx.x = tbl_uv[3].x;
				m_pBase[no].pSub[i].pPtcl.p[2].tx.y = tbl_uv[3].y + 0.5f;
				m_pBase[no].pSub[i].pPtcl.p[3].tx.x = tbl_uv[3].x + 0.5f;
				m_pBase[no].pSub[i].pPtcl.p[3].tx.y = tbl_uv[3].y + 0.5f;
			}
		}
	}
};
}

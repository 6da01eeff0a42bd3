/*
 * Bursts sparks from one point: each spark gets a random texture cell, random speed and direction,
 * and a random spin of its centred quad. Each Exec call moves the sparks, damps their velocity by
 * a percentage, and lowers alpha by a fixed amount. The effect exits once frame reaches param[6].
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.Particle.Cs2Particle {
public class swordspark2 : Cs2ParticleBaseEx
{
	// パーティクル制御用
	private PARAM_T[] m_pParam;
	/// <summary>
	/// Velocity per spark, added to its position on each call.
	/// </summary>
	class PARAM_T {
		public float vec_x;
		public float vec_y;
	};

	public swordspark2() {
		m_pParam = null;
	}

	~swordspark2()
	{
	}

	private Vector2[] tbl_uv = new Vector2[] {
		new Vector2( 0.0f, 0.0f ),new Vector2(0.5f,0.0f),
		new Vector2( 0.0f, 0.5f ),new Vector2(0.5f,0.5f)
	};
	public override void Init (INITPARAM p)
	{
		// a[0]-[1]=pos , a[2]-a[3]=speed range , a[4]=decay , [5]=fade , [6]=end , [7]=size

		if( m_pParam == null )
		{
			m_pParam = new PARAM_T [p.count];
			for(int i=0;i<p.count;i++)m_pParam [i] = new PARAM_T ();
		}

		for(int i=0;i<p.count;i++)
		{
			ResetPos (i, p.param, p.width, p.height);
		}
	}


	#region :="更新"
	public override void Exec ( EXECPARAM p , int before , int frame)
	{
		float[] a = p.param;

		float scale;
		long tmp_a;
		long tmp_s;
		for(int i=0;i<p.count;i++)
 		{
  		tmp_s = (int)a[5];
			// The spark moves before the velocity is damped, so its first step is at full speed.
			lpParticle[i].pos.x += m_pParam[i].vec_x;
			lpParticle[i].pos.y += m_pParam[i].vec_y;
  		// Damping by a percentage: with a[4] = 90 a speed of 10 becomes 9, then 8.1.
  		scale = a[4] * 0.01f;
  		m_pParam[i].vec_x *= scale;
  		m_pParam[i].vec_y *= scale;

  		// Alpha is worked out in a long and clamped at 0 so that subtracting past zero cannot wrap
  		// around in the byte.
  		tmp_a = lpParticle[i].p[0].col.a;
  		tmp_a -= tmp_s;
  		if( tmp_a < 0 ) tmp_a = 0;
  		lpParticle[i].p[0].col.a = (byte)tmp_a;
  		lpParticle[i].p[1].col.a = (byte)tmp_a;
  		lpParticle[i].p[2].col.a = (byte)tmp_a;
  		lpParticle[i].p[3].col.a = (byte)tmp_a;
 		}

		// The effect ends once frame reaches the end value, however much alpha remains.
		if( frame >= (int)a[6])Exit();
	}
	#endregion

	#region :="終了処理"
	public override void Stop ( STOPPARAM p )
	{
	}
	#endregion

	//---------------------
	private void ResetPos ( long no , float[] reg , float tx , float ty)
	{
		//テクスチャ
		int v_no = rand()%4;
		lpParticle[no].p[0].tx.x = tbl_uv[v_no].x;
		lpParticle[no].p[0].tx.y = tbl_uv[v_no].y;
		lpParticle[no].p[1].tx.x = tbl_uv[v_no].x + 0.5f;
		lpParticle[no].p[1].tx.y = tbl_uv[v_no].y;
		lpParticle[no].p[2].tx.x = tbl_uv[v_no].x;
		lpParticle[no].p[2].tx.y = tbl_uv[v_no].y + 0.5f;
		lpParticle[no].p[3].tx.x = tbl_uv[v_no].x + 0.5f;
		lpParticle[no].p[3].tx.y = tbl_uv[v_no].y + 0.5f;

		float speed = (reg[3]-reg[2])*frand()+reg[2];
		float dir = frand()*Mathf.PI*2;
		float img_x = speed;
		float img_y = 0;
		m_pParam[no].vec_x = img_x * cos(dir);
		// The y component is negated, so positive angles point up on a y-down screen.
		m_pParam[no].vec_y = img_x * -sin(dir);

		// The corners are shifted by half the quad's width and height so that the rotation below
		// turns the quad about its centre.
		img_x = lpParticle[no].p[1].v.x - lpParticle[no].p[0].v.x;
		img_y = lpParticle[no].p[2].v.y - lpParticle[no].p[0].v.y;
		lpParticle[no].p[0].v = VecTrans(lpParticle[no].p[0].v,-img_x/2,-img_y/2,0);
		lpParticle[no].p[1].v = VecTrans(lpParticle[no].p[1].v,-img_x/2,-img_y/2,0);
		lpParticle[no].p[2].v = VecTrans(lpParticle[no].p[2].v,-img_x/2,-img_y/2,0);
		lpParticle[no].p[3].v = VecTrans(lpParticle[no].p[3].v,-img_x/2,-img_y/2,0);

		lpParticle[no].pos.x = reg[0];
		lpParticle[no].pos.y = reg[1];

		float size = reg[7]*0.01f;
		lpParticle[no].scale = new Vector3(size,size,1);
		// A second random angle, independent of the direction of travel, sets the quad's spin.
		dir = frand()*Mathf.PI*2;
		lpParticle[no].p[0].v = VecRotateZ(lpParticle[no].p[0].v,dir);
		lpParticle[no].p[1].v = VecRotateZ(lpParticle[no].p[1].v,dir);
		lpParticle[no].p[2].v = VecRotateZ(lpParticle[no].p[2].v,dir);
		lpParticle[no].p[3].v = VecRotateZ(lpParticle[no].p[3].v,dir);
	}
};
}

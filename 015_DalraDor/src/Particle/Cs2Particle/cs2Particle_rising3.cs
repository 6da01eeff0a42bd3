/*
 * Keeps each particle spinning at a start point, then slides it in a straight line to a target
 * point, while it leaves a trail of sub-particles behind it. Init allocates one PARAM_T per
 * particle and attaches them, and ResetPos places each base particle and hides its subs. Each Exec
 * call advances every base particle's state machine by the frames elapsed since the previous call.
 * It launches at most one idle sub per base along a short random spline, then fades and shrinks
 * the active subs until they return to the idle pool.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
/// <summary>
///  cs2ParticleBase から派生したクラス
/// </summary>
public class rising3 : Cs2ParticleBaseEx
{
	/// <summary>
	/// Allocated on the first Init only and reused by later Init calls; it holds p.count entries
	/// passed to Attach.
	/// </summary>
	private PARAM_T[] m_pParam;
	/// <summary>
	/// Top-left UV corners of the four half-by-half cells of the texture; ResetPos always picks
	/// entry 2, so the quad maps u 0 to 0.5 and v 0.5 to 1.
	/// </summary>
	private Vector2[] tbl_uv = new Vector2[]{ new Vector2(0.0f, 0.0f), new Vector2(0.5f, 0.0f), new Vector2(0.0f, 0.5f), new Vector2(0.5f, 0.5f)};

	//================================================================
//
// cs2ParticleBase を継承したクラスなのです。
//
//================================================================
public rising3()
{
	m_pParam = null;
}

//================================================================

~rising3()
{
}

//================================================================
//  Init ... 初期化
//================================================================
public override void Init(INITPARAM p)
{
	/*   リソースの確保  */
	if (m_pParam == null) {
		m_pParam = new PARAM_T[p.count];

		for(int i=0;i<p.count;i++) m_pParam[i] = new PARAM_T();
	}

	// If Attach fails, Init stops before setting the blend mode or placing any particle.
	if (!Attach(p.count, p.count, m_pParam))
	{
		return;
	}

	BlendMode = BLENDMODE.BM_ADD1;

	if (m_pBase != null)
	{
		for (int i = 0; i < m_numBase; i++)
		{
			ResetPos(i, p.param, p.width, p.height);
		}
	}
}
//================================================================
//  Exec ... 実行
//================================================================
public override void Exec(EXECPARAM p, int before, int frame)
{
	if (m_pBase == null)
	{
		return;
	}

	// Frames elapsed since the previous call; every age below advances by this amount cut to int,
	// so a call with before equal to frame changes no age.
	float count = frame - before;
	var param = p.param;

	cs2ParticleVector3 vec;
	int color;

	for (int i = 0; i < m_numBase; i++)
	{
		PARAM_T temp_param    = (PARAM_T)m_pBase[i].pParam;
		PARTICLE temp_particle = m_pBase[i].pPtcl;
		//
		//  タイプ毎の処理
		//
		switch (temp_param.state) {
		// State 0 spins in place by rot per call until age passes param[4], then stores the switch
		// age so state 1 can time its move from it.
		case 0:
			temp_particle.rot.z += temp_param.rot;
			if (temp_param.age > param[4])	{
				temp_param.state = 1;
				temp_param.age_temp = temp_param.age;
			}
			break;
		case 1:
			// The move runs from param[0..2] to param[6..8] over the ages age_temp to age_temp +
			// param[5]; with age_temp 30 and param[5] 20 it covers ages 30 to 50.
			temp_particle.pos.x = LinearInt(param[0], param[6], temp_param.age_temp, temp_param.age_temp + param[5], temp_param.age);
			temp_particle.pos.y = LinearInt(param[1], param[7], temp_param.age_temp, temp_param.age_temp + param[5], temp_param.age);
			temp_particle.pos.z = LinearInt(param[2], param[8], temp_param.age_temp, temp_param.age_temp + param[5], temp_param.age);
			temp_particle.rot.z += temp_param.rot;

			// Past the end the particle parks in state 2, where it no longer moves or spins but
			// still emits trail pieces.
			if (temp_param.age > (temp_param.age_temp + param[5])) {
				temp_param.state = 2;
				temp_param.age_temp = temp_param.age;
			}
			break;
		case 2:
			break;
		case 3:
			break;
		default:
			break;
		}
		// Finds the first idle sub (state 0) and launches it; the break after a launch limits this
		// to one new piece per base per call.
		for (int j = 0; j < m_pBase[i].numSub; j++)
		{
			PARAM_T temp_param_2    = (PARAM_T)m_pBase[i].pSub[j].pParam;

			if (temp_param.state > 2) break;

			if (temp_param_2.state == 0)
			{
				m_pBase[i].pSub[j].pPtcl.pos.x = temp_particle.pos.x;
				m_pBase[i].pSub[j].pPtcl.pos.y = temp_particle.pos.y;
				m_pBase[i].pSub[j].pPtcl.pos.z = temp_particle.pos.z;
				m_pBase[i].pSub[j].pPtcl.rot.z = temp_particle.rot.z;
				vec.x = m_pBase[i].pSub[j].pPtcl.pos.x;
				vec.y = m_pBase[i].pSub[j].pPtcl.pos.y;
				vec.z = m_pBase[i].pSub[j].pPtcl.pos.z;

				temp_param_2.spline.reset();
				temp_param_2.spline.addSpline(vec);
				cs2ParticleVector3 vec2;
				// The end point is the start plus frand()*500 − 250 on each axis, so within ±250
				// units when frand returns 0 to 1.
				vec2.x = vec.x + frand()* 500.0f - 250.0f;
				vec2.y = vec.y + frand()* 500.0f - 250.0f;
				vec2.z = vec.z + frand()* 500.0f - 250.0f;
				temp_param_2.spline.addSpline(vec2);
				// The spline is built with numSub as its first argument, the same age at which the
				// piece is recycled below.
				temp_param_2.spline.build(m_pBase[i].numSub, 100.0f);

				m_pBase[i].pSub[j].pPtcl.anchor = temp_particle.anchor;
				m_pBase[i].pSub[j].pPtcl.scale = temp_particle.scale;

				// Each launch re-rolls the base's spin step to frand()*π − π/2 radians, so the
				// base changes spin speed and direction on every call that launches a piece.
				temp_param.rot = frand()* 3.1415927f - 1.5707964f;
				temp_param_2.state = 1;

				break;
			}
		}
		for (int j = 0; j < m_pBase[i].numSub; j++)
		{
			PARAM_T temp_param_2    = (PARAM_T)m_pBase[i].pSub[j].pParam;

			if (temp_param_2.state != 0)
			{
				// Active pieces shrink by 10% per call, not per frame; after 3 calls a piece is
				// 0.729 of the scale it was given at launch.
				m_pBase[i].pSub[j].pPtcl.scale.x *= 0.9f;
				m_pBase[i].pSub[j].pPtcl.scale.y *= 0.9f;

				vec = temp_param_2.spline.getPosition(temp_param_2.age);
				m_pBase[i].pSub[j].pPtcl.pos.x = vec.x;
				m_pBase[i].pSub[j].pPtcl.pos.y = vec.y;
				m_pBase[i].pSub[j].pPtcl.pos.z = vec.z;

				m_pBase[i].pSub[j].pPtcl.rot.z += temp_param_2.rot;

				// Alpha goes from 255 at age 0 toward 0 at age numSub; with numSub 8 and count 3 a
				// piece is drawn at ages 0, 3 and 6 and is recycled when its age reaches 9.
				color = (int)LinearInt(255, 0, 0, m_pBase[i].numSub, temp_param_2.age);
				m_pBase[i].pSub[j].pPtcl.p[0].col.a = (byte)color;
				m_pBase[i].pSub[j].pPtcl.p[1].col.a = (byte)color;
				m_pBase[i].pSub[j].pPtcl.p[2].col.a = (byte)color;
				m_pBase[i].pSub[j].pPtcl.p[3].col.a = (byte)color;

				temp_param_2.age += (int)count;
				// Recycling resets age and state so the same sub can be launched again by the loop
				// above.
				if (temp_param_2.age >= m_pBase[i].numSub) {
					temp_param_2.age = 0;
					temp_param_2.state = 0;
				}
			}
		}
		// pos_old keeps the position reached in this call.
		temp_param.age += (int)count;
		temp_param.pos_old.x = temp_particle.pos.x;
		temp_param.pos_old.y = temp_particle.pos.y;
		temp_param.pos_old.z = temp_particle.pos.z;
	}
}
//================================================================
//  Stop ... 停止
//================================================================
public override void Stop(STOPPARAM p)
{
	//
	// 特に何もしない
	//
}
//================================================================
//  ResetPos ... 
//================================================================
private void ResetPos(long no, float[] reg, float tx, float ty)
{
	PARAM_T temp_param    = (PARAM_T)m_pBase[no].pParam;
	PARTICLE temp_particle = m_pBase[no].pPtcl;
	//
	// ここでアンカーを決めてしまう。
	//
	temp_particle.anchor.x = tx * 0.5f;
	// The anchor is the centre of a tx by ty quad.
	temp_particle.anchor.y = ty * 0.5f;
	/*   テクスチャの設定 */
	int r = 2;
	temp_particle.p[0].tx.x = tbl_uv[r].x;
	temp_particle.p[0].tx.y = tbl_uv[r].y;
	temp_particle.p[1].tx.x = tbl_uv[r].x + 0.5f;
	temp_particle.p[1].tx.y = tbl_uv[r].y;
	temp_particle.p[2].tx.x = tbl_uv[r].x;
	temp_particle.p[2].tx.y = tbl_uv[r].y + 0.5f;
	temp_particle.p[3].tx.x = tbl_uv[r].x + 0.5f;
	temp_particle.p[3].tx.y = tbl_uv[r].y + 0.5f;

	/*   スケールの設定 */
	temp_particle.scale.x = reg[3] / 100;
	// Y copies x, so reg[3] acts as a percentage for uniform scale: 150 gives 1.5.
	temp_particle.scale.y = temp_particle.scale.x;
	temp_particle.scale.z = 1.0f;

	/*   色の設定   */
	temp_particle.p[0].col.a = 255;
	temp_particle.p[1].col.a = 255;
	temp_particle.p[2].col.a = 255;
	temp_particle.p[3].col.a = 255;

	/*   位置の設定   */
	temp_particle.pos.x = reg[0];	// ここで回転値は入れない動かす操作は必ず粒子の座標に加算のみをする。
	temp_particle.pos.y = reg[1];
	temp_particle.pos.z = reg[2];
	/*	  粒子のパラメーターの初期化   */
	temp_param.age = 0;
	// A fresh base starts in state 0, so Exec first spins it in place.
	temp_param.state = 0;
	cs2ParticleVector3 vec;
	vec.x = temp_particle.pos.x;
	vec.y = temp_particle.pos.y;
	vec.z = temp_particle.pos.z;
	// Initial spin step per call in radians, centred on zero; Exec re-rolls it whenever a piece is
	// launched.
	temp_param.rot = frand() * 3.1415927f - 1.5707964f;

	temp_param.pos_old.x = temp_particle.pos.x;
	temp_param.pos_old.y = temp_particle.pos.y;
	temp_param.pos_old.z = temp_particle.pos.z;

	// Each sub starts idle and fully transparent at the base position, with the base's colour, UVs
	// and anchor, so it stays invisible until Exec launches it.
	for (int i = 0; i < m_pBase[no].numSub; i++)
	{
		PARAM_T temp_param2    = (PARAM_T)m_pBase[no].pSub[i].pParam;

		temp_param2.age = 0;
		temp_param2.state = 0;

		m_pBase[no].pSub[i].pPtcl.pos = m_pBase[no].pPtcl.pos;

		for (int j = 0; j < 4; j++)
		{
			m_pBase[no].pSub[i].pPtcl.p[j].col.r = temp_particle.p[j].col.r;
			m_pBase[no].pSub[i].pPtcl.p[j].col.g = temp_particle.p[j].col.g;
			m_pBase[no].pSub[i].pPtcl.p[j].col.b = temp_particle.p[j].col.b;
			m_pBase[no].pSub[i].pPtcl.p[j].col.a = 0;

			m_pBase[no].pSub[i].pPtcl.p[j].tx.x = temp_particle.p[j].tx.x;
			m_pBase[no].pSub[i].pPtcl.p[j].tx.y = temp_particle.p[j].tx.y;
		}

		m_pBase[no].pSub[i].pPtcl.anchor.x = temp_particle.anchor.x;
		m_pBase[no].pSub[i].pPtcl.anchor.y = temp_particle.anchor.y;
	}
}

/// <summary>
/// Per-particle data shared by base particles and their subs: age counts frames, age_temp stores
/// the age at the last state change, rot is the per-call spin step and spline is a sub's flight
/// path.
/// </summary>
private class PARAM_T
{
public int age;
public int age_temp;
public int state;
public cs2ParticleVector3 pos_old;
public float rot;
public cs2ParticleSpline spline = new cs2ParticleSpline();
}
}
}

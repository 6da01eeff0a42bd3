/*
 * Releases a stream of debris pieces from points along an entry line; each piece falls away along
 * its own random spline, fading in and scaled by depth. Init builds the entry spline from
 * p.param[0..5], reads scale, duration and release rate from p.param[6..8], and ResetPos spaces
 * every piece along that line with its own path. Each Exec call releases m_add more pieces. It
 * then moves each released piece along its spline by age, applies a depth-based scale and spin,
 * and fades it in. A piece whose age passes its spline's end frame moves to state 3 and stops
 * updating.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
/// <summary>
///  cs2ParticleBase から派生したクラス
/// </summary>
public class rubble : Cs2ParticleBaseEx
{
	/// <summary>
	/// Number of pieces released so far; Exec updates only indices below it.
	/// </summary>
	private int m_num;
	/// <summary>
	/// Maximum piece scale from p.param[6] as a percentage; each piece draws between half of it and
	/// all of it.
	/// </summary>
	private float m_scale;
	/// <summary>
	/// Longest path duration; each piece's spline length falls between m_frame/2 and m_frame.
	/// </summary>
	private float m_frame;
	private int m_add;
	private PARAM_T[] m_pParam;
	/// <summary>
	/// Straight spline from param[0..2] to param[3..5], built over 100 units so ResetPos can sample
	/// it at positions 0 to 100.
	/// </summary>
	private cs2ParticleSpline m_entry = new cs2ParticleSpline();
	private Vector2[] tbl_uv = new Vector2[]{ new Vector2(0.0f, 0.0f), new Vector2(0.5f, 0.0f), new Vector2(0.0f, 0.5f), new Vector2(0.5f, 0.5f)};

	//================================================================
//
// cs2ParticleBase を継承したクラスなのです。
//
//================================================================
public rubble()
{
	m_pParam = null;
}

//================================================================

~rubble()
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

	// Only base particles are used by Exec; it touches no sub.
	if (!Attach(p.count, 1, m_pParam))
	{
		return;
	}
	/*   パスジェネレータの初期化   */
	m_entry.reset();
	/*   パスジェネレータにエントリーポイントを設定する   */
	cs2ParticleVector3 vec;

	vec.x = p.param[0];
	vec.y = p.param[1];
	vec.z = p.param[2];
	m_entry.addSpline(vec);
	vec.x = p.param[3];
	vec.y = p.param[4];
	vec.z = p.param[5];
	m_entry.addSpline(vec);
	m_entry.build(100.0f, 1.0f);

	m_scale = p.param[6] / 100;
	m_frame = p.param[7];
	m_add   = (int)p.param[8];

	if (m_pBase != null)
	{
		/*   ジェネレータの初期化   */
		m_num = 0;

		for (int i = 0; i < m_numBase; i++)
		{
			ResetPos(i, p.width, p.height);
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

	float count = frame - before;

	/*   ジェネレータの処理   */
	m_num += m_add;
	// With m_add 3 and 10 particles, the calls release 3, 6, 9, then 10; with m_add 0 nothing is
	// ever released.
	if (m_num > m_numBase)
	{
		m_num = m_numBase;
	}

	cs2ParticleVector3 vec;
	int color;
	float scale;

	for (int i = 0; i < m_num; i++)
	{
		PARAM_T temp_param    = (PARAM_T)m_pBase[i].pParam;
		PARTICLE temp_particle = m_pBase[i].pPtcl;

		switch (temp_param.state)
		{
		case 0:
			vec = temp_param.spline.getPosition(temp_param.age);
			temp_particle.pos.x = vec.x;
			temp_particle.pos.y = vec.y;
			// Spline z is scaled by 0.001 before projection, so 200 spline units becomes 0.2 and
			// GetProjectionScale returns about 1.0002.
			temp_particle.pos.z = vec.z * 0.001f;
			scale = GetProjectionScale(temp_particle.pos.z);
			// Multiplied, not assigned, so the depth factor compounds on every call.
			temp_particle.scale.x *= scale;
			temp_particle.scale.y *= scale;
			temp_particle.rot.z += temp_param.rot;
			// Alpha is mapped from 0 at age 0 toward 255 at a tenth of the spline's end frame.
			color = (int)LinearInt(0, 255, 0, temp_param.spline.getEndframe() / 10, temp_param.age);
			temp_particle.p[0].col.a = (byte)color;
			temp_particle.p[1].col.a = (byte)color;
			temp_particle.p[2].col.a = (byte)color;
			temp_particle.p[3].col.a = (byte)color;

			// State 3 is ignored by the switch, so the piece freezes where it is while its age
			// keeps counting.
			if (temp_param.age > temp_param.spline.getEndframe())
			{
				temp_param.state = 3;
				temp_param.age_temp = temp_param.age;
			}
			break;

		// State 1 follows the same path but sets the scale straight from depth and switches to
		// state 2 at the end; ResetPos starts pieces in state 0.
		case 1:
			vec = temp_param.spline.getPosition(temp_param.age);
			temp_particle.pos.x = vec.x;
			temp_particle.pos.y = vec.y;
			temp_particle.pos.z = vec.z * 0.001f;
			scale = GetProjectionScale(temp_particle.pos.z);
			temp_particle.scale.x = scale;
			temp_particle.scale.y = scale;

			if (temp_param.age > temp_param.spline.getEndframe())
			{
				temp_param.state = 2;
				temp_param.age_temp = temp_param.age;
			}
			break;
		default:
			break;
		}

		temp_param.age += (int)count;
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
private void ResetPos(long no, float tx, float ty)
{
	PARAM_T temp_param    = (PARAM_T)m_pBase[no].pParam;
	PARTICLE temp_particle = m_pBase[no].pPtcl;
	temp_particle.pos = m_pBase[no].pPtcl.pos;
	temp_particle.pos.z = 0.0f;
	/*   テクスチャの設定 */
	int r = rand() % 4;
	temp_particle.p[0].tx.x = tbl_uv[r].x;
	temp_particle.p[0].tx.y = tbl_uv[r].y;
	temp_particle.p[1].tx.x = tbl_uv[r].x + 0.5f;
	temp_particle.p[1].tx.y = tbl_uv[r].y;
	temp_particle.p[2].tx.x = tbl_uv[r].x;
	temp_particle.p[2].tx.y = tbl_uv[r].y + 0.5f;
	temp_particle.p[3].tx.x = tbl_uv[r].x + 0.5f;
	temp_particle.p[3].tx.y = tbl_uv[r].y + 0.5f;
	temp_particle.anchor.x = tx * 0.5f;
	temp_particle.anchor.y = ty * 0.5f;

	/*   スケールの設定 */
	temp_particle.scale.x = (m_scale / 2 + frand()* (m_scale / 2));
	temp_particle.scale.y = temp_particle.scale.x;
	temp_particle.scale.z = 1.0f;

	/*   位置の設定   */
	float pos = 100.0F / m_numBase * no;
	cs2ParticleVector3 vec = m_entry.getPosition(pos);
	temp_particle.pos.x = vec.x;
	temp_particle.pos.y = vec.y;
	temp_particle.pos.z = vec.z;

	/*   角度の設定   */
	temp_particle.rot.x = 0;
	temp_particle.rot.y = 0;
	temp_particle.rot.z = 0;

	/*   色の設定   */
	for (int i = 0; i < 4; i++)
	{
		temp_particle.p[i].col.r = 255;
		temp_particle.p[i].col.g = 255;
		temp_particle.p[i].col.b = 255;
		// Alpha 0 keeps unreleased pieces invisible until Exec fades them in.
		temp_particle.p[i].col.a = 0;
	}
	/*   パスジェネレータの初期化   */
	temp_param.rot = (frand() * 0.02f + 0.02f) * (rand() % 2 == 0 ? 1 : -1);
	temp_param.age = 0;
	temp_param.state = 0;
	temp_param.spline.reset();
	cs2ParticleVector3 vec2;
	vec2.x = temp_particle.pos.x;
	vec2.y = temp_particle.pos.y;
	vec2.z = temp_particle.pos.z;

	temp_param.spline.addSpline(vec2);
	// The end point moves +100 to +300 in x, −600 to −1200 in y and 50 to 100 either way in z, for
	// frand from 0 to 1.
	vec2.x = temp_particle.pos.x + (frand()*200 + 100);
	vec2.y = temp_particle.pos.y - (600 + 600 * frand());
	vec2.z = temp_particle.pos.z + (((frand()* 50) + 50) * (rand() % 2 == 0 ? 1 : -1));
	temp_param.spline.addSpline(vec2);
	// With m_frame 60 the duration is 30 to 60; the second build argument is 55% of it.
	float length = m_frame / 2 + m_frame / 2 * frand();
	temp_param.spline.build(length, length * 0.55f);
}
/// <summary>
/// With these constants the result reduces to 1000 / (1000 − z): z 0 gives 1 and z 500 gives 2.
/// </summary>
private float GetProjectionScale(float z)
{
	return (GetProjectionScale(4000, 5000 - z, 1000.0F));
}

private float GetProjectionScale(float baseZ, float z, float d)
{
	float ret = 0;
	float sa  = 1;
	// When z equals baseZ, sa stays 1 to avoid a division by zero, and the result is d itself.
	if (z != baseZ)
	{
		sa = z - baseZ;
	}
	ret = d / sa;
	// A z below baseZ (outer z above 1000) makes sa negative, and the scale is clamped to 0
	// instead of going negative.
	if (ret < 0.0F)
	{
		ret = 0.0F;
	}
	return (ret);
}

/// <summary>
/// Per-piece data: age in frames, the age at the last state change, state, spin step and the
/// piece's own path.
/// </summary>
private class PARAM_T
{
public int age;
public int age_temp;
public int state;
public float rot;
public cs2ParticleSpline spline = new cs2ParticleSpline();
}
}
}

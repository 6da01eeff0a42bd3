/*
 * Releases one more particle per Exec from a fixed start point along straight spline paths fanned
 * randomly around the start-to-end direction, fading in, moving, fading out and then being
 * recycled. Each base particle has sub particles, activated one per call while it fades in, that
 * then follow its position at lower alpha. Init reads the parameters and either prewarms half the
 * pool with random ages through InitPos or starts with one particle. ResetPos builds each path and
 * reinitialises the subs. Exec steps states 0 to 2, recycles at state 3, then spins, shrinks and
 * updates the subs.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
//****************************************************************
//
//  カスミ
//
public class s_040102 : Cs2ParticleBaseEx
{
  private struct COLOR_T
  {
    public int r;
    public int g;
    public int b;

    public COLOR_T(int r, int g, int b)
    {
      this.r = r;
      this.g = g;
      this.b = b;
    }
  };
  private COLOR_T[] color = new COLOR_T[]
  {
    new COLOR_T(255, 255, 255),
    new COLOR_T(  0, 255, 255),
    new COLOR_T(255,   0, 255),
    new COLOR_T(255, 255,   0),
    new COLOR_T(  0,   0, 255),
    new COLOR_T(  0, 255,   0),
    new COLOR_T(255,   0,   0),
  };

  /// <summary>
  /// Shared by base and sub slots: bases use age, state and spline, while subs use state as an
  /// activated flag and age as a counter.
  /// </summary>
  private class PARAM_T
  {
    public int age;
    public int age_temp;
    public int state;
    public Vector3 pos_old;
    public int not_rot;

    public cs2ParticleSpline spline = new cs2ParticleSpline();
  };
  private PARAM_T[] m_pParam;
  private cs2ParticleVector3 m_start;
  private cs2ParticleVector3 m_end;
  private float m_scale;
  private float m_wide;
  private int m_visibleframe;
  private int m_moveframe;
  private int m_outframe;
  /// <summary>
  /// Nonzero prewarms half the pool in Init.
  /// </summary>
  private int m_init;
  private int m_num;

  private Vector2[] tbl_uv = new Vector2[]
  {
    new Vector2(0.0f,   0.0f),
    new Vector2(0.5f,   0.0f),
    new Vector2(0.0f,   0.5f),
    new Vector2(0.5f,   0.5f),
  };

  public s_040102()
  {
    m_pParam = null;
  }
  ~s_040102()
  {
  }
  public override void Init(INITPARAM p)
  {
    //
    //  配列の確保
    //
    if (m_pParam == null) {
      m_pParam = new PARAM_T[p.count];
      for (int i = 0; i < p.count; i++) {
        m_pParam[i] = new PARAM_T();
      }
    }

    //
    //  アタッチ
    //
    if (!Attach(p.count, 1, m_pParam)) {
      return;
    }

    //
    //  ブレンドモード
    //
    BlendMode = BLENDMODE.BM_ADD1;

    //
    //  パラメータ
    //
    m_start.x = p.param[0];
    m_start.y = p.param[1];
    m_start.z = 0;
    m_end.x = p.param[2];
    m_end.y = p.param[3];
    m_end.z = 0;
    // Per mille: a param of 100 gives 0.1, so scales run from 0.1 up to 0.2.
    m_scale = p.param[4] / 1000.0f;
    // Full fan angle in radians; ResetPos spreads paths over half of it on each side.
    m_wide = Deg2Rad(p.param[5]);
    m_visibleframe = (int) p.param[6];
    m_moveframe = (int) p.param[7];
    m_outframe = (int) p.param[8];
    m_init = (int) p.param[9];

    //
    //  リセット
    //
    if (m_pBase != null) {
      // With 40 slots, 20 are placed mid-life by InitPos and the other 20 wait at the start point
      // with alpha 0.
      if (m_init != 0) {
        m_num = m_numBase/2;
        for (int i = 0; i < m_num; i++) {
          InitPos(i, p.width, p.height);
        }

        for (int i = m_num; i < m_numBase; i++) {
          ResetPos(i, p.width, p.height);
        }
      }
      else {
        // Exec increments before updating, so its first call updates two particles.
        m_num = 1;
        for (int i = 0; i < m_numBase; i++) {
          ResetPos(i, p.width, p.height);
        }
      }
    }
  }
  public override void Exec(EXECPARAM p, int before, int frame)
  {
    if (m_pBase == null) {
      return;
    }
    
    //
    //  フレームの差分だけ実行
    //
    float diffframe = (float) frame - before;

    //
    //  粒子の追加
    //
    m_num++;
    if (m_num > m_numBase) {
      m_num = m_numBase;
    }
    
    //
    //  粒子の動かし方
    //
    for (int i = 0; i < m_num; i++)
    {
      PARAM_T param = (PARAM_T) m_pBase[i].pParam;
      PARTICLE ptcl = m_pBase[i].pPtcl;

      switch (param.state)
      {
        case 0: //  表示
        {
          cs2ParticleVector3 vec = param.spline.getPosition(param.age);
          ptcl.pos.x = vec.x;
          ptcl.pos.y = vec.y;
          ptcl.pos.z = vec.z;

          int col = (int) LinearInt(0, 255, 0, m_visibleframe, param.age);
          ptcl.p[0].col.a = (byte) col;
          ptcl.p[1].col.a = (byte) col;
          ptcl.p[2].col.a = (byte) col;
          ptcl.p[3].col.a = (byte) col;

          if (param.age > m_visibleframe) {
            param.state = 1;
            param.age_temp = param.age;
          }
          break;
        }
        case 1: //  移動
        {
          // Alpha is not written in this state and keeps the value state 0 left.
          int diff_frame = (param.age - param.age_temp);
          cs2ParticleVector3 vec = param.spline.getPosition(param.age);
          ptcl.pos.x = vec.x;
          ptcl.pos.y = vec.y;
          ptcl.pos.z = vec.z;

          // This counts frames since entering the state, so moving lasts m_moveframe frames after
          // the fade-in.
          if (diff_frame > m_moveframe) {
            param.state = 2;
            param.age_temp = param.age;
          }
          break;
        }
        case 2: //  終了
        {
          int diff_frame = (param.age - param.age_temp);
          cs2ParticleVector3 vec = param.spline.getPosition(param.age);
          ptcl.pos.x = vec.x;
          ptcl.pos.y = vec.y;
          ptcl.pos.z = vec.z;

          int col = (int) LinearInt(255, 0, 0, m_outframe, diff_frame);
          ptcl.p[0].col.a = (byte) col;
          ptcl.p[1].col.a = (byte) col;
          ptcl.p[2].col.a = (byte) col;
          ptcl.p[3].col.a = (byte) col;

          if (diff_frame > m_outframe) {
            param.state = 3;
            param.age_temp = param.age;
          }
          break;
        }
        // After ResetPos the code below still runs, so the recycled particle starts with age equal
        // to this call's frame gap, already turned and shrunk once.
        default:
        {
          ResetPos(i, p.width, p.height);
          break;
        }
      }

      // Spin and shrink are per call, not per frame: scale falls 0.3% per call, to about 0.74 of
      // its start after 100 calls.
      ptcl.rot.z += 0.05f;

      ptcl.scale.x *= 0.997f;
      ptcl.scale.y *= 0.997f;

      // While the base fades in, at most one idle sub per call is activated, snapped to the base's
      // position and 1.5 times its current scale; it keeps that scale as the base shrinks.
      for (int j=0; j<m_pBase[i].numSub; j++)
      {
        PARAM_T sub = (PARAM_T) m_pBase[i].pSub[j].pParam;
        if (param.state != 0) {
          break;
        }
        if (sub.state == 0)
        {
          m_pBase[i].pSub[j].pPtcl.pos.x = ptcl.pos.x;
          m_pBase[i].pSub[j].pPtcl.pos.y = ptcl.pos.y;
          m_pBase[i].pSub[j].pPtcl.anchor = ptcl.anchor;
          m_pBase[i].pSub[j].pPtcl.scale = ptcl.scale;
          m_pBase[i].pSub[j].pPtcl.scale.x *= 1.5f;
          m_pBase[i].pSub[j].pPtcl.scale.y *= 1.5f;
          
          sub.state = 1;
          break;
        }
      }
      // During fade-in and move every sub, activated or not, follows the base's x and y, at alpha
      // 64 in fade-in and the base's alpha in move; from state 2 on they stay where they were.
      for (int j=0; j<m_pBase[i].numSub; j++)
      {
        PARAM_T sub = (PARAM_T) m_pBase[i].pSub[j].pParam;
        if (param.state <= 1)
        {
          m_pBase[i].pSub[j].pPtcl.pos.x = ptcl.pos.x;
          m_pBase[i].pSub[j].pPtcl.pos.y = ptcl.pos.y;
        
          int col = 64;
          m_pBase[i].pSub[j].pPtcl.p[0].col.a = (byte) col;
          m_pBase[i].pSub[j].pPtcl.p[1].col.a = (byte) col;
          m_pBase[i].pSub[j].pPtcl.p[2].col.a = (byte) col;
          m_pBase[i].pSub[j].pPtcl.p[3].col.a = (byte) col;
          sub.age ++;
        
          if (param.state == 1) {
            m_pBase[i].pSub[j].pPtcl.p[0].col.a = ptcl.p[3].col.a;
            m_pBase[i].pSub[j].pPtcl.p[1].col.a = ptcl.p[3].col.a;
            m_pBase[i].pSub[j].pPtcl.p[2].col.a = ptcl.p[3].col.a;
            m_pBase[i].pSub[j].pPtcl.p[3].col.a = ptcl.p[3].col.a;
          }
        }
      }

      //
      //  現在の座標を保存
      //
      param.pos_old = ptcl.pos;
      
      //
      //  経過フレーム更新
      //
      param.age += (int) diffframe;
    }
  }
  public override void Stop(STOPPARAM p)
  {
  }

  //*******************************************************
  //
  //  位置のリセット
  //
  private void ResetPos(int no, float tx, float ty)
  {
    PARAM_T param = (PARAM_T) m_pBase[no].pParam;
    PARTICLE ptcl = m_pBase[no].pPtcl;

    // rand() % 30 clamped to 3 makes quadrants 0, 1 and 2 about 1/30 likely each and quadrant 3
    // about 27/30.
    int rn = rand() % 30;
    if (rn > 3) {rn = 3;}

    ptcl.p[0].tx.x = tbl_uv[rn].x;
    ptcl.p[0].tx.y = tbl_uv[rn].y;
    ptcl.p[1].tx.x = tbl_uv[rn].x + 0.5f;
    ptcl.p[1].tx.y = tbl_uv[rn].y;
    ptcl.p[2].tx.x = tbl_uv[rn].x;
    ptcl.p[2].tx.y = tbl_uv[rn].y + 0.5f;
    ptcl.p[3].tx.x = tbl_uv[rn].x + 0.5f;
    ptcl.p[3].tx.y = tbl_uv[rn].y + 0.5f;

    ptcl.anchor.x = tx * 0.5f;
    ptcl.anchor.y = ty * 0.5f;

    ptcl.scale.x = frand() * m_scale + m_scale;
    ptcl.scale.y = ptcl.scale.x;
    ptcl.scale.z = 1.0f;

    for (int i=0; i<4; i++) {
      ptcl.p[i].col.a = 0;
    }

    ptcl.pos.x = m_start.x;
    ptcl.pos.y = m_start.y;
    ptcl.pos.z = 0;
    // The first two quadrants get a fixed x and y tilt and not_rot 1; every particle gets a random
    // z turn from 0 to pi.
    if (rn < 2) {
      ptcl.rot.x = 0.2f;
      ptcl.rot.y = 0.9f;
      ptcl.rot.z = frand() * 3.1415927f;
      param.not_rot = 1;
    }
    else {
      ptcl.rot.x = 0.0f;
      ptcl.rot.y = 0.0f;
      ptcl.rot.z = frand() * 3.1415927f;
      param.not_rot = 0;
    }

    param.age = 0;
    param.state = 0;

    param.pos_old = ptcl.pos;

    param.spline.reset();
    param.spline.addSpline(m_start);
    
    cs2ParticleVector3 vec = m_end - m_start;

    //
    //  回転させる
    //
    float wide = LinearInt(-m_wide/2, m_wide/2, 0, 100, frand() * 100);

    cs2ParticleMatrix3 mat = new cs2ParticleMatrix3();
    mat.identity();

    mat.RotateZ(wide);

    cs2ParticleVector3 newvec;

    mat.transform(vec, out newvec);

    newvec.normalize();

    // The path length is between 0.5 and 1 times the start-to-end distance, from m_start.
    float length = m_end.distance(m_start) / 2;
    newvec *= length + frand() * length;
    newvec += m_start;
    
    param.spline.addSpline(newvec);
    // A two-point path timed over the whole life.
    param.spline.build(m_visibleframe + m_moveframe + m_outframe, 1);

    // Subs start at the base's start position 10 units lower in z, use the quadrant at (0, 0.5)
    // and copy the base's colour, including the zero alpha just set.
    for (int i=0; i<m_pBase[no].numSub; i++)
    {
      PARAM_T sub = (PARAM_T) m_pBase[no].pSub[i].pParam;
      
      sub.age = 0;
      sub.state = 0;
      
      m_pBase[no].pSub[i].pPtcl.pos = m_pBase[no].pPtcl.pos;
      m_pBase[no].pSub[i].pPtcl.pos.z -= 10.0f;
      
      m_pBase[no].pSub[i].pPtcl.p[0].tx.x = tbl_uv[2].x;
      m_pBase[no].pSub[i].pPtcl.p[0].tx.y = tbl_uv[2].y;
      m_pBase[no].pSub[i].pPtcl.p[1].tx.x = tbl_uv[2].x + 0.5f;
      m_pBase[no].pSub[i].pPtcl.p[1].tx.y = tbl_uv[2].y;
      m_pBase[no].pSub[i].pPtcl.p[2].tx.x = tbl_uv[2].x;
      m_pBase[no].pSub[i].pPtcl.p[2].tx.y = tbl_uv[2].y + 0.5f;
      m_pBase[no].pSub[i].pPtcl.p[3].tx.x = tbl_uv[2].x + 0.5f;
      m_pBase[no].pSub[i].pPtcl.p[3].tx.y = tbl_uv[2].y + 0.5f;
      
      for (int j=0; j<4; j++)
      {
        m_pBase[no].pSub[i].pPtcl.p[j].col.r = ptcl.p[j].col.r;
        m_pBase[no].pSub[i].pPtcl.p[j].col.g = ptcl.p[j].col.g;
        m_pBase[no].pSub[i].pPtcl.p[j].col.b = ptcl.p[j].col.b;
        m_pBase[no].pSub[i].pPtcl.p[j].col.a = ptcl.p[j].col.a;
      }
    }
  }
  
  //*******************************************************
  //
  //  位置の初期化
  //
  private void InitPos(int no, float tx, float ty)
  {
    // The random age spreads prewarmed particles along their paths, but state stays 0; once the
    // age is past m_visibleframe the next Exec switches to state 1 and times the move and fade-out
    // from that age.
    ResetPos(no, tx, ty);
    ((PARAM_T) m_pBase[no].pParam).age = (int) (frand() * (m_visibleframe +  m_moveframe + m_outframe));
  }
};
}

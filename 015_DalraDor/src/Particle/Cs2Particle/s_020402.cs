/*
 * Drives a pool of additive-blended particles, each following its own random spline that starts
 * near a fixed entry curve, with a fade-in, a flickering phase and a fade-out. Init reads the
 * tuning values, builds the shared curve in m_entry, then calls ResetPos for every attached slot
 * to pick its start point, scale, spin and path. Exec releases ten more particles per call and,
 * for each active one, samples its spline at its age and sets alpha by state. ResetPos samples
 * m_entry, so the curve must be built before the reset loop runs.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
//****************************************************************
//
//  桜吹雪
//
public class s_020402 : Cs2ParticleBaseEx
{
  /// <summary>
  /// Per-slot state handed to Attach: state 0 fades in, 1 flickers, 2 fades out, and age is a frame
  /// count since ResetPos.
  /// </summary>
  private class PARAM_T
  {
    public int age;
    public int age_temp;
    public int state;
    public Vector3 pos_old;
    public cs2ParticleVector3 vel;
    public float rot;
    public cs2ParticleSpline spline = new cs2ParticleSpline();
  };
  /// <summary>
  /// Allocated only on the first Init; later calls reuse it whatever p.count is.
  /// </summary>
  private PARAM_T[] m_pParam;
  /// <summary>
  /// Number of slots Exec updates; it grows by ten per call up to m_numBase.
  /// </summary>
  private int m_num;

  private float m_posx;
  private float m_posy;
  private float m_scale;
  private float m_length;
  private float m_vel_x; private float m_rand_x;
  private int m_vel_y; private float m_rand_y;
  private float m_round;
  private int m_visibleframe;
  private int m_moveframe;
  private int m_outframe;
  private cs2ParticleSpline m_entry = new cs2ParticleSpline();

  /// <summary>
  /// Corner with the lowest u and v of each half-by-half cell of the texture.
  /// </summary>
  private Vector2[] tbl_uv = new Vector2[]
  {
    new Vector2(0.0f,   0.0f),
    new Vector2(0.5f,   0.0f),
    new Vector2(0.0f,   0.5f),
    new Vector2(0.5f,   0.5f),
  };

  public s_020402()
  {
    m_pParam = null;
  }
  ~s_020402()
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
      // Returning here leaves the parameter fields at their previous values.
      return;
    }

    //
    //  ブレンドモード
    //
    BlendMode = BLENDMODE.BM_ADD1;

    //
    //  パラメータ
    //
    m_posx = p.param[0];
    m_posy = p.param[1];
    // Percent values: a param of 50 gives m_scale 0.5, so ResetPos picks scales from 0.5 up to
    // just under 1.0.
    m_scale = p.param[2] / 100.0f;
    m_length = p.param[3];
    m_vel_x = p.param[4] / 100.0f; m_rand_x = p.param[5] / 100.0f;
    // m_vel_y is a mode switch (1, 2 or anything else) read by ResetPos, not a speed.
    m_vel_y = (int) p.param[6]; m_rand_y = p.param[7] / 100.0f;
    m_round = p.param[8];
    m_visibleframe = (int) p.param[9];
    m_moveframe = (int) p.param[10];
    m_outframe = (int) p.param[11];

    //
    //  演出
    //
    m_num = 2;
    
    // Three-point curve built with 100 as its first argument, the same range ResetPos samples with
    // frand() * 100.
    m_entry.reset();
    cs2ParticleVector3 pos;
    pos.x = 0;
    pos.y = 280;
    pos.z = 0;
    m_entry.addSpline(pos);
    pos.x = 270;
    pos.y = 470;
    pos.z = 0;
    m_entry.addSpline(pos);
    pos.x = 940;
    pos.y = 550;
    pos.z = 0;
    m_entry.addSpline(pos);
    m_entry.build(100, 200);

    //
    //  リセット
    //
    if (m_pBase != null) {
      for (int i = 0; i < m_numBase; i++) {
        ResetPos(i, p.width, p.height);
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
    m_num += 10;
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


      // State 3 has no case, so a finished particle keeps its last position and alpha while its
      // age keeps rising.
      switch (param.state)
      {
        case 0: //  通常
        {
          cs2ParticleVector3 vec = param.spline.getPosition(param.age);
          ptcl.pos.x = vec.x;
          ptcl.pos.y = vec.y;
          ptcl.pos.z = vec.z;

          // Alpha goes from 0 at age 0 to 255 at m_visibleframe.
          int col = (int) LinearInt(0, 255, 0, m_visibleframe, param.age);
          ptcl.p[0].col.a = (byte) col;
          ptcl.p[1].col.a = (byte) col;
          ptcl.p[2].col.a = (byte) col;
          ptcl.p[3].col.a = (byte) col;

          ptcl.rot.z += param.rot;

          if (param.age > m_visibleframe) {
            param.state = 1;
            param.age_temp = param.age;
          }
          break;
        }
        case 1: //  明滅
        {
          int diff_frame = (param.age - param.age_temp);
          cs2ParticleVector3 vec = param.spline.getPosition(param.age);
          ptcl.pos.x = vec.x;
          ptcl.pos.y = vec.y;
          ptcl.pos.z = vec.z;

          // A fresh random alpha on each call gives the flicker.
          int col = rand() % 256;
          ptcl.p[0].col.a = (byte) col;
          ptcl.p[1].col.a = (byte) col;
          ptcl.p[2].col.a = (byte) col;
          ptcl.p[3].col.a = (byte) col;

          ptcl.rot.z += param.rot;


          // This compares absolute age, not time in this state, so if m_moveframe is not above
          // m_visibleframe the flicker lasts a single call.
          if (param.age > m_moveframe) {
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
          
          // A small fixed spin adds to param.rot during the fade-out.
          ptcl.rot.z += 0.01f;

          // Fades from 190 down to 0 over m_outframe frames counted from entering this state.
          int col = (int) LinearInt(190, 0, 0, m_outframe, diff_frame);
          ptcl.p[0].col.a = (byte) col;
          ptcl.p[1].col.a = (byte) col;
          ptcl.p[2].col.a = (byte) col;
          ptcl.p[3].col.a = (byte) col;
          
          ptcl.rot.z += param.rot;

          
          if (diff_frame > m_outframe) {
            param.state = 3;
            param.age_temp = param.age;
          }
          break;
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
    
    // Always the quadrant at (0.5, 0.5), so the corners map to u and v from 0.5 to 1.0.
    int rn = (int) 3;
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

    ptcl.p[0].col.a = 0;
    ptcl.p[1].col.a = 0;
    ptcl.p[2].col.a = 0;
    ptcl.p[3].col.a = 0;

    // Spin per call has a random size and an even chance of either sign.
    param.rot = frand() * 0.08f;
    if (rand() % 2 != 0) {
      param.rot *= -1;
    }

    
    param.state = 0;
    param.age = 0;
    param.age_temp = 0;
    
    cs2ParticleVector3 start, end, end2;

    float rate = frand() * 100;
    start = m_entry.getPosition(rate);
    // The start is jittered by up to 100 in x and 50 in y, with depth 0 to 50.
    ptcl.pos.x = start.x + (frand() * 200 - 100);
    ptcl.pos.y = start.y + (frand() * 100 - 50);
    ptcl.pos.z = frand() * 50;
    
    start.x = ptcl.pos.x;
    start.y = ptcl.pos.y;
    start.z = ptcl.pos.z;

    param.spline.reset();
    param.spline.addSpline(start);

    end = start;

    // First heading: x is biased by -m_vel_x; mode 1 gives negative y, mode 2 centres y on zero,
    // other modes give positive y, with 0.05 keeping y off zero.
    end.x = frand() * m_rand_x - m_vel_x;

    if (m_vel_y == 1) {
      end.y = (frand() * m_rand_y + 0.05f) * -1;
    }
    else if (m_vel_y == 2) {
      end.y = frand() * m_rand_y - m_rand_y/2;
    }
    else {
      end.y = frand() * m_rand_y + 0.05f;
    }
    end.z = 0;
  
    end.normalize();
    // A length between m_length and twice it; m_length 100 gives a first segment of 100 to 200
    // units.
    end *= m_length + frand() * m_length;
    end += start;

    param.spline.addSpline(end);
    end2 = end;
    
    // Reference heading for every later segment; the loop never changes it, so each segment
    // deviates from this same direction instead of turning further.
    param.vel = end2 - start;
    param.vel.normalize();
    
    cs2ParticleVector3 dir = default(cs2ParticleVector3);

    // Adds one to four points with a one-in-fifteen chance to stop after each, so the spline has
    // three to six points.
    for (int i=0; i<4; i++)
    {
      float kaku = 10;
    
      cs2ParticleVector3 vel1, vel2;
    
      // 2D rotation of the heading by -10 and +10 degrees; the per-axis gap between the two bounds
      // the random offset added to the heading.
      vel1.x = param.vel.x * cos(Deg2Rad(-kaku)) - param.vel.y * sin(Deg2Rad(-kaku));
      vel1.y = param.vel.x * sin(Deg2Rad(-kaku)) + param.vel.y * cos(Deg2Rad(-kaku));
      vel1.z = 0;

      vel2.x = param.vel.x * cos(Deg2Rad(kaku)) - param.vel.y * sin(Deg2Rad(kaku));
      vel2.y = param.vel.x * sin(Deg2Rad(kaku)) + param.vel.y * cos(Deg2Rad(kaku));
      vel2.z = 0;

      // The square root of a square is the absolute difference.
      float range = sqrt(pow((vel2.x - vel1.x), 2));
      dir.x = (float) (frand() * range - range/2);
      dir.x += param.vel.x;

      range = sqrt(pow((vel2.y - vel1.y), 2));
      dir.y = (float) (frand() * range - range/2);
      dir.y += param.vel.y;

      dir.z = 0;

      dir.normalize();
      dir *= m_length + frand() * m_length;

      end = end2 + dir;
      param.spline.addSpline(end);
      // end2 carries the last point so the next segment starts where this one ended.
      start = end2;
      end2 = end;

      end *= m_length*m_length;
      
      if (rand() % 15 == 0) {
        break;
      }
    }
    
    // The duration is the whole life, visible plus move plus out frames, which Exec walks with
    // getPosition(age).
    param.spline.build(m_visibleframe + m_moveframe + m_outframe, m_round);
  }
};
}

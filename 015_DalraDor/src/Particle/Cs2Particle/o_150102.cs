/*
 * Sends a burst of particles from a start point outward along splines, and each one sheds
 * short-lived drops behind it while it travels. Init allocates the per-particle state once, reads
 * the start, end, scale and travel length from p.param, and resets every base particle. Exec moves
 * each base particle along its spline. While the particle is still in flight, Exec launches idle
 * sub particles from the segment it covered since the last call onto short splines of their own.
 * Each drop lives 200 age units, fading as it goes, and then returns to the idle pool.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle {

public class o_150102 : Cs2ParticleBaseEx {
  private cs2ParticleVector3 m_start;
  private cs2ParticleVector3 m_end;
  private float m_scale;

  private int m_frame;

  private PARAM_T[]           m_pParam;
  public o_150102() {
    m_pParam = null;
  }
  ~o_150102() {}

  public override void Init( Cs2ParticleBase.INITPARAM p ) {
    int i;

    // The parameter objects are created only on the first Init, so a later Init reuses them and
    // ResetPos overwrites their contents.
    if(m_pParam == null){
      m_pParam = new PARAM_T[p.count];
      for(i=0;i<p.count;i++){
        m_pParam[i] = new PARAM_T();
      }
    }

    // パーティクル初期化
    if(Attach(p.count,p.count/7,m_pParam) == false ){
      return;
    }

    BlendMode = Cs2ParticleBase.BLENDMODE.BM_ADD1;

    m_start.x = p.param[0];
    m_start.y = p.param[1];
    m_start.z = 0;
    m_end.x = p.param[2];
    m_end.y = p.param[3];
    m_end.z = 0;
    // Scale is given in percent, so a value of 150 becomes 1.5.
    m_scale = p.param[4]/100f;
    // The number of age units a base particle spends on its spline before leaving state 0;
    // ResetPos also builds the spline for this length.
    m_frame = (int)p.param[5];

    if( m_pBase != null ){
      for( i = 0; i < m_numBase; i++ ){
        ResetPos( i, p.width, p.height );
      }
    }
  }

  // メイン処理
  public override void Exec( Cs2ParticleBase.EXECPARAM p, int before, int frame ) {
    float  diff;

    if( m_pBase == null ) return;

    // Elapsed frames since the previous call; every age in this method advances by this amount
    // rather than by one.
    diff = frame - before;

    cs2ParticleVector3 pos;
    int i,j;
    for( i = 0; i < m_numBase; i++ ){
      var param = (PARAM_T)m_pBase[i].pParam;
      var ptcl  = m_pBase[i].pPtcl;

      // State 0 follows the spline and emits drops, state 1 waits until age passes 60, and state 2
      // leaves the particle where it is.
      switch( param.state ){
        case 0:
          // スプライン位置をセット
          pos = param.spline.getPosition( param.age );
          ptcl.pos.x = pos.x;
          ptcl.pos.y = pos.y;
          ptcl.pos.z = pos.z;

          // 状態変更
          if( param.age > m_frame ){
            param.state = 1;
            param.age_temp = param.age;
          }
          break;

        case 1:
          if( param.age > 60 ){
            param.state = 2;
            param.age_temp = param.age;
          }
          break;
      }
      // The scale decays once per call in every state, so after ten calls it is about 0.54 of its
      // start (0.94 to the tenth power), and later drops are smaller and scattered less.
      param.scale *= 0.94f;

      // 血の雫
      int flag = 0;
      // Launches every idle drop (state 0) it finds, but flag is checked after incrementing, so
      // the loop stops after the seventeenth launch in one call.
      for( j = 0; j < m_pBase[i].numSub; j++ ){
        var ptarg = (PARAM_T)m_pBase[i].pSub[j].pParam;

        // Drops are emitted only while the base particle is still on its spline.
        if( param.state != 0 ) break;

        if( ptarg.state == 0 ){
          // 出現
          float x = LinearInt( param.pos_old.x, ptcl.pos.x, 0f, 1f, frand() );
          // A random point on the segment from the previous position to the current one, so drops
          // spread along the distance covered since the last call.
          float y = LinearInt( param.pos_old.y, ptcl.pos.y, 0f, 1f, frand() );
          // The jitter is multiplied by twice the current base scale, so the scatter shrinks as
          // the scale decays.
          m_pBase[i].pSub[j].pPtcl.pos.x = x + (frand()*100f-50f) * (param.scale * 2f);
          m_pBase[i].pSub[j].pPtcl.pos.y = y + (frand()*100f-50f) * (param.scale * 2f);
          m_pBase[i].pSub[j].pPtcl.pos.z = ptcl.pos.z + frand()*60f * (param.scale * 2f);
          m_pBase[i].pSub[j].pPtcl.rot.z = ptcl.rot.z;

          cs2ParticleVector3 p_start;
          p_start.x = m_pBase[i].pSub[j].pPtcl.pos.x;
          p_start.y = m_pBase[i].pSub[j].pPtcl.pos.y;
          p_start.z = m_pBase[i].pSub[j].pPtcl.pos.z;

          // 血の雫スプライン設定
          ptarg.spline.reset();
          ptarg.spline.addSpline( p_start );

          // 移動方向計算
          cs2ParticleVector3 v;
          // This direction points back from the current position toward the previous one.
          v.x = param.pos_old.x - ptcl.pos.x;
          v.y = param.pos_old.y - ptcl.pos.y;
          v.z = param.pos_old.z - ptcl.pos.z;
          // When the base particle has barely moved, the direction falls back to the difference of
          // two spline samples so it still has a usable length to normalize.
          if( v.length() < 0.001f ){
            v = param.spline.getPosition(ptarg.age+1) - param.spline.getPosition(ptarg.age);
          }
          v.normalize();

          // 血の雫移動角度計算
          cs2ParticleMatrix3 m = new cs2ParticleMatrix3();
          float rad = Deg2Rad(30f);
          // LinearInt receives the arc -30..30 degrees in radians and frand()*100 against the
          // input range 0..100, which gives a random turn inside that arc.
          rad = LinearInt( -rad, rad, 0, 100, frand()*100f );

          m.identity();
          m.RotateZ( rad );
          cs2ParticleVector3 v2;
          m.transform( v, out v2 );
          v2.normalize();

          // 血の雫移動距離計算
          float len = 50f;
          // The launch distance is 50 plus a random share of another 50, measured from the base
          // particle's current position rather than from the drop's own start.
          v2 *= len + frand()*len;
          v2 += ptcl.pos;
          // 血の雫スプライン設定
          ptarg.spline.addSpline( v2 );
          pos = v2;
          // Built for 200 units to match the 200-age lifetime checked in the update loop below,
          // with a tenth of the path length as the second argument.
          ptarg.spline.build(200f, ptarg.spline.getDistance()/10f );

          // 血の雫スケール
          m_pBase[i].pSub[j].pPtcl.scale = ptcl.scale;

          // Corner 0's x coordinate is 0.5 when ResetPos chose texture cell 3 and 0 for cell 2, so
          // this test draws cell-3 drops at 70 percent of the base scale.
          if( m_pBase[i].pSub[j].pPtcl.p[0].tx.x > 0.4f ){
            m_pBase[i].pSub[j].pPtcl.scale.x = param.scale * 0.7f;
            m_pBase[i].pSub[j].pPtcl.scale.y = param.scale * 0.7f;
          }
          else{
            m_pBase[i].pSub[j].pPtcl.scale.x = param.scale;
            m_pBase[i].pSub[j].pPtcl.scale.y = param.scale;
          }

          // 血の雫回転
          ptarg.rot = frand()*Mathf.PI;

          // 血の雫透明度
          ptarg.alpha = (byte)(rand() % 200);
          // 出現
          ptarg.state = 1;

          if(++flag > 16) break;
        }
      }

      // 血の雫
      for( j = 0; j < m_pBase[i].numSub; j++ ){
        // Moves each active drop along its spline, spins it slightly and shrinks it by one percent
        // per call.
        var ptarg = (PARAM_T)m_pBase[i].pSub[j].pParam;
        if( ptarg.state != 0 ){
          // スプライン位置をセット
          pos = ptarg.spline.getPosition( ptarg.age );
          m_pBase[i].pSub[j].pPtcl.pos.x = pos.x;
          m_pBase[i].pSub[j].pPtcl.pos.y = pos.y;
          m_pBase[i].pSub[j].pPtcl.pos.z = pos.z;

          ptarg.rot += 0.04f * frand();
          m_pBase[i].pSub[j].pPtcl.rot.z = ptarg.rot;
          m_pBase[i].pSub[j].pPtcl.scale.x *= 0.99f;
          m_pBase[i].pSub[j].pPtcl.scale.y *= 0.99f;
          // 血の雫透明度
          int a = (int)LinearInt( ptarg.alpha, 0, 0, 200, ptarg.age );
          // LinearInt takes the drop's starting alpha toward 0 over ages 0..200, and the result is
          // then scaled by 0.4 plus 0.6 times frand() each call, so the drop flickers while it
          // fades.
          a = (int)(a*0.4f + a*(frand()*0.6f));

          m_pBase[i].pSub[j].pPtcl.p[0].col.a = (byte)(a);
          m_pBase[i].pSub[j].pPtcl.p[1].col.a = (byte)(a);
          m_pBase[i].pSub[j].pPtcl.p[2].col.a = (byte)(a);
          m_pBase[i].pSub[j].pPtcl.p[3].col.a = (byte)(a);

          ptarg.age += (int)diff;
          // At 200 the drop becomes idle with all four corners transparent, so the emission loop
          // can launch it again.
          if( ptarg.age >= 200 ){
            ptarg.age = 0;
            ptarg.state = 0;
            m_pBase[i].pSub[j].pPtcl.p[0].col.a = 0;
            m_pBase[i].pSub[j].pPtcl.p[1].col.a = 0;
            m_pBase[i].pSub[j].pPtcl.p[2].col.a = 0;
            m_pBase[i].pSub[j].pPtcl.p[3].col.a = 0;
          }
        }
      }
      // Saved after emission so the next call spawns drops along the segment moved between the two
      // calls.
      param.pos_old = ptcl.pos;
      param.age += (int)diff;
    }
  }

  // 終了処理
  public override void Stop( Cs2ParticleBase.STOPPARAM p ) {
  }

  // パーティクル位置セット
  private void ResetPos( long no, float tx, float ty ) {
    var pParam = (PARAM_T)m_pBase[no].pParam;
    var ptcl = m_pBase[no].pPtcl;

    // 透明度
    ptcl.p[0].col.a = 0;
    // Exec in this class never writes the base particle's alpha, so it stays invisible and only
    // its drops are seen.
    ptcl.p[1].col.a = 0;
    ptcl.p[2].col.a = 0;
    ptcl.p[3].col.a = 0;

    ptcl.pos.x = m_start.x;
    ptcl.pos.y = m_start.y;
    ptcl.pos.z = 0;

    // スプライン設定
    pParam.spline.reset();
    pParam.spline.addSpline( m_start );

    // 移動方向（140度の範囲に振り分け）
    cs2ParticleVector3 dir = m_end - m_start;
    float range = Deg2Rad(140f);
    // Indices 0..6 give inputs 0 to 100 in steps of 16.67, spreading headings across -70..70
    // degrees: index 0 at -70, index 3 straight toward the end point, index 6 at +70.
    float rad = LinearInt( -range/2f, range/2f, 0f, 100f, 16.666666f*no );

    cs2ParticleMatrix3 m = new cs2ParticleMatrix3();
    m.identity();
    m.RotateZ( rad );
    cs2ParticleVector3 v;
    m.transform( dir, out v );
    v.normalize();

    // 移動距離
    float len = m_end.distance( m_start );
    // Four points on the same heading, each one percent farther than the last (100, 101, 102.01
    // and 103.03 for a distance of 100), so the control points stay distinct near the far end.
    for( int c = 0; c < 4; c++ ){
      if( c > 0 ) len *= 1.01f;
      cs2ParticleVector3 target = v * len;
      target += m_start;
      pParam.spline.addSpline( target );
    }
    // Built for m_frame units, which is the same age at which Exec takes the particle out of state
    // 0.
    pParam.spline.build( m_frame, pParam.spline.getDistance() );

    pParam.scale = m_scale;
    pParam.state = 0;
    pParam.age = 0;
    pParam.age_temp = 0;
    // Starting pos_old at the start point makes the first emission segment zero length.
    pParam.pos_old = ptcl.pos;

    // 血の雫初期化
    for( int i = 0; i < m_pBase[no].numSub; i++ ){
      var ptarg = (PARAM_T)m_pBase[no].pSub[i].pParam;
      var psub = m_pBase[no].pSub[i].pPtcl;

      ptarg.age = 0;
      ptarg.state = 0;
      ptarg.rot = frand()*Mathf.PI;

      // テクスチャ座標
      int idx = rand() % 4 + 2;
      // rand()%4+2 yields 2..5, and values above 3 clamp to 3, so only texture cells 2 and 3 are
      // used, with cell 3 taking three of the four remainders.
      if( idx > 3 ) idx = 3;
      for( int c = 0; c < 4; c++ ){
        // Corner c takes the cell origin, plus 0.5 in x for odd c and plus 0.5 in y for c of 2 or
        // 3, which covers one quarter of the texture.
        psub.p[c].tx.x = tbl_uv[idx].x + (c & 1) * 0.5f;
        psub.p[c].tx.y = tbl_uv[idx].y + (c >> 1) * 0.5f;
      }

      psub.anchor.x = tx * 0.5f;
      psub.anchor.y = ty * 0.5f;

      // カラーセット
      for( int c = 0; c < 4; c++ ){
        // The base index picks the colour, so no must stay below the seven entries of color.
        psub.p[c].col.r = (byte)(color[no].r);
        psub.p[c].col.g = (byte)(color[no].g);
        psub.p[c].col.b = (byte)(color[no].b);
        psub.p[c].col.a = 0;
      }
    }
  }


  /// <summary>
  /// A base particle uses state, age, age_temp, scale, pos_old and spline; a drop uses state, age,
  /// rot, alpha and spline.
  /// </summary>
  private class PARAM_T {
    public int            age;          // 寿命
    public int            age_temp;     // 寿命_作業
    public int            state;        // 状態
    public Vector3        pos_old;      // 前回位置
    public cs2ParticleSpline spline = new cs2ParticleSpline(); // スプライン
    public float      rot;          // 回転
    public float      scale;        // スケール
    public byte       alpha;        // 透明度
    public PARAM_T(){}
  }

  /// <summary>
  /// Origins of the four quarter cells of the texture, chosen by index in ResetPos.
  /// </summary>
  private Vector2[] tbl_uv = new Vector2[]{
    new Vector2(0.0f,0.0f),
    new Vector2(0.5f,0.0f),
    new Vector2(0.0f,0.5f),
    new Vector2(0.5f,0.5f),
  };

  private struct COLOR_T {
    public int    r;
    public int    g;
    public int    b;
    public COLOR_T( int _r, int _g, int _b ) {
      r = _r;
      g = _g;
      b = _b;
    }
  }
  private COLOR_T[] color = new COLOR_T[] {
    new COLOR_T( 240, 240, 240 ),
    new COLOR_T(  10, 255, 255 ),
    new COLOR_T( 255,  10, 255 ),
    new COLOR_T( 255, 255,  10 ),
    new COLOR_T(  10,  10, 255 ),
    new COLOR_T(  10, 255,  10 ),
    new COLOR_T( 255,  10,  10 ),
  };
}

} // namespace

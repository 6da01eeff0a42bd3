/*
 * Spawns pieces just above the top edge that tumble along a randomly wandering spline, fade out
 * near the end of their flight and can optionally start over. Init allocates the per-particle
 * state once, reads its settings from p.param and resets every base particle, giving the first
 * half a head start when m_adjust is nonzero. Exec randomly grows the count of live particles and
 * steps only that many. While a piece is in its first state, it leaves a trail of copies through
 * its sub particles, and each copy fades over as many calls as there are subs.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle {

public class paper : Cs2ParticleBaseEx {
  private PARAM_T[] m_pParam;

  /// <summary>
  /// The count of leading base particles that Exec updates; it grows by m_create and is capped at
  /// m_numBase.
  /// </summary>
  private int    m_num;        // 表示数
  /// <summary>
  /// The flight length in age units: the spline is built for it and the fade ends there.
  /// </summary>
  private int    m_outframe;   // とびだしフレーム数

  private float  m_scale;     // スケール

  /// <summary>
  /// Exec adds m_create live particles when rand()%m_chance is 0, so a smaller value adds them more
  /// often.
  /// </summary>
  private int    m_chance;     // 作成確率
  private int    m_create;      // 作成数
  /// <summary>
  /// When nonzero, Init starts half the particles live and already part way along their flight.
  /// </summary>
  private int    m_adjust;      // 調整
  /// <summary>
  /// When nonzero, a particle that has finished its flight is reset to fly again.
  /// </summary>
  private int    m_reset;      // リセット

  /// <summary>
  /// Seven tints, one picked at random in ResetPos.
  /// </summary>
  private COLOR_T[] color = new COLOR_T[] {
    new COLOR_T( 240, 240, 240 ),
    new COLOR_T( 110, 255, 255 ),
    new COLOR_T( 255, 110, 255 ),
    new COLOR_T( 255, 255, 110 ),
    new COLOR_T( 110, 110, 255 ),
    new COLOR_T( 110, 255, 110 ),
    new COLOR_T( 255, 110, 110 ),
  };

  public paper() {
    m_pParam = null;
  }
  ~paper() {}

  public override void Init( Cs2ParticleBase.INITPARAM p ) {
    int i;

    // Created only on the first Init, so a later Init reuses these objects.
    if(m_pParam == null){
      m_pParam = new PARAM_T[p.count];
      for(i=0;i<p.count;i++){
        m_pParam[i] = new PARAM_T();
      }
    }

    if(Attach(p.count,(int)p.param[0],m_pParam) == false ){
      return;
    }



    m_outframe = (int)p.param[1];
    m_scale = p.param[2]/100f;

    // A setting of 60 gives m_chance 1, which adds particles on every call, and a setting of 1
    // gives 60; values outside that range clamp to 1..60.
    m_chance = 61 - (int)p.param[3];
    if(m_chance<1) m_chance=1;
    if(m_chance>60) m_chance=60;

    m_create =(int)p.param[4];
    m_adjust =(int)p.param[5];
    m_reset =(int)p.param[6];

    if( m_pBase != null ){

      // Giving half the particles random ages fills the screen at once instead of waiting for the
      // random growth in Exec.
      if(m_adjust!=0){
        m_num = m_numBase/2;
        for( i = 0; i < m_num; i++ ){
          InitPos( i, p.width, p.height );
        }
        // The rest are reset but stay idle until m_num reaches their index.
        for(; i < m_numBase; i++ ){
          ResetPos( i, p.width, p.height );
        }
      } else {
        m_num = 0;
        for( i = 0; i < m_numBase; i++ ){
          ResetPos( i, p.width, p.height );
        }
      }
    }
  }

  public override void Exec( Cs2ParticleBase.EXECPARAM p, int before, int frame ) {
    float diff;

    if( m_pBase == null ) return;

    // Base ages advance by the elapsed frames, while trail ages below advance by one per call.
    diff = frame - before;


    if(rand() % m_chance==0){
      m_num += m_create;
    }
    // The cap keeps the loop inside the attached particles.
    if(m_num>m_numBase) m_num = m_numBase;

    cs2ParticleVector3 pos;
    int a;

    for( var i = 0; i < m_num; i++ ){
      var param = (PARAM_T)m_pBase[i].pParam;
      var ptcl  = m_pBase[i].pPtcl;

      // State 0 is flight at full opacity, state 1 is the final fade, and any later state is a
      // finished particle.
      switch( param.state ){
        case 0:
          // スプライン位置をセット
          pos =  param.spline.getPosition( param.age );
          ptcl.pos.x = pos.x;
          ptcl.pos.y = pos.y;
          ptcl.pos.z = pos.z;

          // 透明度
          a = (int)(255);
          ptcl.p[0].col.a = (byte)(a);
          ptcl.p[1].col.a = (byte)(a);
          ptcl.p[2].col.a = (byte)(a);
          ptcl.p[3].col.a = (byte)(a);

          // Small random increments keep the piece tumbling on all three axes.
          ptcl.rot.x += frand()/10f;
          ptcl.rot.y += frand()/10f;
          ptcl.rot.z += frand()/10f;

          // 状態変更
          if( param.age > round(m_outframe*0.9f) ){
            // The fade starts once age passes 90 percent of m_outframe, rounded, so with
            // m_outframe 100 it starts at age 91.
            param.state = 1;
            param.age_temp = param.age;
          }
          break;

        case 1:
          // スプライン位置をセット
          pos =  param.spline.getPosition( param.age );
          ptcl.pos.x = pos.x;
          ptcl.pos.y = pos.y;
          ptcl.pos.z = pos.z;

          // 透明度
          a = (int)LinearInt( 255, 0, param.age_temp, m_outframe, param.age );
          // Opacity goes from 255 at the age where the fade began to 0 at m_outframe, for example
          // from age 91 to age 100.
          ptcl.p[0].col.a = (byte)(a);
          ptcl.p[1].col.a = (byte)(a);
          ptcl.p[2].col.a = (byte)(a);
          ptcl.p[3].col.a = (byte)(a);

          ptcl.rot.x += frand()/10f;
          ptcl.rot.y += frand()/10f;
          ptcl.rot.z += frand()/10f;

          // 状態変更
          if( param.age > m_outframe ){
            param.state = 2;
            param.age_temp = param.age;
          }
          break;

        default:
          // リセット
          if(m_reset!=0){
            // Without m_reset the particle stays finished.
            ResetPos( i, p.width, p.height );
          }
          break;
      }

      // At most one idle trail copy is launched per call, and none once the base particle has left
      // state 0.
      for( int c = 0; c < m_pBase[i].numSub; c++ ){
        var ptarg = (PARAM_T)m_pBase[i].pSub[c].pParam;

        // とびだし開始後は分身しない
        if( param.state != 0 ) break;

        if( ptarg.state == 0 ){
          // The movement since the last call; when it is zero, the copy is placed directly on the
          // base particle.
          Vector3 v = vec_minus( ptcl.pos, param.pos_old );
          if( vec_length(v) != 0f )
          {
            Vector3 VecDir = VecNormalize(v);
            Vector3 v1;
            Vector3 v2;
            v1.x = 1;// 基準を右(X軸の正方向)方向で考える(x座標の正方向(1, 0))。
            v1.y = 0;
            v1.z = 0;

            v2.x = 0;
            v2.y = 1;
            v2.z = 0;

            float r = acos( vec_dot( VecDir, v2 ));
            if( vec_dot( v, v1 ) > 0 )
            {
              r *= -1;
            }


            m_pBase[i].pSub[c].pPtcl.rot = ptcl.rot;
            VecGetDistance( ptcl.pos, param.pos_old );

            // The copy sits at the midpoint of the previous and current positions and takes the
            // base particle's rotation, anchor and scale.
            m_pBase[i].pSub[c].pPtcl.pos.x = (ptcl.pos.x+param.pos_old.x)/2;
            m_pBase[i].pSub[c].pPtcl.pos.y = (ptcl.pos.y+param.pos_old.y)/2;
            m_pBase[i].pSub[c].pPtcl.pos.z = (ptcl.pos.z+param.pos_old.z)/2;
            m_pBase[i].pSub[c].pPtcl.anchor = ptcl.anchor;
            m_pBase[i].pSub[c].pPtcl.scale = ptcl.scale;
          }
          else
          {
            m_pBase[i].pSub[c].pPtcl.pos = ptcl.pos;
            m_pBase[i].pSub[c].pPtcl.anchor = ptcl.anchor;
            m_pBase[i].pSub[c].pPtcl.scale = ptcl.scale;
          }

          // 状態変更
          ptarg.state = 1;
          break;
        }
      }
      // Each active copy fades from 255 to 0 over numSub calls, counting calls rather than frames,
      // and then goes idle. With one launch per call and each copy busy for numSub calls, the
      // numSub copies are reused in turn.
      for( var c = 0; c < m_pBase[i].numSub; c++ ){
        var ptarg = (PARAM_T)m_pBase[i].pSub[c].pParam;

        if( ptarg.state != 0 ){
          a = (int)LinearInt( 255, 0, 0, m_pBase[i].numSub, ptarg.age );
          m_pBase[i].pSub[c].pPtcl.p[0].col.a = (byte)(a);
          m_pBase[i].pSub[c].pPtcl.p[1].col.a = (byte)(a);
          m_pBase[i].pSub[c].pPtcl.p[2].col.a = (byte)(a);
          m_pBase[i].pSub[c].pPtcl.p[3].col.a = (byte)(a);

          ptarg.age ++;
          if( ptarg.age >= m_pBase[i].numSub ){
            ptarg.age = 0;
            ptarg.state = 0;
          }
        }
      }

      // Saved after the trail step so the next midpoint spans the motion between calls.
      param.pos_old = ptcl.pos;
      param.age += (int)diff;
    }
  }

  // 終了処理
  public override void Stop( Cs2ParticleBase.STOPPARAM p ) {
  }

  // パーティクル位置セット
  private void ResetPos( long no, float tx, float ty ) {
    // Gives base particle no a random size, tint and start above the top, then builds a 14-point
    // spline heading toward larger y and clears its trail copies.
    var pParam = (PARAM_T)m_pBase[no].pParam;
    var ptcl = m_pBase[no].pPtcl;

    // The anchor is at the centre of the width and height passed in.
    ptcl.anchor.x = tx * 0.5f;
    ptcl.anchor.y = ty * 0.5f;

    ptcl.scale.x = frand()*0.05f + m_scale;
    ptcl.scale.y = ptcl.scale.x;
    ptcl.scale.z = 1;

    // カラーセット
    int idx = rand() % 7;

    // Alpha starts at 0; Exec sets it to 255 on the first state-0 update.
    for( int i = 0; i < 4; i++ ){
      ptcl.p[i].col.r = (byte)(color[idx].r);
      ptcl.p[i].col.g = (byte)(color[idx].g);
      ptcl.p[i].col.b = (byte)(color[idx].b);
      ptcl.p[i].col.a = 0;
    }

    // x spreads over 1280 times frand(), and a y of -50 starts the piece above the top edge.
    ptcl.pos.x = (float)(frand() * 1280f);
    ptcl.pos.y = -50;
    ptcl.pos.z = (float)(frand() * 100f);
    ptcl.rot.x = (float)(frand() * Mathf.PI);
    ptcl.rot.y = (float)(frand() * Mathf.PI);
    ptcl.rot.z = (float)(frand() * Mathf.PI);

    pParam.age = 0;
    pParam.state = 0;
    pParam.pos_old = ptcl.pos;

    cs2ParticleVector3 start;
    start.x = ptcl.pos.x;
    start.y = ptcl.pos.y;
    start.z = ptcl.pos.z;

    pParam.spline.reset();
    pParam.spline.addSpline( start );

    cs2ParticleVector3 end = start;

    // 最初の移動先
    start.x = (frand() - 0.5f);
    // y is frand() unshifted while x is centred on zero, so the first hop leans sideways toward
    // larger y.
    start.y = (frand());
    start.z = 0;
    start.normalize();
    // rand()%500/10f gives 0..49.9, so each hop is 50 to 99.9 units long.
    start *= 50 + rand() % 500/10f;
    start += end;
    pParam.spline.addSpline( start );

    cs2ParticleVector3 last = start;
    // vel keeps the first hop's direction and is not changed in the loop, so every later hop
    // varies around that one heading rather than the previous hop.
    pParam.vel = last - end;
    pParam.vel.normalize();

    int c;
    cs2ParticleVector3 v1_pos = default(cs2ParticleVector3);

    for( c = 0; c < 12; c++ )
    {
      float angle;

      cs2ParticleVector3 v11;
      cs2ParticleVector3 v12;
      float ans;

      angle = 10.0f;
      // v11 and v12 are vel turned by -10 and +10 degrees, and their per-axis differences set the
      // width of the random window for each hop.
      v11.x = pParam.vel.x * cos(Deg2Rad(-angle)) - pParam.vel.y * sin(Deg2Rad(-angle));
      v11.y = pParam.vel.x * sin(Deg2Rad(-angle)) + pParam.vel.y * cos(Deg2Rad(-angle));
      v11.z = 0;

      v12.x = pParam.vel.x * cos(Deg2Rad(angle)) - pParam.vel.y * sin(Deg2Rad(angle));
      v12.y = pParam.vel.x * sin(Deg2Rad(angle)) + pParam.vel.y * cos(Deg2Rad(angle));
      v12.z = 0;

      // The square root of the square is the absolute difference of the two x components.
      ans = sqrt(pow(v12.x - v11.x, 2f));

      // 円周上の1点を求める
      v1_pos.x = (float)(frand() * ans - ans/2);
      // The offset stays within half that width on either side of vel, so the normalized hop keeps
      // close to vel's heading.
      v1_pos.x += pParam.vel.x;
      ans = sqrt(pow(v12.y-v11.y, 2f));
      v1_pos.y = (float)(frand() * ans - ans/2);
      v1_pos.y += pParam.vel.y;
      v1_pos.z = 0;

      v1_pos.normalize();// 0.0 ～ 1.0 に補正する
      v1_pos *= 50 + rand() % 500/10f;
      // Each hop starts where the previous one ended.
      start = last + v1_pos;
      pParam.spline.addSpline( start );

      last = start;
    }
    // Built for m_outframe units, the same flight length that Exec uses for its state changes.
    pParam.spline.build( m_outframe, 50 );

    for( var i = 0; i < m_pBase[no].numSub; i++ ){
      var ptarg = (PARAM_T)m_pBase[no].pSub[i].pParam;

      ptarg.age = 0;
      ptarg.state = 0;
      // Trail copies restart idle at the new position with the base colour; the alpha copied is
      // the 0 set above.
      m_pBase[no].pSub[i].pPtcl.pos = m_pBase[no].pPtcl.pos;

      for(c = 0; c < 4; c++){
        m_pBase[no].pSub[i].pPtcl.p[c].col.r = ptcl.p[c].col.r;
        m_pBase[no].pSub[i].pPtcl.p[c].col.g = ptcl.p[c].col.g;
        m_pBase[no].pSub[i].pPtcl.p[c].col.b = ptcl.p[c].col.b;
        m_pBase[no].pSub[i].pPtcl.p[c].col.a = ptcl.p[c].col.a;
      }
    }
  }

  // パーティクル位置セット
  private void InitPos( long no, float tx, float ty ) {
    // Resets as usual, then draws a random age below m_outframe so the piece starts part way along
    // its spline.
    ResetPos( no, tx, ty );
    var pParam = (PARAM_T)m_pBase[no].pParam;
    pParam.age = (int)(frand()*m_outframe);
  }

  /// <summary>
  /// A base particle uses every field here, while a trail copy uses only state and age.
  /// </summary>
  private class PARAM_T {
    public int age;        // 寿命
    public int age_temp;   // 寿命_作業
    public int state;      // 状態
    public Vector3 pos_old;// 前回座標
    public cs2ParticleVector3 vel;      // 移動速度
    public cs2ParticleSpline spline = new cs2ParticleSpline(); // スプライン
    public PARAM_T(){}
  }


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
}


} // namespace

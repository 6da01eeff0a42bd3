/*
 * Drops streaks from above the screen in straight tilted lines, fading them in at the start, and
 * respawns each one after it passes below the screen. Init clamps the settings from p.param and
 * resets every particle, placing half of them mid-fall when m_reset is nonzero. Exec randomly
 * grows the live count and moves each live particle by the fixed per-call velocity that ResetPos
 * chose.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle {

// 雨
public class rain : Cs2ParticleBaseEx {
  /// <summary>
  /// Clamped to at least 1 in Init; ResetPos adds the random part to it and divides by the sum.
  /// </summary>
  private int      m_frame;        // 表示時間
  private int      m_frame_alpha;  // 表示時間（ランダムプラス値）
  private float    m_rad;          // 角度
  private float    m_rad_alpha;    // 角度（ランダムプラス値）
  private int      m_chance;       // 作成間隔
  private int      m_create;       // 作成数
  private int      m_reset;        // 同時作成数

  private float    m_scale;        // スケール
  private float    m_pos;          // 作成位置(X軸方向)
  private float    m_width;        // 作成位置のゆれ幅

  private PARAM_T[]           m_pParam;

  private int    m_num;

  private Vector2[] tbl_uv = new Vector2[]{
    new Vector2(0.0f,0.0f),
    new Vector2(0.5f,0.0f),
    new Vector2(0.0f,0.5f),
    new Vector2(0.5f,0.5f),
  };

  public rain() {
    m_pParam = null;
  }
  ~rain() {}
  public override void Init( Cs2ParticleBase.INITPARAM p ) {
    int i;

    if(m_pParam == null){
      m_pParam = new PARAM_T[p.count];
      for(i=0;i<p.count;i++){
        m_pParam[i] = new PARAM_T();
      }
    }

    if(Attach(p.count,1,m_pParam) == false ){
      return;
    }

    m_frame = (int)p.param[0];
    if(m_frame<1) m_frame=1;

    m_frame_alpha = (int)p.param[1];
    if(m_frame_alpha<0) m_frame_alpha=0;

    // The tilt is given in hundredths and clamped to -1..1 before going to RotateZ, which
    // elsewhere receives Deg2Rad output, so the limit is about 57 degrees.
    m_rad = p.param[2]/100.0f;
    if(m_rad>1.0f) m_rad=1.0f;
    if(m_rad<-1.0f) m_rad=-1.0f;

    // The random spread of the tilt, clamped to ±0.2 and applied centred on m_rad.
    m_rad_alpha = p.param[3]/100.0f;
    if(m_rad_alpha>0.2f) m_rad_alpha=0.2f;
    if(m_rad_alpha<-0.2f) m_rad_alpha=-0.2f;

    // A setting of 60 adds particles on every call; a setting of 1 adds them only when rand()%60
    // is 0.
    m_chance = 61 - (int)p.param[4];
    if(m_chance<1) m_chance=1;
    if(m_chance>60) m_chance=60;

    m_create = (int)p.param[5];
    m_reset = (int)p.param[6];

    m_scale = p.param[7]/100f;
    m_pos = p.param[8];
    m_width = p.param[9];
    if((int)p.param[10]!=0){
      BlendMode = Cs2ParticleBase.BLENDMODE.BM_ADD1;
    }

    if( m_pBase != null ){
      // Here m_reset decides whether half the particles start already falling.
      if(m_reset!=0){
        m_num = m_numBase/2;
        for( i = 0; i < m_num; i++ ){
          InitPos( i, p.screen_width, p.screen_height, p.width, p.height );
        }
        for(; i < m_numBase; i++ ){
          ResetPos( i, p.screen_width, p.screen_height, p.width, p.height );
        }
      } else {
        m_num = 0;
        for( i = 0; i < m_numBase; i++ ){
          ResetPos( i, p.screen_width, p.screen_height, p.width, p.height );
        }
      }
    }
  }

  // メイン処理
  public override void Exec( Cs2ParticleBase.EXECPARAM p, int before, int frame ) {
    float  diff;

    if( m_pBase == null ) return;

    // Ages advance by the elapsed frames, but the position moves by one velocity step per call.
    diff = frame - before;

    if(rand() % m_chance==0){
      m_num += m_create;
    }
    if(m_num>m_numBase) m_num = m_numBase;


    int a;
    float age;

    for( int i = 0; i < m_num; i++ ){
      var param = (PARAM_T)m_pBase[i].pParam;
      var ptcl  = m_pBase[i].pPtcl;

      switch( param.state ){
        case 0:
          ptcl.pos.x += param.vel.x;
          ptcl.pos.y += param.vel.y;

          // 透明度
          age = param.age - param.age_temp;
          // Opacity rises from 0 to the particle's own blend value over its first two age units.
          a = (int)LinearInt( 0, param.blend, 0, 2, age );
          ptcl.p[0].col.a = (byte)(a);
          ptcl.p[1].col.a = (byte)(a);
          ptcl.p[2].col.a = (byte)(a);
          ptcl.p[3].col.a = (byte)(a);

          // 出口に着いた
          if( ptcl.pos.y > p.screen_height + 200 ){
            // Any state other than 0 or 1 reaches the default branch, which respawns the particle
            // on the next call.
            param.state = 2;
            param.age_temp = param.age;
          }
          break;

        case 1:
          ptcl.pos.x += param.vel.x;
          ptcl.pos.y += param.vel.y;
          ptcl.pos.z += param.vel.z;

          // 状態変更
          if( param.age > m_frame ){
            param.state = 10;
            param.age_temp = param.age;
          }
          break;

        default:
          ResetPos( i, p.screen_width, p.screen_height, p.width, p.height );
          break;
      }

      param.pos_old = ptcl.pos;
      param.age += (int)diff;
    }
  }

  // 終了処理
  public override void Stop( Cs2ParticleBase.STOPPARAM p ) {
  }

  // パーティクル位置セット
  private void ResetPos( long no, float w, float h, float tx, float ty ) {
    var pParam = (PARAM_T)m_pBase[no].pParam;
    var ptcl = m_pBase[no].pPtcl;

    //　画像のアンカーポイント
    ptcl.anchor.x = tx * 0.5f;
    ptcl.anchor.y = ty * 0.5f;

    // The size is a random fraction of m_scale.
    ptcl.scale.x = frand()*m_scale;
    ptcl.scale.y = ptcl.scale.x;
    ptcl.scale.z = 1;

    // 初期出現位置
    ptcl.pos.x = m_pos + frand()*m_width-m_width/2;
    // x is centred on m_pos within m_width, and a y of -100 starts the streak above the top edge.
    ptcl.pos.y = -100;
    ptcl.pos.z = frand()*10;

    // 透明度
    ptcl.p[0].col.a = 0;
    ptcl.p[1].col.a = 0;
    ptcl.p[2].col.a = 0;
    ptcl.p[3].col.a = 0;

    ptcl.rot.x = 0;
    ptcl.rot.y = 0;
    ptcl.rot.z = m_rad + (frand()*m_rad_alpha-m_rad_alpha/2);

    pParam.age = 0;
    pParam.age_temp = 0;
    pParam.state = 0;
    pParam.pos_old = ptcl.pos;
    // Each particle gets its own duration between m_frame and m_frame plus m_frame_alpha.
    pParam.frame = m_frame + frand()*m_frame_alpha;
    // The target opacity for the fade-in, in the range 100..169.
    pParam.blend = 100 + rand() % 70;

    cs2ParticleVector3 v1;
    v1.x = 0.0f;
    v1.y = 1.0f;
    v1.z = 0.0f;
    var mar = new cs2ParticleMatrix3();
    var v2 = new cs2ParticleVector3();
    mar.identity();
    // The unit vector (0, 1) is turned by the particle's own tilt, so the streak moves along the
    // direction in which it is drawn.
    mar.RotateZ(ptcl.rot.z);
    mar.transform(v1, out v2);
    // Scaled so the particle covers 1020 units in pParam.frame calls, so a frame of 60 gives 17
    // units per call.
    v2 *= 1020/pParam.frame;
    pParam.vel = v2;
  }

  // パーティクル位置セット
  private void InitPos( long no, float w, float h, float tx, float ty ) {
    ResetPos( no, w, h, tx, ty );
    var pParam = (PARAM_T)m_pBase[no].pParam;
    var ptcl = m_pBase[no].pPtcl;

    // すでに表示しているパーティクル
    pParam.age = (int)(frand()*pParam.frame);
    // Moves the streak forward by one velocity step per age unit, so a pre-placed particle appears
    // part way through its fall.
    ptcl.pos.x += pParam.vel.x * pParam.age;
    ptcl.pos.y += pParam.vel.y * pParam.age;
  }
  //______________________クラスPARAM_T______________________
  private class PARAM_T
  {
    public int age;          // 年齢
    public int age_temp;     // 年齢_作業
    public int state;        // 状態
    public cs2ParticleVector3 vel;       // 移動速度
    public UnityEngine.Vector3 pos_old;  // 前回位置
    /// <summary>
    /// The per-particle duration, used only to size the velocity and the head-start age.
    /// </summary>
    public float frame;      // 残り何フレームで消えるか
    public float blend;      // パーティクルが画面から消えるまでのブレンド値
    public PARAM_T(){}
  }
}

} // namespace

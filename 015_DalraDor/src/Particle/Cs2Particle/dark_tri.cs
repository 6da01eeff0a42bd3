/*
 * Drives textured sprites that leave three emitter points, drift under gravity, and fade in, hold
 * and fade out before respawning. Init reads the emitter points, gravity, peak alpha and scale
 * from p.param, then resets the particles. Exec reloads scale and emitter points when param[8]
 * changes, stores the attach offset in m_vAdjust and runs ExecLayer1. ExecLayer1 releases
 * particles gradually through m_L1num and moves each one through states 0, 1 and 2, and state 3
 * triggers ResetLayer1. Particle i belongs to emitter i % 3, and its PARAM_T keeps its position as
 * an offset from that emitter.
 */
namespace DalraDor.Particle.Cs2Particle
{
  public class dark_tri : Cs2ParticleBaseEx
  {
    private float RANDOM_MINUS1_1()
    {
      // Gives a value from -1 to 1.
      return 2f * this.frand() - 1f;
    }

    public dark_tri()
    {
      this.m_pParam = null;
    }

    ~dark_tri()
    {
    }

    public override void Init(Cs2ParticleBase.INITPARAM p)
    {
      if (this.m_pParam == null)
      {
        this.m_pParam = new dark_tri.PARAM_T[p.count];
        for (int i = 0; i < p.count; i++)
        {
          this.m_pParam[i] = new dark_tri.PARAM_T();
        }
      }
      if (!this.Attach(p.count, 1, this.m_pParam))
      {
        return;
      }
      this.m_pos[0].x = p.param[0];
      this.m_pos[0].y = p.param[1];
      this.m_pos[1].x = p.param[2];
      this.m_pos[1].y = p.param[3];
      this.m_pos[2].x = p.param[4];
      this.m_pos[2].y = p.param[5];
      this.m_gravity.x = 0f;
      // param[6] is divided by 1000 and added to every particle's y velocity on each ExecLayer1
      // call, so param[6] = 50 adds 0.05 per call.
      this.m_gravity.y = p.param[6] / 1000f;
      this.m_alpha = (int)p.param[7];
      this.m_scale = p.param[8] / 100f;
      // m_scale_t keeps the raw param[8] so Exec can detect a later change to it.
      this.m_scale_t = p.param[8];
      if (p.param[9] != 0f)
      {
        this.BlendMode = Cs2ParticleBase.BLENDMODE.BM_ADD1;
      }
      // Particles are released one at a time: m_L1num starts at 1 and ExecLayer1 raises it toward
      // m_L1numAll.
      this.m_L1num = 1;
      this.m_L1count = 0;
      this.m_L1interval = 3;
      this.m_L1numAll = this.m_numBase;
      this.m_vPlaneBase.x = p.screen_width / 2f;
      this.m_vPlaneBase.y = p.screen_height / 2f;
      this.m_vPlaneBase.z = 0f;
      if (this.m_pBase == null)
      {
        return;
      }
      // ResetLayer1 leaves the sprite position untouched; ExecLayer1 sets it relative to an
      // emitter once the particle is released.
      for (int i = 0; i < this.m_L1numAll; i++)
      {
        this.ResetLayer1(i, p.width, p.height);
      }
      for (int i = this.m_L1numAll; i < this.m_numBase; i++)
      {
        this.ResetLayer2((long)i, p.width, p.height);
      }
    }

    public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
    {
      if (this.m_pBase == null)
      {
        return;
      }
      float f = (float)frame - (float)before;
      // Only a change in param[8] triggers a reload, which takes scale and all three emitter
      // points again; gravity, alpha and blend mode keep their Init values.
      if (this.m_scale_t != p.param[8])
      {
        this.m_scale_t = p.param[8];
        this.m_scale = p.param[8] / 100f;
        this.m_pos[0].x = p.param[0];
        this.m_pos[0].y = p.param[1];
        this.m_pos[1].x = p.param[2];
        this.m_pos[1].y = p.param[3];
        this.m_pos[2].x = p.param[4];
        this.m_pos[2].y = p.param[5];
      }
      // vAttachPLPos is copied on every call, so the offset added to sprite positions follows it
      // call by call.
      this.m_vAdjust.x = this.vAttachPLPos.x;
      this.m_vAdjust.y = this.vAttachPLPos.y;
      this.ExecLayer1(p, f);
    }

    public override void Stop(Cs2ParticleBase.STOPPARAM p)
    {
    }

    private void ExecLayer1(Cs2ParticleBase.EXECPARAM p, float f)
    {
      // m_L1count counts calls, not frames, and it is tested before the increment at the end. With
      // interval 3, the first extra particle arrives on the 5th call and later ones every 4 calls,
      // until all m_L1numAll are live.
      if (this.m_L1count > this.m_L1interval)
      {
        this.m_L1num++;
        this.m_L1count = 0;
        if (this.m_L1num > this.m_L1numAll)
        {
          this.m_L1num = this.m_L1numAll;
        }
      }
      for (int i = 0; i < this.m_L1num; i++)
      {
        dark_tri.PARAM_T param_T = (dark_tri.PARAM_T)this.m_pBase[i].pParam;
        Cs2ParticleBase.PARTICLE pPtcl = this.m_pBase[i].pPtcl;
        // Particle i uses emitter i % 3, so consecutive particles rotate among the three points.
        int num = i % 3;
        int state = param_T.state;
        // State 0 fades alpha in over state0frame, 1 holds it for state1frame, 2 fades it out over
        // state2frame, and any other state snaps to the emitter and respawns. Phase time is age
        // minus age_temp, and age_temp takes age at each switch.
        if (state != 0)
        {
          if (state != 1)
          {
            if (state != 2)
            {
              pPtcl.pos.x = this.m_pos[num].x;
              pPtcl.pos.y = this.m_pos[num].y;
              this.ResetLayer1(i, p.width, p.height);
            }
            else
            {
              int num2 = param_T.age - param_T.age_temp;
              // Velocity and gravity are applied once per call regardless of f, while age advances
              // by f, so skipped frames shorten the path travelled within a lifetime.
              param_T.vel.y = param_T.vel.y + this.m_gravity.y;
              param_T.pos.x = param_T.pos.x + param_T.vel.x;
              param_T.pos.y = param_T.pos.y + param_T.vel.y;
              pPtcl.pos.x = this.m_pos[num].x + param_T.pos.x;
              pPtcl.pos.y = this.m_pos[num].y + param_T.pos.y;
              pPtcl.pos.z = this.m_pos[num].z;
              // LinearInt gets scale and twice scale over 0 to lifetime, keyed by total age rather
              // than phase time, so size follows the whole life across all phases.
              float num3 = this.LinearInt(param_T.scale * 1f, param_T.scale * 2f, 0f, (float)param_T.lifetime, (float)param_T.age);
              pPtcl.scale.x = num3;
              pPtcl.scale.y = num3;
              int num4 = (int)this.LinearInt((float)this.m_alpha, 0f, 0f, (float)param_T.state2frame, (float)num2);
              pPtcl.rot.z += param_T.rotval;
              pPtcl.p[0].col.a = (byte)num4;
              pPtcl.p[1].col.a = (byte)num4;
              pPtcl.p[2].col.a = (byte)num4;
              pPtcl.p[3].col.a = (byte)num4;
              // The switch needs elapsed > state2frame, so the phase runs one step past its
              // nominal length.
              if (num2 > param_T.state2frame)
              {
                param_T.state = 3;
                param_T.age_temp = param_T.age;
              }
            }
          }
          else
          {
            int num5 = param_T.age - param_T.age_temp;
            param_T.vel.y = param_T.vel.y + this.m_gravity.y;
            param_T.pos.x = param_T.pos.x + param_T.vel.x;
            param_T.pos.y = param_T.pos.y + param_T.vel.y;
            pPtcl.pos.x = this.m_pos[num].x + param_T.pos.x;
            pPtcl.pos.y = this.m_pos[num].y + param_T.pos.y;
            pPtcl.pos.z = this.m_pos[num].z;
            pPtcl.rot.z += param_T.rotval;
            float num6 = this.LinearInt(param_T.scale * 1f, param_T.scale * 2f, 0f, (float)param_T.lifetime, (float)param_T.age);
            pPtcl.scale.x = num6;
            pPtcl.scale.y = num6;
            if (num5 > param_T.state1frame)
            {
              param_T.state = 2;
              param_T.age_temp = param_T.age;
            }
          }
        }
        else
        {
          int num7 = param_T.age - param_T.age_temp;
          // scale is refreshed from m_scale only in state 0, so a param[8] change reaches
          // particles still fading in, while later phases keep their value.
          param_T.scale = this.m_scale;
          param_T.vel.y = param_T.vel.y + this.m_gravity.y;
          param_T.pos.x = param_T.pos.x + param_T.vel.x;
          param_T.pos.y = param_T.pos.y + param_T.vel.y;
          pPtcl.pos.x = this.m_pos[num].x + param_T.pos.x;
          pPtcl.pos.y = this.m_pos[num].y + param_T.pos.y;
          pPtcl.pos.z = this.m_pos[num].z;
          float num8 = this.LinearInt(param_T.scale * 1f, param_T.scale * 2f, 0f, (float)param_T.lifetime, (float)param_T.age);
          pPtcl.scale.x = num8;
          pPtcl.scale.y = num8;
          int num4 = (int)this.LinearInt(0f, (float)this.m_alpha, 0f, (float)param_T.state0frame, (float)num7);
          pPtcl.rot.z += param_T.rotval;
          pPtcl.p[0].col.a = (byte)num4;
          pPtcl.p[1].col.a = (byte)num4;
          pPtcl.p[2].col.a = (byte)num4;
          pPtcl.p[3].col.a = (byte)num4;
          if (num7 > param_T.state0frame)
          {
            param_T.state = 1;
            param_T.age_temp = param_T.age;
          }
        }
        // Positions are rebuilt each call from m_pos plus the stored offset, so adding m_vAdjust
        // here never accumulates across calls.
        pPtcl.pos.x = pPtcl.pos.x + this.m_vAdjust.x;
        pPtcl.pos.y = pPtcl.pos.y + this.m_vAdjust.y;
        param_T.age += (int)f;
      }
      this.m_L1count++;
    }

    private void ResetLayer1(long no, float tx, float ty)
    {
      dark_tri.PARAM_T param_T = (dark_tri.PARAM_T)this.m_pBase[no].pParam;
      Cs2ParticleBase.PARTICLE pPtcl = this.m_pBase[no].pPtcl;
      pPtcl.anchor.x = tx * 0.5f;
      pPtcl.anchor.y = ty * 0.5f;
      // The texture cell is one of the four quarters in tbl_uv, chosen by no % 4. Corner 0 gets
      // the cell origin, 1 adds 0.5 to u, 2 adds 0.5 to v, and 3 adds both.
      int num = (int)(no % 4L);
      pPtcl.p[0].tx.x = this.tbl_uv[num].x;
      pPtcl.p[0].tx.y = this.tbl_uv[num].y;
      pPtcl.p[1].tx.x = this.tbl_uv[num].x + 0.5f;
      pPtcl.p[1].tx.y = this.tbl_uv[num].y;
      pPtcl.p[2].tx.x = this.tbl_uv[num].x;
      pPtcl.p[2].tx.y = this.tbl_uv[num].y + 0.5f;
      pPtcl.p[3].tx.x = this.tbl_uv[num].x + 0.5f;
      pPtcl.p[3].tx.y = this.tbl_uv[num].y + 0.5f;
      param_T.pos.x = 0f;
      param_T.pos.y = 0f;
      param_T.pos.z = 0f;
      pPtcl.scale.x = this.m_scale;
      pPtcl.scale.y = this.m_scale;
      pPtcl.scale.z = 1f;
      // Random starting angle up to 2π radians, with a per-call spin of up to 0.01 either way.
      pPtcl.rot.z = 6.2831855f * this.frand();
      param_T.rotval = 0.01f * (float)this.RANDOM_MINUS1_1();
      // A random direction is normalized to unit length, then scaled to a speed of 0.75 to 0.775
      // per call.
      param_T.vel.x = this.frand() * (float)this.RANDOM_MINUS1_1();
      param_T.vel.y = this.frand() * (float)this.RANDOM_MINUS1_1();
      param_T.vel.z = 0f;
      param_T.vel.normalize();
      param_T.vel *= 0.75f + 0.025f * this.frand();
      param_T.state = 0;
      param_T.age = 0;
      param_T.age_temp = 0;
      // Phase lengths in frames; with the random term they are 15 to 45, then 30, then 40 to 80.
      param_T.state0frame = 30 + (int)(15f * this.RANDOM_MINUS1_1());
      param_T.state1frame = 30;
      param_T.state2frame = 60 + (int)(20f * this.RANDOM_MINUS1_1());
      // Lifetime is the sum of the three phases, 85 to 155 frames; e.g. 30 + 30 + 60 = 120.
      param_T.lifetime = param_T.state0frame + param_T.state1frame + param_T.state2frame;
      // All four corners start white and fully transparent, so a reset sprite is invisible until
      // state 0 raises alpha.
      for (int i = 0; i < 4; i++)
      {
        pPtcl.p[i].col.r = byte.MaxValue;
        pPtcl.p[i].col.g = byte.MaxValue;
        pPtcl.p[i].col.b = byte.MaxValue;
        pPtcl.p[i].col.a = 0;
      }
    }

    /// <summary>
    /// Resets a particle as an outward streak: fixed texture cell 1 and fixed spin 0.005. It starts
    /// 200 * m_scale units from its emitter along a random direction and keeps moving that way.
    /// </summary>
    private void ResetLayer2(long no, float tx, float ty)
    {
      dark_tri.PARAM_T param_T = (dark_tri.PARAM_T)this.m_pBase[no].pParam;
      Cs2ParticleBase.PARTICLE pPtcl = this.m_pBase[no].pPtcl;
      pPtcl.anchor.x = tx * 0.5f;
      pPtcl.anchor.y = ty * 0.5f;
      int num = 1;
      pPtcl.p[0].tx.x = this.tbl_uv[num].x;
      pPtcl.p[0].tx.y = this.tbl_uv[num].y;
      pPtcl.p[1].tx.x = this.tbl_uv[num].x + 0.5f;
      pPtcl.p[1].tx.y = this.tbl_uv[num].y;
      pPtcl.p[2].tx.x = this.tbl_uv[num].x;
      pPtcl.p[2].tx.y = this.tbl_uv[num].y + 0.5f;
      pPtcl.p[3].tx.x = this.tbl_uv[num].x + 0.5f;
      pPtcl.p[3].tx.y = this.tbl_uv[num].y + 0.5f;
      pPtcl.scale.x = this.m_scale;
      pPtcl.scale.y = this.m_scale;
      pPtcl.scale.z = 1f;
      pPtcl.rot.z = 6.2831855f * this.frand();
      param_T.rotval = 0.005f;
      param_T.vel.x = this.frand() * (float)this.RANDOM_MINUS1_1();
      param_T.vel.y = this.frand() * (float)this.RANDOM_MINUS1_1();
      param_T.vel.z = 0f;
      param_T.vel.normalize();
      cs2ParticleVector3 left = new cs2ParticleVector3(-1f, 0f, 0f);
      cs2ParticleVector3 v;
      v.x = 0f;
      v.y = -1f;
      v.z = 0f;
      // The angle to (0, -1, 0) is negated when the direction has a -x component, then π/2 is
      // added. Given acos(1) = 0, a direction of (0, -1, 0) ends with rotation π/2.
      float num2 = this.acos(param_T.vel.dot(v));
      if (param_T.vel.dot(left) > 0f)
      {
        num2 *= -1f;
      }
      pPtcl.rot.z = num2 + 1.5707964f;
      // With param[8] = 100, m_scale is 1 and the start offset is 200 units; the speed is then cut
      // to 0.1 to 0.2 per call.
      param_T.pos.x = param_T.vel.x * 200f * this.m_scale;
      param_T.pos.y = param_T.vel.y * 200f * this.m_scale;
      param_T.pos.z = 0f;
      param_T.vel *= 0.1f + 0.1f * this.frand();
      param_T.state = 0;
      param_T.age = 0;
      param_T.age_temp = 0;
      // Phases here last 20 to 60, 0 and 40 to 120 frames, giving a lifetime of 60 to 180. The
      // hold phase ends on the first call whose elapsed count passes 0.
      param_T.state0frame = 40 + (int)(20f * this.RANDOM_MINUS1_1());
      param_T.state1frame = 0;
      param_T.state2frame = 80 + (int)(40f * this.RANDOM_MINUS1_1());
      param_T.lifetime = param_T.state0frame + param_T.state1frame + param_T.state2frame;
      for (int i = 0; i < 4; i++)
      {
        pPtcl.p[i].col.r = byte.MaxValue;
        pPtcl.p[i].col.g = byte.MaxValue;
        pPtcl.p[i].col.b = byte.MaxValue;
        pPtcl.p[i].col.a = 0;
      }
    }

    /// <summary>
    /// Peak alpha from param[7], reached at the end of state 0 and faded from in state 2.
    /// </summary>
    private int m_alpha;

    private float m_scale;

    private float m_scale_t;

    private dark_tri.PARAM_T[] m_pParam;

    /// <summary>
    /// Only y is used; ExecLayer1 adds it to each particle's y velocity every call.
    /// </summary>
    private cs2ParticleVector3 m_gravity;

    /// <summary>
    /// Calls since m_L1num last grew.
    /// </summary>
    private int m_L1count;

    private int m_L1interval;

    /// <summary>
    /// Upper bound for m_L1num, set to m_numBase in Init.
    /// </summary>
    private int m_L1numAll;

    /// <summary>
    /// Number of leading particles ExecLayer1 updates; the rest keep their reset state.
    /// </summary>
    private int m_L1num;

    /// <summary>
    /// Offset copied from vAttachPLPos in Exec and added to every updated sprite position.
    /// </summary>
    private cs2ParticleVector3 m_vAdjust;

    private cs2ParticleVector3 m_vTemp;

    private cs2ParticleVector3 m_vPlaneBase;

    /// <summary>
    /// The three emitter points; their z is not set from parameters.
    /// </summary>
    private cs2ParticleVector3[] m_pos = new cs2ParticleVector3[3];

    /// <summary>
    /// Origins of the four 0.5-by-0.5 quarters of the texture.
    /// </summary>
    private UnityEngine.Vector2[] tbl_uv = new UnityEngine.Vector2[]
    {
      new UnityEngine.Vector2(0f, 0f),
      new UnityEngine.Vector2(0.5f, 0f),
      new UnityEngine.Vector2(0f, 0.5f),
      new UnityEngine.Vector2(0.5f, 0.5f)
    };

    private class PARAM_T
    {
      public PARAM_T()
      {
      }

      public int age;

      public int age_temp;

      public int state;

      /// <summary>
      /// Per-call displacement, including accumulated gravity.
      /// </summary>
      public cs2ParticleVector3 vel;

      /// <summary>
      /// Offset from the particle's emitter point.
      /// </summary>
      public cs2ParticleVector3 pos;

      /// <summary>
      /// Length in frames of the fade-in phase.
      /// </summary>
      public int state0frame;

      /// <summary>
      /// Length in frames of the hold phase.
      /// </summary>
      public int state1frame;

      /// <summary>
      /// Length in frames of the fade-out phase.
      /// </summary>
      public int state2frame;

      /// <summary>
      /// Sum of the three phases, used only for the scale ramp.
      /// </summary>
      public int lifetime;

      /// <summary>
      /// Radians added to the rotation each call.
      /// </summary>
      public float rotval;

      /// <summary>
      /// Base size; the sprite grows toward twice this over its lifetime.
      /// </summary>
      public float scale;

      public cs2ParticleSpline spline = new cs2ParticleSpline();

      public UnityEngine.Vector3 pos_old = UnityEngine.Vector3.zero;
    }
  }
}

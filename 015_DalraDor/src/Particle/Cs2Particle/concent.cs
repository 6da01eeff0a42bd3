/*
 * Animates particles that start at random points in a rectangle and move along a two-point spline
 * toward its center, each leaving a fading trail of sub-particles. Init builds the per-particle
 * PARAM_T objects once, passes them to Attach with the sub count from param[0], then seeds every
 * base particle through ResetPos. Exec moves each active base along its spline and launches one
 * idle sub at the midpoint of the base's last step. It then fades the active subs by age and calls
 * ResetPos again once a base has finished. The num field persists across Exec calls and sets how
 * many bases are updated; it grows in random steps of 10.
 */
namespace DalraDor.Particle.Cs2Particle
{
  public class concent : Cs2ParticleBaseEx
  {
    public concent()
    {
      this.m_pParam = null;
    }

    ~concent()
    {
    }

    public override void Init(Cs2ParticleBase.INITPARAM p)
    {
      // The PARAM_T array is built only on the first Init, so a repeated Init reuses the same
      // objects and ResetPos overwrites their contents.
      if (this.m_pParam == null)
      {
        this.m_pParam = new concent.PARAM_T[p.count];
        for (int i = 0; i < p.count; i++)
        {
          this.m_pParam[i] = new concent.PARAM_T();
        }
      }
      if (!this.Attach(p.count, (int)p.param[0], this.m_pParam))
      {
        return;
      }
      this.BlendMode = Cs2ParticleBase.BLENDMODE.BM_ADD1;
      if (this.m_pBase == null)
      {
        return;
      }
      // ResetPos reads param[1] as the spline duration in frames and param[2] and param[3] as the
      // target center. It reads param[4] and param[5] as the spawn rectangle size, and width and
      // height give the anchor.
      for (uint i = 0U; i < this.m_numBase; i += 1U)
      {
        this.ResetPos(i, p.param[1], p.param[2], p.param[3], p.param[4], p.param[5], p.width, p.height);
      }
    }

    public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
    {
      if (this.m_pBase == null)
      {
        return;
      }
      // Local num is the frame delta since the previous call; this.num is the separate field
      // counting active bases.
      float num = (float)frame - (float)before;
      // When rand() is divisible by 10 the active count rises by 10, starting from 1; the cap
      // below keeps the loop inside m_pBase.
      if (this.rand() % 10 == 0)
      {
        this.num += 10;
      }
      if (this.num > this.m_numBase)
      {
        this.num = this.m_numBase;
      }
      for (int i = 0; i < this.num; i++)
      {
        concent.PARAM_T param_T = (concent.PARAM_T)this.m_pBase[i].pParam;
        Cs2ParticleBase.PARTICLE pPtcl = this.m_pBase[i].pPtcl;
        int state = param_T.state;
        // State 0 follows the spline but ends early at round(param[1] * end), and state 1 uses the
        // full param[1]. Any other state respawns the base. Example: with param[1] = 100 and end =
        // 0.7, state 0 ends once age passes 70.
        if (state != 0)
        {
          if (state != 1)
          {
            this.ResetPos(i, p.param[1], p.param[2], p.param[3], p.param[4], p.param[5], p.width, p.height);
          }
          else
          {
            cs2ParticleVector3 position = param_T.spline.getPosition(param_T.age);
            pPtcl.pos.x = position.x;
            pPtcl.pos.y = position.y;
            pPtcl.pos.z = position.z;
            if (param_T.age > p.param[1])
            {
              param_T.state = 2;
              param_T.age_temp = param_T.age;
            }
          }
        }
        else
        {
          cs2ParticleVector3 position = param_T.spline.getPosition(param_T.age);
          pPtcl.pos.x = position.x;
          pPtcl.pos.y = position.y;
          pPtcl.pos.z = position.z;
          if (param_T.age > this.round(p.param[1] * param_T.end))
          {
            param_T.state = 2;
            param_T.age_temp = param_T.age;
          }
        }
        // At most one trail sub is launched per call, and only while the base is in state 0; it is
        // the first idle sub found.
        for (int j = 0; j < this.m_pBase[i].numSub; j++)
        {
          concent.PARAM_T param_T2 = (concent.PARAM_T)this.m_pBase[i].pSub[j].pParam;
          if (param_T.state != 0)
          {
            break;
          }
          if (param_T2.state == 0)
          {
            // The step from the previous position to the current one defines the sub: it sits at
            // the step's midpoint, is turned to its direction and is stretched along y by 0.7
            // times its length.
            UnityEngine.Vector3 vector = vec_minus(pPtcl.pos, param_T.pos_old);
            if (vec_length(vector) != 0f)
            {
              UnityEngine.Vector3 s = vector;
              s = this.VecNormalize(s);
              UnityEngine.Vector3 rhs = UnityEngine.Vector3.right;
              UnityEngine.Vector3 rhs2 = UnityEngine.Vector3.up;
              // The angle is measured from the up axis, and its sign flips when the step points
              // right. Given acos(1) = 0, a straight downward step gives num3 = -1 and an angle of
              // 0, the same as a straight upward step.
              float num3 = UnityEngine.Vector3.Dot(s, rhs2);
              float num4;
              if (num3 >= 0f)
              {
                num4 = this.acos(num3);
              }
              else
              {
                num4 = -this.acos(-num3);
              }
              if (UnityEngine.Vector3.Dot(vector, rhs) > 0f)
              {
                num4 *= -1f;
              }
              // A NaN from acos is replaced by 0 so the sub never receives a NaN rotation.
              if (float.IsNaN(num4))
              {
                num4 = 0f;
              }
              this.m_pBase[i].pSub[j].pPtcl.rot.z = num4;
              float num5 = this.VecGetDistance(pPtcl.pos, param_T.pos_old);
              this.m_pBase[i].pSub[j].pPtcl.pos.x = (pPtcl.pos.x + param_T.pos_old.x) / 2f;
              this.m_pBase[i].pSub[j].pPtcl.pos.y = (pPtcl.pos.y + param_T.pos_old.y) / 2f;
              this.m_pBase[i].pSub[j].pPtcl.pos.z = (pPtcl.pos.z + param_T.pos_old.z) / 2f;
              this.m_pBase[i].pSub[j].pPtcl.anchor = pPtcl.anchor;
              this.m_pBase[i].pSub[j].pPtcl.scale = pPtcl.scale;
              this.m_pBase[i].pSub[j].pPtcl.scale.y *= num5 * 0.7f;
            }
            else
            {
              // With no movement since the last call, the sub sits on the base unstretched, and
              // its rotation keeps its previous value.
              this.m_pBase[i].pSub[j].pPtcl.pos = pPtcl.pos;
              this.m_pBase[i].pSub[j].pPtcl.anchor = pPtcl.anchor;
              this.m_pBase[i].pSub[j].pPtcl.scale = pPtcl.scale;
            }
            // Marking the sub active lets the fade loop below pick it up in this same call.
            param_T2.state = 1;
            break;
          }
        }
        // Each active sub lives numSub frames of age. LinearInt is given 255 and 0 over 0 to
        // numSub to set its alpha, and at numSub it is idled and hidden for reuse. With a delta of
        // 1 and one launch per call, up to numSub subs are in use at once.
        for (int k = 0; k < this.m_pBase[i].numSub; k++)
        {
          concent.PARAM_T param_T3 = (concent.PARAM_T)this.m_pBase[i].pSub[k].pParam;
          if (param_T3.state != 0)
          {
            int num2 = (int)this.LinearInt(255f, 0f, 0f, (float)this.m_pBase[i].numSub, (float)param_T3.age);
            this.m_pBase[i].pSub[k].pPtcl.p[0].col.a = (byte)num2;
            this.m_pBase[i].pSub[k].pPtcl.p[1].col.a = (byte)num2;
            this.m_pBase[i].pSub[k].pPtcl.p[2].col.a = (byte)num2;
            this.m_pBase[i].pSub[k].pPtcl.p[3].col.a = (byte)num2;
            param_T3.age += (int)num;
            if (param_T3.age >= this.m_pBase[i].numSub)
            {
              param_T3.age = 0;
              param_T3.state = 0;
              this.m_pBase[i].pSub[k].pPtcl.p[0].col.a = 0;
              this.m_pBase[i].pSub[k].pPtcl.p[1].col.a = 0;
              this.m_pBase[i].pSub[k].pPtcl.p[2].col.a = 0;
              this.m_pBase[i].pSub[k].pPtcl.p[3].col.a = 0;
            }
          }
        }
        // pos_old must be stored after the trail step, because the next call measures its step
        // from it.
        param_T.pos_old = pPtcl.pos;
        // The frame delta is truncated to int, so fractional deltas add nothing to age.
        param_T.age += (int)num;
      }
    }

    public override void Stop(Cs2ParticleBase.STOPPARAM p)
    {
    }

    /// <summary>
    /// Respawns one base with a random scale and position and a fresh spline from there to (pos_x,
    /// pos_y) lasting frame frames, and idles all its subs at the new spot.
    /// </summary>
    private void ResetPos(long no, float frame, float pos_x, float pos_y, float size_x, float size_y, float tx, float ty)
    {
      concent.PARAM_T param_T = (concent.PARAM_T)this.m_pBase[no].pParam;
      Cs2ParticleBase.PARTICLE pPtcl = this.m_pBase[no].pPtcl;
      pPtcl.anchor.x = tx * 0.5f;
      pPtcl.anchor.y = ty * 0.5f;
      pPtcl.scale.x = this.frand() * 0.05f + 0.1f;
      pPtcl.scale.y = pPtcl.scale.x;
      pPtcl.scale.z = 1f;
      pPtcl.p[0].col.a = 0;
      pPtcl.p[1].col.a = 0;
      pPtcl.p[2].col.a = 0;
      pPtcl.p[3].col.a = 0;
      // The rectangle sizes are truncated to long and used as modulo divisors, so each must be at
      // least 1. For size_x 100 and a non-negative rand(), x lands from pos_x - 50 to pos_x + 49.
      pPtcl.pos.x = pos_x + (float)((long)this.rand() % (long)size_x) - size_x / 2f;
      pPtcl.pos.y = pos_y + (float)((long)this.rand() % (long)size_y) - size_y / 2f;
      pPtcl.pos.z = 0f;
      param_T.age = 0;
      param_T.state = 0;
      param_T.pos_old = pPtcl.pos;
      cs2ParticleVector3 add;
      add.x = pPtcl.pos.x;
      add.y = pPtcl.pos.y;
      add.z = pPtcl.pos.z;
      param_T.spline.reset();
      param_T.spline.addSpline(add);
      add.x = pos_x;
      add.y = pos_y;
      add.z = 0f;
      param_T.spline.addSpline(add);
      param_T.spline.build(frame, 100f);
      // end is the fraction of param[1] after which state 0 ends; frand() * 0.2 + 0.6 gives 0.6 to
      // 0.8.
      param_T.end = this.frand() * 0.2f + 0.6f;
      for (int i = 0; i < this.m_pBase[no].numSub; i++)
      {
        concent.PARAM_T param_T2 = (concent.PARAM_T)this.m_pBase[no].pSub[i].pParam;
        param_T2.age = 0;
        param_T2.state = 0;
        this.m_pBase[no].pSub[i].pPtcl.pos = this.m_pBase[no].pPtcl.pos;
        this.m_pBase[no].pSub[i].pPtcl.p[0].col.a = 0;
        this.m_pBase[no].pSub[i].pPtcl.p[1].col.a = 0;
        this.m_pBase[no].pSub[i].pPtcl.p[2].col.a = 0;
        this.m_pBase[no].pSub[i].pPtcl.p[3].col.a = 0;
      }
    }

    /// <summary>
    /// Count of bases Exec updates; it starts at 1, grows in steps of 10 and is not reset by Init.
    /// </summary>
    private int num = 1;

    private concent.PARAM_T[] m_pParam;

    private class PARAM_T
    {
      public PARAM_T()
      {
      }

      /// <summary>
      /// For a base, frames since ResetPos, used to sample the spline; for a sub, frames since it
      /// was launched, used for its fade.
      /// </summary>
      public int age;

      public int age_temp;

      /// <summary>
      /// For a base, 0 follows the spline and 2 means due for respawn; for a sub, 0 is idle and 1
      /// is active.
      /// </summary>
      public int state;

      public cs2ParticleSpline spline = new cs2ParticleSpline();

      /// <summary>
      /// Base position at the end of the previous Exec call.
      /// </summary>
      public UnityEngine.Vector3 pos_old;

      public float end;
    }
  }
}

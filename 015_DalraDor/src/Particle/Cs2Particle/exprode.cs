/*
 * Animates a puff of sprites scattered in a square around a point; each steps through a 5-by-5
 * texture atlas as it fades in, drifts, then shrinks, spins and fades out. Init reads the center,
 * spread, scale and three phase lengths from p.param and resets the particles through ResetPos.
 * Exec moves each particle through states 0, 1 and 2 using age and age_temp, picking its atlas
 * cell from total age against m_allframe. State 10 leaves a particle hidden. Exec never calls
 * ResetPos, so each particle plays its phases once per Init.
 */
namespace DalraDor.Particle.Cs2Particle
{
  public class exprode : Cs2ParticleBaseEx
  {
    public exprode()
    {
      this.m_pParam = null;
    }

    ~exprode()
    {
    }

    public override void Init(Cs2ParticleBase.INITPARAM p)
    {
      if (this.m_pParam == null)
      {
        this.m_pParam = new exprode.PARAM_T[p.count];
        for (int i = 0; i < p.count; i++)
        {
          this.m_pParam[i] = new exprode.PARAM_T();
        }
      }
      if (!this.Attach(p.count, 1, this.m_pParam))
      {
        return;
      }
      this.m_posx = p.param[0];
      this.m_posy = p.param[1];
      this.m_size = p.param[2];
      // param[3] is a percentage: 150 gives m_scale 1.5, and ResetPos picks a particle scale
      // between m_scale and twice m_scale.
      this.m_scale = p.param[3] / 100f;
      this.m_visibleframe = p.param[4];
      this.m_moveframe = p.param[5];
      this.m_outframe = p.param[6];
      // Each phase length is raised to at least 1 because it serves as a divisor for drift and as
      // a range end for LinearInt.
      if (this.m_visibleframe < 1f)
      {
        this.m_visibleframe = 1f;
      }
      if (this.m_moveframe < 1f)
      {
        this.m_moveframe = 1f;
      }
      if (this.m_outframe < 1f)
      {
        this.m_outframe = 1f;
      }
      // m_allframe is the whole life used to step through the atlas; e.g. 10 + 20 + 10 = 40.
      this.m_allframe = this.m_visibleframe + this.m_moveframe + this.m_outframe;
      if (this.m_pBase == null)
      {
        return;
      }
      for (uint i = 0U; i < this.m_numBase; i += 1U)
      {
        this.ResetPos(i, p.param, p.width, p.height);
      }
    }

    public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
    {
      if (this.m_pBase == null)
      {
        return;
      }
      float num = (float)frame - (float)before;
      // At most 11 particles are updated per call, or m_numBase if smaller; the count is rebuilt
      // each call, so higher indices keep their reset values.
      int num2 = 1;
      num2 += 10;
      if (num2 > this.m_numBase)
      {
        num2 = this.m_numBase;
      }
      for (int i = 0; i < num2; i++)
      {
        exprode.PARAM_T param_T = (exprode.PARAM_T)this.m_pBase[i].pParam;
        Cs2ParticleBase.PARTICLE pPtcl = this.m_pBase[i].pPtcl;
        int state = param_T.state;
        // alpha is assigned only in states 0 and 2; state 1 leaves the corner alpha at its last
        // value.
        int alpha;
        // State 0 fades in, 1 drifts and 2 shrinks and fades out, each timed by age minus
        // age_temp. State 10 matches no branch, so the sprite stays as it was while age keeps
        // growing.
        if (state != 0)
        {
          if (state != 1)
          {
            if (state == 2)
            {
              int num3 = param_T.age - param_T.age_temp;
              // Outgoing drift lowers y by up to 300 / m_outframe per call, e.g. up to 30 when
              // m_outframe is 10, and spins by up to 0.3 radians.
              pPtcl.pos.y = pPtcl.pos.y - this.frand() * 300f / this.m_outframe;
              pPtcl.rot.z += this.frand() * 0.3f;
              // Size goes from scale to a tenth of it over m_outframe frames of this phase, with
              // alpha going from 255 to 0 over the same span.
              float num4 = this.LinearInt(param_T.scale, param_T.scale / 10f, 0f, this.m_outframe, (float)num3);
              pPtcl.scale.x = num4;
              pPtcl.scale.y = num4;
              alpha = (int)this.LinearInt(255f, 0f, 0f, this.m_outframe, (float)num3);
              pPtcl.p[0].col.a = (byte)alpha;
              pPtcl.p[1].col.a = (byte)alpha;
              pPtcl.p[2].col.a = (byte)alpha;
              pPtcl.p[3].col.a = (byte)alpha;
              // The atlas index comes from total age over m_allframe, mapped onto 0 to 24 and
              // rounded. It must stay within 0 to 24 because tbl_uv has 25 entries, and the middle
              // index 12 is the cell at (0.4, 0.4).
              param_T.tex = this.round(this.LinearInt(0f, 24f, 0f, this.m_allframe, (float)param_T.age));
              pPtcl.p[0].tx.x = this.tbl_uv[param_T.tex].x;
              pPtcl.p[0].tx.y = this.tbl_uv[param_T.tex].y;
              pPtcl.p[1].tx.x = this.tbl_uv[param_T.tex].x + 0.2f;
              pPtcl.p[1].tx.y = this.tbl_uv[param_T.tex].y;
              pPtcl.p[2].tx.x = this.tbl_uv[param_T.tex].x;
              pPtcl.p[2].tx.y = this.tbl_uv[param_T.tex].y + 0.2f;
              pPtcl.p[3].tx.x = this.tbl_uv[param_T.tex].x + 0.2f;
              pPtcl.p[3].tx.y = this.tbl_uv[param_T.tex].y + 0.2f;
              // On leaving state 2 the alpha is forced to 0, since the last LinearInt value may
              // not be 0.
              if ((float)num3 > this.m_outframe)
              {
                param_T.state = 10;
                param_T.age_temp = param_T.age;
                pPtcl.p[0].col.a = 0;
                pPtcl.p[1].col.a = 0;
                pPtcl.p[2].col.a = 0;
                pPtcl.p[3].col.a = 0;
              }
            }
          }
          else
          {
            int num5 = param_T.age - param_T.age_temp;
            // Middle-phase drift is up to 5 / m_moveframe per call, so with one frame per call the
            // total over the phase stays within about 5 units whatever its length.
            pPtcl.pos.y = pPtcl.pos.y - this.frand() * (5f / this.m_moveframe);
            param_T.tex = this.round(this.LinearInt(0f, 24f, 0f, this.m_allframe, (float)param_T.age));
            pPtcl.p[0].tx.x = this.tbl_uv[param_T.tex].x;
            pPtcl.p[0].tx.y = this.tbl_uv[param_T.tex].y;
            pPtcl.p[1].tx.x = this.tbl_uv[param_T.tex].x + 0.2f;
            pPtcl.p[1].tx.y = this.tbl_uv[param_T.tex].y;
            pPtcl.p[2].tx.x = this.tbl_uv[param_T.tex].x;
            pPtcl.p[2].tx.y = this.tbl_uv[param_T.tex].y + 0.2f;
            pPtcl.p[3].tx.x = this.tbl_uv[param_T.tex].x + 0.2f;
            pPtcl.p[3].tx.y = this.tbl_uv[param_T.tex].y + 0.2f;
            if ((float)num5 > this.m_moveframe)
            {
              param_T.state = 2;
              param_T.age_temp = param_T.age;
            }
          }
        }
        else
        {
          // Fade-in uses age directly, which equals phase time because ResetPos sets age_temp to
          // 0.
          alpha = (int)this.LinearInt(0f, 255f, 0f, this.m_visibleframe, (float)param_T.age);
          pPtcl.p[0].col.a = (byte)alpha;
          pPtcl.p[1].col.a = (byte)alpha;
          pPtcl.p[2].col.a = (byte)alpha;
          pPtcl.p[3].col.a = (byte)alpha;
          pPtcl.pos.y = pPtcl.pos.y - this.frand() * (5f / this.m_visibleframe);
          param_T.tex = this.round(this.LinearInt(0f, 24f, 0f, this.m_allframe, (float)param_T.age));
          pPtcl.p[0].tx.x = this.tbl_uv[param_T.tex].x;
          pPtcl.p[0].tx.y = this.tbl_uv[param_T.tex].y;
          pPtcl.p[1].tx.x = this.tbl_uv[param_T.tex].x + 0.2f;
          pPtcl.p[1].tx.y = this.tbl_uv[param_T.tex].y;
          pPtcl.p[2].tx.x = this.tbl_uv[param_T.tex].x;
          pPtcl.p[2].tx.y = this.tbl_uv[param_T.tex].y + 0.2f;
          pPtcl.p[3].tx.x = this.tbl_uv[param_T.tex].x + 0.2f;
          pPtcl.p[3].tx.y = this.tbl_uv[param_T.tex].y + 0.2f;
          if ((float)param_T.age > this.m_visibleframe)
          {
            param_T.state = 1;
            param_T.age_temp = param_T.age;
          }
        }
        // The frame delta is truncated to int before it is added to age.
        param_T.age += (int)num;
      }
    }

    public override void Stop(Cs2ParticleBase.STOPPARAM p)
    {
    }

    /// <summary>
    /// Resets one particle: atlas cell 0, a random scale, zero alpha and a random position in a
    /// square m_size wide centered on (m_posx, m_posy). Texture corners are written through
    /// base.lpParticle[no], other values through pPtcl.
    /// </summary>
    private void ResetPos(long no, float[] p, float tx, float ty)
    {
      exprode.PARAM_T param_T = (exprode.PARAM_T)this.m_pBase[no].pParam;
      Cs2ParticleBase.PARTICLE pPtcl = this.m_pBase[no].pPtcl;
      pPtcl.anchor.x = tx * 0.5f;
      pPtcl.anchor.y = ty * 0.5f;
      base.lpParticle[no].p[0].tx.x = this.tbl_uv[0].x;
      base.lpParticle[no].p[0].tx.y = this.tbl_uv[0].y;
      base.lpParticle[no].p[1].tx.x = this.tbl_uv[0].x + 0.2f;
      base.lpParticle[no].p[1].tx.y = this.tbl_uv[0].y;
      base.lpParticle[no].p[2].tx.x = this.tbl_uv[0].x;
      base.lpParticle[no].p[2].tx.y = this.tbl_uv[0].y + 0.2f;
      base.lpParticle[no].p[3].tx.x = this.tbl_uv[0].x + 0.2f;
      base.lpParticle[no].p[3].tx.y = this.tbl_uv[0].y + 0.2f;
      param_T.scale = this.frand() * this.m_scale + this.m_scale;
      pPtcl.scale.x = param_T.scale;
      pPtcl.scale.y = param_T.scale;
      pPtcl.scale.z = 1f;
      pPtcl.p[0].col.a = 0;
      pPtcl.p[1].col.a = 0;
      pPtcl.p[2].col.a = 0;
      pPtcl.p[3].col.a = 0;
      // With m_size 100 and frand from 0 to 1, x lands between m_posx - 50 and m_posx + 50.
      pPtcl.pos.x = this.frand() * this.m_size - this.m_size / 2f + this.m_posx;
      pPtcl.pos.y = this.frand() * this.m_size - this.m_size / 2f + this.m_posy;
      pPtcl.pos.z = 0f;
      param_T.state = 0;
      param_T.age = 0;
      param_T.age_temp = 0;
    }

    /// <summary>
    /// Center x of the spawn square, from param[0]; m_posy below takes param[1].
    /// </summary>
    private float m_posx;

    private float m_posy;

    /// <summary>
    /// Side length of the spawn square, from param[2].
    /// </summary>
    private float m_size;

    private float m_scale;

    /// <summary>
    /// Fade-in length in frames, from param[4] and at least 1.
    /// </summary>
    private float m_visibleframe;

    /// <summary>
    /// Drift phase length in frames, from param[5] and at least 1.
    /// </summary>
    private float m_moveframe;

    /// <summary>
    /// Fade-out length in frames, from param[6] and at least 1.
    /// </summary>
    private float m_outframe;

    private float m_allframe;

    private exprode.PARAM_T[] m_pParam;

    /// <summary>
    /// Origins of the 25 cells of a 5-by-5 atlas, row by row, each 0.2 wide; the corners add 0.2 to
    /// u and v.
    /// </summary>
    private UnityEngine.Vector2[] tbl_uv = new UnityEngine.Vector2[]
    {
      new UnityEngine.Vector2(0f, 0f),
      new UnityEngine.Vector2(0.2f, 0f),
      new UnityEngine.Vector2(0.4f, 0f),
      new UnityEngine.Vector2(0.6f, 0f),
      new UnityEngine.Vector2(0.8f, 0f),
      new UnityEngine.Vector2(0f, 0.2f),
      new UnityEngine.Vector2(0.2f, 0.2f),
      new UnityEngine.Vector2(0.4f, 0.2f),
      new UnityEngine.Vector2(0.6f, 0.2f),
      new UnityEngine.Vector2(0.8f, 0.2f),
      new UnityEngine.Vector2(0f, 0.4f),
      new UnityEngine.Vector2(0.2f, 0.4f),
      new UnityEngine.Vector2(0.4f, 0.4f),
      new UnityEngine.Vector2(0.6f, 0.4f),
      new UnityEngine.Vector2(0.8f, 0.4f),
      new UnityEngine.Vector2(0f, 0.6f),
      new UnityEngine.Vector2(0.2f, 0.6f),
      new UnityEngine.Vector2(0.4f, 0.6f),
      new UnityEngine.Vector2(0.6f, 0.6f),
      new UnityEngine.Vector2(0.8f, 0.6f),
      new UnityEngine.Vector2(0f, 0.8f),
      new UnityEngine.Vector2(0.2f, 0.8f),
      new UnityEngine.Vector2(0.4f, 0.8f),
      new UnityEngine.Vector2(0.6f, 0.8f),
      new UnityEngine.Vector2(0.8f, 0.8f)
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
      /// Size chosen in ResetPos; state 2 shrinks the sprite from it.
      /// </summary>
      public float scale;

      /// <summary>
      /// Current index into tbl_uv.
      /// </summary>
      public int tex;
    }
  }
}

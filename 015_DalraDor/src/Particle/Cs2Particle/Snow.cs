/*
 * Falling-snow particle effect. Init allocates per-particle state once, reads a tilt angle and
 * sway ranges, scatters each flake above the screen with ResetPos and rotates its quad by the
 * tilt. Each Exec call moves every flake by the elapsed frame count along the tilted fall
 * direction while it swings sideways on a sine around base_x. Exec wraps flakes horizontally
 * within a margin past both edges and respawns any flake that drops below the screen.
 */
using System;
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
    public class Snow : Cs2ParticleBaseEx
    {
        float m_frot;
        float m_ptime;
        float m_browtime;
        float m_browframe;

        PARAM_T[] m_pParam;
        private int m_num;

        /// <summary>
        /// Extra width allowed past each screen edge before a flake wraps to the other side.
        /// </summary>
        static float fclip = 800.0f;

        Vector2[] tbl_uv;

        private class PARAM_T
        {
            public float raster;
            public float cycle;
            public float speed;
            public float rad;
            // wind
            public uint windsw;
            public float fWave;

            public float base_x;
        }

        public Snow()
        {
            tbl_uv = new Vector2[]
            {
                new Vector2(0.0f, 0.0f ),
                new Vector2(0.5f, 0.0f ),
                new Vector2(0.0f, 0.5f ),
                new Vector2(0.5f, 0.5f ),
            };
        }

        public override void Init(INITPARAM p)
        {
            if (m_pParam == null)
            {
                m_pParam = new PARAM_T[p.count];
                for (int i = 0; i < m_pParam.Length; i++)
                {
                    m_pParam[i] = new PARAM_T();
                }
            }
            if (!Attach(p.count, 1, m_pParam))
            {
                return;
            }

            // param[8] is a tilt in degrees, for example 30 gives about 0.524 rad; it bends the
            // fall direction and rotates each quad.
            m_frot = (float)Math.PI * p.param[8] / 180.0f;
            m_browtime = p.param[9];
            m_browframe = p.param[10];
            if ((int)p.param[12] != 0)
            {
                BlendMode = BLENDMODE.BM_ADD1;
            }

            for (int i = 0; i < p.count; i++)
            {
                PARAM_T pParam = (PARAM_T)m_pBase[i].pParam;
                PARTICLE pPtcl = m_pBase[i].pPtcl;

                ResetPos(i, p.screen_width, p.screen_height, p.param);
                pPtcl.p[0].v = VecRotateZ(pPtcl.p[0].v, m_frot);
                pPtcl.p[1].v = VecRotateZ(pPtcl.p[1].v, m_frot);
                pPtcl.p[2].v = VecRotateZ(pPtcl.p[2].v, m_frot);
                pPtcl.p[3].v = VecRotateZ(pPtcl.p[3].v, m_frot);
                Windini(i, p.screen_height);
            }
        }

        public override void Exec(EXECPARAM p, int before, int frame)
        {
            float v;
            for (int i = 0; i < p.count; i++)
            {
                PARAM_T pParam = (PARAM_T)m_pBase[i].pParam;
                PARTICLE pPtcl = m_pBase[i].pPtcl;

                // Movement scales with the frame delta, so skipped frames keep the same on-screen
                // speed.
                v = frame - before;
                pParam.base_x += v * pParam.speed * sin(m_frot);
                pParam.rad += pParam.cycle * v;


                // pos.x is rebuilt from base_x each frame and never fed back, so the wrap below is
                // reapplied to the unwrapped position every time.
                pPtcl.pos.x = pParam.base_x + (sin(pParam.rad) * pParam.raster);
                pPtcl.pos.y += v * pParam.speed * cos(m_frot);

                // Wraps x into [-800, width+800). With width 1280 the span is 2880: x=2100 gives
                // 2900%2880=20, then -780. C# % keeps the sign, so x=-900 gives -100, then -900,
                // which is below -800 and is lifted to 1980.
                float tx = pPtcl.pos.x + fclip;
                pPtcl.pos.x = ((tx % (p.screen_width + (fclip * 2.0f))) - fclip);
                if (pPtcl.pos.x < (0.0f - fclip))
                {
                    pPtcl.pos.x += (p.screen_width + (fclip * 2.0f));
                }

                if (pPtcl.pos.y > p.screen_height)
                {
                    ResetPos(i, p.screen_width, p.screen_height, p.param);

                }
            }
        }

        public override void Stop(STOPPARAM p)
        {
        }

        void ResetPos(long no, float w, float h, float[] param)
        {
            PARAM_T pParam = (PARAM_T)m_pBase[no].pParam;
            PARTICLE pPtcl = m_pBase[no].pPtcl;

            // Each range is a random value between a low and a high param; cycle (degrees) and
            // speed are then divided by 10.
            pParam.raster = (frand() * (param[3] - param[2])) + param[2];
            pParam.cycle = Deg2Rad((frand() * (param[5] - param[4])) + param[4]);
            pParam.cycle /= 10.0f;
            pParam.speed = (frand() * (param[7] - param[6])) + param[6];
            pParam.speed /= 10.0f;

            pParam.rad = 0.0f;

            float wave;
            // The cosine of a random angle, mapped to 0..1, puts depths near param[0] and param[1]
            // more often than midway.
            float depth = frand() * 2.0f * (float)Math.PI;

            wave = cos(depth) * 0.5f + 0.5f;

            depth = wave * (param[1] - param[0]) + param[0];

            float top = 0;
            float bottom = 0;

            float left = 0;
            float right = w;
            top = 0;
            bottom = h;

            // For frand() between 0 and 1, x spans -0.5w to 1.5w and y spans -h to 0, so respawned
            // flakes start above the visible area.
            pPtcl.pos.x = frand() * 2.0f - 0.5f;
            pPtcl.pos.x = pPtcl.pos.x * (right - left) + left;

            pPtcl.pos.y = frand() * (bottom - top) + top;

            pPtcl.pos.y -= bottom - top;

            pPtcl.scale.x = 1.0f;
            pPtcl.scale.y = 1.0f;
            pPtcl.scale.z = 1.0f;

            pPtcl.p[0].v.z = depth;
            pPtcl.p[1].v.z = depth;
            pPtcl.p[2].v.z = depth;
            pPtcl.p[3].v.z = depth;

            // The rotation is applied to the current vertices, so each respawn adds a new random
            // spin on top of the earlier ones.
            float rotAngle = frand() * 2.0f * (float)Math.PI;
            pPtcl.p[0].v = VecRotateZ(pPtcl.p[0].v, rotAngle);
            pPtcl.p[1].v = VecRotateZ(pPtcl.p[1].v, rotAngle);
            pPtcl.p[2].v = VecRotateZ(pPtcl.p[2].v, rotAngle);
            pPtcl.p[3].v = VecRotateZ(pPtcl.p[3].v, rotAngle);

            pParam.base_x = pPtcl.pos.x;
        }


        void Windini(long no, float screen_y)
        {
            PARAM_T pParam = (PARAM_T)m_pBase[no].pParam;

            pParam.windsw = 0;
            // m_ptime is one shared field, so the last particle passed in decides its value.
            m_ptime = (frand() + 0.1f) * m_browtime * screen_y / 1000.0f;
            pParam.fWave = (frand() * 0.2f + 0.8f) * m_browframe / 10.0f;
        }
    }
}

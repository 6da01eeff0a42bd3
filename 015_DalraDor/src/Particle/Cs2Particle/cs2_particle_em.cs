/*
 * Three particle emitters share one pattern. Init reads a position, a mirror flag, a percentage
 * scale and per-state frame counts from p.param, records the screen centre, and resets each
 * particle. Exec steps each particle through a small state machine timed by age minus age_temp.
 * Every branch first rewrites the drawn position from stored values and then adds m_vAdjust, the
 * attach point's offset from the screen centre, so the offset does not build up across calls.
 * em_sigh moves a sprite along a spline and leaves fading copies in its sub-particles; em_silent
 * grows base 0 and reveals later bases one at a time; em_suprise spins, shrinks, then shakes a
 * sprite.
 */
using System;
using UnityEngine;


namespace DalraDor.Particle
{
    namespace Cs2Particle
    {
        /// <summary>
        /// Each base particle follows a three-point spline built in ResetPos. It fades in during
        /// state 0, keeps turning with the path during state 1, and in state 10 follows the spline
        /// without further rotation updates. Its sub-particles form a pool of trailing copies.
        /// </summary>
        public class em_sigh : Cs2ParticleBaseEx
        {
            /// <summary>
            /// Per-particle data reached through m_pBase[i].pParam and pSub[j].pParam. age_temp
            /// holds the age at the last state change, so age - age_temp is the number of frames
            /// spent in the current state. In a sub-particle, state 0 means free and 1 means
            /// showing, and pos holds the point where the copy was dropped.
            /// </summary>
            class PARAM_T
            {
                public int age;
                public int age_temp;
                public int state;
                public float rot;
                public cs2ParticleVector3 pos;
                /// <summary>
                /// Path of a base particle, sampled by age in Exec and rebuilt on each ResetPos.
                /// </summary>
                public cs2ParticleSpline spline;
            }

            private cs2ParticleVector3 m_pos;
            private int m_flip;
            private float m_scale;
            /// <summary>
            /// Set in ResetPos to 100 times m_scale, so a scale of 1.0 gives 100 units between the
            /// first two spline points.
            /// </summary>
            private float m_length;
            /// <summary>
            /// Their sum is also the duration handed to spline.build, so the path is timed to
            /// states 0 and 1 together.
            /// </summary>
            private int m_state0frame;
            private int m_state1frame;

            private PARAM_T[] m_pParam;

            /// <summary>
            /// Attach point minus screen centre, recomputed on each Exec call.
            /// </summary>
            cs2ParticleVector3 m_vAdjust;
            cs2ParticleVector3 m_vTemp;
            cs2ParticleVector3 m_vPlaneBase;

            /// <summary>
            /// Cell origins in half-texture steps. ResetPos maps each quad to a 0.5 by 0.5 cell:
            /// entry 0 for base particles and entry 1 for sub-particles.
            /// </summary>
            Vector2[] tbl_uv;

            public em_sigh()
            {
                m_pParam = null;
                tbl_uv = new Vector2[4];
                tbl_uv[0] = new Vector2(0.0f, 0.5f);
                tbl_uv[1] = new Vector2(0.5f, 0.5f);
                tbl_uv[2] = new Vector2(0.0f, 0.0f);
                tbl_uv[3] = new Vector2(0.5f, 0.0f);
            }

            ~em_sigh()
            {
            }
            /// <summary>
            /// Must run before Exec. It allocates the PARAM_T objects, hands them to Attach, reads
            /// the parameters, and then resets each base particle and its sub-particles.
            /// </summary>
            public override void Init(Cs2ParticleBase.INITPARAM p)
            {
                // Allocated only on the first Init. Later calls reuse the same objects and
                // splines, whose count comes from the first p.count.
                if (m_pParam == null)
                {
                    m_pParam = new PARAM_T[p.count];
                    for (int i = 0; i < p.count; i++)
                    {
                        m_pParam[i] = new PARAM_T();
                        m_pParam[i].spline = new cs2ParticleSpline();
                    }
                }

                // When Attach returns false, Init returns before reading any parameter or
                // resetting a particle.
                if (!Attach(p.count, 1, m_pParam))
                {
                    return;
                }

                m_pos.x = p.param[0];
                m_pos.y = p.param[1];
                m_pos.z = 0.0f;
                m_flip = (int)p.param[2];
                // param[3] is a percentage, so 150 gives 1.5. The floor of 0.001 stops zero or a
                // negative value from giving a zero-sized sprite and a zero-length spline.
                m_scale = p.param[3] / 100.0f;
                if (m_scale < 0.001f)
                {
                    m_scale = 0.001f;
                }
                m_state0frame = (int)p.param[4];
                m_state1frame = (int)p.param[5];

                m_vPlaneBase.x = p.screen_width / 2.0f;
                m_vPlaneBase.y = p.screen_height / 2.0f;
                m_vPlaneBase.z = 0.0f;


                // ResetPos has to follow the parameter reads, because it uses m_pos, m_flip,
                // m_scale and both frame counts.
                if (m_pBase != null)
                {
                    for (int i = 0; i < m_numBase; i++)
                    {
                        ResetPos(i, p.width, p.height);
                    }
                }
            }


            public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
            {
                if (m_pBase != null)
                {
                    // Frames since the previous call. Ages advance by this amount, so a call that
                    // covers skipped frames moves the spline sample and the state timers forward
                    // by more than one.
                    float d_frame = (float)(frame - before);
                    // Unit x and y axes, used to turn the direction from m_pos to the current
                    // spline point into a signed angle.
                    Vector3 vec1 = new Vector3(1.0f, 0.0f, 0.0f);
                    Vector3 vec2 = new Vector3(0.0f, 1.0f, 0.0f);


                    // Example: a 1280 by 720 screen gives a centre of (640, 360); an attach point
                    // at (700, 400) then shifts every particle by (60, 40).
                    m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
                    m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;

                    for (int i = 0; i < m_numBase; i++)
                    {
                        PARAM_T pPrm = (PARAM_T)m_pBase[i].pParam;
                        Cs2ParticleBase.PARTICLE pPtcl = m_pBase[i].pPtcl;


                        switch (pPrm.state)
                        {
                            case 0:
                                // Right after ResetPos both counters are 0, so here fr equals age.
                                int fr = pPrm.age - pPrm.age_temp;

                                {
                                    // Only x and y come from the spline; z keeps the value set at
                                    // reset.
                                    m_vTemp = pPrm.spline.getPosition(pPrm.age);
                                    pPtcl.pos.x = m_vTemp.x;
                                    pPtcl.pos.y = m_vTemp.y;

                                    // The ramp is given 0 and 255 as its ends over frames 0 to
                                    // m_state0frame of this state, with fr as the current frame.
                                    var alpha = (int)LinearInt(0, 255, 0, m_state0frame, fr);
                                    pPtcl.col.a = (Byte)alpha;

                                    cs2ParticleVector3 nv = m_vTemp - m_pos;
                                    nv.normalize();

                                    // The angle from +y is acos of the y component, and it is
                                    // negated when the direction points toward +x. Example:
                                    // direction (1, 0, 0) gives acos(0) ≈ 1.571, negated to
                                    // -1.571, and with m_flip 0 the sprite gets -2.371.
                                    float rot = acos(nv.dot(vec2));
                                    if (nv.dot(vec1) > 0)
                                    {
                                        rot *= -1.0f;
                                    }

                                    // The 0.8 radian offset tilts the two mirror settings in
                                    // opposite directions.
                                    if (m_flip == 0)
                                    {
                                        pPtcl.rot.z = rot - 0.8f;
                                    }
                                    else
                                    {
                                        pPtcl.rot.z = rot + 0.8f;
                                    }

                                    // With one frame per call, fr runs from 0 to m_state0frame + 1
                                    // in this state, and the change happens after the last of
                                    // those values.
                                    if (fr > m_state0frame)
                                    {
                                        pPrm.state = 1;
                                        // Age still gets d_frame added at the end of this call, so
                                        // the next state's first fr is d_frame rather than 0.
                                        pPrm.age_temp = pPrm.age;
                                    }
                                }
                                break;


                            // Same spline tracking and rotation as state 0. Alpha is not written
                            // here, so it keeps the value state 0 left.
                            case 1:
                                fr = pPrm.age - pPrm.age_temp;
                                {
                                    m_vTemp = pPrm.spline.getPosition(pPrm.age);
                                    pPtcl.pos.x = m_vTemp.x;
                                    pPtcl.pos.y = m_vTemp.y;

                                    cs2ParticleVector3 nv = m_vTemp - m_pos;
                                    nv.normalize();

                                    float rot = acos(nv.dot(vec2));
                                    if (nv.dot(vec1) > 0)
                                    {
                                        rot *= -1.0f;
                                    }

                                    if (m_flip == 0)
                                    {
                                        pPtcl.rot.z = rot - 0.8f;
                                    }
                                    else
                                    {
                                        pPtcl.rot.z = rot + 0.8f;
                                    }


                                    if (fr > m_state1frame)
                                    {
                                        // State 10 falls through to the default branch, and the
                                        // spawn loop below checks for it, so no new trailing
                                        // copies appear after this.
                                        pPrm.state = 10;
                                        pPrm.age_temp = pPrm.age;
                                    }
                                }
                                break;

                            default:
                                // Only the position follows the spline now; rot.z keeps the last
                                // angle set by states 0 or 1.
                                m_vTemp = pPrm.spline.getPosition(pPrm.age);
                                pPtcl.pos.x = m_vTemp.x;
                                pPtcl.pos.y = m_vTemp.y;
                                break;

                        }


                        // Drops at most one new trailing copy per call, into the first free
                        // sub-particle.
                        for (int j = 0; j < m_pBase[i].numSub; j++)
                        {
                            var spl = (PARAM_T)m_pBase[i].pSub[j].pParam;

                            if (pPrm.state != 10)
                            {
                                if (spl.state == 0)
                                {
                                    // The point is stored before m_vAdjust is added to the base
                                    // particle further down. It therefore stays in unshifted
                                    // coordinates, and the update loop adds the current offset on
                                    // every call.
                                    spl.pos.x = pPtcl.pos.x;
                                    spl.pos.y = pPtcl.pos.y;
                                    spl.pos.z = pPtcl.pos.z;
                                    m_pBase[i].pSub[j].pPtcl.pos = pPtcl.pos;
                                    // One unit less in z than the base particle, so the copy does
                                    // not share its depth.
                                    m_pBase[i].pSub[j].pPtcl.pos.z -= 1.0f;
                                    m_pBase[i].pSub[j].pPtcl.rot = pPtcl.rot;
                                    m_pBase[i].pSub[j].pPtcl.scale = pPtcl.scale;

                                    spl.state = 1;

                                    // Without this break, every free sub-particle would be claimed
                                    // in the same call. When none is free, no copy is made.
                                    break;
                                }
                            }
                        }

                        // Updates every showing copy. Free ones are left untouched, at alpha 0.
                        for (int j = 0; j < m_pBase[i].numSub; j++)
                        {
                            var spl = (PARAM_T)m_pBase[i].pSub[j].pParam;

                            if (spl.state != 0)
                            {
                                {
                                    // Position is rewritten from spl.pos each call, so adding the
                                    // offset below does not build up.
                                    m_pBase[i].pSub[j].pPtcl.pos.x = spl.pos.x;
                                    m_pBase[i].pSub[j].pPtcl.pos.y = spl.pos.y;

                                    // Alpha is given 30 and 0 as its ends over the copy's own ages
                                    // 0 to 20.
                                    var alpha = (int)LinearInt(30, 0, 0, 20, spl.age);
                                    m_pBase[i].pSub[j].pPtcl.col.a = (Byte)alpha;

                                    // Growth compounds per call. After 20 one-frame calls the copy
                                    // is about 1.005^20 ≈ 1.105 times the scale it took from the
                                    // base particle at spawn.
                                    m_pBase[i].pSub[j].pPtcl.scale.x *= 1.005f;
                                    m_pBase[i].pSub[j].pPtcl.scale.y = m_pBase[i].pSub[j].pPtcl.scale.x;

                                    spl.age += (int)d_frame;

                                    // After 20 frames the copy is hidden and marked free. The
                                    // spawn loop runs first on the next call, so the copy can be
                                    // reused then.
                                    if (spl.age > 20)
                                    {
                                        m_pBase[i].pSub[j].pPtcl.col.a = 0;
                                        spl.age = 0;
                                        spl.state = 0;
                                    }

                                    m_pBase[i].pSub[j].pPtcl.pos.x += m_vAdjust.x;
                                    m_pBase[i].pSub[j].pPtcl.pos.y += m_vAdjust.y;

                                }
                            }
                        }

                        // Added only after the copies took the unshifted position above.
                        pPtcl.pos.x += m_vAdjust.x;
                        pPtcl.pos.y += m_vAdjust.y;

                        // Age goes up last, so the first call after ResetPos samples the spline at
                        // age 0.
                        pPrm.age += (int)d_frame;

                    }
                }
            }

            public override void Stop(Cs2ParticleBase.STOPPARAM p)
            {
            }

            /// <summary>
            /// Prepares base particle no and all of its sub-particles. It sets mirrored UVs, alpha
            /// 0, a three-point spline starting at m_pos, and zeroed counters. tx and ty are
            /// p.width and p.height, and the anchor is placed at their centre.
            /// </summary>
            void ResetPos(long no, float tx, float ty)
            {
                PARAM_T pParam = (PARAM_T)m_pBase[no].pParam;
                Cs2ParticleBase.PARTICLE pPtcl = m_pBase[no].pPtcl;


                pPtcl.anchor.x = tx * 0.5f;
                pPtcl.anchor.y = ty * 0.5f;

                // Mirroring swaps the u values of the left and right corners and leaves v alone.
                // With flip 0, corner 0 has u 0 and corner 1 has u 0.5; mirrored, these are
                // reversed.
                if (m_flip == 0)
                {
                    pPtcl.p[0].tx.x = tbl_uv[0].x;
                    pPtcl.p[0].tx.y = tbl_uv[0].y;
                    pPtcl.p[1].tx.x = tbl_uv[0].x + 0.5f;
                    pPtcl.p[1].tx.y = tbl_uv[0].y;
                    pPtcl.p[2].tx.x = tbl_uv[0].x;
                    pPtcl.p[2].tx.y = tbl_uv[0].y + 0.5f;
                    pPtcl.p[3].tx.x = tbl_uv[0].x + 0.5f;
                    pPtcl.p[3].tx.y = tbl_uv[0].y + 0.5f;

                    // Turn applied to the direction (0, -1, 0) when the spline is built; the
                    // mirrored setting uses the negated angle.
                    pParam.rot = -2.2f;
                }
                else
                {
                    pPtcl.p[0].tx.x = tbl_uv[0].x + 0.5f;
                    pPtcl.p[0].tx.y = tbl_uv[0].y;
                    pPtcl.p[1].tx.x = tbl_uv[0].x;
                    pPtcl.p[1].tx.y = tbl_uv[0].y;
                    pPtcl.p[2].tx.x = tbl_uv[0].x + 0.5f;
                    pPtcl.p[2].tx.y = tbl_uv[0].y + 0.5f;
                    pPtcl.p[3].tx.x = tbl_uv[0].x;
                    pPtcl.p[3].tx.y = tbl_uv[0].y + 0.5f;

                    pParam.rot = 2.2f;
                }

                pPtcl.scale.x = m_scale;
                pPtcl.scale.y = pPtcl.scale.x;
                pPtcl.scale.z = 1.0f;

                pPtcl.col.a = 0;


                pPtcl.pos.x = m_pos.x;
                pPtcl.pos.y = m_pos.y;
                pPtcl.pos.z = 0.0f;
                // Recomputed on every reset from the current m_scale.
                m_length = 100.0f * m_scale;

                var v1 = new cs2ParticleVector3(pPtcl.pos.x, pPtcl.pos.y, pPtcl.pos.z);

                // Clearing first keeps a repeated Init from adding points to the old path.
                pParam.spline.reset();
                pParam.spline.addSpline(v1);

                var v2 = new cs2ParticleVector3(0, -1, 0);
                cs2ParticleMatrix3 mat = new cs2ParticleMatrix3();

                mat.setZRotation(pParam.rot);
                // v1 is reused: it first holds the rotated unit direction, then becomes the second
                // point after the next line.
                mat.transform(v2, out v1);

                v1 = v1 * m_length + pPtcl.pos;
                pParam.spline.addSpline(v1);


                // The second segment turns by 85 percent of the first angle (for example -2.2
                // becomes -1.87), so the path bends at the middle point.
                mat.setZRotation(pParam.rot * 0.85f);
                cs2ParticleVector3 v3;
                mat.transform(v2, out v3);

                // Dividing by 0.99 makes this segment slightly longer: 100 becomes about 101.01.
                v3 = v3 * m_length / 0.99f + v1;
                pParam.spline.addSpline(v3);

                pParam.spline.build(m_state0frame + m_state1frame, 25.0f);


                // Zeroed so that state 0 starts fresh and fr equals age there.
                pParam.age = 0;
                pParam.age_temp = 0;
                pParam.state = 0;



                // Sub-particles start free, at the base particle's anchor, position and scale.
                // They use the neighbouring cell at tbl_uv[1], coloured white with alpha 0 until
                // they are spawned.
                for (int i = 0; i < m_pBase[no].numSub; i++)
                {
                    PARAM_T pSub = (PARAM_T)m_pBase[no].pSub[i].pParam;
                    pSub.age = 0;
                    pSub.state = 0;

                    m_pBase[no].pSub[i].pPtcl.anchor = pPtcl.anchor;
                    m_pBase[no].pSub[i].pPtcl.pos = pPtcl.pos;
                    m_pBase[no].pSub[i].pPtcl.scale = pPtcl.scale;

                    if (m_flip == 0)
                    {
                        m_pBase[no].pSub[i].pPtcl.p[0].tx.x = tbl_uv[1].x;
                        m_pBase[no].pSub[i].pPtcl.p[0].tx.y = tbl_uv[1].y;
                        m_pBase[no].pSub[i].pPtcl.p[1].tx.x = tbl_uv[1].x + 0.5f;
                        m_pBase[no].pSub[i].pPtcl.p[1].tx.y = tbl_uv[1].y;
                        m_pBase[no].pSub[i].pPtcl.p[2].tx.x = tbl_uv[1].x;
                        m_pBase[no].pSub[i].pPtcl.p[2].tx.y = tbl_uv[1].y + 0.5f;
                        m_pBase[no].pSub[i].pPtcl.p[3].tx.x = tbl_uv[1].x + 0.5f;
                        m_pBase[no].pSub[i].pPtcl.p[3].tx.y = tbl_uv[1].y + 0.5f;
                    }
                    else
                    {
                        m_pBase[no].pSub[i].pPtcl.p[0].tx.x = tbl_uv[1].x + 0.5f;
                        m_pBase[no].pSub[i].pPtcl.p[0].tx.y = tbl_uv[1].y;
                        m_pBase[no].pSub[i].pPtcl.p[1].tx.x = tbl_uv[1].x;
                        m_pBase[no].pSub[i].pPtcl.p[1].tx.y = tbl_uv[1].y;
                        m_pBase[no].pSub[i].pPtcl.p[2].tx.x = tbl_uv[1].x + 0.5f;
                        m_pBase[no].pSub[i].pPtcl.p[2].tx.y = tbl_uv[1].y + 0.5f;
                        m_pBase[no].pSub[i].pPtcl.p[3].tx.x = tbl_uv[1].x;
                        m_pBase[no].pSub[i].pPtcl.p[3].tx.y = tbl_uv[1].y + 0.5f;
                    }

                    m_pBase[no].pSub[i].pPtcl.col.r = 255;
                    m_pBase[no].pSub[i].pPtcl.col.g = 255;
                    m_pBase[no].pSub[i].pPtcl.col.b = 255;
                    m_pBase[no].pSub[i].pPtcl.col.a = 0;
                }
            }

        }



        /// <summary>
        /// Base 0 (layer 1) grows in and settles. Bases from index 1 (layer 2) are revealed one by
        /// one by a call counter, and each pops in on its own timers.
        /// </summary>
        public class em_silent : Cs2ParticleBaseEx
        {
            /// <summary>
            /// pos is the fixed placement set by ResetLayer1 or ResetLayer2, which Exec copies back
            /// into the drawn position on each call.
            /// </summary>
            class PARAM_T
            {
                public int age;
                public int age_temp;
                public int state;
                public cs2ParticleVector3 pos;
            }

            private cs2ParticleVector3 m_pos;
            private int m_flip;
            private float m_scale;
            private float m_length;
            private int m_state0frame;
            private int m_state1frame;
            private int m_state2frame;
            private int m_state3frame;
            private int m_state4frame;
            private int m_state5frame;

            private PARAM_T[] m_pParam;

            /// <summary>
            /// Number of bases Exec runs, counting base 0. It starts at 1 and grows toward
            /// m_numBase.
            /// </summary>
            int m_num;
            /// <summary>
            /// Placement factor taken from p.height, used for spacing the layer-2 bases.
            /// </summary>
            float m_halfsize;
            /// <summary>
            /// Exec calls since the last reveal; m_interval is the threshold it must pass.
            /// </summary>
            int m_count;
            int m_interval;

            cs2ParticleVector3 m_vAdjust;
            cs2ParticleVector3 m_vTemp;
            cs2ParticleVector3 m_vPlaneBase;

            /// <summary>
            /// Entry 0 is the origin of layer 1's 1.0 by 0.75 region. Entries 1 to 3 are 0.25 by
            /// 0.25 cells in the v band from 0 to 0.25, one per layer-2 base.
            /// </summary>
            Vector2[] tbl_uv;

            public em_silent()
            {
                m_pParam = null;

                tbl_uv = new Vector2[4];
                tbl_uv[0] = new Vector2(0.0f, 0.25f);
                tbl_uv[1] = new Vector2(0.25f, 0.0f);
                tbl_uv[2] = new Vector2(0.5f, 0.0f);
                tbl_uv[3] = new Vector2(0.75f, 0.0f);
            }

            ~em_silent()
            {
            }

            public override void Init(Cs2ParticleBase.INITPARAM p)
            {
                // Allocated once and reused by later Init calls. Unlike em_sigh, no spline is
                // needed here.
                if (m_pParam == null)
                {
                    m_pParam = new PARAM_T[p.count];
                    for (int i = 0; i < p.count; i++)
                    {
                        m_pParam[i] = new PARAM_T();
                    }
                }

                if (!Attach(p.count, 1, m_pParam))
                {
                    return;
                }

                m_pos.x = p.param[0];
                m_pos.y = p.param[1];
                m_pos.z = 0.0f;
                m_flip = (int)p.param[2];
                m_scale = p.param[3] / 100.0f;
                if (m_scale < 0.001f)
                {
                    m_scale = 0.001f;
                }
                m_state0frame = (int)p.param[4];
                m_state1frame = (int)p.param[5];
                m_state2frame = (int)p.param[6];
                m_state3frame = (int)p.param[7];
                m_state4frame = (int)p.param[8];
                m_state5frame = (int)p.param[9];


                // Example: a height of 200 gives 0.5, and a height of 128 gives 0.25.
                if (p.height > 128.0f)
                {
                    m_halfsize = 0.5f;
                }
                else
                {
                    m_halfsize = 0.25f;
                }

                // The reveal counters restart with each Init, so afterwards only base 0 runs until
                // the first interval passes.
                m_count = 0;
                m_interval = 30;
                m_num = 1;

                m_vPlaneBase.x = p.screen_width / 2.0f;
                m_vPlaneBase.y = p.screen_height / 2.0f;
                m_vPlaneBase.z = 0.0f;


                if (m_pBase != null)
                {
                    // Base 0 is set up as layer 1, and the loop handles the rest from index 1.
                    ResetLayer1(0, p.width, p.height);

                    for (int i = 1; i < m_numBase; i++)
                    {
                        ResetLayer2(i, p.width, p.height);
                    }
                }

            }


            public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
            {
                if (m_pBase != null)
                {
                    float d_frame = (float)(frame - before);

                    // Trace: m_count is 0 on the first call and rises by one per call, so the 32nd
                    // call is the first to see 31. That call raises m_num to 2 and runs base 1 at
                    // once. Each later reveal needs another 31 calls.
                    if (m_count > m_interval)
                    {
                        m_num++;
                        m_count = 0;

                        // Caps the reveal at the number of bases, so the loop below stays in
                        // range.
                        if (m_num > m_numBase)
                        {
                            m_num = m_numBase;
                        }
                    }

                    m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
                    m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;

                    // Base 0 runs on every call. Bases at index m_num and above are not run, so
                    // their age does not advance and their alpha stays at the 0 set at reset.
                    ExecLayer1(p, d_frame);

                    for (int i = 1; i < m_num; i++)
                    {
                        ExecLayer2(i, p, d_frame);
                    }

                    // Counts calls, not frames: a call covering several frames still adds only
                    // one.
                    m_count++;
                }
            }


            /// <summary>
            /// Runs base 0. f is Exec's frame step and is truncated to an int when it is added to
            /// age.
            /// </summary>
            void ExecLayer1(Cs2ParticleBase.EXECPARAM p, float f)
            {
                PARAM_T pParam = (PARAM_T)m_pBase[0].pParam;
                Cs2ParticleBase.PARTICLE pPtcl = m_pBase[0].pPtcl;

                switch (pParam.state)
                {
                    case 0:
                        pPtcl.pos.x = pParam.pos.x;
                        pPtcl.pos.y = pParam.pos.y;

                        // Width and height grow at different rates from 0.01 times m_scale, toward
                        // 2.7 and 2.2 times it, while alpha rises from 0 toward 255. At m_scale
                        // 1.0 the targets are 2.7 by 2.2.
                        var xs = LinearInt(m_scale * 0.01f, m_scale * 2.7f, 0, m_state0frame, pParam.age);
                        pPtcl.scale.x = xs;

                        var ys = LinearInt(m_scale * 0.01f, m_scale * 2.2f, 0, m_state0frame, pParam.age);
                        pPtcl.scale.y = ys;

                        var alpha = (int)LinearInt(0, 255, 0, m_state0frame, pParam.age);
                        pPtcl.col.a = (Byte)alpha;

                        // State 0 times itself with age alone rather than age - age_temp.
                        if (pParam.age > m_state0frame)
                        {
                            pParam.state = 1;
                            pParam.age_temp = pParam.age;
                        }
                        break;



                    case 1:
                        pPtcl.pos.x = pParam.pos.x;
                        pPtcl.pos.y = pParam.pos.y;


                        // Settles from 2.7x by 2.2x down to 2.5x by 2.0x over the frames spent
                        // in this state.
                        int fr = pParam.age - pParam.age_temp;
                        xs = LinearInt(m_scale * 2.7f, m_scale * 2.5f, 0, m_state1frame, fr);
                        pPtcl.scale.x = xs;

                        ys = LinearInt(m_scale * 2.2f, m_scale * 2.0f, 0, m_state1frame, fr);
                        pPtcl.scale.y = ys;

                        // Forced to full opacity on every call in this state.
                        alpha = 255;
                        pPtcl.col.a = (Byte)alpha;


                        if (fr > m_state1frame)
                        {
                            pParam.state = 2;
                            pParam.age_temp = pParam.age;
                        }

                        break;



                    case 2:
                        // Holds the stored placement. Scale and alpha keep the values state 1
                        // left.
                        pPtcl.pos.x = pParam.pos.x;
                        pPtcl.pos.y = pParam.pos.y;

                        if (pParam.age > m_state1frame)
                        {
                            pParam.state = 2;
                            pParam.age_temp = pParam.age;
                        }

                        break;



                    default:
                        pPtcl.pos.x = m_pos.x;
                        pPtcl.pos.y = m_pos.y;
                        break;

                }

                // The position was rewritten in every branch above, so this offset does not build
                // up.
                pPtcl.pos.x += m_vAdjust.x;
                pPtcl.pos.y += m_vAdjust.y;

                pParam.age += (int)f;
            }

            /// <summary>
            /// Runs the pop-in for layer-2 base i. Its timers start only once Exec first includes
            /// i, which makes the bases appear in turn.
            /// </summary>
            void ExecLayer2(int i, Cs2ParticleBase.EXECPARAM p, float f)
            {
                PARAM_T pParam = (PARAM_T)m_pBase[i].pParam;
                Cs2ParticleBase.PARTICLE pPtcl = m_pBase[i].pPtcl;

                m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
                m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;


                switch (pParam.state)
                {
                    case 0:
                        int fr = pParam.age - pParam.age_temp;

                        pPtcl.pos.x = pParam.pos.x;
                        pPtcl.pos.y = pParam.pos.y;

                        // Scale is kept square on both axes; at m_scale 1.0 the ramp is given 0.1
                        // and 1.2 as its ends.
                        var scale = LinearInt(m_scale * 0.1f, m_scale * 1.2f, 0, m_state0frame, fr);
                        pPtcl.scale.x = scale;
                        pPtcl.scale.y = scale;

                        var alpha = (int)LinearInt(0, 255, 0, m_state0frame, fr);
                        pPtcl.col.a = (Byte)alpha;

                        if (fr > m_state0frame)
                        {
                            pParam.state = 1;
                            pParam.age_temp = pParam.age;
                        }
                        break;



                    case 1:
                        fr = pParam.age - pParam.age_temp;

                        pPtcl.pos.x = pParam.pos.x;
                        pPtcl.pos.y = pParam.pos.y;


                        // Shrinks back from the state 0 peak: 1.2 down to 0.7 at m_scale 1.0.
                        // Alpha is not written, so it keeps the value state 0 left.
                        scale = LinearInt(m_scale * 1.2f, m_scale * 0.7f, 0, m_state1frame, fr);
                        pPtcl.scale.x = scale;
                        pPtcl.scale.y = scale;

                        if (fr > m_state1frame)
                        {
                            pParam.state = 2;
                            pParam.age_temp = pParam.age;
                        }

                        break;


                    case 2:
                        fr = pParam.age - pParam.age_temp;

                        // Holds the stored placement with the last scale.
                        pPtcl.pos.x = pParam.pos.x;
                        pPtcl.pos.y = pParam.pos.y;

                        break;



                    case 3:
                        fr = pParam.age - pParam.age_temp;

                        pPtcl.pos.x = m_pos.x;
                        pPtcl.pos.y = m_pos.y;


                        scale = LinearInt(m_scale, m_scale * 1.05f, 0, m_state1frame, fr);
                        pPtcl.scale.x = scale;
                        pPtcl.scale.y = scale;

                        if (fr > m_state3frame)
                        {
                            pParam.state = 4;
                            pParam.age_temp = pParam.age;
                        }

                        break;


                    case 4:
                        fr = pParam.age - pParam.age_temp;

                        pPtcl.pos.x = m_pos.x;
                        pPtcl.pos.y = m_pos.y;


                        scale = LinearInt(m_scale * 1.05f, m_scale, 0, m_state1frame, fr);
                        pPtcl.scale.x = scale;
                        pPtcl.scale.y = scale;

                        if (fr > m_state4frame)
                        {
                            pParam.state = 5;
                            pParam.age_temp = pParam.age;
                        }

                        break;



                    default:
                        pPtcl.pos.x = m_pos.x;
                        pPtcl.pos.y = m_pos.y;
                        break;

                }

                // Every branch sets x and y first, so adding the offset here does not build up.
                pPtcl.pos.x += m_vAdjust.x;
                pPtcl.pos.y += m_vAdjust.y;

                pParam.age += (int)f;
            }


            public override void Stop(Cs2ParticleBase.STOPPARAM p)
            {
            }

            /// <summary>
            /// Called from Init with no 0. It maps the quad to u 0 to 1 and v 0.25 to 1.0, mirrored
            /// when m_flip is nonzero, places it at m_pos, and hides it with alpha 0.
            /// </summary>
            void ResetLayer1(long no, float tx, float ty)
            {
                PARAM_T pParam = (PARAM_T)m_pBase[no].pParam;
                Cs2ParticleBase.PARTICLE pPtcl = m_pBase[no].pPtcl;

                pPtcl.anchor.x = tx * 0.5f;
                pPtcl.anchor.y = ty * 0.5f;

                // Layer 1 uses entry 0 of tbl_uv.
                int k = 0;

                if (m_flip == 0)
                {
                    pPtcl.p[0].tx.x = tbl_uv[k].x;
                    pPtcl.p[0].tx.y = tbl_uv[k].y;
                    pPtcl.p[1].tx.x = tbl_uv[k].x + 1.0f;
                    pPtcl.p[1].tx.y = tbl_uv[k].y;
                    pPtcl.p[2].tx.x = tbl_uv[k].x;
                    pPtcl.p[2].tx.y = tbl_uv[k].y + 0.75f;
                    pPtcl.p[3].tx.x = tbl_uv[k].x + 1.0f;
                    pPtcl.p[3].tx.y = tbl_uv[k].y + 0.75f;
                }
                else
                {
                    pPtcl.p[0].tx.x = tbl_uv[k].x + 1.0f;
                    pPtcl.p[0].tx.y = tbl_uv[k].y;
                    pPtcl.p[1].tx.x = tbl_uv[k].x;
                    pPtcl.p[1].tx.y = tbl_uv[k].y;
                    pPtcl.p[2].tx.x = tbl_uv[k].x + 1.0f;
                    pPtcl.p[2].tx.y = tbl_uv[k].y + 0.75f;
                    pPtcl.p[3].tx.x = tbl_uv[k].x;
                    pPtcl.p[3].tx.y = tbl_uv[k].y + 0.75f;
                }

                // Stored so that ExecLayer1 can restore the placement on each call.
                pParam.pos.x = m_pos.x;
                pParam.pos.y = m_pos.y;
                pParam.pos.z = 0.0f;
                pPtcl.pos.x = pParam.pos.x;
                pPtcl.pos.y = pParam.pos.y;
                pPtcl.pos.z = 0.0f;

                pPtcl.scale.x = m_scale;
                pPtcl.scale.y = m_scale;
                pPtcl.scale.z = 1.0f;

                pPtcl.col.a = 0;
            }

            /// <summary>
            /// no selects both the texture cell and the slot position. tbl_uv has 4 entries, so no
            /// must be below 4. These quads are not mirrored.
            /// </summary>
            void ResetLayer2(int no, float tx, float ty)
            {
                PARAM_T pParam = (PARAM_T)m_pBase[no].pParam;
                Cs2ParticleBase.PARTICLE pPtcl = m_pBase[no].pPtcl;

                pPtcl.anchor.x = tx * 0.5f;
                pPtcl.anchor.y = ty * 0.5f;

                int k = no;

                pPtcl.p[0].tx.x = tbl_uv[k].x;
                pPtcl.p[0].tx.y = tbl_uv[k].y;
                pPtcl.p[1].tx.x = tbl_uv[k].x + 0.25f;
                pPtcl.p[1].tx.y = tbl_uv[k].y;
                pPtcl.p[2].tx.x = tbl_uv[k].x;
                pPtcl.p[2].tx.y = tbl_uv[k].y + 0.25f;
                pPtcl.p[3].tx.x = tbl_uv[k].x + 0.25f;
                pPtcl.p[3].tx.y = tbl_uv[k].y + 0.25f;

                // Slots are spaced 300 times m_scale times m_halfsize apart. At m_scale 1.0 and
                // m_halfsize 0.5, bases 1, 2 and 3 land at m_pos.x - 150, m_pos.x and m_pos.x +
                // 150.
                pParam.pos.x = m_pos.x - 600.0f * m_scale * m_halfsize + no * 300 * m_scale * m_halfsize;
                // Subtracting -10 adds: with the same values, every slot sits at m_pos.y + 5.
                pParam.pos.y = m_pos.y - -10.0f * m_scale * m_halfsize;
                pPtcl.pos.x = pParam.pos.x;
                pPtcl.pos.y = pParam.pos.y;
                // Gives each base its own depth, a further unit down for each higher index.
                pPtcl.pos.z = -no;

                pPtcl.scale.x = m_scale;
                pPtcl.scale.y = m_scale;
                pPtcl.scale.z = 1.0f;

                pPtcl.col.a = 0;
            }
        }




        /// <summary>
        /// Each base particle spins two turns while shrinking from 3 times its scale and fading in.
        /// It then shakes diagonally with a shrinking amplitude and finally rests at m_pos.
        /// </summary>
        public class em_suprise : Cs2ParticleBaseEx
        {
            class PARAM_T
            {
                public int age;
                public int age_temp;
                public int state;
                public float rot;
                public cs2ParticleSpline spline;
            }

            private cs2ParticleVector3 m_pos;
            private int m_flip;
            private float m_scale;
            private float m_length;
            private int m_state0frame;
            private int m_state1frame;
            private int m_state2frame;
            private int m_state3frame;
            private int m_state4frame;
            private int m_state5frame;

            private PARAM_T[] m_pParam;

            int m_num;
            float m_halfsize;

            cs2ParticleVector3 m_vAdjust;
            cs2ParticleVector3 m_vTemp;
            cs2ParticleVector3 m_vPlaneBase;

            public em_suprise()
            {
                m_pParam = null;
            }

            ~em_suprise()
            {
            }

            public override void Init(Cs2ParticleBase.INITPARAM p)
            {
                if (m_pParam == null)
                {
                    m_pParam = new PARAM_T[p.count];
                    for (int i = 0; i < p.count; i++)
                    {
                        m_pParam[i] = new PARAM_T();
                        m_pParam[i].spline = new cs2ParticleSpline();
                    }
                }

                if (!Attach(p.count, 1, m_pParam))
                {
                    return;
                }

                m_pos.x = p.param[0];
                m_pos.y = p.param[1];
                m_pos.z = 0.0f;
                m_flip = (int)p.param[2];
                m_scale = p.param[3] / 100.0f;
                if (m_scale < 0.001f)
                {
                    m_scale = 0.001f;
                }
                m_state0frame = (int)p.param[4];
                m_state1frame = (int)p.param[5];
                m_state2frame = (int)p.param[6];
                m_state3frame = (int)p.param[7];
                m_state4frame = (int)p.param[8];
                m_state5frame = (int)p.param[9];

                // Shake amplitude factor: 1.0 for a height above 256, otherwise 0.5.
                if (p.height > 256.0f)
                {
                    m_halfsize = 1.0f;
                }
                else
                {
                    m_halfsize = 0.5f;
                }

                m_vPlaneBase.x = p.screen_width / 2.0f;
                m_vPlaneBase.y = p.screen_height / 2.0f;
                m_vPlaneBase.z = 0.0f;


                if (m_pBase != null)
                {
                    for (int i = 0; i < m_numBase; i++)
                    {
                        ResetPos(i, p.width, p.height);
                    }
                }
            }


            public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
            {
                if (m_pBase != null)
                {
                    float d_frame = (float)(frame - before);

                    m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
                    m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;

                    for (int i = 0; i < m_numBase; i++)
                    {
                        var pPrm = (PARAM_T)m_pBase[i].pParam;
                        Cs2ParticleBase.PARTICLE pPtcl = m_pBase[i].pPtcl;


                        switch (pPrm.state)
                        {
                            case 0:
                                // ResetPos zeroes both counters, so in state 0 fr equals age.
                                var fr = pPrm.age - pPrm.age_temp;

                                pPtcl.pos.x = m_pos.x;
                                pPtcl.pos.y = m_pos.y;

                                // The angle is given 0 and 4π, two full turns, as its ends over
                                // m_state0frame. Only m_flip equal to 1 reverses the spin, while
                                // ResetPos mirrors the quad for any value other than 0.
                                var rr = LinearInt(0.0f, 4.0f * (float)Math.PI, 0, m_state0frame, fr);
                                if (m_flip == 1)
                                {
                                    rr *= -1.0f;
                                }
                                pPtcl.rot.z = rr;

                                // Both axes are given 3 and 1 times m_scale as their ends,
                                // matching the 3x start set in ResetPos; at m_scale 1.0 that is
                                // 3.0 to 1.0.
                                float scale = LinearInt(m_scale * 3.0f, m_scale, 0, m_state0frame, fr);
                                pPtcl.scale.y = scale;

                                scale = LinearInt(m_scale * 3.0f, m_scale, 0, m_state0frame, fr);
                                pPtcl.scale.x = scale;

                                var alpha = (int)LinearInt(0, 255, 0, m_state0frame, fr);
                                pPtcl.col.a = (Byte)alpha;

                                if (fr > m_state0frame)
                                {
                                    pPrm.state = 1;
                                    // Rotation is zeroed on leaving. 4π is the same orientation as
                                    // 0, so a spin that reached its end does not visibly jump.
                                    pPtcl.rot.z = 0.0f;
                                    pPrm.age_temp = pPrm.age;
                                }
                                break;



                            case 1:
                                fr = pPrm.age - pPrm.age_temp;
                                {
                                    pPtcl.pos.x = m_pos.x;
                                    pPtcl.pos.y = m_pos.y;

                                    // Shake amplitude is given 35 times m_scale times m_halfsize
                                    // and 0 as its ends. At m_scale 1.0 and m_halfsize 1.0 it
                                    // starts at 35 units.
                                    float xs = LinearInt(35.0f * m_scale * m_halfsize, 0.0f, 0, m_state1frame, fr);

                                    // fr % 4 moves the offset through the four diagonal corners
                                    // around m_pos. fr advances by d_frame, so a step of 2 gives
                                    // values 2, 4, 6 and alternates between cases 2 and 0 only.
                                    var rev = fr % 4;
                                    switch (rev)
                                    {
                                        case 0:
                                            pPtcl.pos.x = m_pos.x - xs;
                                            pPtcl.pos.y = m_pos.y - xs;
                                            break;

                                        case 1:
                                            pPtcl.pos.x = m_pos.x + xs;
                                            pPtcl.pos.y = m_pos.y + xs;
                                            break;

                                        case 2:
                                            pPtcl.pos.x = m_pos.x + xs;
                                            pPtcl.pos.y = m_pos.y - xs;
                                            break;

                                        case 3:
                                            pPtcl.pos.x = m_pos.x - xs;
                                            pPtcl.pos.y = m_pos.y + xs;
                                            break;
                                    }

                                    if (fr > m_state1frame)
                                    {
                                        // State 10 falls into the default branch, which keeps the
                                        // sprite at m_pos.
                                        pPrm.state = 10;
                                        pPrm.age_temp = pPrm.age;
                                    }
                                }
                                break;

                            default:
                                pPtcl.pos.x = m_pos.x;
                                pPtcl.pos.y = m_pos.y;
                                break;

                        }

                        // x and y were rewritten in every branch above, so this offset does not
                        // build up.
                        pPtcl.pos.x += m_vAdjust.x;
                        pPtcl.pos.y += m_vAdjust.y;

                        pPrm.age += (int)d_frame;
                    }
                }
            }

            public override void Stop(Cs2ParticleBase.STOPPARAM p)
            {
            }

            /// <summary>
            /// Builds the quad's corner positions around the origin, half of tx and ty to each
            /// side; for example, tx 256 gives x of ±128. When m_flip is nonzero the x signs swap,
            /// which mirrors the quad. The sprite starts at 3 times m_scale with alpha 0.
            /// </summary>
            void ResetPos(long no, float tx, float ty)
            {
                PARAM_T pParam = (PARAM_T)m_pBase[no].pParam;
                Cs2ParticleBase.PARTICLE pPtcl = m_pBase[no].pPtcl;

                if (m_flip == 0)
                {
                    pPtcl.p[0].v.x = -(tx / 2.0f);
                    pPtcl.p[0].v.y = -(ty / 2.0f);
                    pPtcl.p[0].v.z = 0.0f;
                    pPtcl.p[1].v.x = tx / 2.0f;
                    pPtcl.p[1].v.y = -(ty / 2.0f);
                    pPtcl.p[1].v.z = 0.0f;
                    pPtcl.p[2].v.x = -(tx / 2.0f);
                    pPtcl.p[2].v.y = ty / 2.0f;
                    pPtcl.p[2].v.z = 0.0f;
                    pPtcl.p[3].v.x = tx / 2.0f;
                    pPtcl.p[3].v.y = ty / 2.0f;
                    pPtcl.p[3].v.z = 0.0f;

                    pParam.rot = -0.6f;
                }
                else
                {
                    pPtcl.p[0].v.x = tx / 2.0f;
                    pPtcl.p[0].v.y = -(ty / 2.0f);
                    pPtcl.p[0].v.z = 0.0f;
                    pPtcl.p[1].v.x = -(tx / 2.0f);
                    pPtcl.p[1].v.y = -(ty / 2.0f);
                    pPtcl.p[1].v.z = 0.0f;
                    pPtcl.p[2].v.x = tx / 2.0f;
                    pPtcl.p[2].v.y = ty / 2.0f;
                    pPtcl.p[2].v.z = 0.0f;
                    pPtcl.p[3].v.x = -(tx / 2.0f);
                    pPtcl.p[3].v.y = ty / 2.0f;
                    pPtcl.p[3].v.z = 0.0f;

                    pParam.rot = 0.6f;
                }

                pPtcl.pos.x = m_pos.x;
                pPtcl.pos.y = m_pos.y;
                pPtcl.pos.z = 0.0f;

                pPtcl.scale.x = m_scale * 3.0f;
                pPtcl.scale.y = m_scale * 3.0f;
                pPtcl.scale.z = 1.0f;

                pPtcl.col.a = 0;


                // Zeroed so that state 0 starts fresh on the next Exec.
                pParam.age = 0;
                pParam.age_temp = 0;
                pParam.state = 0;

            }
        }

    }
}

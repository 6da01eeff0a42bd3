/*
 * Emits additive-blended sprites from random points on a line given by p.param[11..14]. Each
 * sprite follows its own random multi-point spline, roughly at right angles to that line, while
 * also drifting in −y; it fades in, holds and fades out. Init clamps seventeen parameters, builds
 * the start-line spline and the base direction m_vel, attaches one PARAM_T per particle and calls
 * ResetPos on all of them. Exec releases particles a few at a time and runs each released one
 * through states 0–2. It also lays a trail: on every tenth age tick it places a free sub-particle
 * at the head's position, at half size, and fades it out over 40 ticks. amove1 to amove3 work out
 * eased paths between two points from a frame count and read no effect state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.Particle.Cs2Particle
{
    /// <summary>
    /// パーティクル：恥ずかしー
    /// </summary>
    public class em_shy : Cs2ParticleBaseEx
    {
        /// <summary>
        /// 個別に管理するパラメータ
        /// </summary>
        class PARAM_T
        {
            /// <summary>
            /// Ticks since ResetPos; state 0 and the spline lookup read it directly.
            /// </summary>
            public int age;
            /// <summary>
            /// Value of age when state 1 or state 2 began.
            /// </summary>
            public int age_temp;
            /// <summary>
            /// 0 is fade-in, 1 hold, 2 fade-out, 3 done. On sub-particles, 0 means free and 1 means
            /// fading.
            /// </summary>
            public int state;

            /// <summary>
            /// Path from the start line with 2 to 5 points, timed over the particle's whole life.
            /// </summary>
            public cs2ParticleSpline spline;
            public Vector3 pos_old;
            /// <summary>
            /// This particle's alpha peak, m_blend plus or minus half of m_blend_alpha.
            /// </summary>
            public float blend;
        }
        private float m_scale;
        /// <summary>
        /// The _alpha fields give the width of the random spread that ResetPos applies around each
        /// base value.
        /// </summary>
        private float m_scale_alpha;
        private float m_blend;
        private float m_blend_alpha;
        private float m_speed;
        private float m_speed_alpha;
        private float m_rad;
        private float m_rad_alpha;
        /// <summary>
        /// Lengths of fade-in, hold and fade-out, in age ticks.
        /// </summary>
        private int m_visibleframe;
        private int m_moveframe;
        private int m_outframe;
        /// <summary>
        /// 1-in-m_chance odds per Exec call of releasing m_create more particles.
        /// </summary>
        private int m_chance;
        private int m_create;

        private PARAM_T[] m_pParam;
        /// <summary>
        /// Two-point spline along the start line, built over 100 so that getPosition with 0..100
        /// picks a point on the line.
        /// </summary>
        private cs2ParticleSpline m_start_pos;
        /// <summary>
        /// Unit vector at right angles to the start line; every path segment is this vector rotated
        /// and scaled.
        /// </summary>
        private cs2ParticleVector3 m_vel;
        private int m_num;

        private cs2ParticleVector3 m_vAdjust;
        private cs2ParticleVector3 m_vTemp;
        private cs2ParticleVector3 m_vPlaneBase;
        /// <summary>
        /// Origins of the four quarter-cells of a 2×2 sheet; ResetPos adds 0.5 to reach the far
        /// corners of a cell.
        /// </summary>
        private Vector2[] tbl_uv;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public em_shy()
        {
            m_pParam = null;
            tbl_uv = new Vector2[4];
            tbl_uv[0] = new Vector2(0.0f, 0.5f);
            tbl_uv[1] = new Vector2(0.5f, 0.5f);
            tbl_uv[2] = new Vector2(0.0f, 0.0f);
            tbl_uv[3] = new Vector2(0.5f, 0.0f);

            m_start_pos = new cs2ParticleSpline();
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~em_shy()
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="p"></param>
        public override void Init(INITPARAM p)
        {
            cs2ParticleVector3 start, end;
            int i;

            // カウンタ構造体を作成する
            if (m_pParam == null)
            {
                m_pParam = new PARAM_T[p.count];
                for (i = 0; i < p.count; i++)
                {
                    m_pParam[i] = new PARAM_T();
                    m_pParam[i].spline = new cs2ParticleSpline();
                }
            }

            // エフェクトを登録
            if (!Attach(p.count, 1, m_pParam))
            {
                return;
            }
            BlendMode = BLENDMODE.BM_ADD1;

            // パラメータ設定
            // 移動スピード
            m_speed = p.param[0];
            if (m_speed < 10.0f)
            {
                m_speed = 10.0f;
            }
            // 移動スピードバリエーション
            m_speed_alpha = p.param[1];
            if (m_speed_alpha < 0.0f)
            {
                m_speed_alpha = 0.0f;
            }
            // 移動方向
            m_rad = (p.param[2] / 100.0f);
            if (m_rad > cs2ParticleMath.PI)
            {
                m_rad = cs2ParticleMath.PI;
            }
            if (m_rad < -cs2ParticleMath.PI)
            {
                m_rad = -cs2ParticleMath.PI;
            }
            // 移動方向バリエーション
            m_rad_alpha = (p.param[3] / 100.0f);
            if (m_rad_alpha > cs2ParticleMath.PI)
            {
                m_rad_alpha = cs2ParticleMath.PI;
            }
            if (m_rad_alpha < -cs2ParticleMath.PI)
            {
                m_rad_alpha = -cs2ParticleMath.PI;
            }
            // サイズ
            m_scale = (p.param[4] / 100.0f);
            if (m_scale < 0.01f)
            {
                m_scale = 0.01f;
            }
            // サイズバリエーション
            m_scale_alpha = (p.param[5] / 100.0f);
            if (m_scale_alpha < 0.0f)
            {
                m_scale_alpha = 0.0f;
            }
            // ブレンド
            m_blend = p.param[6];
            if (m_blend < 0)
            {
                m_blend = 0;
            }
            // ブレンドバリエーション
            m_blend_alpha = p.param[7];
            if (m_blend_alpha < 0)
            {
                m_blend_alpha = 0;
            }
            // 停止フレーム
            m_visibleframe = (int)p.param[8];
            if (m_visibleframe < 0)
            {
                m_visibleframe = 0;
            }
            // 移動フレーム
            m_moveframe = (int)p.param[9];
            if (m_moveframe < 0)
            {
                m_moveframe = 0;
            }
            // 終了フレーム
            m_outframe = (int)p.param[10];
            if (m_outframe < 0)
            {
                m_outframe = 0;
            }

            // 花びらがスタートするエリアを設定
            // エリアは直線。最初にその直線上にランダムにパーティクルが
            // 配置され、花びら移動方向に上昇する
            m_start_pos.reset();
            start.x = p.param[11];
            start.y = p.param[12];
            start.z = 0;
            cs2ParticleVector3 s1 = start;
            m_start_pos.addSpline(start);
            end.x = p.param[13];
            end.y = p.param[14];
            end.z = 0;
            cs2ParticleVector3 e1 = end;
            m_start_pos.addSpline(end);
            // Length 100 matches the frand()*100 sampling in ResetPos.
            m_start_pos.build(100.0f, 1.0f);

            // 移動方向を計算
            end = s1 - e1;
            if (end.length() == 0.0f) end.y = -1.0f;

            // 直線を90度回転させた方向が移動方向
            cs2ParticleVector3 P0;
            cs2ParticleMatrix3 M = new cs2ParticleMatrix3();
            M.identity();
            M.RotateZ(cs2ParticleMath.PI/2.0f);
            M.transform(end,out P0);
            // Normalised so that the speed settings alone decide how long each segment is.
            P0.normalize();
            m_vel = P0;

            // 出現頻度
            m_chance = 61 - (int)p.param[15];
            if (m_chance < 1)
            {
                m_chance = 1;
            }
            if (m_chance > 60)
            {
                m_chance = 60;
            }
            // 一度に出す数
            m_create = (int)p.param[16];
            if (m_create < 1)
            {
                m_create = 1;
            }

            // キャラの基準
            m_vPlaneBase.x = (p.screen_width / 2);
            m_vPlaneBase.y = (p.screen_height / 2);
            m_vPlaneBase.z = 0;

            // リセットをかける
            if (m_pBase != null)
            {
                // Only one particle is active at first; Exec raises m_num.
                m_num = 1;
                for (i = 0; i < m_numBase; i++)
                {
                    ResetPos(i, p.screen_width, p.screen_height, p.width, p.height);
                }
            }
        }

        /// <summary>
        /// 実行
        /// エフェクトが管理する基底パーティクルに対して
        /// 変更を加える場合はここで行う
        /// </summary>
        public override void Exec(EXECPARAM p, int before, int frame)
        {
            float dt;
            int i, j, alpha;
            // Extra −y drift per age tick: at age 50 the sprite sits 5 units lower in y than its
            // spline point.
            float thickness = 0.1f;
            cs2ParticleVector3 P;
            if (m_pBase == null)
            {
                return;
            }
            dt = (float)(frame - before);


            // When rand() % m_chance is 0, m_create more particles join, capped at m_numBase.
            if ((rand() % m_chance) == 0)
            {
                m_num += m_create;
            }
            if (m_num > m_numBase)
            {
                m_num = m_numBase;
            }


            //キャラの移動に合わせてエフェクトを移動させるらしい？
            m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
            m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;

            // Particles past m_num keep the zero alpha that ResetPos gave them.
            for (i = 0; i < m_num; i++)
            {
                PARAM_T param = (PARAM_T)m_pBase[i].pParam;
                Cs2ParticleBase.PARTICLE P1 = m_pBase[i].pPtcl;
                int state = param.state;
                switch (state)
                {
                    case 0:
                        // State 0 reads age itself rather than age − age_temp, because ResetPos
                        // zeroes age but not age_temp.
                        alpha = (int)LinearInt(0.0f, param.blend, 0, m_visibleframe, param.age);
                        P1.col.a = (byte)alpha;
                        P = param.spline.getPosition(param.age);
                        P1.pos.x = P.x;
                        P1.pos.y = P.y - (thickness * param.age);
                        P1.pos.z = P.z;
                        // Uses >=, unlike the > that ends state 2.
                        if (param.age >= m_visibleframe)
                        {
                            param.state = 1;
                            param.age_temp = param.age;
                        }
                        break;

                    case 1:
                        int diff = param.age - param.age_temp;
                        // Holds at the particle's own blend value.
                        alpha = (int)(param.blend);
                        P1.col.a = (byte)alpha;
                        P = param.spline.getPosition(param.age);
                        P1.pos.x = P.x;
                        P1.pos.y = P.y - (thickness * param.age);
                        P1.pos.z = P.z;
                        if (diff >= m_moveframe)
                        {
                            param.state = 2;
                            param.age_temp = param.age;
                        }
                        break;

                    case 2:
                        diff = param.age - param.age_temp;
                        // Fades from blend to 0 across m_outframe. Once diff passes m_outframe the
                        // particle moves to state 3, which has no case; Exec never calls ResetPos,
                        // so it does not restart the particle.
                        alpha = (int)LinearInt(param.blend, 0.0f, 0, m_outframe, diff);
                        P1.col.a = (byte)alpha;
                        P = param.spline.getPosition(param.age);
                        P1.pos.x = P.x;
                        P1.pos.y = P.y - (thickness * param.age);
                        P1.pos.z = P.z;
                        if (diff > m_outframe)
                        {
                            param.state = 3;
                            param.age_temp = param.age;
                        }
                        break;
                }
                // A trail sprite is placed only when age is a multiple of 10, and only into the
                // first free sub-particle, because both breaks stop after one. age is a running
                // sum of dt, so with dt 1 this happens at ages 0, 10, 20, while larger steps skip
                // some multiples.
                for (j = 0; j < m_pBase[i].numSub; j++)
                {
                    PARAM_T param_t = (PARAM_T)m_pBase[i].pSub[j].pParam;
                    if ((param.age % 10) != 0)
                    {
                        break;
                    }
                    if (param_t.state == 0)
                    {
                        // Copies the head's spline position, taken before this frame's m_vAdjust
                        // is added below, and halves the head's scale.
                        m_pBase[i].pSub[j].pPtcl.pos.x = P1.pos.x;
                        m_pBase[i].pSub[j].pPtcl.pos.y = P1.pos.y;
                        m_pBase[i].pSub[j].pPtcl.pos.z = P1.pos.z;
                        m_pBase[i].pSub[j].pPtcl.anchor = P1.anchor;
                        m_pBase[i].pSub[j].pPtcl.scale = P1.scale;
                        m_pBase[i].pSub[j].pPtcl.scale.x *= 0.5f;
                        m_pBase[i].pSub[j].pPtcl.scale.y *= 0.5f;
                        param_t.state = 1;
                        break;
                    }
                }
                // Each fading sub-particle goes from alpha 91 to 0 over 40 ticks. It then returns
                // to state 0 with alpha 0, ready to be reused.
                for (j = 0; j < m_pBase[i].numSub; j++)
                {
                    PARAM_T param_t = (PARAM_T)m_pBase[i].pSub[j].pParam;
                    if (param_t.state != 0)
                    {
                        alpha = (int)LinearInt(91.0f, 0.0f, 0, 40, param_t.age);
                        m_pBase[i].pSub[j].pPtcl.col.a = (byte)alpha;

                        param_t.age += (int)dt;

                        if (param_t.age >= 40)
                        {
                            param_t.age = 0;
                            param_t.state = 0;
                            m_pBase[i].pSub[j].pPtcl.col.a = 0;
                        }
                    }
                }
                // Added after the state code has rewritten the position from the spline.
                P1.pos.x += m_vAdjust.x;
                P1.pos.y += m_vAdjust.y;
                param.pos_old = P1.pos;
                param.age += (int)dt;
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        public override void Stop(STOPPARAM p)
        {
        }

        /// <summary>
        /// パーティクルリセット
        /// </summary>
        private void ResetPos(long no, float w, float h, float tx, float ty)
        {
            PARAM_T param = (PARAM_T)m_pBase[no].pParam;
            Cs2ParticleBase.PARTICLE P = m_pBase[no].pPtcl;
            int id;

            // Anchor at half the texture size.
            P.anchor.x = (tx * 0.5f);
            P.anchor.y = (ty * 0.5f);


            // Picks a random quarter of the sheet. The corners get the cell origin plus offsets of
            // 0 or 0.5; for example, id 1 maps to u 0.5–1.0 and v 0.5–1.0.
            id = rand() % 4;
            P.p[0].tx.x = tbl_uv[id].x;
            P.p[0].tx.y = tbl_uv[id].y;
            P.p[1].tx.x = tbl_uv[id].x + 0.5f;
            P.p[1].tx.y = tbl_uv[id].y;
            P.p[2].tx.x = tbl_uv[id].x;
            P.p[2].tx.y = tbl_uv[id].y + 0.5f;
            P.p[3].tx.x = tbl_uv[id].x + 0.5f;
            P.p[3].tx.y = tbl_uv[id].y + 0.5f;

            // Scale is centred on m_scale. For example, m_scale 1.0, m_scale_alpha 0.4 and frand()
            // 0.25 give 1.0 + 0.1 − 0.2 = 0.9.
            P.scale.x = m_scale + ((frand()*m_scale_alpha) - (m_scale_alpha/2.0f));
            P.scale.y = P.scale.x;
            P.scale.z= 1.0f;
            P.col.a = 0;

            // 花びらがスタートするエリアを設定
            // エリアは直線。最初にその直線上にランダムにパーティクルが
            // 配置され、花びら移動方向に上昇する
            cs2ParticleVector3 P0, P1,P2 ;
            float avg = frand() * 100.0f;
            // Random point on the start line, used as the first spline point and as the starting
            // position.
            P0 = m_start_pos.getPosition(avg);

            param.spline.reset();
            param.spline.addSpline(P0);
            P2 = P0;
            P.pos.x = P0.x;
            P.pos.y = P0.y;
            P.pos.z = P0.z;

            // 最初の移動
            float rad, speed;
            // The first segment's angle spreads over m_rad ± π/2 regardless of m_rad_alpha. Speed
            // is m_speed + frand()·m_speed_alpha + m_speed_alpha/2; for example, 20, 10 and
            // frand() 0.5 give 30.
            rad = m_rad + ((frand() * cs2ParticleMath.PI) - (cs2ParticleMath.PI / 2.0f));
            speed = m_speed + ((frand() * m_speed_alpha) + (m_speed_alpha / 2.0f));
            cs2ParticleMatrix3 M = new cs2ParticleMatrix3();
            M.identity();
            M.RotateZ(rad);
            M.transform(m_vel, out P1);
            // Segment = m_vel rotated by rad and scaled by speed; each new point is the previous
            // one plus its segment.
            P1 *= speed;
            P2 += P1;
            param.spline.addSpline(P2);

            // バリエーション
            for (int i = 0; i < 3; i++)
            {
                // Up to three more segments, each added with 4-in-5 odds, so the spline ends up
                // with 2 to 5 points. Their angles use m_rad ± m_rad_alpha/2, and their speeds are
                // scaled by 0.90, 0.81 and 0.72 for i = 0, 1, 2.
                if (rand()%5 != 0) 
                {
                    rad = m_rad + ((frand() * m_rad_alpha) - (m_rad_alpha / 2.0f));
                    speed = m_speed + ((frand() * m_speed_alpha) + (m_speed_alpha / 2.0f));
                    speed *= (10 - i)*0.09f;

                    M.identity();
                    M.RotateZ(rad);
                    M.transform(m_vel, out P1);
                    P1 *= speed;
                    P2 += P1;
                    param.spline.addSpline(P2);
                }
            }

            // Spline time is the whole life (fade-in + hold + fade-out), and the second build
            // argument is 40% of it.
            float length = m_visibleframe+m_moveframe+m_outframe;
            param.spline.build(length, length*0.4f);
            // Alpha peak of m_blend ± m_blend_alpha/2; for example, 200, 40 and frand() 0 give
            // 180.
            param.blend = m_blend + ((frand()*m_blend_alpha) - (m_blend_alpha/2.0f));

            param.age = 0;
            param.state = 0;


            param.pos_old = P.pos;

            // Clears every trail sub-particle: free, invisible, and at the head's position and
            // anchor.
            for (int i = 0; i < m_pBase[no].numSub; i++)
            {
                PARAM_T subparam = (PARAM_T)m_pBase[no].pSub[i].pParam;
                subparam.age = 0;
                subparam.state = 0;
                m_pBase[no].pSub[i].pPtcl.pos = m_pBase[no].pPtcl.pos;
                m_pBase[no].pSub[i].pPtcl.col.a = 0;
                m_pBase[no].pSub[i].pPtcl.anchor.x = P.anchor.x;
                m_pBase[no].pSub[i].pPtcl.anchor.y = P.anchor.y;

            }
        }

        /// <summary>
        /// Eased move from start to end over endframe frames that slows towards the end on every
        /// axis. For x and z, cos(fr) rises from 0 to 1 as fr goes from π/2 to 0, which is steep
        /// first and flat last. For y, −sin(fr) rises from 0 to 1 as fr goes from π to 3π/2, with
        /// the same shape. frame is raised to at least 1, and once (int)frame reaches endframe the
        /// exact end point is returned.
        /// </summary>
        private cs2ParticleVector3 amove1(cs2ParticleVector3 start, cs2ParticleVector3 end, float frame, float endframe)
        {
            float f;
            cs2ParticleVector3 P;
            // Starts at zero, so the += steps below act as plain assignments.
            P = default(cs2ParticleVector3);

            f = frame;
            if (frame < 1.0f)
            {
                f = 1.0f;
            }
            if (endframe <= (int)f)
            {
                P = end;
            }
            else
            {
                float fr;
                float fr_start;
                float fr_end;
                float fr_diff;

                fr_start = PI / 2.0f;
                fr_end = 0.0f;
                fr_diff = (end.x - start.x);
                fr = LinearInt(fr_start, fr_end, 0, endframe, f);
                P.x += ((cos(fr) - cos(fr_start)) * fr_diff + start.x);

                fr_start = PI;
                fr_end = (PI * 3.0f / 2.0f);
                fr_diff = (end.y - start.y);
                fr = LinearInt(fr_start, fr_end, 0, endframe, f);
                P.y += (-(sin(fr) - sin(fr_start)) * fr_diff + start.y);

                fr_start = PI / 2.0f;
                fr_end = 0.0f;
                fr_diff = (end.z - start.z);
                fr = LinearInt(fr_start, fr_end, 0, endframe, f);
                P.z += ((cos(fr) - cos(fr_start)) * fr_diff + start.z);
            }
            return P;
        }
        /// <summary>
        /// Same inputs and limits as amove1, but starting slowly and speeding up. For x and z,
        /// cos(fr)+1 rises from 0 to 1 as fr goes from π to π/2. For y, 1−sin(fr) rises from 0 to 1
        /// as fr goes from π/2 to π. Both curves are flat at the start and steep at the end.
        /// </summary>
        private cs2ParticleVector3 amove2(cs2ParticleVector3 start, cs2ParticleVector3 end, float frame, float endframe)
        {
            float f;
            cs2ParticleVector3 P;
            P = default(cs2ParticleVector3);

            f = frame;
            if (frame < 1.0f)
            {
                f = 1.0f;
            }
            if (endframe <= (int)f)
            {
                P = end;
            }
            else
            {
                float fr;
                float fr_start;
                float fr_end;
                float fr_diff;

                fr_start = PI;
                fr_end = PI / 2.0f;
                fr_diff = (end.x - start.x);
                fr = LinearInt(fr_start, fr_end, 0, endframe, f);
                P.x += ((cos(fr) - cos(fr_start)) * fr_diff + start.x);

                fr_start = PI / 2.0f;
                fr_end = PI;
                fr_diff = (end.y - start.y);
                fr = LinearInt(fr_start, fr_end, 0, endframe, f);
                P.y += (-(sin(fr) - sin(fr_start)) * fr_diff + start.y);

                fr_start = PI;
                fr_end = PI / 2.0f;
                fr_diff = (end.z - start.z);
                fr = LinearInt(fr_start, fr_end, 0, endframe, f);
                P.z += ((cos(fr) - cos(fr_start)) * fr_diff + start.z);
            }
            return P;
        }
        /// <summary>
        /// Slow at both ends and fast in the middle: each curve covers half a cycle (x and z with
        /// fr from π to 0, y with fr from π/2 to 3π/2) and rises from 0 to 2, so each difference is
        /// halved. For example, with start.x 0 and end.x 10, fr = π/2 gives (0+1)·5 = 5.
        /// </summary>
        private cs2ParticleVector3 amove3(cs2ParticleVector3 start, cs2ParticleVector3 end, float frame, float endframe)
        {
            float f;
            cs2ParticleVector3 P;
            P = default(cs2ParticleVector3);

            f = frame;
            if (frame < 1.0f)
            {
                f = 1.0f;
            }
            if (endframe <= (int)f)
            {
                P = end;
            }
            else
            {
                float fr;
                float fr_start;
                float fr_end;
                float fr_diff;

                fr_start = PI;
                fr_end = 0.0f;
                fr_diff = (end.x - start.x)*0.5f;
                fr = LinearInt(fr_start, fr_end, 0, endframe, f);
                P.x += ((cos(fr) - cos(fr_start)) * fr_diff + start.x);

                fr_start = PI / 2.0f;
                fr_end = (PI * 3.0f / 2.0f);
                fr_diff = (end.y - start.y) * 0.5f;
                fr = LinearInt(fr_start, fr_end, 0, endframe, f);
                P.y += (-(sin(fr) - sin(fr_start)) * fr_diff + start.y);

                fr_start = PI;
                fr_end = 0.0f;
                fr_diff = (end.z - start.z) * 0.5f;
                fr = LinearInt(fr_start, fr_end, 0, endframe, f);
                P.z += ((cos(fr) - cos(fr_start)) * fr_diff + start.z);
            }
            return P;
        }
    }
}

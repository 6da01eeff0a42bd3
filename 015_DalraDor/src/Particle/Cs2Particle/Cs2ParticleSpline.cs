/*
 * Keeps up to 20 control points and gives a position on a smooth curve through them for a frame
 * number. addSpline appends points and records each one's distance from the point before it. build
 * then sets a tangent speed for each used point and the frame length of the whole path.
 * getPosition maps a frame to a share of the total distance, finds the segment that share falls in
 * and evaluates a cubic there with H. Points must be added and build must succeed before
 * getPosition returns curve points, and reset empties the path for reuse.
 */
namespace DalraDor.Particle.Cs2Particle
{
	class cs2ParticleSpline
	{
		/// <summary>
		/// One control point: pos; the tangent speed filled in by build; and distance, the straight
		/// length from the previous point, which is 0 for the first.
		/// </summary>
		class spline
		{
			public cs2ParticleVector3 pos;
			public cs2ParticleVector3 speed;
			public float tt;
			public float distance;

			public spline()
			{

			}

			public spline(spline src)
			{ 
				this.pos = src.pos;
				this.speed = src.speed;
				this.tt = src.tt;
				this.distance = src.distance;
			}

			~spline()
			{

			}
		}

		const int TABLE_SIZE = 20;

		spline[] m_table;
		float m_end_frame;
		float m_distance;
		int m_table_size;
		int m_use_size;

		/// <summary>
		/// Coefficients of the four cubic Hermite basis polynomials, one per row, for t³, t², t and
		/// 1: 2t³−3t²+1, −2t³+3t², t³−2t²+t and t³−t².
		/// </summary>
		cs2ParticleMatrix3 H =
			new cs2ParticleMatrix3(
		   2.0f, -3.0f, 0.0f, 1.0f,
		   -2.0f, 3.0f, 0.0f, 0.0f,
		   1.0f, -2.0f, 1.0f, 0.0f,
		   1.0f, -1.0f, 0.0f, 0.0f);
		public cs2ParticleSpline()
		{
			m_table = new spline[TABLE_SIZE];
			for (int i = 0; i < TABLE_SIZE; ++i)
			{
				m_table[i] = new spline();
			}
			m_table_size = TABLE_SIZE;
			m_use_size = 0;
			m_distance = 0.0f;
		}

		~cs2ParticleSpline()
		{

		}

		/// <summary>
		/// When every slot is used, the write index wraps to 0 and new points overwrite from the
		/// first slot. Adding (0,0,0) and then (3,4,0) stores distances 0 and 5 and makes
		/// m_distance 5.
		/// </summary>
		public void addSpline(cs2ParticleVector3 pos)
		{
			if (m_use_size >= m_table_size)
			{
				m_use_size = 0;
			}
			spline p = new spline();

			p.pos = pos;
			p.speed = new cs2ParticleVector3(0.0f, 0.0f, 0.0f);
			if (m_use_size == 0)
			{
				p.distance = 0.0f;
			}
			else
			{
				p.distance = p.pos.distance(m_table[m_use_size - 1].pos);
			}
			m_table[m_use_size] = p;
			m_use_size++;
			m_distance += p.distance;			// ★ m_distance はつねに更新されている

			if (m_use_size > m_table_size)
			{
				m_use_size = 0;
			}
		}

		/// <summary>
		/// Changes nothing, m_end_frame included, when end_frame is 0 or fewer than two points
		/// exist.
		/// </summary>
		public void build(float end_frame, float smooth = 1.0f)
		{
			if (end_frame == 0f)
			{
				return;
			}

			if (m_use_size < 2)
			{
				return;
			}


			if (m_use_size == 2)
			{
				// m_use_size == 2 の時
				cs2ParticleVector3 v = m_table[1].pos - m_table[0].pos;
				// From (0,0,0) to (3,4,0) with smooth 2, both ends get speed (1.2,1.6,0).
				float l = v.length();
				v /= l;
				v *= smooth;
				m_table[0].speed = v;
				m_table[1].speed = v;
			}
			else
			{
				// m_use_size > 2 の時
				for (int i = 1; i < m_use_size - 1; ++i)
				{
					// va is prev−cur, so vb = (next−cur) − (prev−cur) = next−prev: each inner
					// tangent points from the previous point to the next one, normalised and
					// scaled by smooth.
					cs2ParticleVector3 va = m_table[i - 1].pos - m_table[i].pos;
					cs2ParticleVector3 vb = m_table[i + 1].pos - m_table[i].pos - va;
					float l = vb.length();
					vb /= l;
					vb *= smooth;
					m_table[i].speed = vb;
				}
				// The end points take the direction of their own segment.
				cs2ParticleVector3 vt = m_table[1].pos - m_table[0].pos;
				float lt = vt.length();
				vt /= lt;
				vt *= smooth;
				m_table[0].speed = vt;


				cs2ParticleVector3 vs = m_table[m_use_size - 1].pos - m_table[m_use_size - 2].pos;
				float ls = vs.length();
				vs /= ls;
				vs *= smooth;
				m_table[m_use_size - 1].speed = vs;
			}

			m_end_frame = end_frame;
		}

		/// <summary>
		/// The frame is clamped to 0..end frame and mapped linearly onto the path length. With
		/// segment lengths 5 and 5, end frame 20 and frame 15, ds is 7.5; the loop passes the first
		/// segment (tmp_dist 5) and stops at idx 2, so tt = (7.5−5)/5 = 0.5 between points 1 and 2.
		/// </summary>
		public cs2ParticleVector3 getPosition(float frame)
		{
			if (m_use_size < 2)
			{
				return m_table[0].pos;
			}


			// frame から位置を返す
			if (frame <= 0.0f)
			{
				return m_table[0].pos;
			}


			float frame2 = frame;
			if (frame >= m_end_frame)
			{
				frame2 = m_end_frame;
			}


			// 現在の距離を求める
			float ds = frame2 / m_end_frame * m_distance;
			float tmp_dist = 0.0f;
			int idx = 0;


			for (idx = 1; idx < m_use_size; ++idx)
			{
				if (tmp_dist + m_table[idx].distance > ds)
				{
					break;
				}
				tmp_dist += m_table[idx].distance;
			}

			cs2ParticleVector3 v;
			v = new cs2ParticleVector3();

			// The loop runs past the end only when ds reaches the total length, and then the last
			// point is returned unchanged.
			if (idx == m_use_size)
			{
				// 線の終点より伸びたとき
				v.x = m_table[idx - 1].pos.x;
				v.y = m_table[idx - 1].pos.y;
				v.z = m_table[idx - 1].pos.z;


				return v;
			}


			// 線の絶対位置を求める
			float tt = ds - tmp_dist;
			tt /= m_table[idx].distance;


			// tt に対する現在のvの位置を求める
			cs2ParticleMatrix3 pm =
				new cs2ParticleMatrix3(
					m_table[idx - 1].pos.x,
					m_table[idx].pos.x,
					m_table[idx - 1].speed.x,
					m_table[idx].speed.x,
					m_table[idx - 1].pos.y,
					m_table[idx].pos.y,
					m_table[idx - 1].speed.y,
					m_table[idx].speed.y,
					m_table[idx - 1].pos.z,
					m_table[idx].pos.z,
					m_table[idx - 1].speed.z,
					m_table[idx].speed.z,
					0.0f, 0.0f, 0.0f, 1.0f)
					* H;
			cs2ParticleVector3 tv =
				new cs2ParticleVector3(
					tt * tt * tt,
					tt * tt,
					tt);


			v = pm.transform(tv);
			return v;
		}

		/// <summary>
		/// Old slot contents stay but are ignored, except that getPosition with fewer than two
		/// points still returns slot 0's stored position.
		/// </summary>
		public void reset()
		{
			m_end_frame = 0.0f;
			m_use_size = 0;
			m_distance = 0.0f;

			m_table_size = TABLE_SIZE;
		}

		public float getEndframe()
		{
			return m_end_frame;
		}

		public float getDistance()
		{
			return m_distance;
		}

	}
}

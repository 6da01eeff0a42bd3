using System;
using System.IO;
using DalraDor.Config;
using DalraDor.File;
using DalraDor.Motion;
using DalraDor.Particle.Cs2Particle;
using DalraDor.Status;
using Xunit;

namespace DalraDor.Tests.Runtime.Motion
{
	public class MotionTests
	{
		public MotionTests() => MotionTable.Instance.Initialize();

		static void Frames(CsObject obj, int count)
		{
			for (int i = 0; i < count; i++) obj.UpdateMotion(1f / 60);
		}

		// Motion text goes by name through the plane table; the first frame samples time 0, each motion adds onto the snapshot, and all end where they should.
		[Fact]
		public void FadeMoveAndQuakeRunFrameByFrameToTheirEnd()
		{
			var plane = new CsPlaneBase();
			Assert.True(plane.SetMotion("fade 60 0 255") && plane.SetMotion("move 30 100 50") && plane.SetMotion("quake 6,5,0 6,-5,0"));

			Frames(plane, 8);
			// t = 7/60: alpha 29.75 truncated, move at 7/30, quake in its second step (-5).
			Assert.Equal(29, plane.Status.Color.a);
			Assert.Equal(100 * 7f / 30 - 5, plane.Status.Position.x, 3);
			Assert.Equal(50 * 7f / 30, plane.Status.Position.y, 3);
			Assert.False(plane.IsTerminateMotion);

			Frames(plane, 62);
			Assert.Equal((255, 100f, 50f, 0f), (plane.Status.Color.a, plane.Status.Position.x, plane.Status.Position.y, plane.Status.Position.z));
			Assert.Empty(plane.GetMotionList());
			Assert.True(plane.IsTerminateMotion);
			Assert.False(plane.UpdateMotion(1f / 60));
		}

		// A spline through knots of a cubic follows that cubic: the end conditions fit the third differences at each end.
		[Fact]
		public void SplineThroughCubicKnotsFollowsTheCubic()
		{
			var plane = new CsPlaneBase();
			Assert.True(plane.SetMotion("spline 10,10 10,80 10,270 10,640"));
			Frames(plane, 6);
			// t = 5 frames is half a knot step: 10 * 0.5^3.
			Assert.Equal(1.25f, plane.Status.Position.x, 2);
		}

		// A looping fade with a delay starts each cycle from its start alpha again.
		[Fact]
		public void LoopingFadeWithDelayRestartsEachCycle()
		{
			var plane = new CsPlaneBase();
			Assert.True(plane.SetMotion("mcfade 20 0 200 10"));
			// t = 32 frames is 2 frames into the second 30-frame cycle: a fifth of the way up.
			Frames(plane, 33);
			Assert.Equal(40, plane.Status.Color.a);
		}

		// An unknown name, or no name at all, makes no motion and leaves the status alone.
		[Fact]
		public void UnknownOrMissingMotionNameSetsNothing()
		{
			var plane = new CsPlaneBase();
			Assert.False(plane.SetMotion("wobble 60 1 2"));
			Assert.False(plane.SetMotion(" "));
			Assert.Empty(plane.GetMotionList());
			Assert.False(plane.UpdateMotion(1f / 60));
			Assert.Null(MotionTable.Instance.CreateSoundMotion(new SoundStatusSet(), new[] { "move", "60" }));
		}

		// "pri" is the one name the tables take differently: an image counts 500 - value, a plane (value - 65000) / 100.
		[Fact]
		public void PriorityNameFollowsImageOrPlaneScale()
		{
			var image = new CommonVisualStatusSet();
			var plane = new CommonVisualStatusSet();
			Assert.IsType<Motion_imgpri>(MotionTable.Instance.CreateGraphicMotion(image, new[] { "pri", "100" }));
			Assert.IsType<Motion_pri>(MotionTable.Instance.CreatePlaneMotion(plane, new[] { "pri", "60000" }));
			Assert.Equal((400f, -50f), (image.Now.Anchor.z, plane.Now.Anchor.z));
		}

		// A particle effect on four particles, stepped one frame per Exec as Cs2Particle steps it.
		static Cs2ParticleBase.PARTICLE[] Effect(Cs2ParticleBase effect, float[] param, int frames)
		{
			effect.lpParticle = new Cs2ParticleBase.PARTICLE[4];
			for (int i = 0; i < 4; i++) effect.lpParticle[i] = new Cs2ParticleBase.PARTICLE { p = new Cs2ParticleBase.VERTEX[4] };
			effect.Init(new Cs2ParticleBase.INITPARAM { count = 4, width = 16, height = 16, param = param });
			var exec = new Cs2ParticleBase.EXECPARAM { count = 4, width = 16, height = 16, param = param };
			for (int f = 0; f < frames; f++) effect.Exec(exec, f, f + 1);
			return effect.lpParticle;
		}

		// Glowing specks (s_040101), all starting at once, fade in, hold and fade out over 10 frames each, then start again.
		[Fact]
		public void SpecksStartAgainAfterFadingOut()
		{
			var specks = Effect(new s_040101(), new float[] { 0, 100, 100, 100, 200, 100, 300, 300, 100, 300, 200, 300, 300, 100, 20, 10, 10, 10, 1, 0 }, 40);
			// A cycle takes 35 frames: frame 40 is 5 frames into the second fade-in, at 5/10 of 128.
			Assert.All(specks, s => Assert.Equal(64, s.p[0].col.a));
		}

		// Haze (s_040102) with no spread drifts from its start point toward its end point, 0.5 to 1 times the distance.
		[Fact]
		public void HazeDriftsFromItsStartTowardItsEnd()
		{
			var haze = Effect(new s_040102(), new float[] { 500, 300, 700, 300, 500, 0, 10, 10, 10, 0 }, 31);
			// Frame 30 ends the first particle's 30-frame path.
			Assert.InRange(haze[0].pos.x, 600f, 700f);
			Assert.Equal(300f, haze[0].pos.y, 3);
		}

		// A cosine scale pulse given in percent of the current scale swings between those scales, not on top of them.
		[Fact]
		public void CosineScalePulseSwingsBetweenItsPercentRange()
		{
			var plane = new CsPlaneBase();
			Assert.True(plane.SetMotion("mcscalecos 60 60 0 80% 80% 100% 120% 120% 100%"));
			Frames(plane, 1);
			Assert.Equal(0.8f, plane.Status.Scale.x, 3);
			Frames(plane, 30);
			Assert.Equal(1.2f, plane.Status.Scale.y, 3);
		}

		// A depth move, an orbit and a looping spline on a 2D status go on after a save and load as if never stopped.
		[Theory]
		[InlineData("amove1 60 0 0 500")]
		[InlineData("archt 60 0 90 100 0 100")]
		[InlineData("mcspline 20,0,0,0 20,0,0,500 20,0,0,0")]
		public void SavedMotionOn2DStatusGoesOnAsUnsaved(string text)
		{
			ConfigData.Instance.SystemSetting ??= new SystemSetting();
			var unsaved = new CsCamera();
			var saved = new CsCamera();
			CameraManager.Instance["cam 92"] = saved;
			try
			{
				foreach (var cam in new[] { unsaved, saved })
				{
					cam.VisualStatusSet.IsPosition3D = false;
					cam.Status.Anchor = new UnityEngine.Vector3(10, 20, 30);
					Assert.True(cam.SetMotion(text));
					Frames(cam, 11);
				}
				var buffer = new SaveBuffer();
				saved.OnSaveData(buffer);
				Assert.True(saved.OnLoadData(buffer) && saved.OnAfterLoad());
				Frames(unsaved, 1);
				Frames(saved, 1);
				Assert.Equal((unsaved.Status.Scale, unsaved.Status.Anchor), (saved.Status.Scale, saved.Status.Anchor));
			}
			finally
			{
				CameraManager.Instance.Remove("cam 92");
				unsaved.Dispose();
				saved.Dispose();
			}
		}

		// A move half done is saved with its object and goes on after loading from the same point, bound to the new object by key.
		[Fact]
		public void RunningMotionIsSavedAndLoadedBack()
		{
			ConfigData.Instance.SystemSetting ??= new SystemSetting();
			var mgr = SaveLoadManager.Instance;
			var type = "motion" + Guid.NewGuid().ToString("N");
			var path = Path.Combine(Path.GetTempPath(), type, "save.dat");
			mgr.AddSaveType(type);
			var saved = new CsCamera();
			CameraManager.Instance["cam 91"] = saved;
			var loaded = new CsCamera();
			try
			{
				saved.SetMotion("move 60 120 0");
				Frames(saved, 31);
				Assert.Equal(60f, saved.Status.Position.x, 3);
				mgr.AddSaveObject(type, "cam", saved);
				Assert.True(mgr.Save(type, path));

				CameraManager.Instance["cam 91"] = loaded;
				mgr.RemoveSaveObject(type, "cam");
				mgr.AddSaveObject(type, "cam", loaded);
				Assert.True(mgr.Load(type, path));

				Assert.IsType<Motion_move>(Assert.Single(loaded.GetMotionList()));
				Assert.Equal(60f, loaded.Status.Position.x, 3);
				Frames(loaded, 1);
				Assert.Equal(62f, loaded.Status.Position.x, 3);
				Frames(loaded, 40);
				Assert.Equal(120f, loaded.Status.Position.x, 3);
				Assert.Empty(loaded.GetMotionList());
				Assert.Equal(60f, saved.Status.Position.x, 3);
			}
			finally
			{
				mgr.RemoveSaveObject(type, "cam");
				CameraManager.Instance.Remove("cam 91");
				saved.Dispose();
				loaded.Dispose();
				Directory.Delete(Path.GetDirectoryName(path), true);
			}
		}
	}
}

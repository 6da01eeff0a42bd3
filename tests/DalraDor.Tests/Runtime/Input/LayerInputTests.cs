/*
 * Tests a LayerInput bound from keyset assigns, frame by frame, through its down, press,
 * long-press, up and idle states, and checks that a System layer at priority 0 takes Enter before
 * a UserInterface layer at 5 mapping it. Each frame runs the player loop, then the
 * LayerInputManager's update.
 */
using System;
using System.Collections.Generic;
using DalraDor.Input;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace DalraDor.Tests.Runtime.Input
{
	public class LayerInputTests : IDisposable
	{
		/// <summary>
		/// Every layer a test makes, so Dispose can end each one.
		/// </summary>
		readonly List<LayerInput> layers = new List<LayerInput>();

		public LayerInputTests()
		{
			PlayerLoop.Reset();  // frames here run no object an earlier test left
			Screen.SetResolution(1280, 720, false);
			SystemData.Instance.ScreenResolution = new Vector2(1280, 720);
		}

		static void Frame()
		{
			PlayerLoop.RunFrame(0.4f);
			LayerInputManager.Instance.Update();
		}

		LayerInput Layer(InputLayerType type, int priority)
		{
			var layer = new LayerInput(type, priority);
			layers.Add(layer);
			return layer;
		}

		public void Dispose()
		{
			layers.ForEach(x => x.Dispose());
			Keyboard.current.Release(Key.Z);
			Keyboard.current.Release(Key.Enter);
			// This frame runs after the releases, so the next test's layers start with no key
			// down.
			Frame();
		}

		[Fact]
		public void KeysetAssignIsSeenPressedHeldAndReleasedThroughTheLayer()
		{
			var table = InputTableTests.LoadKeyset("table:\n  - key: Decide\n    assign: [Key.Z]\n");

			// Bound as Cs2InputManager.Start binds them.
			var layer = Layer(InputLayerType.UserInterface, 5);
			foreach (var pair in table.KeyAssigns)
				layer.Assign((int)pair.Key, pair.Value);
			var decide = layer[(int)InputTable.KEY.Decide];
			Keyboard.current.Press(Key.Z);
			Frame();
			Assert.True(decide.Down());
			Frame();
			// On the second held frame the key is pressed but no longer down, and its long-press
			// time is still zero; it grows only from the third frame.
			Assert.Equal((true, false, 0f), (decide.Press(), decide.Down(), decide.LongPressTime));
			Frame();
			Assert.True(decide.Press() && decide.LongPressTime > 0);
			Keyboard.current.Release(Key.Z);
			Frame();
			Assert.True(decide.Up());
			Frame();
			Assert.Equal(InputButtonState.None, decide.ButtonState);
		}

		[Fact]
		public void UpperLayerTakesTheInput()
		{
			var upper = Layer(InputLayerType.System, 0);
			var lower = Layer(InputLayerType.UserInterface, 5);
			upper.AddKey(Key.Enter);
			lower.Assign(1, Key.Enter);
			Keyboard.current.Press(Key.Enter);
			Frame();
			Assert.Equal((true, false), (upper[Key.Enter].Down(), lower[1].Now()));
		}
	}
}

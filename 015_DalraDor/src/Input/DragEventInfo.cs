/*
 * Tracks one drag gesture per DragButtonID and reports its phases to subscribers. Callers drive it
 * with StartEvent, then MoveEvent each frame, then EndEvent. Each of these mutates one shared
 * DragEventArgs and passes that same instance to DragEvent, so a handler that keeps it will see
 * later changes. Type runs Start, Move, End, then back to None.
 */
using System;

using UnityEngine;

namespace DalraDor.Input
{
	public class DragEventInfo
	{
		public DragButtonID ID{ get; private set; }
		public DragEventArgs eventArgs{ get; private set; }

		public event EventHandler<DragEventArgs> DragEvent;

		public bool IsDragging
		{
			get{ return eventArgs.IsDragging; }
		}

		public DragEventInfo(DragButtonID dragButtonID)
		{
			ID = dragButtonID;
			eventArgs = new DragEventArgs(dragButtonID);
		}

		public void StartEvent(Vector2 position)
		{
			eventArgs.SetStart(position);
			this.DragEvent(this, eventArgs);
			// Switching to Move right after the Start notification keeps IsDragging true between
			// frames without firing a second event.
			eventArgs.SetMove(position);
		}

		public void MoveEvent(Vector2 position)
		{
			// Handlers hear only real movement, but DragFrameCount rises on every call, so it
			// counts held frames rather than moves.
			if(eventArgs.NowPosition != position)
			{
				eventArgs.SetMove(position);
				this.DragEvent(this, eventArgs);
			}
			eventArgs.CountUpFrame();
		}

		public void EndEvent()
		{
			eventArgs.SetEnd();
			this.DragEvent(this, eventArgs);
			eventArgs.SetNone();
		}

	}

	public class DragEventArgs : EventArgs
	{
		public enum EventType
		{
			None,
			Start,
			Move,
			End,
		}

		public DragButtonID ID{ get; private set; }

		public EventType Type{ get; private set; }
		public Vector2 StartPosition{ get; private set; }
		public Vector2 NowPosition{ get; private set; }
		/// <summary>
		/// A start of (10,20) and a current point of (15,18) gives (5,-2).
		/// </summary>
		public Vector2 DeltaPosition { get { return NowPosition - StartPosition; } }
		public int DragFrameCount{ get; private set; }

		public bool IsDragging
		{
			get
			{
				switch(Type)
				{
					case EventType.Start:
					case EventType.Move:
						return true;
				}
				return false;
			}
		}

		public DragEventArgs(DragButtonID id)
		{
			ID = id;
			Type = EventType.None;
		}


		public void SetStart(Vector2 position)
		{
			StartPosition = position;
			NowPosition = position;
			DragFrameCount = 0;
			Type = EventType.Start;
		}

		public void SetMove(Vector2 position)
		{
			NowPosition = position;
			Type = EventType.Move;
		}

		public void SetEnd()
		{
			Type = EventType.End;
		}

		public void SetNone()
		{
			Type = EventType.None;
		}

		public void CountUpFrame()
		{
			DragFrameCount += 1;
		}
	}
}

/*
 * Imitates Unity's yield instructions and async requests; Engine reads their fields to decide when
 * a waiting coroutine goes on.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	// Waits while keepWaiting is true; checked when yielded and then once a frame.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float until = -1;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (until < 0) until = Time.realtimeSinceStartup + waitTime;
				bool wait = Time.realtimeSinceStartup < until;
				if (!wait) until = -1;
				return wait;
			}
		}
		public override void Reset() { until = -1; }
	}
	// A running coroutine: a stack of nested enumerators and what the top one waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int frame;
		internal float until;
		internal bool done;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			this.owner = owner; this.routine = routine; this.method = method;
			stack.Push(routine);
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		event Action<AsyncOperation> m_Completed;
		internal int frame = Time.frameCount;
		internal Action activate;

		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
		// Like the engine, a handler added after completion is called at once.
		public event Action<AsyncOperation> completed
		{
			add { if (isDone) value(this); else m_Completed += value; }
			remove { m_Completed -= value; }
		}
		internal void Complete()
		{
			isDone = true;
			progress = 1f;
			if (m_Completed != null) m_Completed(this);
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset { get { return m_Asset; } }
		/// <summary>
		/// Completes in its constructor, so isDone and asset are set at once, unlike Unity, where
		/// the request finishes on a later frame.
		/// </summary>
		internal ResourceRequest(Object asset) { m_Asset = asset; Complete(); }
	}
	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
		internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; Complete(); }
	}
	public class AssetBundleRequest : ResourceRequest
	{
		public Object[] allAssets { get; internal set; }
		internal AssetBundleRequest(Object asset, Object[] all) : base(asset) { allAssets = all; }
	}
}

// A small working replacement for DOTween (not the real library), written from its calls in TownManager.cs.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>
	/// Only two eases exist in this stub; DOTween offers many more.
	/// </summary>
	public enum Ease { Linear, OutCubic }

	public class Tween
	{
		public float duration;
		internal float elapsed;
		internal bool started, done;
		internal TweenCallback begin;
		internal System.Action<float> update;
		/// <summary>
		/// A tween that never gets SetEase runs linearly in this stub, unlike DOTween, whose
		/// default ease is OutQuad.
		/// </summary>
		internal Ease ease;

		// plays the tween up to time seconds after its start
		internal virtual void Goto(float time)
		{
			if (done)
				return;
			if (!started)
			{
				started = true;
				begin?.Invoke();
			}
			float t = duration > 0 ? Mathf.Clamp01(time / duration) : 1;
			if (ease == Ease.OutCubic)
				t = 1 - (1 - t) * (1 - t) * (1 - t);
			update?.Invoke(t);
			done = time >= duration;
		}
	}

	public class Tweener : Tween
	{
		public Tweener SetEase(Ease ease)
		{
			this.ease = ease;
			return this;
		}
	}

	public class Sequence : Tween
	{
		List<(float at, Tween tween)> entries = new List<(float, Tween)>();

		public Sequence Insert(float at, Tween tween)
		{
			DOTween.playing.Remove(tween);
			entries.Add((at, tween));
			duration = System.MathF.Max(duration, at + tween.duration);
			return this;
		}
		public Sequence Append(Tween tween) => Insert(duration, tween);
		public Sequence AppendCallback(TweenCallback callback) => Append(new Tween { begin = callback });
		public Sequence AppendInterval(float interval) => Append(new Tween { duration = interval });

		internal override void Goto(float time)
		{
			foreach ((float at, Tween tween) in entries)
				if (time >= at)
					tween.Goto(time - at);
			done = time >= duration;
		}
	}

	public class DOTween : MonoBehaviour
	{
		internal static List<Tween> playing = new List<Tween>();
		static DOTween runner;

		public static Sequence Sequence() => Play(new Sequence());

		// a tween on its own starts at once, advanced each frame by the runner in the scene
		internal static T Play<T>(T tween) where T : Tween
		{
			if (!runner)
				runner = new GameObject("[DOTween]").AddComponent<DOTween>();
			playing.Add(tween);
			return tween;
		}

		void Update()
		{
			foreach (Tween tween in playing.ToArray())
			{
				tween.elapsed += Time.deltaTime;
				tween.Goto(tween.elapsed);
				if (tween.done)
					playing.Remove(tween);
			}
		}

		void OnDestroy() => playing.Clear();
	}

	public static class ShortcutExtensions
	{
		static Tweener To(System.Func<Vector3> get, System.Action<Vector3> set, Vector3 end, float duration)
		{
			Vector3 start = Vector3.zero;
			return DOTween.Play(new Tweener { duration = duration, begin = () => start = get(), update = t => set(Vector3.Lerp(start, end, t)) });
		}

		public static Tweener DOMove(this Transform transform, Vector3 end, float duration) =>
			To(() => transform.position, v => transform.position = v, end, duration);
		public static Tweener DOMoveY(this Transform transform, float end, float duration) =>
			To(() => Vector3.up * transform.position.y, v => transform.position = new Vector3(transform.position.x, v.y, transform.position.z), Vector3.up * end, duration);
		public static Tweener DOScale(this Transform transform, float end, float duration) =>
			To(() => transform.localScale, v => transform.localScale = v, Vector3.one * end, duration);
		public static Tweener DOFade(this AudioSource audio, float end, float duration) =>
			To(() => Vector3.one * audio.volume, v => audio.volume = v.x, Vector3.one * end, duration);
	}
}

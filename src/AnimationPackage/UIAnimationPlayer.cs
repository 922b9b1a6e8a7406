/*
 * Animates this object's scale, position, rotation or alpha on two independent coroutine channels,
 * primary and secondary, each configured by inspector fields or by an AnimationPreset. Awake
 * caches the components and captures the base transform and alpha. Playing a channel builds a
 * settings snapshot, stops that channel's running coroutine and starts a new one. The new
 * coroutine applies the start state, waits out the delay, runs a forward pass (plus a reverse pass
 * for ping-pong), repeats while looping, then clears its handle and raises its completion event.
 * OnDisable stops both channels and can restore the captured base. Both channels write the same
 * properties.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AnimationPackage
{
	public class UIAnimationPlayer : MonoBehaviour
	{
		[Header("Preset")]
		[SerializeField] private AnimationPreset preset;
		/// <summary>
		/// When true and a preset is set, the preset supplies most values. Delay still wins here if
		/// above 0, loop and pingPong are OR-ed with the preset's, and speedMultiplier always comes
		/// from this component.
		/// </summary>
		[SerializeField] private bool usePresetValues = true;

		[Header("Trigger")]
		[SerializeField] private bool playOnEnable = true;
		[SerializeField, Min(0f)] private float delay = 0f;
		/// <summary>
		/// A looping run never leaves its do-while, so onAnimationComplete fires only when loop is
		/// off.
		/// </summary>
		[SerializeField] private bool loop = false;
		[SerializeField] private bool pingPong = false;

		[Header("Core")]
		[SerializeField] private AnimationKind kind = AnimationKind.FadeIn;
		[SerializeField] private AnimationEasing easing = AnimationEasing.EaseInOut;
		[SerializeField, Min(0.01f)] private float duration = 0.35f;
		/// <summary>
		/// Unscaled time keeps animations running when Time.timeScale is 0. The secondary channel
		/// also uses this field when it runs without a preset.
		/// </summary>
		[SerializeField] private bool useUnscaledTime = true;
		/// <summary>
		/// Divides the duration. For example, 0.35 s at a multiplier of 2 runs for 0.175 s.
		/// </summary>
		[SerializeField, Min(0.05f)] private float speedMultiplier = 1f;
		/// <summary>
		/// When true, rotate, slide, float and shake offsets are measured from the captured base
		/// rather than the current transform, so replays do not accumulate offsets.
		/// </summary>
		[SerializeField] private bool useInitialTransformAsBase = true;
		[SerializeField] private bool resetToBaseOnDisable = true;

		[Header("Alpha")]
		[SerializeField, Range(0f, 1f)] private float fromAlpha = 0f;
		[SerializeField, Range(0f, 1f)] private float toAlpha = 1f;

		[Header("Vector")]
		[SerializeField] private Vector3 fromVector = Vector3.zero;
		/// <summary>
		/// Read per kind: absolute scale for scale kinds, a position offset for slide and float,
		/// and Euler degrees added to the base rotation for Rotate.
		/// </summary>
		[SerializeField] private Vector3 toVector = Vector3.one;

		[Header("Extra")]
		[SerializeField, Range(1f, 2f)] private float popOvershoot = 1.12f;
		[SerializeField, Min(0f)] private float shakeMagnitude = 12f;

		[Header("Primary Callback")]
		public UnityEvent onAnimationComplete = new UnityEvent();

		/// <summary>
		/// Handle of the running primary coroutine, or null when none is running. Stop clears it,
		/// and so does the routine itself when it ends.
		/// </summary>
		private Coroutine _activeRoutine;
		private Coroutine _activeRoutine2;
		private CanvasGroup _canvasGroup;
		private Graphic _graphic;
		private SpriteRenderer _spriteRenderer;
		private Transform _cachedTransform;
		private RectTransform _rectTransform;

		/// <summary>
		/// Base state captured by CaptureCurrentAsBase; the _has flags record which parts have been
		/// captured.
		/// </summary>
		private Vector3 _initialLocalScale;
		private Vector3 _initialLocalPosition;
		private Vector2 _initialAnchoredPosition;
		private Vector3 _initialLocalEulerAngles;
		private float _initialAlpha = 1f;
		private bool _hasInitialTransform;
		private bool _hasInitialAnchoredPosition;
		private bool _hasInitialAlpha;

		private void Awake()
		{
			_cachedTransform = transform;
			_rectTransform = GetComponent<RectTransform>();
			_canvasGroup = GetComponent<CanvasGroup>();
			_graphic = GetComponent<Graphic>();
			_spriteRenderer = GetComponent<SpriteRenderer>();
			// Captured before OnEnable can play, so the base is the state the object had before
			// any animation touched it.
			CaptureCurrentAsBase();
		}

		private void OnEnable()
		{
			if (playOnEnable)
			{
				Play();
			}
		}

		private void OnDisable()
		{
			// Stopping clears both handles without firing completion events, and the reset returns
			// the object to its base so the next enable starts from it.
			Stop();
			StopSecondary();

			if (resetToBaseOnDisable)
			{
				ResetToBaseTransform();
			}
		}

		public void Play()
		{
			// Captures the base if it was never captured.
			if (!_hasInitialTransform)
			{
				CaptureCurrentAsBase();
			}

			// Stops the previous run first so that only one primary coroutine writes at a time.
			Stop();
			_activeRoutine = StartCoroutine(PlayRoutine(BuildSettings(preset)));
		}

		public void StartAnimation()
		{
			Play();
		}

		/// <summary>
		/// A null preset falls back to Play. The override preset is only used when usePresetValues
		/// is true; otherwise the inspector fields drive the run. Unlike Play, this path does not
		/// capture a missing base.
		/// </summary>
		public void PlayWithPreset(AnimationPreset overridePreset)
		{
			if (overridePreset == null)
			{
				Play();
				return;
			}

			Stop();
			_activeRoutine = StartCoroutine(PlayRoutine(BuildSettings(overridePreset)));
		}

		/// <summary>
		/// Leaves properties at their current, possibly mid-animation, values and raises no
		/// completion event.
		/// </summary>
		public void Stop()
		{
			if (_activeRoutine != null)
			{
				StopCoroutine(_activeRoutine);
				_activeRoutine = null;
			}
		}

		public void StopAnimation()
		{
			Stop();
		}

		[Header("── Secondary Preset ──────────────────────")]
		[SerializeField] private AnimationPreset preset2;
		[SerializeField] private bool usePresetValues2 = true;

		[SerializeField, Min(0f)] private float delay2 = 0f;
		[SerializeField] private bool loop2 = false;
		[SerializeField] private bool pingPong2 = false;

		[Header("Secondary Core")]
		[SerializeField] private AnimationKind kind2 = AnimationKind.FadeOut;
		[SerializeField] private AnimationEasing easing2 = AnimationEasing.EaseInOut;
		[SerializeField, Min(0.01f)] private float duration2 = 0.35f;
		[SerializeField, Min(0.05f)] private float speedMultiplier2 = 1f;

		[Header("Secondary Alpha")]
		[SerializeField, Range(0f, 1f)] private float fromAlpha2 = 1f;
		[SerializeField, Range(0f, 1f)] private float toAlpha2 = 0f;

		[Header("Secondary Vector")]
		[SerializeField] private Vector3 fromVector2 = Vector3.one;
		[SerializeField] private Vector3 toVector2 = Vector3.zero;

		[Header("Secondary Extra")]
		[SerializeField, Range(1f, 2f)] private float popOvershoot2 = 1.12f;
		[SerializeField, Min(0f)] private float shakeMagnitude2 = 12f;

		[Header("Secondary Callback")]
		public UnityEvent onSecondaryAnimationComplete = new UnityEvent();

		/// <summary>
		/// Uses its own handle, so it can run alongside the primary channel.
		/// </summary>
		public void PlaySecondary()
		{
			if (!_hasInitialTransform)
			{
				CaptureCurrentAsBase();
			}

			StopSecondary();
			_activeRoutine2 = StartCoroutine(PlayRoutineSecondary(BuildSecondarySettings()));
		}

		public void StopSecondary()
		{
			if (_activeRoutine2 != null)
			{
				StopCoroutine(_activeRoutine2);
				_activeRoutine2 = null;
			}
		}

		/// <summary>
		/// Public so callers can re-base after moving the object. Missing cached references are
		/// fetched here, so it also works if called before Awake has cached them.
		/// </summary>
		public void CaptureCurrentAsBase()
		{
			if (_cachedTransform == null)
			{
				_cachedTransform = transform;
			}

			if (_rectTransform == null)
			{
				_rectTransform = GetComponent<RectTransform>();
			}

			_initialLocalScale = _cachedTransform.localScale;
			_initialLocalPosition = _cachedTransform.localPosition;

			// An anchored position is captured only for RectTransform objects, and its flag
			// decides which position is restored.
			if (_rectTransform != null)
			{
				_initialAnchoredPosition = _rectTransform.anchoredPosition;
				_hasInitialAnchoredPosition = true;
			}

			_initialLocalEulerAngles = _cachedTransform.localEulerAngles;
			_initialAlpha = ReadAlpha();
			_hasInitialAlpha = true;
			_hasInitialTransform = true;
		}

		/// <summary>
		/// Does nothing until a base has been captured. UI objects get their anchored position
		/// back; other objects get their local position back.
		/// </summary>
		public void ResetToBaseTransform()
		{
			if (!_hasInitialTransform)
			{
				return;
			}

			_cachedTransform.localScale = _initialLocalScale;
			_cachedTransform.localEulerAngles = _initialLocalEulerAngles;

			if (_rectTransform != null && _hasInitialAnchoredPosition)
			{
				_rectTransform.anchoredPosition = _initialAnchoredPosition;
			}
			else
			{
				_cachedTransform.localPosition = _initialLocalPosition;
			}

			if (_hasInitialAlpha)
			{
				WriteAlpha(_initialAlpha);
			}
		}

		/// <summary>
		/// Base values are fixed once per run, so every loop pass uses the same base.
		/// </summary>
		private IEnumerator PlayRoutine(AnimationRuntimeSettings s)
		{
			bool useBase = useInitialTransformAsBase && _hasInitialTransform;
			Vector3 baseScale = useBase ? _initialLocalScale : _cachedTransform.localScale;
			Vector3 basePosition = useBase ? _initialLocalPosition : _cachedTransform.localPosition;
			Vector3 baseRotation = useBase ? _initialLocalEulerAngles : _cachedTransform.localEulerAngles;
			Vector2 baseAnchored = useBase && _hasInitialAnchoredPosition ? _initialAnchoredPosition : (_rectTransform != null ? _rectTransform.anchoredPosition : Vector2.zero);

			// Snaps to the start state before the delay, so a FadeIn, for example, sits at
			// fromAlpha instead of showing the object during the wait.
			ApplyStep(s, 0f, baseScale, basePosition, baseRotation, baseAnchored);

			if (s.delay > 0f)
			{
				yield return WaitFor(s.delay, s.useUnscaledTime);
			}

			do
			{
				yield return RunSingle(s, false, baseScale, basePosition, baseRotation, baseAnchored);
				if (s.pingPong)
				{
					yield return RunSingle(s, true, baseScale, basePosition, baseRotation, baseAnchored);
				}
			}
			while (s.loop);

			// Cleared before the event is invoked, so a listener that calls Play again keeps the
			// new handle instead of having it nulled afterwards.
			_activeRoutine = null;
			onAnimationComplete?.Invoke();
		}

		/// <summary>
		/// Same steps as PlayRoutine, but on the secondary handle and event.
		/// </summary>
		private IEnumerator PlayRoutineSecondary(AnimationRuntimeSettings s)
		{
			bool useBase = useInitialTransformAsBase && _hasInitialTransform;
			Vector3 baseScale = useBase ? _initialLocalScale : _cachedTransform.localScale;
			Vector3 basePosition = useBase ? _initialLocalPosition : _cachedTransform.localPosition;
			Vector3 baseRotation = useBase ? _initialLocalEulerAngles : _cachedTransform.localEulerAngles;
			Vector2 baseAnchored = useBase && _hasInitialAnchoredPosition ? _initialAnchoredPosition : (_rectTransform != null ? _rectTransform.anchoredPosition : Vector2.zero);

			ApplyStep(s, 0f, baseScale, basePosition, baseRotation, baseAnchored);

			if (s.delay > 0f)
			{
				yield return WaitFor(s.delay, s.useUnscaledTime);
			}

			do
			{
				yield return RunSingle(s, false, baseScale, basePosition, baseRotation, baseAnchored);
				if (s.pingPong)
				{
					yield return RunSingle(s, true, baseScale, basePosition, baseRotation, baseAnchored);
				}
			}
			while (s.loop);

			_activeRoutine2 = null;
			onSecondaryAnimationComplete?.Invoke();
		}

		private IEnumerator RunSingle(AnimationRuntimeSettings s, bool reverse, Vector3 baseScale, Vector3 basePosition, Vector3 baseRotation, Vector2 baseAnchored)
		{
			float elapsed = 0f;
			// Clamped on both sides. For example, 0.35 s at the minimum multiplier of 0.05 runs
			// for 7 s.
			float totalDuration = Mathf.Max(0.01f, s.duration / Mathf.Max(0.05f, s.speedMultiplier));

			while (elapsed < totalDuration)
			{
				// Time advances before the first apply, so the first frame is already past t = 0.
				elapsed += s.useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
				float normalized = Mathf.Clamp01(elapsed / totalDuration);
				float eased = EvaluateEasing(normalized, s.easing);
				// The reverse pass maps the same eased curve back from 1 to 0.
				float t = reverse ? (1f - eased) : eased;

				ApplyStep(s, t, baseScale, basePosition, baseRotation, baseAnchored);
				yield return null;
			}

			// Pins the exact end state after the loop exits.
			ApplyStep(s, reverse ? 0f : 1f, baseScale, basePosition, baseRotation, baseAnchored);
		}

		/// <summary>
		/// Writes one frame of the animation for progress t. The Lerp calls clamp t to 0..1, so the
		/// negative part of Overshoot easing (below t ≈ 0.63) holds at the from-value.
		/// </summary>
		private void ApplyStep(AnimationRuntimeSettings s, float t, Vector3 baseScale, Vector3 basePosition, Vector3 baseRotation, Vector2 baseAnchored)
		{
			AnimationKind kindLocal = s.kind;
			switch (kindLocal)
			{
			case AnimationKind.Fade:
			case AnimationKind.FadeIn:
			case AnimationKind.FadeOut:
				WriteAlpha(Mathf.Lerp(s.fromAlpha, s.toAlpha, t));
				break;
			case AnimationKind.Scale:
			case AnimationKind.ScaleIn:
			case AnimationKind.ScaleOut:
				_cachedTransform.localScale = Vector3.Lerp(s.fromVector, s.toVector, t);
				break;
			// sin(t·π) rises from 0 to 1 at t = 0.5 and back to 0, so the scale ends at
			// fromVector.
			case AnimationKind.ScalePulse:
				{
					float pulse = Mathf.Sin(t * Mathf.PI);
					_cachedTransform.localScale = Vector3.Lerp(s.fromVector, s.toVector, pulse);
					break;
				}
			case AnimationKind.PopIn:
				{
					// The first 70% grows to the overshoot size and the last 30% settles. For
					// example, with toVector 1 and an overshoot of 1.12, t = 0.85 gives b = 0.5
					// and a scale of 1.06.
					if (t < 0.7f)
					{
						float a = t / 0.7f;
						_cachedTransform.localScale = Vector3.Lerp(s.fromVector, s.toVector * s.popOvershoot, a);
					}
					else
					{
						float b = (t - 0.7f) / 0.3f;
						_cachedTransform.localScale = Vector3.Lerp(s.toVector * s.popOvershoot, s.toVector, b);
					}
					break;
				}
			case AnimationKind.SlideUp:
			case AnimationKind.SlideDown:
			case AnimationKind.SlideLeft:
			case AnimationKind.SlideRight:
				SlidePosition(basePosition, baseAnchored, s, t);
				break;
			case AnimationKind.RevealIn:
			case AnimationKind.RevealOut:
				WriteAlpha(Mathf.Lerp(s.fromAlpha, s.toAlpha, t));
				_cachedTransform.localScale = Vector3.Lerp(s.fromVector, s.toVector, t);
				break;
			case AnimationKind.Rotate:
				_cachedTransform.localEulerAngles = baseRotation + Vector3.Lerp(s.fromVector, s.toVector, t);
				break;
			case AnimationKind.Float:
				{
					// Same sine arc as the pulse, so the object drifts out and returns to its
					// base.
					Vector3 offset = Vector3.Lerp(s.fromVector, s.toVector, Mathf.Sin(t * Mathf.PI));
					if (_rectTransform != null)
					{
						_rectTransform.anchoredPosition = baseAnchored + new Vector2(offset.x, offset.y);
					}
					else
					{
						_cachedTransform.localPosition = basePosition + offset;
					}
					break;
				}
			case AnimationKind.Shake:
				{
					// A fresh random offset within ±magnitude, scaled by 1 − t. With a magnitude
					// of 12 at t = 0.5 it stays within ±6. Near t = 1 it snaps to the base.
					float damping = 1f - t;
					Vector3 shake = new Vector3(
						Random.Range(-s.shakeMagnitude, s.shakeMagnitude),
						Random.Range(-s.shakeMagnitude, s.shakeMagnitude),
						0f) * damping;

					if (_rectTransform != null)
					{
						_rectTransform.anchoredPosition = t >= 0.999f ? baseAnchored : baseAnchored + new Vector2(shake.x, shake.y);
					}
					else
					{
						_cachedTransform.localPosition = t >= 0.999f ? basePosition : basePosition + shake;
					}
					break;
				}
			default:
				// Any other kind restores the base values.
				_cachedTransform.localScale = baseScale;
				_cachedTransform.localEulerAngles = baseRotation;
				if (_rectTransform != null && _hasInitialAnchoredPosition)
				{
					_rectTransform.anchoredPosition = baseAnchored;
				}
				else
				{
					_cachedTransform.localPosition = basePosition;
				}
				break;
			}
		}

		/// <summary>
		/// The offset is added to the base. UI objects drop the z component.
		/// </summary>
		private void SlidePosition(Vector3 basePosition, Vector2 baseAnchored, AnimationRuntimeSettings s, float t)
		{
			Vector3 slideOffset = Vector3.Lerp(s.fromVector, s.toVector, t);
			if (_rectTransform != null)
			{
				_rectTransform.anchoredPosition = baseAnchored + new Vector2(slideOffset.x, slideOffset.y);
			}
			else
			{
				_cachedTransform.localPosition = basePosition + slideOffset;
			}
		}

		/// <summary>
		/// In the preset branch, useUnscaledTime comes from the preset.
		/// </summary>
		private AnimationRuntimeSettings BuildSettings(AnimationPreset src)
		{
			if (src != null && usePresetValues)
			{
				return new AnimationRuntimeSettings
				{
					kind = src.kind,
					easing = src.easing,
					duration = src.duration,
					delay = delay > 0f ? delay : src.delay,
					loop = loop || src.loop,
					pingPong = pingPong || src.pingPong,
					useUnscaledTime = src.useUnscaledTime,
					speedMultiplier = speedMultiplier,
					fromAlpha = src.fromAlpha,
					toAlpha = src.toAlpha,
					fromVector = src.fromVector,
					toVector = src.toVector,
					popOvershoot = src.popOvershoot,
					shakeMagnitude = src.shakeMagnitude
				};
			}

			return new AnimationRuntimeSettings
			{
				kind = kind,
				easing = easing,
				duration = duration,
				delay = delay,
				loop = loop,
				pingPong = pingPong,
				useUnscaledTime = useUnscaledTime,
				speedMultiplier = speedMultiplier,
				fromAlpha = fromAlpha,
				toAlpha = toAlpha,
				fromVector = fromVector,
				toVector = toVector,
				popOvershoot = popOvershoot,
				shakeMagnitude = shakeMagnitude
			};
		}

		/// <summary>
		/// There is no secondary time-scale field, so the non-preset branch reuses the primary
		/// useUnscaledTime.
		/// </summary>
		private AnimationRuntimeSettings BuildSecondarySettings()
		{
			if (preset2 != null && usePresetValues2)
			{
				return new AnimationRuntimeSettings
				{
					kind = preset2.kind,
					easing = preset2.easing,
					duration = preset2.duration,
					delay = delay2 > 0f ? delay2 : preset2.delay,
					loop = loop2 || preset2.loop,
					pingPong = pingPong2 || preset2.pingPong,
					useUnscaledTime = preset2.useUnscaledTime,
					speedMultiplier = speedMultiplier2,
					fromAlpha = preset2.fromAlpha,
					toAlpha = preset2.toAlpha,
					fromVector = preset2.fromVector,
					toVector = preset2.toVector,
					popOvershoot = preset2.popOvershoot,
					shakeMagnitude = preset2.shakeMagnitude
				};
			}

			return new AnimationRuntimeSettings
			{
				kind = kind2,
				easing = easing2,
				duration = duration2,
				delay = delay2,
				loop = loop2,
				pingPong = pingPong2,
				useUnscaledTime = useUnscaledTime,
				speedMultiplier = speedMultiplier2,
				fromAlpha = fromAlpha2,
				toAlpha = toAlpha2,
				fromVector = fromVector2,
				toVector = toVector2,
				popOvershoot = popOvershoot2,
				shakeMagnitude = shakeMagnitude2
			};
		}

		/// <summary>
		/// Maps linear progress to eased progress. EaseInOut turns 0.25 into 0.125 and 0.75 into
		/// 0.875. Overshoot dips below 0 before ending at 1. Any other value returns t unchanged.
		/// </summary>
		private float EvaluateEasing(float t, AnimationEasing e)
		{
			switch (e)
			{
			case AnimationEasing.EaseIn:
				return t * t;
			case AnimationEasing.EaseOut:
				return 1f - Mathf.Pow(1f - t, 2f);
			case AnimationEasing.EaseInOut:
				return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
			case AnimationEasing.SmoothStep:
				return Mathf.SmoothStep(0f, 1f, t);
			case AnimationEasing.Overshoot:
				const float s = 1.70158f;
				return (2.70158f * t * t * t) - (s * t * t);
			default:
				return t;
			}
		}

		private IEnumerator WaitFor(float seconds, bool unscaled)
		{
			if (unscaled)
			{
				// Polls unscaled time each frame, because WaitForSeconds counts scaled time and
				// would stall at a timeScale of 0.
				float end = Time.unscaledTime + seconds;
				while (Time.unscaledTime < end)
				{
					yield return null;
				}
				yield break;
			}

			yield return new WaitForSeconds(seconds);
		}

		/// <summary>
		/// Priority is CanvasGroup, then Graphic, then SpriteRenderer; an object with none reads as
		/// fully opaque.
		/// </summary>
		private float ReadAlpha()
		{
			if (_canvasGroup != null)
			{
				return _canvasGroup.alpha;
			}

			if (_graphic != null)
			{
				return _graphic.color.a;
			}

			if (_spriteRenderer != null)
			{
				return _spriteRenderer.color.a;
			}

			return 1f;
		}

		/// <summary>
		/// Same priority as ReadAlpha. Missing components are looked up again in case they were
		/// added later. With none present, the write has no effect.
		/// </summary>
		private void WriteAlpha(float alpha)
		{
			if (_canvasGroup == null)
			{
				_canvasGroup = GetComponent<CanvasGroup>();
			}

			if (_canvasGroup != null)
			{
				_canvasGroup.alpha = alpha;
				return;
			}

			if (_graphic == null)
			{
				_graphic = GetComponent<Graphic>();
			}

			if (_graphic != null)
			{
				Color c = _graphic.color;
				c.a = alpha;
				_graphic.color = c;
				return;
			}

			if (_spriteRenderer == null)
			{
				_spriteRenderer = GetComponent<SpriteRenderer>();
			}

			if (_spriteRenderer != null)
			{
				Color c = _spriteRenderer.color;
				c.a = alpha;
				_spriteRenderer.color = c;
			}
		}

		/// <summary>
		/// A snapshot taken at play time, so inspector changes during a run do not affect it.
		/// </summary>
		private struct AnimationRuntimeSettings
		{
			public AnimationKind kind;
			public AnimationEasing easing;
			public float duration;
			public float delay;
			public bool loop;
			public bool pingPong;
			public bool useUnscaledTime;
			public float speedMultiplier;
			public float fromAlpha;
			public float toAlpha;
			public Vector3 fromVector;
			public Vector3 toVector;
			public float popOvershoot;
			public float shakeMagnitude;
		}
	}
}

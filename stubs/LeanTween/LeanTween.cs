// Stands in for the LeanTween tweening plug-in (LeanTween, LTDescr, LeanTweenType), stepped each frame by the engine loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType
{
    linear, easeOutQuad, easeInCubic, easeOutCubic, easeOutSine,
    easeInCirc, easeOutCirc, easeInOutBounce, easeInBack, easeOutBack
}

/// <summary>
/// Tweens run in game time (Time.time) from the frame they are made; each frame they apply the eased value and call
/// onUpdate, and at the end onComplete. A tween whose GameObject was destroyed stops without callbacks.
/// </summary>
public class LeanTween
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static readonly Action hook = Update;

    private static LTDescr Push(GameObject target, bool hasTarget, float time)
    {
        // Tweens are stepped by a hook on the host's frame loop, not by LeanTween's own hidden
        // GameObject. If that hook is missing, as after a loop reset, any tweens left from before
        // are dropped before the hook is added again.
        if (!EngineLoop.FrameHooks.Contains(hook)) {
            tweens.Clear();
            EngineLoop.FrameHooks.Add(hook);
        }
        var d = new LTDescr(target, hasTarget, time);
        tweens.Add(d);
        return d;
    }

    private static void Update()
    {
        foreach (var d in tweens.ToArray()) {
            if (d.removed) {
                continue;
            }
            if (d.hasTarget && d.target == null) {
                Remove(d);
                continue;
            }
            if (d.Step()) {
                Remove(d);
                d.CallOnComplete();
            }
        }
    }

    private static void Remove(LTDescr d)
    {
        d.removed = true;
        tweens.Remove(d);
    }

    public static void cancel(GameObject gameObject)
    {
        cancel(gameObject, false);
    }

    /// <summary>Stops every tween on gameObject; with callOnComplete their onComplete callbacks run.</summary>
    public static void cancel(GameObject gameObject, bool callOnComplete)
    {
        foreach (var d in tweens.ToArray()) {
            if (!d.removed && d.hasTarget && (object)d.target == (object)gameObject) {
                Remove(d);
                if (callOnComplete) {
                    d.CallOnComplete();
                }
            }
        }
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        var d = Push(gameObject, true, time);
        d.to = to;
        d.init = () => d.from = gameObject.transform.position;
        d.apply = v => gameObject.transform.position = v;
        return d;
    }

    public static LTDescr moveX(GameObject gameObject, float to, float time)
    {
        var d = Push(gameObject, true, time);
        d.to = new Vector3(to, 0f, 0f);
        d.init = () => d.from = new Vector3(gameObject.transform.position.x, 0f, 0f);
        d.apply = v => {
            var p = gameObject.transform.position;
            gameObject.transform.position = new Vector3(v.x, p.y, p.z);
        };
        return d;
    }

    /// <summary>Moves the anchored position's x of a UI rect.</summary>
    public static LTDescr moveX(RectTransform rectTrans, float to, float time)
    {
        var d = Push(rectTrans.gameObject, true, time);
        d.to = new Vector3(to, 0f, 0f);
        d.init = () => d.from = new Vector3(rectTrans.anchoredPosition.x, 0f, 0f);
        d.apply = v => rectTrans.anchoredPosition = new Vector2(v.x, rectTrans.anchoredPosition.y);
        return d;
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        var d = Push(gameObject, true, time);
        d.to = new Vector3(0f, to, 0f);
        d.init = () => d.from = new Vector3(0f, gameObject.transform.localPosition.y, 0f);
        d.apply = v => {
            var p = gameObject.transform.localPosition;
            gameObject.transform.localPosition = new Vector3(p.x, v.y, p.z);
        };
        return d;
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        var d = Push(gameObject, true, time);
        d.to = to;
        d.init = () => d.from = gameObject.transform.localScale;
        d.apply = v => gameObject.transform.localScale = v;
        return d;
    }

    /// <summary>Tweens a float from..to; setOnUpdate(Action&lt;float&gt;) receives it.</summary>
    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        var d = Push(gameObject, true, time);
        d.from = new Vector3(from, 0f, 0f);
        d.to = new Vector3(to, 0f, 0f);
        d.isFloatValue = true;
        return d;
    }

    public static LTDescr value(float from, float to, float time)
    {
        var d = Push(null, false, time);
        d.from = new Vector3(from, 0f, 0f);
        d.to = new Vector3(to, 0f, 0f);
        d.isFloatValue = true;
        return d;
    }

    /// <summary>Tweens a Vector2 from..to; setOnUpdate(Action&lt;Vector2&gt;) receives it.</summary>
    public static LTDescr value(GameObject gameObject, Vector2 from, Vector2 to, float time)
    {
        var d = Push(gameObject, true, time);
        d.from = new Vector3(from.x, from.y, 0f);
        d.to = new Vector3(to.x, to.y, 0f);
        return d;
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        var d = Push(canvasGroup.gameObject, true, time);
        d.to = new Vector3(to, 0f, 0f);
        d.init = () => d.from = new Vector3(canvasGroup.alpha, 0f, 0f);
        d.apply = v => {
            if (canvasGroup != null) {
                canvasGroup.alpha = v.x;
            }
        };
        return d;
    }

    /// <summary>Tweens the colour of the object's SpriteRenderer (or UI Graphic).</summary>
    public static LTDescr color(GameObject gameObject, Color to, float time)
    {
        var d = Push(gameObject, true, time);
        var sprite = gameObject.GetComponent<SpriteRenderer>();
        var graphic = sprite == null ? gameObject.GetComponent<Graphic>() : null;
        d.isColor = true;
        d.toColor = to;
        d.init = () => d.fromColor = sprite != null ? sprite.color : graphic != null ? graphic.color : to;
        d.applyColor = c => {
            if (sprite != null) {
                sprite.color = c;
            } else if (graphic != null) {
                graphic.color = c;
            }
        };
        return d;
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return Push(null, false, delayTime).setOnComplete(callback);
    }

    public static LTDescr delayedCall(float delayTime, Action<object> callback)
    {
        return Push(null, false, delayTime).setOnComplete(callback);
    }

    internal static float Ease(LeanTweenType type, float t)
    {
        const float s = 1.70158f;
        switch (type) {
            case LeanTweenType.easeOutQuad: return t * (2f - t);
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: return (t - 1f) * (t - 1f) * (t - 1f) + 1f;
            case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
            case LeanTweenType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
            case LeanTweenType.easeOutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
            case LeanTweenType.easeInOutBounce: return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) / 2f : (1f + BounceOut(2f * t - 1f)) / 2f;
            case LeanTweenType.easeInBack: return t * t * ((s + 1f) * t - s);
            case LeanTweenType.easeOutBack: return (t - 1f) * (t - 1f) * ((s + 1f) * (t - 1f) + s) + 1f;
            default: return t;
        }
    }

    private static float BounceOut(float t)
    {
        if (t < 1f / 2.75f) {
            return 7.5625f * t * t;
        }
        if (t < 2f / 2.75f) {
            t -= 1.5f / 2.75f;
            return 7.5625f * t * t + 0.75f;
        }
        if (t < 2.5f / 2.75f) {
            t -= 2.25f / 2.75f;
            return 7.5625f * t * t + 0.9375f;
        }
        t -= 2.625f / 2.75f;
        return 7.5625f * t * t + 0.984375f;
    }
}

/// <summary>One tween: its settings (set* calls chain) and its progress.</summary>
public class LTDescr
{
    internal readonly GameObject target;
    internal readonly bool hasTarget;
    internal bool removed;
    internal Vector3 from, to;
    internal Color fromColor, toColor;
    internal bool isFloatValue, isColor;
    internal Action init;
    internal Action<Vector3> apply;
    internal Action<Color> applyColor;

    private readonly float startTime;
    private readonly float time;
    private bool initialized;
    private LeanTweenType easeType = LeanTweenType.linear;
    private Action onComplete;
    private Action<object> onCompleteObject;
    private Action<float> onUpdateFloat;
    private Action<Vector2> onUpdateVector2;

    internal LTDescr(GameObject target, bool hasTarget, float time)
    {
        this.target = target;
        this.hasTarget = hasTarget;
        this.time = Mathf.Max(time, 0f);
        startTime = Time.time;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        this.easeType = easeType;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setOnComplete(Action<object> onComplete)
    {
        onCompleteObject = onComplete;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        onUpdateFloat = onUpdate;
        return this;
    }

    public LTDescr setOnUpdate(Action<Vector2> onUpdate)
    {
        onUpdateVector2 = onUpdate;
        return this;
    }

    /// <summary>Applies this frame's value; true when the tween has reached its end.</summary>
    internal bool Step()
    {
        float elapsed = Time.time - startTime;
        if (!initialized) {
            initialized = true;
            if (init != null) {
                init();
            }
        }
        bool done = elapsed >= time - 1e-5f;
        float ratio = done ? 1f : Mathf.Clamp01(elapsed / time);
        Apply(done ? 1f : LeanTween.Ease(easeType, ratio));
        return done;
    }

    private void Apply(float eased)
    {
        if (isColor) {
            var c = new Color(fromColor.r + (toColor.r - fromColor.r) * eased, fromColor.g + (toColor.g - fromColor.g) * eased,
                fromColor.b + (toColor.b - fromColor.b) * eased, fromColor.a + (toColor.a - fromColor.a) * eased);
            if (applyColor != null) {
                applyColor(c);
            }
            if (onUpdateFloat != null) {
                onUpdateFloat(eased);
            }
            return;
        }
        var v = from + (to - from) * eased;
        if (apply != null) {
            apply(v);
        }
        if (onUpdateFloat != null) {
            onUpdateFloat(isFloatValue ? v.x : eased);
        }
        if (onUpdateVector2 != null) {
            onUpdateVector2(new Vector2(v.x, v.y));
        }
    }

    internal void CallOnComplete()
    {
        if (onComplete != null) {
            onComplete();
        }
        if (onCompleteObject != null) {
            onCompleteObject(null);
        }
    }
}

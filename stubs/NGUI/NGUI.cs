// Stand-in for the NGUI interface toolkit: widgets with their rectangles, clipped panels, scroll
// views with their scroll bars, tweens over frames and grids. It keeps the geometry that scrolling,
// clipping and visibility need; nothing is drawn. Sizes are in the panel's units, y up.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public int width = 100;
    public int height = 100;
    public int depth;
    public Pivot pivot = Pivot.Center;
    public Color color = Color.white;

    /// <summary>
    /// The corners in world space: bottom left, top left, top right, bottom right.
    /// </summary>
    public Vector3[] worldCorners
    {
        get
        {
            float x0 = -PivotX(pivot) * width, y0 = -PivotY(pivot) * height;
            return new[]
            {
                transform.TransformPoint(new Vector3(x0, y0)), transform.TransformPoint(new Vector3(x0, y0 + height)),
                transform.TransformPoint(new Vector3(x0 + width, y0 + height)), transform.TransformPoint(new Vector3(x0 + width, y0))
            };
        }
    }

    private static float PivotX(Pivot p) { return p == Pivot.TopLeft || p == Pivot.Left || p == Pivot.BottomLeft ? 0f : p == Pivot.TopRight || p == Pivot.Right || p == Pivot.BottomRight ? 1f : 0.5f; }
    private static float PivotY(Pivot p) { return p == Pivot.BottomLeft || p == Pivot.Bottom || p == Pivot.BottomRight ? 0f : p == Pivot.TopLeft || p == Pivot.Top || p == Pivot.TopRight ? 1f : 0.5f; }
}

public class UISprite : UIWidget
{
    public string spriteName;
    public float fillAmount = 1f;
}

public class UILabel : UIWidget
{
    public string text = "";
}

public static class NGUIMath
{
    /// <summary>
    /// The bounds of every active widget at or below the transform, relative to it.
    /// </summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo)
    {
        UIWidget[] widgets = relativeTo.GetComponentsInChildren<UIWidget>();
        if (widgets.Length == 0)
            return new Bounds(Vector3.zero, Vector3.zero);
        Bounds bounds = new Bounds(relativeTo.InverseTransformPoint(widgets[0].worldCorners[0]), Vector3.zero);
        foreach (UIWidget widget in widgets)
        {
            foreach (Vector3 corner in widget.worldCorners)
                bounds.Encapsulate(relativeTo.InverseTransformPoint(corner));
        }
        return bounds;
    }
}

public class UIPanel : MonoBehaviour
{
    public enum clipStyle { None, TextureMask, SoftClip, ConstrainButDontClip }

    public clipStyle clipping = clipStyle.None;

    /// <summary>
    /// The clipped region before scrolling: centre x, y and size z, w, in the panel's space.
    /// </summary>
    public Vector4 baseClipRegion = new Vector4(0f, 0f, 400f, 400f);
    public Vector2 clipOffset;
    public Vector2 clipSoftness;

    public Vector2 GetViewSize() { return new Vector2(baseClipRegion.z, baseClipRegion.w); }

    /// <summary>
    /// The clipped region in the panel's space.
    /// </summary>
    internal Rect clipRect
    {
        get
        {
            return new Rect(baseClipRegion.x + clipOffset.x - baseClipRegion.z / 2f, baseClipRegion.y + clipOffset.y - baseClipRegion.w / 2f,
                baseClipRegion.z, baseClipRegion.w);
        }
    }

    /// <summary>
    /// The corners of the clipped region in world space: bottom left, top left, top right, bottom right.
    /// </summary>
    public Vector3[] worldCorners
    {
        get
        {
            Rect r = clipRect;
            return new[]
            {
                transform.TransformPoint(new Vector3(r.xMin, r.yMin)), transform.TransformPoint(new Vector3(r.xMin, r.yMax)),
                transform.TransformPoint(new Vector3(r.xMax, r.yMax)), transform.TransformPoint(new Vector3(r.xMax, r.yMin))
            };
        }
    }

    public Matrix4x4 worldToLocal
    {
        get
        {
            Vector3 scale = transform.lossyScale;
            Vector3 inverse = new Vector3(1f / scale.x, 1f / scale.y, 1f / scale.z);
            return new Matrix4x4 { scale = inverse };
        }
    }

    /// <summary>
    /// Whether any of the widget lies inside the clipped region.
    /// </summary>
    public bool IsVisible(UIWidget widget)
    {
        if (clipping == clipStyle.None || clipping == clipStyle.ConstrainButDontClip)
            return true;
        Vector3[] corners = worldCorners;
        Vector3[] w = widget.worldCorners;
        return w[2].x > corners[0].x && w[0].x < corners[2].x && w[2].y > corners[0].y && w[0].y < corners[2].y;
    }
}

public class UIProgressBar : MonoBehaviour
{
    /// <summary>
    /// Called when the value changes.
    /// </summary>
    public readonly List<Action> onChange = new List<Action>();

    internal UIScrollView _scrollView;
    private float _value;

    public float value
    {
        get { return _value; }
        set
        {
            if (Set(value) && _scrollView != null)
                _scrollView.SetDragAmount(_value);
            Notify();
        }
    }

    internal bool Set(float newValue)
    {
        newValue = Mathf.Clamp01(newValue);
        if (Mathf.Approximately(newValue, _value))
            return false;
        _value = newValue;
        _changed = true;
        return true;
    }

    private bool _changed;

    internal void Notify()
    {
        if (!_changed)
            return;
        _changed = false;
        foreach (Action callback in onChange.ToArray())
            callback();
    }
}

/// <summary>
/// Scrolls the widgets below its panel: scrolling moves the panel's transform and offsets its
/// clipped region the other way, so the region stays where it is on screen.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

    public Movement movement = Movement.Horizontal;
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

    private UIProgressBar _horizontalScrollBar;
    private UIProgressBar _verticalScrollBar;

    public UIProgressBar horizontalScrollBar { get { return _horizontalScrollBar; } set { _horizontalScrollBar = Link(value); } }
    public UIProgressBar verticalScrollBar { get { return _verticalScrollBar; } set { _verticalScrollBar = Link(value); } }
    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    private UIProgressBar Link(UIProgressBar bar)
    {
        if (bar != null)
            bar._scrollView = this;
        return bar;
    }

    public void ResetPosition() { SetDragAmount(0f); }

    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        panel.clipOffset -= new Vector2(relative.x, relative.y);
        UpdateScrollbars();
    }

    /// <summary>
    /// Scrolls to the given share of the content: 0 shows its start (left, or top), 1 its end.
    /// </summary>
    internal void SetDragAmount(float amount)
    {
        Bounds content = NGUIMath.CalculateRelativeWidgetBounds(transform);
        Rect clip = panel.clipRect;
        Vector2 offset = panel.clipOffset;
        if (movement == Movement.Horizontal)
            offset.x += content.min.x + amount * Mathf.Max(0f, content.size.x - clip.width) - clip.xMin;
        else if (movement == Movement.Vertical)
            offset.y += content.max.y - amount * Mathf.Max(0f, content.size.y - clip.height) - clip.yMax;
        Vector2 move = panel.clipOffset - offset;
        MoveRelative(new Vector3(move.x, move.y, 0f));
    }

    private void UpdateScrollbars()
    {
        Bounds content = NGUIMath.CalculateRelativeWidgetBounds(transform);
        Rect clip = panel.clipRect;
        if (_horizontalScrollBar != null && content.size.x > clip.width)
            _horizontalScrollBar.Set((clip.xMin - content.min.x) / (content.size.x - clip.width));
        if (_verticalScrollBar != null && content.size.y > clip.height)
            _verticalScrollBar.Set((content.max.y - clip.yMax) / (content.size.y - clip.height));
        if (_horizontalScrollBar != null)
            _horizontalScrollBar.Notify();
        if (_verticalScrollBar != null)
            _verticalScrollBar.Notify();
    }
}

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;

    private float _factor;
    private float _direction = 1f;

    /// <summary>
    /// Goes back to the start of the direction it plays in.
    /// </summary>
    public void ResetToBeginning()
    {
        _factor = _direction > 0f ? 0f : 1f;
        OnUpdate(_factor);
    }

    public void PlayForward() { Play(true); }

    public void Play(bool forward)
    {
        _direction = forward ? 1f : -1f;
        enabled = true;
    }

    private void Update()
    {
        _factor = Mathf.Clamp01(_factor + _direction * (duration > 0f ? Time.deltaTime / duration : 1f));
        OnUpdate(_factor);
        if (_factor == (_direction > 0f ? 1f : 0f))
            enabled = false;
    }

    protected abstract void OnUpdate(float factor);
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor) { transform.localScale = from + (to - from) * factor; }
}

/// <summary>
/// Lays its active children out in a column of cells.
/// </summary>
public class UIGrid : MonoBehaviour
{
    public float cellHeight = 200f;

    public void Reposition()
    {
        int i = 0;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf)
                continue;
            child.localPosition = new Vector3(0f, -i * cellHeight, 0f);
            i++;
        }
    }
}

public class UIInput : MonoBehaviour
{
}

public class UIButton : MonoBehaviour
{
}

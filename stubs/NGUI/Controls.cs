// Stand-in for NGUI 3's controls (UITextList, UIGrid, UIToggle, UIProgressBar, UISlider, UIScrollBar,
// UIPopupList, UIInput, UICenterOnChild, UIScrollView, UICamera): they hold their values; nothing draws,
// and no touch reaches them; a scroll view whose drag the host ends centres on a child where one serves it.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UITextList : MonoBehaviour
{
    readonly List<string> paragraphs = new List<string>();

    public UILabel textLabel;

    /// <summary>Appends a paragraph; the label shows the paragraphs one a line.</summary>
    public void Add(string text)
    {
        paragraphs.Add(text ?? string.Empty);
        show();
    }

    public void Clear()
    {
        paragraphs.Clear();
        show();
    }

    void show()
    {
        if (textLabel)
            textLabel.text = string.Join("\n", paragraphs);
    }
}

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    /// <summary>Places the active children in cells, a line at a time (maxPerLine 0: one line).</summary>
    public void Reposition()
    {
        int i = 0;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf)
                continue;
            int along = maxPerLine > 0 ? i % maxPerLine : i;
            int across = maxPerLine > 0 ? i / maxPerLine : 0;
            float z = child.localPosition.z;
            child.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(along * cellWidth, -across * cellHeight, z)
                : new Vector3(across * cellWidth, -along * cellHeight, z);
            i++;
        }
    }
}

public class UIToggle : MonoBehaviour
{
    static readonly List<UIToggle> created = new List<UIToggle>();
    bool _value;

    /// <summary>Toggles sharing a non-zero group are exclusive: turning one on turns the others off.</summary>
    public int group;

    public UIToggle()
    {
        created.Add(this);
    }

    bool mStarted;

    /// <summary>Before its Start a toggle only keeps the value; Start applies it and raises onChange.</summary>
    public bool value
    {
        get { return _value; }
        set
        {
            if (!mStarted)
            {
                _value = value;
                return;
            }
            if (value && group != 0)
            {
                created.RemoveAll(t => !t);
                foreach (var other in created)
                    if (other != this && other.group == group && other._value)
                    {
                        other._value = false;
                        if (other.onChange != null)
                            other.onChange();
                    }
            }
            bool changed = _value != value;
            _value = value;
            if (changed && onChange != null)
                onChange();
        }
    }

    /// <summary>Raised when the value changes: the handler a scene wires.</summary>
    public Action onChange;

    void Start()
    {
        mStarted = true;
        bool v = _value;
        _value = !v;
        value = v;
    }
}

public class UIProgressBar : MonoBehaviour
{
    public delegate void OnDragFinished();

    float _value;

    /// <summary>0 or 1: any value; more: the value snaps to that many evenly spaced steps.</summary>
    public int numberOfSteps;

    /// <summary>Raised when a drag on the bar ends; no drag reaches the stand-in.</summary>
    public OnDragFinished onDragFinished;

    /// <summary>From 0 to 1.</summary>
    public float value
    {
        get { return _value; }
        set
        {
            float v = Math.Clamp(value, 0f, 1f);
            if (numberOfSteps > 1)
                v = (float)Math.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
            bool changed = _value != v;
            _value = v;
            if (changed && onChange != null)
                onChange();
        }
    }

    /// <summary>Raised when the value changes: the handler a scene wires.</summary>
    public Action onChange;
}

public class UISlider : UIProgressBar { }

public class UIScrollBar : UIProgressBar { }

public class UIPopupList : MonoBehaviour
{
    string _value;

    public List<string> items = new List<string>();

    /// <summary>The chosen entry.</summary>
    public string value
    {
        get { return _value; }
        set
        {
            bool changed = _value != value;
            _value = value;
            if (changed && onChange != null)
                onChange();
        }
    }

    /// <summary>Raised when the value changes: the handler a scene wires.</summary>
    public Action onChange;
}

public class UIInput : MonoBehaviour
{
    string _value = string.Empty;

    public string value
    {
        get { return _value; }
        set { _value = value ?? string.Empty; }
    }
}

public class UICenterOnChild : MonoBehaviour
{
    UIScrollView scrollView;

    public GameObject centeredObject { get; private set; }

    /// <summary>Serves the scroll view above it: when a drag on the view ends, it centres on a child.</summary>
    void Awake()
    {
        scrollView = gameObject.GetComponentInParent<UIScrollView>();
        if (scrollView)
        {
            scrollView.centerOnChild = this;
            scrollView.onDragFinished += dragFinished;
        }
    }

    /// <summary>Centres on the nearest child; the content coasts there, which the view reports as it moves.</summary>
    void dragFinished()
    {
        Recenter();
        if (scrollView.onMomentumMove != null)
            scrollView.onMomentumMove();
    }

    /// <summary>Picks the active child nearest the centre of the panel above (or of this object).</summary>
    public void Recenter()
    {
        var panel = gameObject.GetComponentInParent<UIPanel>();
        var centre = panel ? panel.transform.position : transform.position;
        GameObject nearest = null;
        float best = float.MaxValue;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf)
                continue;
            var d = child.position - centre;
            float distance = d.x * d.x + d.y * d.y + d.z * d.z;
            if (distance < best)
            {
                best = distance;
                nearest = child.gameObject;
            }
        }
        centeredObject = nearest;
    }
}

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical }

    public delegate void OnDragNotification();

    public Movement movement = Movement.Vertical;
    public bool disableDragIfFits;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;

    /// <summary>The UICenterOnChild below that serves the view, if any: it sets itself.</summary>
    public UICenterOnChild centerOnChild { get; internal set; }

    /// <summary>Raised when a drag ends and while the content coasts; the host ends a typed drag.</summary>
    public OnDragNotification onDragFinished;
    public OnDragNotification onMomentumMove;

    /// <summary>The panel that clips the view; a scroll view with none gets one on its object.</summary>
    public UIPanel panel
    {
        get
        {
            var found = GetComponent<UIPanel>();
            return found ? found : gameObject.AddComponent<UIPanel>();
        }
    }

    /// <summary>The rectangle around the active widgets below the view, in the view's space.</summary>
    public Bounds bounds
    {
        get
        {
            bool any = false;
            Vector3 min = Vector3.zero, max = Vector3.zero;
            foreach (var w in gameObject.GetComponentsInChildren<UIWidget>())
            {
                var b = w.CalculateBounds();
                var at = w.transform.position - transform.position;
                Vector3 lo = b.min + at, hi = b.max + at;
                min = any ? new Vector3(Math.Min(min.x, lo.x), Math.Min(min.y, lo.y), Math.Min(min.z, lo.z)) : lo;
                max = any ? new Vector3(Math.Max(max.x, hi.x), Math.Max(max.y, hi.y), Math.Max(max.z, hi.z)) : hi;
                any = true;
            }
            return new Bounds { min = min, max = max };
        }
    }

    /// <summary>Nothing is scrolled, so there is no position to reset.</summary>
    public void ResetPosition() { }
}

public class UICamera : MonoBehaviour
{
    /// <summary>The object under the pointer; null unless the host or a test sets it.</summary>
    public static GameObject hoveredObject;

    /// <summary>Where the last touch hit, in world space; set by the host or a test.</summary>
    public static Vector3 lastWorldPosition;

    /// <summary>The camera of the first live UICamera, else the main camera.</summary>
    public static Camera mainCamera
    {
        get
        {
            var ui = FindObjectOfType<UICamera>();
            var cam = ui ? ui.GetComponent<Camera>() : null;
            return cam ? cam : Camera.main;
        }
    }
}

// Stand-in for NGUI 3's rectangles and widgets (UIRect, UIWidget, UILabel, UISprite, UI2DSprite, UIPanel):
// they hold their values; nothing draws.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    /// <summary>One side's anchor: a fraction of the target's size plus an offset in pixels.</summary>
    public class AnchorPoint
    {
        public float relative;
        public float absolute;

        public void Set(float relative, float absolute)
        {
            this.relative = relative;
            this.absolute = absolute;
        }
    }

    public AnchorPoint rightAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint();

    public abstract float alpha { get; set; }

    public GameObject cachedGameObject
    {
        get { return gameObject; }
    }

    /// <summary>The nearest rectangle above this one in the hierarchy, or null.</summary>
    public UIRect parent
    {
        get
        {
            var up = transform.parent;
            return up == null ? null : up.gameObject.GetComponentInParent<UIRect>();
        }
    }
}

public class UIWidget : UIRect
{
    public Color color { get; set; } = Color.white;

    public int depth { get; set; }

    public int width { get; set; } = 100;

    public int height { get; set; } = 100;

    public virtual Material material { get; set; }

    public override float alpha
    {
        get { return color.a; }
        set
        {
            var c = color;
            c.a = value;
            color = c;
        }
    }

    /// <summary>The panel above the widget; a widget with none gets one on its root object.</summary>
    public UIPanel panel
    {
        get
        {
            var found = gameObject.GetComponentInParent<UIPanel>();
            if (found)
                return found;
            var root = transform.root.gameObject;
            return root.AddComponent<UIPanel>();
        }
    }

    /// <summary>The widget's rectangle, centred on its own position.</summary>
    public Bounds CalculateBounds()
    {
        return new Bounds
        {
            min = new Vector3(-width / 2f, -height / 2f, 0),
            max = new Vector3(width / 2f, height / 2f, 0),
        };
    }
}

public class UILabel : UIWidget
{
    const int CharacterSize = 20;
    string _text = string.Empty;

    public string text
    {
        get { return _text; }
        set { _text = value ?? string.Empty; }
    }

    /// <summary>Sizes the widget to its text: one cell of a fixed size per character and line.</summary>
    public void AssumeNaturalSize()
    {
        var lines = _text.Split('\n');
        int longest = 0;
        foreach (var line in lines)
            longest = Math.Max(longest, line.Length);
        width = longest * CharacterSize;
        height = lines.Length * CharacterSize;
    }

    /// <summary>No text is laid out, so no link is under any point.</summary>
    public string GetUrlAtPosition(Vector3 worldPos)
    {
        return null;
    }
}

public class UISprite : UIWidget
{
    public string spriteName { get; set; }
}

public class UI2DSprite : UIWidget { }

public class UIPanel : UIRect
{
    static readonly List<UIPanel> created = new List<UIPanel>();
    float _alpha = 1f;

    public UIPanel()
    {
        created.Add(this);
    }

    /// <summary>The live panels: not destroyed, enabled, on an active object.</summary>
    public static List<UIPanel> list
    {
        get
        {
            created.RemoveAll(p => !p);
            return created.FindAll(p => p.enabled && p.gameObject.activeInHierarchy);
        }
    }

    public int depth { get; set; }

    public float width { get; set; }

    public float height { get; set; }

    public override float alpha
    {
        get { return _alpha; }
        set { _alpha = value; }
    }

    /// <summary>
    /// How far content spanning min..max (in the panel's space) must move to sit inside the panel's
    /// rectangle, which is centred on the panel: content whose low edge is inside the panel moves
    /// down to it (a negative offset), else content whose high edge is inside moves up to it
    /// (positive); content covering the panel does not move.
    /// </summary>
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        return new Vector3(constrain(min.x, max.x, width), constrain(min.y, max.y, height), 0);
    }

    static float constrain(float min, float max, float size)
    {
        float low = -size / 2f, high = size / 2f;
        if (min > low)
            return low - min;
        if (max < high)
            return high - max;
        return 0;
    }
}

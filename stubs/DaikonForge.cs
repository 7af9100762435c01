// Stand-in for the Daikon Forge GUI package (df* controls): the controls' state that the game sets and
// reads. Nothing is drawn; the host prints the visible controls.
using UnityEngine;

public class dfControl : MonoBehaviour
{
    public bool IsVisible = true;
    public bool IsEnabled = true;
    public Vector3 Position;
    public Vector2 Size;
    public float Opacity = 1f;
    public Color Color = Color.white;

    public float Width { get { return Size.x; } }

    public void Enable() { IsEnabled = true; }
    public void Disable() { IsEnabled = false; }
}

public class dfSprite : dfControl
{
    public string SpriteName;
    float fill = 1f;

    public float FillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
}

public class dfLabel : dfControl
{
    public string Text = "";
}

public class dfButton : dfControl
{
    public string Text = "";
}

public class dfProgressBar : dfControl
{
    float value;
    public RectOffset Padding = new RectOffset();

    public float Value { get { return value; } set { this.value = Mathf.Clamp01(value); } }
}

public class dfCoverflow : MonoBehaviour
{
    public int selectedIndex;
}

public class dfRadarMain : MonoBehaviour
{
    public GameObject target;
}

public class dfRadarMarker : MonoBehaviour
{
    public string markerType;
}

public class dfFontBase : MonoBehaviour { }

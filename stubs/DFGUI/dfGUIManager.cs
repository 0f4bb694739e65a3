// Stands in for Daikon Forge GUI's dfGUIManager: the UI root that maps screen pixels (y up) to
// GUI units (y down) at its fixed height.
using UnityEngine;

public class dfGUIManager : MonoBehaviour
{
    public int FixedWidth = 1024;
    public int FixedHeight = 768;

    /// <summary>GUI units per screen pixel.</summary>
    private float PixelScale
    {
        get { return Screen.height > 0 ? (float)FixedHeight / Screen.height : 1f; }
    }

    public Vector2 GetScreenSize()
    {
        float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : (float)FixedWidth / FixedHeight;
        return new Vector2(FixedHeight * aspect, FixedHeight);
    }

    public Vector2 ScreenToGui(Vector2 position)
    {
        float scale = PixelScale;
        return new Vector2(position.x * scale, (Screen.height - position.y) * scale);
    }
}

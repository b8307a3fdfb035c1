/*
 * Draws short-lived world-space debug lines only when the DebugLinesVisible preference is 1. The
 * material and visibility flag are static and set on the first DrawIngameLine call. Later changes
 * to the preference take effect only after UpdateShowingDebugLines is called.
 */
using UnityEngine;

public class S_DebugHelper : MonoBehaviour
{
    private static Material _lineRendMat;
    public const string DEBUG_LINES_VISIBLE = "DebugLinesVisible";
    private static bool _showDebugLines;

    public static void UpdateShowingDebugLines()
    {
        _showDebugLines = PlayerPrefs.GetInt(DEBUG_LINES_VISIBLE) == 1;
    }

    public static void DrawIngameLine(Vector3 start, Vector3 end, Color color, float duration = 0.0f)
    {
        if (_lineRendMat == null)
        {
            _lineRendMat = new Material(Shader.Find("Particles/Standard Unlit"));

            // On first use a missing key is written as 0, so lines stay hidden until the
            // preference is set to 1.
            if (PlayerPrefs.HasKey(DEBUG_LINES_VISIBLE))
            {
                _showDebugLines = PlayerPrefs.GetInt(DEBUG_LINES_VISIBLE) == 1;
            }
            else
            {
                PlayerPrefs.SetInt(DEBUG_LINES_VISIBLE, 0);
                _showDebugLines = false;
            }
        }

        if (!_showDebugLines)
            return;

        GameObject lineHolder = new GameObject("DebugLine");
        LineRenderer lineRend = lineHolder.AddComponent<LineRenderer>();
        lineHolder.transform.position = start;

        // Both ends are raised 0.1 units, so a line between points at y 0 is drawn at y 0.1.
        float height = 0.1f;
        lineRend.SetPosition(0, start + height * Vector3.up);
        lineRend.SetPosition(1, end + height * Vector3.up);

        lineRend.useWorldSpace = true;

        lineRend.startColor = color;
        lineRend.endColor = color;

        lineRend.startWidth = lineRend.endWidth = 0.06f;

        lineRend.sharedMaterial = _lineRendMat;

        // The extra 0.01 seconds keeps the destroy delay positive even when duration is 0.
        Destroy(lineHolder, duration + 0.01f);
    }
}

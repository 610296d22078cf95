/*
 * Paints every vertex of the mesh in one color, in edit mode too, and repaints whenever that color
 * changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetVertexColor : MonoBehaviour
{
    public Color color = Color.white;
    public float alpha = 0f;

    float _cashAlpha;
    private Color lastColor;
    private Mesh mesh;
    private Color[] colors;

    void Awake()
    {
        // sharedMesh is written directly, so every object using this mesh gets the same colors.
        mesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
        colors = new Color[mesh.vertices.Length];
        alpha = color.a;
        _cashAlpha = color.a;

        UpdateColor();
    }

    void Update()
    {
        if (color != lastColor && mesh != null)
        {
            lastColor = color;
            UpdateColor();
        }

        if (alpha != _cashAlpha)
        {
            // Alpha is compared with the value from Awake; setting color.a makes the color check
            // repaint on the next frame.
            color.a = alpha;
        }
    }

    void UpdateColor()
    {
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = color;
        }
        mesh.colors = colors;
    }
}

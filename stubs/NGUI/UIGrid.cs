// Stand-in for NGUI's UIGrid: Reposition() sets the localPosition of the active children
// in one line of cells of cellWidth x cellHeight, NGUI's TopLeft pivot.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    public void Reposition()
    {
        int x = 0;
        foreach (Transform t in transform)
        {
            if (!t.gameObject.activeSelf) continue;
            float z = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, 0f, z)
                : new Vector3(0f, -cellHeight * x, z);
            ++x;
        }
    }
}

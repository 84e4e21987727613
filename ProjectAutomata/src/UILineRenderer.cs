/*
 * UI Graphic that draws thick lines through _positions as quads. LINE joins each point to the next
 * and fills the joints; SEGMENTS draws separate segments from pairs of points. Each property
 * setter marks the graphic dirty so the mesh is rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILineRenderer : Graphic
{
    public enum Mode
    {
        LINE,
        SEGMENTS
    }

    [SerializeField]
    private Mode _mode;

    [SerializeField]
    private float _thickness = 1f;

    [SerializeField]
    private Vector2[] _positions;

    public Mode mode
    {
        get { return _mode; }
        set { _mode = value; SetAllDirty(); }
    }

    public float thickness
    {
        get { return _thickness; }
        set { _thickness = value; SetAllDirty(); }
    }

    public Vector2[] positions
    {
        get { return _positions; }
        set { _positions = value; SetAllDirty(); }
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        // Fewer than two points leave the mesh empty.
        if (_positions == null || _positions.Length < 2)
            return;

        Vector2 pva = Vector2.zero;
        Vector2 pvb = Vector2.zero;

        Vector2 uv0 = Vector2.zero;
        Vector2 uv1 = Vector2.up;

        Vector2 uvA = Vector2.zero;
        Vector2 uvB = Vector2.up;

        // U runs from 0 at the first point to 1 at the last, by point index: with 5 points, the
        // segment ending at index 2 spans 0.25 to 0.5.
        float normal = Mathf.Max(0f, _positions.Length - 1);

        // SEGMENTS steps by two, pairing points 0-1, 2-3 and so on; a trailing odd point is
        // ignored.
        for (int i = 1; i < _positions.Length; i += (mode == Mode.LINE ? 1 : 2))
        {
            Vector2 pa = _positions[i];
            Vector2 pb = _positions[i - 1];

            float angle = Mathf.Atan2(pa.y - pb.y, pa.x - pb.x) * Mathf.Rad2Deg;

            // Corners are first built for a horizontal segment, half the thickness above and below
            // each end. They are then turned by the segment's angle around that end, which makes
            // the offset perpendicular to the segment.
            Vector2 offset = new Vector2(0, _thickness * 0.5f);
            Vector2 pv1 = pb - offset;
            Vector2 pv2 = pb + offset;
            Vector2 pv3 = pa + offset;
            Vector2 pv4 = pa - offset;

            pv1 = RotatePointAroundPivot(pv1, pb, angle);
            pv2 = RotatePointAroundPivot(pv2, pb, angle);
            pv3 = RotatePointAroundPivot(pv3, pa, angle);
            pv4 = RotatePointAroundPivot(pv4, pa, angle);

            float uvr = (float)(i - 1) / normal;
            float uvr2 = (float)(i) / normal;

            uv0.x = uvr;
            uv1.x = uvr;

            uvA.x = uvr2;
            uvB.x = uvr2;

            if (mode == Mode.LINE)
            {
                // From the second segment on, a quad bridges the previous segment's end edge to
                // this one's start edge to cover the gap at the bend.
                if (i > 1)
                    AddQuad(vh, pvb, pva, pv2, pv1, uv0, uv1, uv0, uv1);
                AddQuad(vh, pv1, pv2, pv3, pv4, uv0, uv1, uvB, uvA);


                pva = pv3;
                pvb = pv4;
            }
            else
            {
                AddQuad(vh, pv1, pv2, pv3, pv4, uv0, uv1, uvB, uvA);
            }
        }

    }


    private Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, float angle)
    {
        Vector3 dir = point - pivot;
        dir = Quaternion.Euler(new Vector3(0, 0, angle)) * dir;
        point = dir + pivot;
        return point;
    }

    private void AddQuad(VertexHelper vh, Vector2 v1, Vector2 v2, Vector2 v3, Vector2 v4, Vector2 uv1, Vector2 uv2,
        Vector2 uv3, Vector2 uv4)
    {
        int idx = vh.currentVertCount;
        vh.AddVert(v1, color, uv1);
        vh.AddVert(v2, color, uv2);
        vh.AddVert(v3, color, uv3);
        vh.AddVert(v4, color, uv4);

        vh.AddTriangle(idx, idx + 1, idx + 2);
        vh.AddTriangle(idx + 2, idx + 3, idx);
    }

}

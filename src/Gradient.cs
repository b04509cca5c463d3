/*
 * UI mesh effect that colours each vertex by its height. A vertex at the lowest y gets
 * bottomColor, one at the highest y gets topColor, and those between get a linear blend. It first
 * scans the vertex stream for the vertical extent, then rewrites the colour of each vertex in
 * place.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;


[AddComponentMenu("UI/Effects/Gradient")]
public class Gradient : BaseMeshEffect
{
    public Color32 topColor = Color.white;    public Color32 bottomColor = Color.black;

    /// <summary>
    /// Leaves the mesh unchanged while the component is disabled or the graphic has no vertices.
    /// </summary>
    public override void ModifyMesh(VertexHelper helper)    {        if (!IsActive() || helper.currentVertCount == 0)            return;
        var vertexList = new List<UIVertex>();
        helper.GetUIVertexStream(vertexList);
        // Both extents start at the first vertex, so the scan below compares against real
        // positions rather than arbitrary limits.
        float bottomY = vertexList[0].position.y;        float topY = vertexList[0].position.y;
        for (int i = 1; i < vertexList.Count; i++) {            float y = vertexList[i].position.y;            if (y > topY)            {                topY = y;            }
            else if (y < bottomY)            {                bottomY = y;            }        }
        // Full vertical span of the element. It is used below to turn each y into a 0 to 1
        // fraction.
        float uiElementHeight = topY - bottomY;
        UIVertex vertex = new UIVertex();
        for (int i = 0; i < helper.currentVertCount; i++)
        {            helper.PopulateUIVertex(ref vertex, i);
            // Worked example: bottomY 0, topY 100 and a vertex at y 25 give t = 0.25, so the
            // colour is a quarter of the way from bottomColor to topColor.
            vertex.color = Color32.Lerp(bottomColor, topColor, (vertex.position.y - bottomY) / uiElementHeight);            helper.SetUIVertex(vertex, i);        }
    }
}

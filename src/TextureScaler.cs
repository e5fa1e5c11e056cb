using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]

public class TextureScaler : MonoBehaviour
{

    private bool oldSide;

    void OnEnable()
    {

            // Edits the shared mesh, also in edit mode, so every user of this mesh sees the
            // change. The mesh must have a submesh 2.
            Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
            // 1 - Get the UVs from the mesh
            List<Vector2> UVs = new List<Vector2>(mesh.uv);
            // 2 - Get the triangles from the mesh for submesh 2
            int[] triangles = mesh.GetTriangles(2);
            // 3 - store the vertex indices
            List<int> NewUV = new List<int>();
            // 4 - store vertices
            Vector3[] positions = mesh.vertices;

            // 5 - loop through all the triangles and add them to the list
            for (int i = 0; i < triangles.Length; i++)
            {
                // Indices repeat once per triangle that uses the vertex, so shared vertices are
                // shifted once per appearance.
                NewUV.Add(triangles[i]);
            }
            // 6 - Go through NewUV, shift the UVs and then update the UV set
            for (int i = 0; i < NewUV.Count; i++)
            {
                Vector2 UV = UVs[NewUV[i]];
                Debug.Log(UV.x + " OLD");
                Debug.Log(Mathf.CeilToInt(UV.x));
                // u in (1,2] gets +1 (1.5 becomes 2.5). u in (0,1] and u ≤ 0 stay unchanged, and
                // the same applies to v.
                if (Mathf.CeilToInt(UV.x) > 0)
                {
                    UV.x = UV.x + (Mathf.CeilToInt(UV.x) - 1);
                }
                if (Mathf.CeilToInt(UV.y) > 0)
                {
                    UV.y = UV.y + (Mathf.CeilToInt(UV.y) - 1);

                }


                Debug.Log(UV.x + " New");
                Debug.Log("-------------------------------");
                UVs[NewUV[i]] = UV;
            }
            mesh.SetUVs(0, UVs);

            Material[] materials = GetComponent<Renderer>().sharedMaterials;
            foreach (Material mat in materials)
            {
                // Resets tiling and offset on the shared materials, which also affects other
                // renderers that use them.
                mat.SetTextureScale("_MainTex", new Vector2(1f, 1f));
                mat.SetTextureOffset("_MainTex", new Vector2(0f, 0f));
            }
        
    }


    void Update()
    {


    }
}

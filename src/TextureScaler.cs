using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]

public class TextureScaler : MonoBehaviour
{

    private bool oldSide;

    // The mesh as first found on the filter, kept unshifted.
    [SerializeField, HideInInspector]
    private Mesh sourceMesh;

    void OnEnable()
    {

            // Edits a copy of the source mesh, also in edit mode, so other users of that mesh
            // are left as they are and each enable starts again from its UVs. The mesh must have
            // a submesh 2.
            MeshFilter filter = GetComponent<MeshFilter>();
            if (sourceMesh == null) sourceMesh = filter.sharedMesh;
            Mesh mesh = Instantiate(sourceMesh);
            filter.sharedMesh = mesh;
            // 1 - Get the UVs from the mesh
            List<Vector2> UVs = new List<Vector2>(mesh.uv);
            // 2 - Get the triangles from the mesh for submesh 2
            int[] triangles = mesh.GetTriangles(2);
            // 3 - store the vertex indices
            List<int> vertexIndices = new List<int>();
            // 4 - store vertices
            Vector3[] positions = mesh.vertices;

            // 5 - loop through all the triangles and add them to the list
            for (int i = 0; i < triangles.Length; i++)
            {
                // Indices repeat once per triangle that uses the vertex; each vertex is kept once,
                // so a shared vertex is shifted once.
                if (!vertexIndices.Contains(triangles[i]))
                    vertexIndices.Add(triangles[i]);
            }
            // 6 - Go through vertexIndices, shift the UVs and then update the UV set
            for (int i = 0; i < vertexIndices.Count; i++)
            {
                Vector2 UV = UVs[vertexIndices[i]];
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
                UVs[vertexIndices[i]] = UV;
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

/*
 * Waves a flag by rebuilding every vertex each frame from its rest position and UV using summed
 * sine waves, then recalculating normals. Awake copies the rest vertices once, so offsets never
 * build up, and unscaledTime keeps the flag moving when timeScale is 0.
 */
using UnityEngine;

[RequireComponent(typeof (MeshFilter), typeof(MeshRenderer))]
public class FlagRenderer : MonoBehaviour
{
    private Mesh mesh;
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    
    public float _WaveSpeed = 0.82f;

    [Range(0.0f, 1.0f)]
    public float _WaveStrength = 0.178f;
    private Vector3[] newVertices;
    private Vector3[] vertices;
    
    private Vector2[] uv;

    void Awake()
    {
        // Reading .mesh gives this renderer its own mesh instance, so the writes in Update leave
        // the shared asset unchanged.
        mesh = GetComponent<MeshFilter>().mesh;
        vertices = mesh.vertices;
        uv = mesh.uv;
        newVertices = new Vector3[vertices.Length];
    }

    Vector3 movement(Vector3 pos, Vector2 uv)
    {
        // Summing the coordinates gives each vertex its own phase, so the wave travels across the
        // cloth.
        float waveStrength = (pos.x + pos.y + pos.z) * _WaveStrength;
        float waveSpeed = Time.unscaledTime * _WaveSpeed;

        // Strength scales with uv.x: at uv.x 0, x and z keep their rest values and y is set to 0,
        // because y is assigned rather than offset.
        float strength = uv.x * 1.5f;
        float x = uv.x * uv.y;

        pos.x += (Mathf.Sin(waveSpeed * 1.1f + waveStrength ) * strength * 2 + Mathf.Sin(waveSpeed * 0.5f + waveStrength ) * strength * (1 - uv.y) * 1);
        pos.y = Mathf.Sin(waveSpeed * 3.12f + waveStrength ) * strength * 3 + x * 0.5f * Mathf.Sin(waveSpeed * 0.1f + waveStrength ) * strength * 2;
        // The two sine terms cancel, so z gains 9·strength²; for example, uv.x 1 gives strength
        // 1.5 and a gain of 20.25.
        pos.z += (Mathf.Sin(waveSpeed * 0.5f + waveStrength ) * strength * 3 - ( Mathf.Sin(waveSpeed * 0.5f + waveStrength ) * 3 * strength - strength * strength * 9 ));

        return pos;
    }    

    // Update is called once per frame
    void Update ()
    {
        for(int i=0; i<vertices.Length;i++){
            newVertices[i] = movement(vertices[i],uv[i]);
        }

        // The array must be assigned back for the mesh to change, and normals are recomputed so
        // lighting follows the bend.
        mesh.vertices = newVertices; 
        mesh.RecalculateNormals(); 
    }
}

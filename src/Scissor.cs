/*
 * Renders the camera into a sub-rectangle of the screen, cropping its view instead of squeezing
 * it, by shrinking the viewport and rescaling the projection to match. OnEnable saves the camera's
 * rect and projection, OnPreRender rebuilds both every frame from scissorRect, and OnDisable
 * restores the saved values.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class Scissor : MonoBehaviour {
    [SerializeField]
    private Rect scissorRect = new Rect(0f, 0f, 1f, 1f);

    private Camera cam;
    private Matrix4x4 origMatrix;
    private Rect origRect;

    public void OnPreRender()
    {
        // Clamping writes back into scissorRect itself: x of -0.2 with width 0.5 becomes x 0 with
        // width 0.3.
        if ( this.scissorRect.x < 0f )
        {
            this.scissorRect.width += this.scissorRect.x;
            this.scissorRect.x = 0f;
        }

        if ( this.scissorRect.y < 0f )
        {
            this.scissorRect.height += this.scissorRect.y;
            this.scissorRect.y = 0f;
        }

        this.scissorRect.width = Mathf.Min( 1f - this.scissorRect.x, this.scissorRect.width );
        this.scissorRect.height = Mathf.Min( 1f - this.scissorRect.y, this.scissorRect.height );

        // A zero or negative size once clamped to the viewport puts back the camera's own rect and
        // projection.
        if ( this.scissorRect.width <= 0f || this.scissorRect.height <= 0f )
        {
            cam.rect = this.origRect;
            cam.projectionMatrix = this.origMatrix;
            return;
        }

        cam.rect = this.scissorRect;
        // With width 0.5 at x 0, scale 2 plus offset 1 maps clip x -1..0 to -1..1, so the left
        // half of the full view fills the viewport; translationM shifts by -2x/w for rects not at
        // the origin.
        Matrix4x4 scaleMatrix = Matrix4x4.TRS( new Vector3( 1f / this.scissorRect.width - 1f, 1f / this.scissorRect.height - 1f, 0f ), Quaternion.identity, new Vector3( 1f / this.scissorRect.width, 1f / this.scissorRect.height, 1f ) );
        Matrix4x4 translationM = Matrix4x4.TRS( new Vector3( -this.scissorRect.x * 2f / this.scissorRect.width, -this.scissorRect.y * 2f / this.scissorRect.height, 0f ), Quaternion.identity, Vector3.one );

        cam.projectionMatrix = translationM * scaleMatrix * this.origMatrix;
    }

    void OnEnable()
    {
        cam = this.GetComponent<Camera>();
        this.origRect = cam.rect;
        this.origMatrix = cam.projectionMatrix;
    }

    void OnDisable()
    {
        cam.rect = this.origRect;
        cam.projectionMatrix = this.origMatrix;
    }
}

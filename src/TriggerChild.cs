/*
 * Forwards this collider's trigger enter and exit events to the RandomAudioTrigger in parent,
 * passing itself so the parent knows which child fired; with no parent set, the events are
 * dropped.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TriggerChild : MonoBehaviour
{
    public RandomAudioTrigger parent;
    BoxCollider coll;
   
    private void Awake()
    {
        // ExecuteInEditMode makes this also run in the editor, so the layer is corrected there.
        if (gameObject.layer == LayerMask.NameToLayer("Default"))
        {
            gameObject.layer = LayerMask.NameToLayer("Audio");  // if the designers forget to change the layer
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (parent != null)
        {
            parent.TriggerEnter(other, this);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (parent != null)
        {
            parent.TriggerExit(other, this);
        }
    }

   
}

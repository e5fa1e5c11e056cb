/*
 * Base for pickups: the first player-car entry runs action once and hides the item until it is
 * enabled again.
 */
using UnityEngine;

public class GameItem : MonoBehaviour
{
    public float change;
    public Collider c;
    private bool active = true;
    void Start()
    {
        c = GetComponent<Collider>();
    }

    public void onPlayerCarEnter(){
        if(active) {
            action();
            gameObject.SetActive(false);
            active = false;
        }
    }

    /// <summary>
    /// Re-enabling a hidden item makes it collectable again.
    /// </summary>
    void OnEnable()
    {
        active = true;
    }

    public virtual void action(){

    }
}

/*
 * Flips a card with its Animator. TurnDown toggles between the TurnDown and TurnUp states, and
 * re-enabling a turned-down card plays TurnUp. On the first enable turnDown is false, so the
 * animator cached in Start is not needed yet.
 */
using UnityEngine;
using UnityEngine.UI;


public class CardTurn : MonoBehaviour
{
    private Animator animator;
    private bool turnDown;
    private int turnUpID;
    private int turnDownID;

    void Start()
    {
        animator = GetComponent<Animator>();

        turnUpID = Animator.StringToHash("TurnUp");
        turnDownID = Animator.StringToHash("TurnDown");
    }

    void OnEnable()
    {
        if (turnDown)
        {
            turnDown = !turnDown;
            animator.Play(turnUpID);
        }
    }

    public void TurnDown()
    {
        turnDown = !turnDown;
        animator.Play((turnDown == true) ? turnDownID : turnUpID);
    }
}

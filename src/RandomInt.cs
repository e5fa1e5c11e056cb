/*
 * Animator state behaviour that writes a random integer into the animator parameter named by
 * intName on state enter, exit or both, as stateAction selects.
 */
using UnityEngine;

public class RandomInt : StateMachineBehaviour
{

    public StateAction stateAction;

    public int randomInt;

    [SerializeField]
    private string intName = "Ran";

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateAction == StateAction.onEnter || stateAction == StateAction.onBoth)
        {
            // The integer overload excludes the upper bound, so randomInt 3 yields 0, 1 or 2, and
            // randomInt 0 always yields 0.
            animator.SetInteger(intName, UnityEngine.Random.Range(0, randomInt));
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateAction == StateAction.onExit || stateAction == StateAction.onBoth)
        {
            animator.SetInteger(intName, UnityEngine.Random.Range(0, randomInt));
        }
    }
}

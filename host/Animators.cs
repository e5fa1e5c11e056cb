// The transitions of the animator controllers whose states the scripts wait for, as the controllers
// hold them (the stand-in Animator moves by these tables): the crate reveal's box, card pack and card,
// and the reward and counter glows; the clip of the event HUD's reward popup, which hides it when it ends.
using UnityEngine;

public static class Animators
{
    public static void Fill()
    {
        foreach (var (from, trigger, to) in new[] {
            ("Box_Idle", "open", "Box_Opening"), ("Pack_Idle", "tear", "Pack_Tearing"),
            ("New State", "box", "SingleCard_In"), ("New State", "cardPack", "SingleCard_In"), ("New State", "in", "SingleCard_In"),
            ("SingleCard_Idle", "out", "SingleCard_Out"), ("Idle", "start", "Glow"), ("Idle", "reset", "Glow") })
            Animator.TriggerStates[from + "/" + trigger] = to;
        foreach (var (from, to) in new[] {
            ("Box_Opening", "Opened_Idle"), ("Pack_Tearing", "Pack_Idle_NO_CapB"), ("SingleCard_In", "SingleCard_Idle"),
            ("SingleCard_Out", "New State"), ("Glow", "Idle") })
            Animator.StateExits[from] = to;
        Animator.ClipEvents["RewardReached"] = (2f, "OnAnimationEnd");
    }
}

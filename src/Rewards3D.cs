using UnityEngine;

/// <summary>
/// The 3D reward models that UIRenderTexture films: one box per BoxType value (in enum order) and a
/// card pack.
/// </summary>
public class Rewards3D : MonoBehaviour
{
    [SerializeField]
    private GameObject[] boxes;
    [SerializeField]
    private GameObject cardPack;

    /// <summary>
    /// Shows the box of the given type only; BoxType.None shows none.
    /// </summary>
    public void ActivateReward(BoxType type, int cardCount)
    {
        for (int i = 0; i < boxes.Length; i++)
            boxes[i].SetActive(i == (int)type);
    }

    public void ActivateCardPack(BaseTuning tuning, int pieces)
    {
        cardPack.SetActive(true);
    }

    /// <summary>
    /// Opening removes the closed box and pack from view.
    /// </summary>
    public void OpenBox(int cardCount, BaseTuning tuning)
    {
        foreach (GameObject box in boxes)
            box.SetActive(false);
        cardPack.SetActive(false);
    }
}

using UnityEngine;

/// <summary>
/// The 3D race flags that UIRenderTexture films: one flag object per FlagTYpes value and one pose
/// per FlagPos value, both in enum order.
/// </summary>
public class Flags : MonoBehaviour
{
    [SerializeField]
    private GameObject[] flags;
    [SerializeField]
    private Transform[] positions;

    /// <summary>
    /// Shows only the flag of the given type, at the pose for pos (and parented to it with
    /// reParent). The wave animation sets the flag's wave speed.
    /// </summary>
    public void SetFlag(FlagTYpes type, FlagPos pos, bool reParent, FlagAnim anim, float speed)
    {
        for (int i = 0; i < flags.Length; i++)
            flags[i].SetActive(i == (int)type);

        Transform flag = flags[(int)type].transform;
        if (reParent)
            flag.parent = positions[(int)pos];
        flag.SetTransform(positions[(int)pos]);

        FlagRenderer waving = flag.GetComponentInChildren<FlagRenderer>();
        if (anim == FlagAnim.wave && waving != null)
            waving._WaveSpeed = speed;
    }
}

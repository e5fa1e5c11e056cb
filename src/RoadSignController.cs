using UnityEngine;

/// <summary>
/// On the player car: one accident sign per racing lane, shown over the lanes ahead while an
/// accident is on, and the barrier shown when a lane change is blocked.
/// </summary>
public class RoadSignController : MonoBehaviour
{
	public RoadSign[] roadsigns;
	public AccidentSign signPrefab;
	public GameObject leftBarrier;
	public GameObject rightBarrier;

	public bool ActiveAccidentSigns { get; private set; }

	/// <summary>
	/// The sign rides on the car's rendered body, placed by its offsets; its animator gets a
	/// trigger named after the state whenever the state changes.
	/// </summary>
	public void SetAccidentSigns(RoadSign sign, RoadSignState state)
	{
		if (sign._sign == null)
		{
			sign._sign = Instantiate(signPrefab, GetComponent<SplineCar>().getObject().transform);
			sign._sign.transform.localPosition = new Vector3(sign.signXOffset, sign.signYOffset, sign.signDist);
			sign.anim = sign._sign.anim;
			sign.anim.SetTrigger(state.ToString());
		}
		else if (sign.state != state)
		{
			sign.anim.SetTrigger(state.ToString());
		}
		sign.state = state;
		ActiveAccidentSigns = true;
	}

	public void RemoveAccidentSigns()
	{
		foreach (RoadSign sign in roadsigns)
		{
			if (sign._sign != null)
				Destroy(sign._sign.gameObject);
			sign._sign = null;
			sign.anim = null;
		}
		ActiveAccidentSigns = false;
	}

	public void ShowBarrier(bool show, LaneChangeDir dir)
	{
		(dir == LaneChangeDir.left ? leftBarrier : rightBarrier).SetActive(show);
	}
}

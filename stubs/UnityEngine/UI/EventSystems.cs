// Stand-in for UnityEngine.EventSystems' UIBehaviour, EventSystem and PointerEventData (engine not available here):
// no input is routed; the host presses a control by calling its handler.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }
	public class EventSystem : UIBehaviour { }
	public class PointerEventData { }
}

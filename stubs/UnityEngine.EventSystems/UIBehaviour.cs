// Stand-in for UnityEngine.EventSystems.UIBehaviour: the base of the UI components, with an overridable Awake.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}
	}
}

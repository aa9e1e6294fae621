// Stand-in for UnityEngine.EventSystems.BaseInputModule and StandaloneInputModule: the module API the game's own input module overrides; reads no input itself.
namespace UnityEngine.EventSystems
{
	public abstract class BaseInputModule : UIBehaviour
	{
		protected EventSystem eventSystem
		{
			get { return GetComponent<EventSystem>(); }
		}

		public abstract void Process();

		public virtual bool IsModuleSupported()
		{
			return true;
		}

		public virtual void ActivateModule()
		{
		}
	}

	public class StandaloneInputModule : BaseInputModule
	{
		public override void Process()
		{
		}
	}
}

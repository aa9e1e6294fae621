// Stand-in for the SRDebugger plug-in (SRDebugger.Settings, SRDebugger.Services.IDebugService, the global SRDebug and SROptionsPropertyChanged): the debug panel is disabled and never visible.
namespace SRDebugger
{
	public class Settings
	{
		public static Settings Instance { get; } = new Settings();

		public bool IsEnabled { get { return false; } }
	}
}

namespace SRDebugger.Services
{
	public interface IDebugService
	{
		bool IsDebugPanelVisible { get; }
		void HideDebugPanel();
	}
}

public delegate void SROptionsPropertyChanged(object sender, string propertyName);

public static class SRDebug
{
	public static SRDebugger.Services.IDebugService Instance { get; } = new HiddenDebugService();

	class HiddenDebugService : SRDebugger.Services.IDebugService
	{
		public bool IsDebugPanelVisible { get { return false; } }

		public void HideDebugPanel()
		{
		}
	}
}

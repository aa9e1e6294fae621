// Stand-in for the Moments GIF recorder: keeps its recording state machine and counts recorded frames; Save reports progress and a file path over the following frames but writes nothing to disk. Pausing and saving are logged.
using System;

namespace Moments
{
	public enum RecorderState { ReadyToRecord, TemporalRecordingAvailable, ProcessingStarted }

	public enum ExportType { GIF }

	public class Recorder : UnityEngine.MonoBehaviour
	{
		public Action OnPreProcessingDone;
		public Action<int, float> OnFileSaveProgress;
		public Action<int, string> OnFileSaved;

		public RecorderState State { get; private set; } = RecorderState.ReadyToRecord;
		public bool HasValidRecording { get { return m_Frames > 0 && !m_Recording; } }
		public UnityEngine.Texture playbackTexture { get; private set; }

		bool m_Recording;
		int m_Frames;
		int m_SaveId;
		int m_SaveStep;
		string m_SavePath;

		public void Record()
		{
			State = RecorderState.ReadyToRecord;
			m_Frames = 0;
			m_Recording = true;
		}

		public void Pause()
		{
			if (State != RecorderState.ReadyToRecord)
				return;
			m_Recording = false;
			if (m_Frames > 0)
			{
				State = RecorderState.TemporalRecordingAvailable;
				UnityEngine.Debug.Log("Moments: recorded " + m_Frames + " frames");
			}
		}

		public void Save(string filename, string publicFilename, ExportType exportType, int maxFileSize)
		{
			if (State != RecorderState.TemporalRecordingAvailable)
				return;
			State = RecorderState.ProcessingStarted;
			m_SaveId++;
			m_SaveStep = 0;
			m_SavePath = filename + ".gif";
		}

		void Update()
		{
			if (m_Recording)
			{
				m_Frames++;
			}
			else if (State == RecorderState.ProcessingStarted)
			{
				// One frame to pre-process, then progress in quarters, then the file is reported saved.
				m_SaveStep++;
				if (m_SaveStep == 1)
				{
					OnPreProcessingDone?.Invoke();
				}
				else if (m_SaveStep <= 5)
				{
					OnFileSaveProgress?.Invoke(m_SaveId, (m_SaveStep - 1) * 0.25f);
				}
				else
				{
					State = RecorderState.TemporalRecordingAvailable;
					UnityEngine.Debug.Log("Moments: saved " + m_SavePath + " (" + m_Frames + " frames, not written)");
					OnFileSaved?.Invoke(m_SaveId, m_SavePath);
				}
			}
		}
	}
}

/*
 * Runs a Moments.Recorder through a GIF cycle per run: LateUpdate starts recording once the player
 * steps or recording is forced, pauses when the game asks, then saves and, if asked, uploads once
 * saving is done, the upload canvas is up and the progress bar is full. Recorder callbacks set the
 * saving flags and progress, which also ease the bar and tint the playback image.
 */
#region Imports

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

#endregion

[RequireComponent(typeof(Moments.Recorder))]
[AddComponentMenu("")]
public class RecordGameplay : MonoBehaviour
{
	#region Properties
	
	private Moments.Recorder	m_Recorder;

	private float				m_Progress = 0;
	private string				m_LastFile;
	private bool				m_IsSaving = false;
	private bool				m_hasSaved = false;
	private bool				m_uploadWhenReady = false;
	public bool HasAttemptedUpload { get { return m_hasAttemptedUpload; } }
	
	public bool CanSave
	{
		get { return !m_IsSaving && m_Recorder.State == Moments.RecorderState.TemporalRecordingAvailable; }
	}

	public bool IsRecording
	{
		get { return m_Recorder != null && m_Recorder.State == Moments.RecorderState.ReadyToRecord; }
	}

	private bool	m_IsUploading = false;
	private bool	m_hasAttemptedUpload = false;
	public bool CanUpload { get { return m_hasSaved && !m_IsUploading; } }
	
	public bool IsSaving
	{
		get { return m_IsSaving; }
	}

	public bool HasSaved
	{
		get { return m_hasSaved; }
	}

	public float SaveProgress
	{
		get { return m_Progress; }
	}

	public bool HasValidRecording
	{
		get { return m_Recorder.HasValidRecording; }
	}

	private string					m_TweetText;

	#endregion

	#region Methods

	// Use this for initialization
	void Start ()
	{
		m_Recorder = GetComponent<Moments.Recorder>();

		// Hooked in Start, which runs before the first LateUpdate; finishing pre-processing pauses
		// the recorder.
		m_Recorder.OnPreProcessingDone	= OnProcessingDone;
		m_Recorder.OnFileSaveProgress	= OnFileSaveProgress;
		m_Recorder.OnFileSaved			= OnFileSaved;
	}

	[NonSerialized] public bool m_saveWhenRecordingHasStopped;
	private bool m_hasStartedRecording = false;
	public UnityEngine.UI.RawImage playbackImage = null;

	public void ResetRecorder()
	{
		// The next LateUpdate may then start a fresh recording.
		m_hasStartedRecording = false;
	}

	// Events

	private void OnProcessingDone()
	{
		m_Recorder.Pause();
	}

	private void OnFileSaveProgress(int id, float percent)
	{
		// Events count only while a save started here is in flight.
		if (m_IsSaving)
			m_Progress = percent;
	}

	private void OnFileSaved(int id, string filepath)
	{
		if (m_IsSaving)
		{
			m_LastFile = filepath;
			m_IsSaving = false;
			m_hasSaved = true;
			m_Progress = 1.0f;
		}
	}

	// Public Methods

	public void Save()
	{
		// Pausing a live recording lets it reach the saveable state; each recording is saved at
		// most once.
		if(m_Recorder.State == Moments.RecorderState.ReadyToRecord) {
			m_Recorder.Pause();
		}
		if (!m_hasSaved && !m_IsSaving && m_Recorder.State == Moments.RecorderState.TemporalRecordingAvailable)
		{
			
			TranslationReference messageInTweet = Strings.TweetTextLowScore;
			{
				// A new best wins; otherwise above 50 is high, above 15 okay, anything lower keeps
				// the low text.
				if(Score.Instance.isNewBest) {
					messageInTweet = Strings.TweetTextBestScore;
				}
				else if(Score.effectiveScore > 50) {
					messageInTweet = Strings.TweetTextHighScore;
				}
				else if(Score.effectiveScore > 15) {
					messageInTweet = Strings.TweetTextOkayScore;
				}
			}
			
			m_TweetText = messageInTweet.Formated(Score.effectiveScore) + "  http://game.example/dl/";

			string publicFilename = string.Empty;

			string filename = "tmp";

			m_Recorder.Save(filename, publicFilename, Moments.ExportType.GIF, (isStickerCapture ? 500 : 3000) * 1000);

			// Saving counts as started only if the recorder entered processing.
			if (m_Recorder.State == Moments.RecorderState.ProcessingStarted)
			{
				m_IsSaving = true;
				m_Progress = 0;
			}
		}
	}
	
	public void DeleteLastRecording()
	{
	}

	public void SendStickerMessage()
	{
	}
	
	public bool UploadiOS()
	{
		return false;
	}

	public bool isStickerCapture { get; private set; }

	private bool didUpload = false;
	public string GenerateFileName()
	{

		DateTime newYear11 = new DateTime(2050, 1, 1, 1, 1, 1, 1, DateTimeKind.Utc);
		// Counts ticks down to a fixed future instant, so later calls give smaller numbers.
		return "Gifs/" + (newYear11.Ticks - DateTime.UtcNow.Ticks) + ".gif";
	}


	public void Upload()
	{
		// While recording, both flags defer the save and the upload until the game stops
		// recording.
		if(IsRecording) {
			m_saveWhenRecordingHasStopped = true;
			m_uploadWhenReady = true;
		}
		else {
			Save();

			if (!m_IsUploading)
				m_uploadWhenReady = true;
		}
	}

	public void DontUpload()
	{
		m_uploadWhenReady = false;
	}
	
	public RectTransform convertProgressBar;

	private void LateUpdate()
	{
		// A forced recording restarts as soon as a finished one is available.
		if(m_Recorder.State == Moments.RecorderState.TemporalRecordingAvailable && Game.Instance.forceRecord)
			ResetRecorder();

		if(!m_hasStartedRecording)
		{
			if(Game.Instance.HasPlayerStartedStepping || Game.Instance.forceRecord)
			{
				// No restart while a save is processing; per-recording flags are cleared before
				// Record.
				if (m_Recorder.State != Moments.RecorderState.ProcessingStarted)
				{
					didUpload = false;
				
					m_hasAttemptedUpload = false;
					m_hasSaved = false;
					m_IsSaving = false;
					m_uploadWhenReady = false;
		
					m_LastFile = string.Empty;
		
					m_hasStartedRecording = true;
					m_Recorder.Record();

					m_LastFile = string.Empty;
					m_Progress = 0;
					m_saveWhenRecordingHasStopped = false;

					isStickerCapture = Game.Instance.IsInStickerEditor;
				}
			}
		}
		
		if(Game.Instance.forceRecord)
			m_saveWhenRecordingHasStopped = true;

		// Without a bar, progress stays zero, so the upload check below never passes.
		Vector2 progress = Vector2.zero * m_Progress;
		if (convertProgressBar != null)
		{
			var rt = convertProgressBar;
			progress = rt.anchorMin;

			// Drops at once and rises by easing: each frame keeps 0.85 of the gap at 60 fps, so
			// from 0 toward 1 it reaches 0.15, snapping to 1 above 0.995.
			if (m_Progress < progress.x)
			{
				progress.x = m_Progress;
			}
			else
			{
				progress.x = Mathf.Lerp(m_Progress, progress.x, Mathf.Pow(0.85f, Time.unscaledDeltaTime * 60.0f));
				if (progress.x > 0.995f)
					progress.x = 1;
			}

			rt.anchorMin = progress;
		}

		if (playbackImage != null && playbackImage.isActiveAndEnabled)
		{
			playbackImage.texture = m_Recorder.playbackTexture;
			// Gray until the bar reaches 0.9, then turns white by 1.
			playbackImage.color = Color.Lerp(Color.gray, Color.white, Mathf.InverseLerp(0.9f, 1f, progress.x));
		}

		if (IsRecording && Game.Instance.ShouldStopRecording)
		{
			// Stop recording/timebuffering when gif finished
			m_Recorder.Pause();

			if(m_saveWhenRecordingHasStopped)
			{
				m_saveWhenRecordingHasStopped = false;
				Save();
			}
		}
			
		// Upload waits for the request, a finished save, the raised canvas and a full bar.
		if (m_uploadWhenReady && CanUpload && Game.Instance.mainButtons.isUploadCanvasFullyUp && progress.x >= 1)
		{
			m_uploadWhenReady = false;
			m_IsUploading = true;
			
			m_hasAttemptedUpload = true;
			
			Analytics.CustomEvent("gifShare", new Dictionary<string, object> {
				{ "points", Score.effectiveScore },
				{ "distance", Inventory.Instance.DistanceReached.Value },
			});

			// UploadiOS returns false, so uploading ends at once and CanUpload holds again.
			if (!UploadiOS())
			{
				didUpload = true;
				m_IsUploading = false;
			}
		}
	}

	#endregion

}

using System;
using System.Collections.Generic;

/// <summary>
/// A run as played: the input and score of every fixed frame, the events (deaths, revives) and the
/// footsteps, so a challenge opponent can replay it. Frames are stored counted from the first one
/// added, and played back counted from PlaybackState.startedReadingFromFixedFrame.
/// </summary>
[Serializable]
public class InputRecording
{
    [Serializable]
    public struct FloatEventEntry
    {
        public int frame;
        public int eventId;
        public float value;
    }

    /// <summary>
    /// The sole z of a foot as it lifted; footSteps holds one per foot index.
    /// </summary>
    [Serializable]
    public struct FootStepEntry
    {
        public int frame;
        public float value;
    }

    [Serializable]
    public class PlaybackState
    {
        public int startedReadingFromFixedFrame;
        public bool hasEnded;
        public int currentScore;
        /// <summary>How many footsteps the playback has reached.</summary>
        public int currentFootstepIndex;
        public int nextEventIndex;
        /// <summary>Events reached and not yet dealt with; the reader removes what it handles.</summary>
        public List<FloatEventEntry> unhandledEvents = new List<FloatEventEntry>();

        public int unhandledEventsCount
        {
            get { return unhandledEvents.Count; }
        }
    }

    public int firstFrame = -1;
    public List<bool> frames = new List<bool>();
    public List<int> scoreData = new List<int>();
    public List<FloatEventEntry> events = new List<FloatEventEntry>();
    public List<FootStepEntry> footSteps = new List<FootStepEntry>();

    int LocalFrame(int frame)
    {
        if (firstFrame < 0)
        {
            firstFrame = frame;
        }
        return frame - firstFrame;
    }

    public void AddFrame(int frame, bool inputDown, int score)
    {
        int local = LocalFrame(frame);
        // A skipped frame repeats the last one; a frame added twice keeps the later call.
        while (frames.Count < local)
        {
            frames.Add(frames.Count > 0 && frames[frames.Count - 1]);
            scoreData.Add(scoreData.Count > 0 ? scoreData[scoreData.Count - 1] : 0);
        }
        if (local < frames.Count)
        {
            frames[local] = inputDown;
            scoreData[local] = score;
        }
        else
        {
            frames.Add(inputDown);
            scoreData.Add(score);
        }
    }

    public void AddEvent(int frame, int eventId, float value)
    {
        events.Add(new FloatEventEntry { frame = LocalFrame(frame), eventId = eventId, value = value });
    }

    public void AddFootStep(int frame, int footIndex, float value)
    {
        while (footSteps.Count <= footIndex)
        {
            footSteps.Add(new FootStepEntry());
        }
        footSteps[footIndex] = new FootStepEntry { frame = LocalFrame(frame), value = value };
    }

    /// <summary>
    /// The input held at this frame of the playback. Past the last frame the input is released and
    /// the playback has ended.
    /// </summary>
    public bool ReadFrame(int frame, ref PlaybackState state)
    {
        int local = frame - state.startedReadingFromFixedFrame;
        while (state.currentFootstepIndex < footSteps.Count && footSteps[state.currentFootstepIndex].frame <= local)
        {
            state.currentFootstepIndex++;
        }
        if (local < 0 || local >= frames.Count)
        {
            state.hasEnded = local >= frames.Count;
            return false;
        }
        state.currentScore = scoreData[local];
        return frames[local];
    }

    /// <summary>
    /// Moves the events recorded up to this frame of the playback into state.unhandledEvents.
    /// </summary>
    public void ReadNextEventsForFrame(int frame, ref PlaybackState state)
    {
        int local = frame - state.startedReadingFromFixedFrame;
        while (state.nextEventIndex < events.Count && events[state.nextEventIndex].frame <= local)
        {
            state.unhandledEvents.Add(events[state.nextEventIndex++]);
        }
    }
}

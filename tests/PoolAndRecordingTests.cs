/*
 * Checks two pieces that need no booted scene. The first is an asset pool: the copy DestroyObject
 * hands back is deactivated after a frame and then reused. The second is an input recording, read
 * back by fixed frames counted from where playback starts.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PoolAndRecordingTests
{
    [Fact]
    public void PoolReusesTheCopyThatDestroyObjectHandsBack()
    {
        PlayerLoop.Reset();
        var prefab = new GameObject("Sparkle").AddComponent<PoolableAsset>();
        AssetPool pool = AssetPool.GetOrCreateAssetPoolForAsset(prefab);
        Assert.Same(pool, AssetPool.GetOrCreateAssetPoolForAsset(prefab));

        PoolableAsset first = pool.InstantiateNewPoolableAsset();
        Assert.NotSame(prefab, first);
        Assert.Same(pool, first.ownerPool);

        first.gameObject.DestroyObject();
        // The copy goes back to the pool only once a frame has run. Afterwards it still exists,
        // since the Unity null check passes, but it is inactive.
        PlayerLoop.Frame();
        Assert.True(first != null);
        Assert.False(first.gameObject.activeSelf);

        PoolableAsset second = pool.InstantiateNewPoolableAsset();
        Assert.Same(first, second);
        Assert.True(second.gameObject.activeSelf);
        // The only pooled copy is now taken, so a further request makes a new one.
        Assert.NotSame(first, pool.InstantiateNewPoolableAsset());
    }

    [Fact]
    public void RecordingReadsBackFramesEventsAndStepsInOrder()
    {
        var rec = new InputRecording();
        rec.AddFrame(100, false, 0);
        rec.AddFrame(101, true, 0);
        rec.AddFootStep(101, 0, 1.5f);
        rec.AddEvent(102, (int)RecordedEventId.Resurect, 2f);
        rec.AddFrame(102, true, 3);
        rec.AddFootStep(103, 1, 2.5f);
        rec.AddFrame(103, false, 4);

        var state = new InputRecording.PlaybackState { startedReadingFromFixedFrame = 10 };
        var inputs = new List<bool>();
        // Counting from fixed frame 10, frames 10 to 13 read the recorded frames 100 to 103.
        for (int frame = 10; frame < 14; frame++)
        {
            inputs.Add(rec.ReadFrame(frame, ref state));
            rec.ReadNextEventsForFrame(frame, ref state);
            // The event recorded at frame 102 is not yet read at frame 11.
            if (frame == 11)
                Assert.Equal(0, state.unhandledEventsCount);
        }
        Assert.Equal(new[] { false, true, true, false }, inputs);
        Assert.Equal(4, state.currentScore);
        Assert.Equal(2, state.currentFootstepIndex);
        Assert.Single(state.unhandledEvents);
        Assert.Equal(2f, state.unhandledEvents[0].value);
        Assert.False(state.hasEnded);

        // Reading past the last recorded frame returns false and marks playback as ended.
        Assert.False(rec.ReadFrame(14, ref state));
        Assert.True(state.hasEnded);
    }
}

// Part of `screen`: what a player sees and hears of the street's obstacles, the cars and the music.
using System.Linq;
using System.Text;
using UnityEngine;

public static class StreetScreen
{
    // Whether the game has shared with nearby players yet (it does at a scored step and at a
    // death); until then the packet buffer holds memory the game never wrote.
    public static bool shared;

    public static void Append(StringBuilder s)
    {
        BiPed biPed = BiPed.Instance;
        if (biPed != null && biPed.HasFeet)
            s.AppendLine($"feet: {biPed.backFoot.heelPos.z:0.00} to {biPed.inFrontFoot.tippyToePos.z:0.00}{(biPed.backFoot.IsStuckToGround || biPed.inFrontFoot.IsStuckToGround ? " (a foot stuck in a web)" : "")}{(biPed.hasFallenOver ? ", fallen: " + biPed.deathType : "")}");
        // The obstacles within 30 of the player, and the cars.
        Crack end = Game.Instance.mainPlayerGround.crackListSentinel;
        for (Crack c = end.next; c != end; c = c.next)
        {
            if (c.obstacle != null && Mathf.Abs(c.centerOfCrackHole.z - BiPed.InstancePos.z) < 30f)
                s.AppendLine($"{c.obstacle.info.name.ToLower()} at {c.centerOfCrackHole.z:0.00}: {(c.crackType == Crack.CrackType.FILLED ? "filled" : c.crackType == Crack.CrackType.WEB ? "web" : c.obstacle.IsBlocking ? "fire" : "quiet")}");
        }
        foreach (Car car in Game.Instance.carsRoot.GetComponentsInChildren<Car>())
            s.AppendLine($"car at {car.transform.position}: {(car.isOnMainRoad ? "on the main road" : car.hasDecidedToCrossCrossing ? "crossing" : "waiting at the crossing")}");
        // What the phone advertises to nearby players (RealtimeScoreSharing's buffer; the radio itself
        // is empty in the code).
        var buffer = (System.IntPtr)typeof(RealtimeScoreSharing).GetField("__unmanagedAddr", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
        if (shared && buffer != System.IntPtr.Zero)
        {
            var packet = System.Runtime.InteropServices.Marshal.PtrToStructure<RealtimeScoreSharing.DataPacket>(buffer);
            s.AppendLine($"shared nearby: score {packet.score}, legs {packet.legs}, body {packet.body}, head {packet.head}");
        }
        // The music: the main track and each track's volume.
        PlayMusicWithSteps music = Game.Instance.music;
        if (music.currentlyMainTrack != null || music.menu.source != null)
        {
            string Name(PlayMusicWithSteps.Track t) => t == music.menu ? "menu" : t == music.intro ? "intro" : t == music.solo ? "solo" : "none";
            s.AppendLine($"music: {Name(music.currentlyMainTrack)}, beat {(music.currentlyMainTrack != null ? music.currentlyMainTrack.beat : 0f):0.0}; volumes "
                + string.Join(", ", new[] { music.menu, music.intro, music.solo }.Select(t => $"{Name(t)} {t.currentVolumeAmount:0.00}")));
        }
    }
}

using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

[Collection("Plugin")]
public class J05_SoundsTests
{
    static ConfigEntry<float> Volume => Object.FindObjectOfType<EvtaLix.Plugin>().Config.Bind("Audio", "Sound volume", 0.6f);

    // Sounds played while `act` runs and a few frames after (the pick poll runs every 50 ms).
    static (string clip, float volume)[] Played(System.Action act)
    {
        EngineLoop.Step(5);
        AudioSource.PlayLog.Clear();
        act();
        EngineLoop.Step(10);
        return AudioSource.PlayLog.ToArray();
    }

    [Fact]
    public void Picking_a_mapped_card_plays_its_jingle_at_the_set_volume_and_abilities_play_theirs()
    {
        var (p1, p2) = Kit.Fresh();
        try
        {
            var honk = Played(() => Kit.Give(p1, "HONK"));
            Assert.Equal(new[] { ("Sfx_Get_Honk.wav", Round(0.14f * 0.6f * 0.6f)) }, honk.Select(s => (s.clip, Round(s.volume))));

            Volume.Value = 1f;
            var kirby = Played(() => Kit.Give(p2, "Kirby"));
            Assert.Equal(new[] { ("Sfx_Get_Kirby.wav", Round(0.14f * 0.6f)) }, kirby.Select(s => (s.clip, Round(s.volume))));

            Kit.Give(p1, "Falcon Punch");
            AudioSource.PlayLog.Clear();
            Kit.Point(p1, p2, 200, KeyCode.V);
            Assert.Contains(AudioSource.PlayLog, s => s.clip == "Sfx_FalconPunch.wav" && Round(s.volume) == Round(0.16f * 0.6f));
        }
        finally { Volume.Value = 0.6f; }
    }

    static float Round(float v) => (float)System.Math.Round(v, 4);

    // Two cards arriving in one poll (a hand restored at once) play nothing; a card without a
    // jingle plays nothing; Meth is scaled down; volume 0 silences everything.
    [Fact]
    public void Jingles_skip_bulk_arrivals_and_unmapped_cards_and_follow_scale_and_mute()
    {
        var (p1, p2) = Kit.Fresh();
        try
        {
            Assert.Empty(Played(() => { Kit.Give(p1, "HONK"); Kit.Give(p1, "Kirby"); }));
            Assert.Empty(Played(() => Kit.Give(p1, "Bulber")));
            Assert.Equal(new[] { Round(0.14f * 0.3f * 0.6f * 0.6f) }, Played(() => Kit.Give(p1, "Meth")).Select(s => Round(s.volume)));
            Volume.Value = 0f;
            Assert.Empty(Played(() => Kit.Give(p2, "HONK")));
        }
        finally { Volume.Value = 0.6f; }
    }
}

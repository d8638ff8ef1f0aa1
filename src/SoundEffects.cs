using Godot;
using System;
using System.Collections.Generic;

/// <summary>
/// Queues sound effects by index during a game cycle and plays each queued sound once, panned and
/// attenuated by the average distance of its sources from the player.
/// </summary>
public class SoundEffects : Node
{
    /// <summary>
    /// How many sounds does this class keep track of?
    /// </summary>
    public const int SFX_COUNT = 22;

    /// <summary>
    /// How many audio channels can play sounds at once?
    /// </summary>
    public const int SFX_CHANNELS = 32;

    /// <summary>
    /// Referring to the node preloaded onto the scene as a tree node.
    /// </summary>
    public App App;

    /// <summary>
    /// References the playfield class for easier access for our purposes.
    /// </summary>
    public Playfield Current;

    /// <summary>
    /// Array of bools to represent if that index's sound effect is active and should be played in the next cycle.
    /// </summary>
    public bool[] Flags;

    /// <summary>
    /// A list of coordinates from which a given sound should play from.
    /// </summary>
    public List<int[]>[] Coords;

    /// <summary>
    /// Default array to preload each sound from their given sound file to be played with.
    /// We pre-emptively define an array of size SFX_COUNT as a constant for easier control
    /// over the number of possible sounds to play.
    /// </summary>
    public AudioStream[] Sounds;

    /// <summary>
    /// Array to collect all sound effect channels that can then be played upon
    /// setting any of the flags to true. This will be played in the following cycle,
    /// in case you managed to move faster than the game loop.
    /// </summary>
    public AudioStreamPlayer2D[] Channels;

    /// <summary>
    /// Defines which channel we are currently upon, for queueing purposes.
    /// </summary>
    public int CurrentChannel;

    public float TimeWarpMultiplier;

    public const int BOULDER_LANDING = 0;
    public const int GEM_LANDING = 1;
    public const int NUT_CRACKING = 2;
    public const int EXPLOSION_BOMB = 3;
    public const int EXPLOSION_BUTTERFLY = 4;
    public const int EXPLOSION_DYNAMITE = 5;
    public const int EXPLOSION_FIREFLY = 6;
    public const int EXPLOSION_GHOST = 7;
    public const int KEY_TAKEN = 8;
    public const int DYNAMITE_TAKEN = 9;
    public const int DYNAMITE_PLACE = 10;
    public const int ACID = 11;
    public const int PLAYER_MOVE = 12;
    public const int PLAYER_DIG = 13;
    public const int EMERALD_TAKEN = 14;
    public const int SAPPHIRE_TAKEN = 15;
    public const int PLAYER_EXPLODE = 16;
    public const int PLAYER_SCREAM = 17;
    public const int MONKEY_FOLLOW = 18;
    public const int MONKEY_STOP = 19;
    public const int MONKEY_EXPLODE = 20;
    public const int SAPPHIRE_CRUSHING = 21;

    public override void _Ready()
    {
        // Sets up the below nodes, in the event we want to utilise them later.
        App = GetNode<App>("/root/App");
        Current = GetNode<Playfield>("/root/App/Current");

        // Preloads each Audio File manually as they will be called as necessary.
        Sounds = new AudioStream[SFX_COUNT];
        Sounds[BOULDER_LANDING] = GD.Load<AudioStream>("res://Audio/Boulder Landing.mp3");
        Sounds[GEM_LANDING] = GD.Load<AudioStream>("res://Audio/Gem Landing.mp3");
        Sounds[NUT_CRACKING] = GD.Load<AudioStream>("res://Audio/Nut Cracking.ogg");
        Sounds[EXPLOSION_BOMB] = GD.Load<AudioStream>("res://Audio/Explosion Bomb.mp3");
        Sounds[EXPLOSION_BUTTERFLY] = GD.Load<AudioStream>("res://Audio/Explosion Butterfly.mp3");
        Sounds[EXPLOSION_DYNAMITE] = GD.Load<AudioStream>("res://Audio/Explosion Dynamite.mp3");
        Sounds[EXPLOSION_FIREFLY] = GD.Load<AudioStream>("res://Audio/Explosion Firefly.mp3");
        Sounds[EXPLOSION_GHOST] = GD.Load<AudioStream>("res://Audio/Explosion Ghost.mp3");
        Sounds[KEY_TAKEN] = GD.Load<AudioStream>("res://Audio/Key Taken.mp3");
        Sounds[DYNAMITE_TAKEN] = GD.Load<AudioStream>("res://Audio/Dynamite Taken.mp3");
        Sounds[DYNAMITE_PLACE] = GD.Load<AudioStream>("res://Audio/Dynamite Place.mp3");
        Sounds[ACID] = GD.Load<AudioStream>("res://Audio/Acid.mp3");
        Sounds[PLAYER_MOVE] = GD.Load<AudioStream>("res://Audio/Player Move.mp3");
        Sounds[PLAYER_DIG] = GD.Load<AudioStream>("res://Audio/Player Dig.mp3");
        Sounds[EMERALD_TAKEN] = GD.Load<AudioStream>("res://Audio/Emerald Taken.mp3");
        Sounds[SAPPHIRE_TAKEN] = GD.Load<AudioStream>("res://Audio/Sapphire Taken.mp3");
        Sounds[PLAYER_EXPLODE] = GD.Load<AudioStream>("res://Audio/Player Explode.mp3");
        Sounds[PLAYER_SCREAM] = GD.Load<AudioStream>("res://Audio/Player Scream.mp3");
        Sounds[MONKEY_FOLLOW] = GD.Load<AudioStream>("res://Audio/Monkey Follow.mp3");
        Sounds[MONKEY_STOP] = GD.Load<AudioStream>("res://Audio/Monkey Stop.mp3");
        Sounds[MONKEY_EXPLODE] = GD.Load<AudioStream>("res://Audio/Monkey Explode.mp3");
        Sounds[SAPPHIRE_CRUSHING] = GD.Load<AudioStream>("res://Audio/Sapphire Crushing.mp3");

        // Channels are children of this node, so their 2D position is relative to it when panning.
        Channels = new AudioStreamPlayer2D[SFX_CHANNELS];
        for (int i = 0; i < SFX_CHANNELS; i++)
        {
            Channels[i] = new AudioStreamPlayer2D();
            AddChild(Channels[i]);
        }

        Flags = new bool[SFX_COUNT];
        Coords = new List<int[]>[SFX_COUNT];
        // Each sound owns its own list, so positions queued for one index never affect another.
        for (int i = 0; i < Coords.Length; i++)
        {
            Coords[i] = new List<int[]>();
        }
    }

    public void SetFlag(int Flag)
    {
        Flags[Flag] = true;
        // With no position given, the sound is placed at the player's own tile: pan 0 and full
        // closeness.
        Coords[Flag].Add(new int[2] { Current.Player.X, Current.Player.Y });
    }

    public void SetFlag(int Flag, int X, int Y)
    {
        Flags[Flag] = true;
        Coords[Flag].Add(new int[2] { X, Y });
    }

    /// <summary>
    /// The flag and its positions are reset together, so the next cycle's average is never mixed
    /// with stale coordinates.
    /// </summary>
    public void ClearFlag(int Flag)
    {
        Flags[Flag] = false;
        Coords[Flag].Clear();
    }

    public void ClearFlags()
    {
        for (int i = 0; i < Flags.Length; i++)
        {
            ClearFlag(i);
        }
    }

    /// <summary>
    /// Plays the audio corresponding to their respective index in the given audio array.
    /// </summary>
    public void PlayPreCycleSounds()
    {
        // If the "hold to warp" music exploit is engaged, all sounds will play at a higher pitch.
        if (Input.IsActionPressed("warp"))
        {
            // Warp doubles the final pitch of every sound played in this call, on top of any
            // random variation.
            TimeWarpMultiplier = 2f;
        }
        else
        {
            TimeWarpMultiplier = 1f;
        }

        if (Flags[BOULDER_LANDING])
        {
            PlaySoundWithVariance(BOULDER_LANDING, -25, 15);
        }
        if (Flags[GEM_LANDING])
        {
            PlaySoundWithVariance(GEM_LANDING, -20, 20);
        }
        if (Flags[NUT_CRACKING])
        {
            PlaySoundWithVariance(NUT_CRACKING, -20, 20);
        }
        if (Flags[SAPPHIRE_CRUSHING])
        {
            PlaySoundWithVariance(SAPPHIRE_CRUSHING, -20, 20);
        }
        if (Flags[EXPLOSION_BOMB])
        {
            PlaySoundWithVariance(EXPLOSION_BOMB, -25, 15);
        }
        if (Flags[EXPLOSION_BUTTERFLY])
        {
            PlaySoundWithVariance(EXPLOSION_BUTTERFLY, -25, 15);
        }
        if (Flags[EXPLOSION_DYNAMITE])
        {
            PlaySoundWithVariance(EXPLOSION_DYNAMITE, -25, 15);
        }
        if (Flags[EXPLOSION_FIREFLY])
        {
            PlaySoundWithVariance(EXPLOSION_FIREFLY, -25, 15);
        }
        if (Flags[EXPLOSION_GHOST])
        {
            PlaySoundWithVariance(EXPLOSION_GHOST, -25, 15);
        }
        if (Flags[MONKEY_EXPLODE])
        {
            PlaySoundWithVariance(MONKEY_EXPLODE, -25, 15);
        }
        if (Flags[MONKEY_FOLLOW])
        {
            PlaySoundWithVariance(MONKEY_FOLLOW, -25, 15, .6f);
        }
        if (Flags[MONKEY_STOP])
        {
            PlaySoundWithVariance(MONKEY_STOP, -25, 15, .6f);
        }
        if (Flags[ACID])
        {
            PlaySoundWithVariance(ACID, -40, 20);
        }
        if (Flags[KEY_TAKEN])
        {
            PlaySoundWithVariance(KEY_TAKEN, -15);
        }
        if (Flags[DYNAMITE_TAKEN])
        {
            PlaySoundWithVariance(DYNAMITE_TAKEN, -15);
        }
        if (Flags[DYNAMITE_PLACE])
        {            
            PlaySoundWithVariance(DYNAMITE_PLACE);
        }
        if (Flags[PLAYER_MOVE])
        {
            PlaySoundWithVariance(PLAYER_MOVE);
        }
        if (Flags[PLAYER_DIG])
        {
            PlaySoundWithVariance(PLAYER_DIG);
        }
        if (Flags[EMERALD_TAKEN])
        {
            PlaySoundWithVariance(EMERALD_TAKEN);
        }
        if (Flags[SAPPHIRE_TAKEN])
        {
            PlaySoundWithVariance(SAPPHIRE_TAKEN);
        }
        if (Flags[PLAYER_EXPLODE])
        {
            PlaySoundWithVariance(PLAYER_EXPLODE, -25, 15);
        }
        if (Flags[PLAYER_SCREAM])
        {
            PlaySoundWithVariance(PLAYER_SCREAM, -10, 10);
        }
    }

    /// <summary>
    /// Plays a sound from the provided audio array and index, and offsets
    /// its pitch by a random value between "minvariation" and "maxvariation".
    /// </summary>
    public void PlaySoundWithVariance(int SoundNum, float MinVariation = 0, float MaxVariation = 0, float VolumeMultiplier = 1)
    {
        // Channels are reused round-robin, so stopping here cuts off whatever this channel was
        // still playing; more than 32 sounds queued before a channel comes round again will
        // truncate the oldest.
        Channels[CurrentChannel].Stop();

        float[] SoundInfo = GetAvgSoundInfo(SoundNum);
        // Pan in -1..1 maps to an x position of 0..1536. A sound averaging 16 tiles right gives
        // pan 0.5 and x = 768 + 384 = 1152.
        Channels[CurrentChannel].Position = new Vector2(768 + (768 * SoundInfo[0]), 0);
        // Closeness 1 with multiplier 1 gives 0 dB and closeness 0 gives -10 dB. The monkey sounds
        // use a 0.6 multiplier, so even at the player's tile they play at (1 - 0.6) * -10 = -4 dB.
        Channels[CurrentChannel].VolumeDb = (1 - (SoundInfo[1] * VolumeMultiplier)) * -10;

        // If a 0 is provided for both variance parameters, variance defaults to 0.
        float Pitch = 1;
        // Only a non-zero range draws a random number, so sounds called with the defaults keep
        // pitch exactly 1.
        if (MinVariation < 0 || MaxVariation > 0)
        {
            // Variation is in percent. -25..15 gives a pitch of 0.75..1.15, which becomes 1.5..2.3
            // while warp is held.
            Pitch += App.RandomFloatRange(MinVariation, MaxVariation) / 100;
        }

        // Sets the selected channel to play at the designated pitch.
        Channels[CurrentChannel].PitchScale = Pitch * TimeWarpMultiplier;
        Channels[CurrentChannel].Stream = Sounds[SoundNum];
        Channels[CurrentChannel].Play();

        NextChannel();
    }

    public float[] GetAvgSoundInfo(int Sound)
    {
        int Pan = 0;
        float Distance = 0;

        foreach (int[] CoordinatePair in Coords[Sound])
        {
            Pan += CoordinatePair[0] - Current.Player.X;
            // The distance term is the straight-line distance. Sources at dx 6, dy 8 add 10.
            Distance += Mathf.Sqrt((CoordinatePair[0] - Current.Player.X) * (CoordinatePair[0] - Current.Player.X) + (CoordinatePair[1] - Current.Player.Y) * (CoordinatePair[1] - Current.Player.Y));
        }

        // Every call point appended by SetFlag counts equally, so several sources of one sound
        // play once from their averaged position.
        float AvgPan = (float)Pan / Coords[Sound].Count;
        float AvgDistance = Distance / Coords[Sound].Count;

        AvgPan = Mathf.Clamp(AvgPan, -32, 32);
        AvgDistance = Mathf.Clamp(AvgDistance, 0, 32);

        // Returns { pan in -1..1, closeness in 0..1 }, where closeness 1 means at the player and 0
        // means 32 or more away.
        return new float[2] { AvgPan / 32, (32 - AvgDistance) / 32 };
    }

    public void NextChannel()
    {
        // Wraps after the last channel, so index 31 is followed by 0.
        CurrentChannel++;
        if (CurrentChannel >= SFX_CHANNELS)
        {
            CurrentChannel = 0;
        }
    }
}

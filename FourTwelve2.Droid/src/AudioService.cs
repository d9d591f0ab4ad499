/*
 * Plays short sound effects on Android, keeping one cached MediaPlayer per Sound value in an array
 * indexed by the enum's integer value, with a matching lock object per slot. Initialize reads the
 * feature flag and the user's sound setting, and only when both allow sound does it size the
 * arrays and create every player up front. PlaySound reuses or lazily rebuilds a slot's player,
 * while Sleep releases all players and Resume or Reset re-check the setting and rebuild. Any
 * player that fails is released and nulled, so the next request creates a fresh one.
 */
using Android.Media;
using Android.Runtime;

using System;

using Xamarin.Forms;

[assembly: Dependency(typeof(FourTwelve2.Droid.AudioService))]

namespace FourTwelve2.Droid
{
    /// <summary>
    /// Registered with DependencyService through the assembly attribute; Preserve keeps all members
    /// from being stripped by the linker.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AudioService : IAudioService
    {
        private bool Enabled { get; set; }
        private MediaPlayer[] _audioPlayers;
        private object[] _locks;

        /// <summary>
        /// Leaves Enabled false and both arrays null, so PlaySound returns at once and Sleep does
        /// nothing.
        /// </summary>
        internal AudioService(int dummy)
        {
        }

        public AudioService()
        {
            Initialize();
        }

        private void Initialize()
        {
            try
            {
                Enabled = IsEffectiveEnabled();
                if(Enabled == false)
                {
                    return;
                }

                // Arrays are allocated only once; a later re-enable after a disable reuses them.
                // Their length equals the enum's value count, e.g. seven values give slots 0 to 6.
                if (_audioPlayers == null)
                {
                    Int32 soundTypes = Enum.GetValues(typeof(Sound)).Length;
                    _audioPlayers = new MediaPlayer[soundTypes];
                    _locks = new object[soundTypes];
                    for (Int32 index = 0; index < soundTypes; index++)
                    {
                        _locks[index] = new object();
                    }

                    EnsureAudioPlayers();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sound is on only when IFeatureService and IUserSettings both resolve, the feature flag
        /// is set and the user setting allows sounds; a missing service counts as off.
        /// </summary>
        private bool IsEffectiveEnabled()
        {
            IFeatureService featureService = DependencyService.Get<IFeatureService>();
            IUserSettings userSettings = DependencyService.Get<IUserSettings>();
            bool fs_enabled = featureService != null && featureService.IsFeatureEnabled("Feat001");

            if (fs_enabled == false) { return false; }

            if(userSettings == null) { return false; }

            return userSettings.GetSoundsEnabled();
        }

        void IAudioService.PlaySound(Sound sound)
        {
            if(Enabled == false) { return; }
            try
            {
                lock (_locks[(Int32)sound])
                {
                    MediaPlayer player = EnsureAudioPlayer(sound);

                    if (player == null)
                    {
                        return;
                    }

                    // EnsureAudioPlayer has already rewound a player that is still playing, so
                    // that sound restarts from the beginning rather than being started a second
                    // time.
                    if (player.IsPlaying)
                    {
                        return;
                    }

                    player.Start();
                }

            }
            catch (Exception)
            {
                // Discards the slot so the next call builds a new player.
                ClearPlayer(sound);
            }
        }

        private void ClearPlayer(Sound sound)
        {
            // Monitor locks are reentrant, so this works when called from inside
            // EnsureAudioPlayer's lock on the same slot.
            lock (_locks[(Int32)sound])
            {
                _audioPlayers[(Int32)sound]?.Release();
                _audioPlayers[(Int32)sound] = null;
            }
        }
        /// <summary>
        /// Enabled is left as it is, so after Sleep a PlaySound call rebuilds its one player
        /// lazily.
        /// </summary>
        void IAudioService.Sleep()
        {
            if (_audioPlayers == null) { return; }

            for (Int32 index = 0; index < _audioPlayers.Length; index++)
            {
                lock (_locks[index])
                {
                    MediaPlayer player = _audioPlayers[index];
                    // The slot is nulled under the lock before release, so no other caller can
                    // pick up a released player.
                    _audioPlayers[index] = null;

                    player?.Release();
                }
            }
        }

        void IAudioService.Resume()
        {
            try
            {
                Boolean nowEnabled = IsEffectiveEnabled();
                // Initialize runs only when the setting changed. Disabling just turns Enabled
                // false and keeps the existing players.
                if (Enabled != nowEnabled)
                {
                    Initialize();
                }
                if(Enabled == false)
                {
                    return;
                }

                // Rebuilds slots that Sleep emptied; slots that still hold a player are left as
                // they are.
                EnsureAudioPlayers();
            }
            catch (Exception)
            {
            }
        }

        void IAudioService.Reset()
        {
            try
            {
                Reset();
            }
            catch (Exception)
            {
            }
        }

        private void Reset()
        {
            Boolean nowEnabled = IsEffectiveEnabled();
            if (Enabled != nowEnabled)
            {
                Initialize();
            }
        }

        private void EnsureAudioPlayers()
        {
            try
            {
                Array sounds = Enum.GetValues(typeof(Sound));
                foreach (Sound sound in sounds)
                {
                    EnsureAudioPlayer(sound);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the cached player, rewinding it if it is still playing, or creates and stores a
        /// new one. It returns null when rewinding fails, and can return null when creation fails.
        /// </summary>
        private MediaPlayer EnsureAudioPlayer(Sound sound)
        {
            lock (_locks[(Int32)sound])
            {
                MediaPlayer player = _audioPlayers[(Int32)sound];

                if (player != null)
                {
                    if (player.IsPlaying)
                    {
                        try
                        {
                            player.SeekTo(0);
                        }
                        catch (Exception)
                        {
                            ClearPlayer(sound);
                            return null;
                        }
                    }

                    return player;
                }

                _audioPlayers[(Int32)sound] = player = CreateMediaPlayer(sound);
                return player;
            }
        }

        private MediaPlayer CreateMediaPlayer(Sound sound)
        {
            try
            {
                MediaPlayer player = MediaPlayer.Create(global::Android.App.Application.Context, GetResourceIdFor(sound));
                player.Completion += (sender, e) =>
                {
                    MediaPlayer mediaPlayer = sender as MediaPlayer;
                    // Rewinding after playback finishes lets the next Start play from the
                    // beginning.
                    lock (_locks[(Int32)sound])
                    {
                        if (mediaPlayer == null) { return; }
                        mediaPlayer.SeekTo(0);
                    }
                };
                player.Error += (sender, e) =>
                {
                    // An errored player is released and removed so it is never reused.
                    ClearPlayer(sound);
                    return;
                };
                return player;
            }
            catch (Exception)
            {
                ClearPlayer(sound);
                return null;
            }
        }

        private static int GetResourceIdFor(Sound sound)
        {
            switch (sound)
            {
                case Sound.Cross: return Resource.Raw.audio_android_button_on;
                case Sound.ExtraCross: return Resource.Raw.audio_android_button_off;
                case Sound.Missed: return Resource.Raw.audio_android_checkbox_on;
                case Sound.Undo: return Resource.Raw.audio_android_checkbox_off;
                case Sound.RowClosed: return Resource.Raw.audio_android_new_bin;
                case Sound.HidePoints: return Resource.Raw.audio_android_new_column;
                case Sound.DoubleCross: return Resource.Raw.audio_android_score;
            }

            // Unmatched enum values fall back to the same resource as Cross.
            return Resource.Raw.audio_android_button_on;
        }

    }
}

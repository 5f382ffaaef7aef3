// Stand-in for the XNA Framework 3.1 audio and media player: sound effects, their instances and the
// media player keep the state and volumes that the calls give them; no sound is made.
namespace Microsoft.Xna.Framework.Audio
{
    public enum SoundState { Playing, Paused, Stopped }

    public class SoundEffect
    {
        public static float MasterVolume { get; set; } = 1;

        public string Name { get; private set; }

        internal SoundEffect(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Always returns true without playing anything; XNA plays the sound and can return false.
        /// </summary>
        public bool Play(float volume, float pitch, float pan)
        {
            return true;
        }

        public SoundEffectInstance CreateInstance()
        {
            return new SoundEffectInstance();
        }
    }

    public class SoundEffectInstance
    {
        public SoundState State { get; private set; } = SoundState.Stopped;
        public float Volume { get; set; } = 1;

        public void Play() { this.State = SoundState.Playing; }
        public void Stop() { this.State = SoundState.Stopped; }
        public void Dispose() { this.State = SoundState.Stopped; }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    public class Song
    {
        public string Name { get; private set; }

        internal Song(string name)
        {
            this.Name = name;
        }
    }

    public class MediaQueue
    {
        public Song ActiveSong { get; internal set; }
    }

    public static class MediaPlayer
    {
        public static MediaState State { get; private set; }
        public static float Volume { get; set; } = 1;
        public static MediaQueue Queue { get; } = new MediaQueue();

        /// <summary>
        /// Records only the song and the state, which stays Playing; XNA plays the song and goes to
        /// Stopped when it ends.
        /// </summary>
        public static void Play(Song song)
        {
            Queue.ActiveSong = song;
            State = MediaState.Playing;
        }

        public static void Pause()
        {
            if (State == MediaState.Playing)
                State = MediaState.Paused;
        }

        public static void Resume()
        {
            if (State == MediaState.Paused)
                State = MediaState.Playing;
        }

        public static void Stop()
        {
            State = MediaState.Stopped;
        }
    }
}

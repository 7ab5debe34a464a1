// Stands in for Plugin.SimpleAudioPlayer. There is no sound device: a loaded sound "plays" at once and
// each play is counted. Test hook: CrossSimpleAudioPlayer.Players lists every player made, with its PlayCount.
using System.Collections.Generic;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool IsPlaying { get; }

        bool Load(Stream audioStream);

        void Play();

        void Stop();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static readonly List<SimpleAudioPlayer> Players = new List<SimpleAudioPlayer>();

        public static ISimpleAudioPlayer CreateSimpleAudioPlayer()
        {
            var player = new SimpleAudioPlayer();
            lock (Players)
            {
                Players.Add(player);
            }
            return player;
        }
    }

    public sealed class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        private byte[] sound;

        /// <summary>Plays of a loaded sound.</summary>
        public int PlayCount { get; private set; }

        /// <summary>Always false: with no sound device a play ends at once.</summary>
        public bool IsPlaying => false;

        public bool Load(Stream audioStream)
        {
            if (audioStream == null)
            {
                return false;
            }
            var buffer = new MemoryStream();
            audioStream.CopyTo(buffer);
            sound = buffer.ToArray();
            return sound.Length > 0;
        }

        public void Play()
        {
            if (sound != null && sound.Length > 0)
            {
                PlayCount++;
            }
        }

        public void Stop()
        {
        }
    }
}

/*
 * Checks the shared Globals against the content on disk and against the media player. Every PNG
 * under Content/Textures must be loaded under its bare name. Four tinted variants must equal their
 * source's pixels, with each channel raised and capped at 255. A second test builds its own
 * Globals and plays five random songs, which must be five different songs. It then checks that a
 * paused song resumes only when asked. Both tests run in the "Game" collection on the fixture's
 * game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameGlobals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace AvatarMan.Tests
{
    /// <summary>
    /// The shared Globals: textures and their tints, and the random songs.
    /// </summary>
    [Collection("Game")]
    public class GlobalsTests
    {
        private readonly GameFixture fixture;

        public GlobalsTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Reads a texture's colours into a row-major array of Width*Height entries, so two
        /// textures can be compared pixel for pixel with Assert.Equal.
        /// </summary>
        private static Color[] Pixels(Texture2D texture)
        {
            Color[] pixels = new Color[texture.Width * texture.Height];
            texture.GetData(pixels);
            return pixels;
        }

        [Fact]
        public void EveryTextureIsLoadedAndTheTintedVariantsAreMade()
        {
            Dictionary<string, GameTexture> textures = Globals.Instance.Textures;
            string[] files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Content", "Textures"), "*.png");
            // Without this the loop below would pass with nothing checked when no texture files
            // were copied next to the test binaries.
            Assert.NotEmpty(files);
            foreach (string name in files.Select(Path.GetFileNameWithoutExtension))
                Assert.Equal("Textures\\" + name, textures[name].texture.Name);

            // Each tuple gives the variant's name, its source texture and the amounts added to R,
            // G and B. The expected pixels are worked out here from the source, so a change to
            // either the source or the tint shows up.
            foreach (var (variant, source, r, g, b) in new[] { ("Wall1B", "Wall1", 15, 15, 60), ("Floor0PressedG", "Floor0Pressed", 0, 60, 0),
                ("Ext21B", "Ext11", 0, 0, 120), ("FloorSquareG", "FloorSquare", 0, 25, 0) })
                Assert.Equal(Pixels(textures[source].texture).Select(c => new Color(
                    (byte)Math.Min(255, c.R + r), (byte)Math.Min(255, c.G + g), (byte)Math.Min(255, c.B + b), c.A)), Pixels(textures[variant].texture));

            // each channel adds up to 255, the alpha stays, the texture tinted is left as it was
            Color[] pixels = { new Color(250, 10, 0, 128), new Color(0, 250, 200, 255) };
            Texture2D texture = new Texture2D(this.fixture.Game.GraphicsDevice, 2, 1);
            texture.SetData(pixels);
            // Worked through: 250+15 caps at 255, 10+15 is 25, 0+60 is 60 and alpha 128 stays;
            // 0+15 is 15, while 250+15 and 200+60 both cap at 255.
            Assert.Equal(new[] { new Color(255, 25, 60, 128), new Color(15, 255, 255, 255) }, Pixels(Globals.Instance.TintTexture(texture, 15, 15, 60)));
            // TintTexture must return new pixels and leave the texture passed in unchanged.
            Assert.Equal(pixels, Pixels(texture));
        }

        [Fact]
        public void RandomSongsAllPlayOnceBeforeAnyRepeatsAndAPausedSongResumesOnlyWhenAsked()
        {
            // The player's state and song are saved here so the finally block can put the shared
            // MediaPlayer back as other tests found it.
            MediaState state = MediaPlayer.State;
            Song song = MediaPlayer.Queue.ActiveSong;
            try
            {
                // a Globals of its own, whose songs left to play no other test has played
                Globals globals = new Globals(this.fixture.Game.Content, null);
                globals.LoadSongs();
                List<string> played = new List<string>();
                for (int i = 0; i < 5; i++)
                {
                    // Stopping first makes each call start a song rather than find one already
                    // playing.
                    MediaPlayer.Stop();
                    globals.PlayRandomSong(true);
                    Assert.Equal(MediaState.Playing, MediaPlayer.State);
                    played.Add(MediaPlayer.Queue.ActiveSong.Name);
                }
                // Sorted, the five names must be exactly Song1 to Song5, so five calls played each
                // song once with no repeat.
                Assert.Equal(Enumerable.Range(1, 5).Select(n => "Sound\\Song\\Song" + n), played.OrderBy(n => n));

                MediaPlayer.Pause();
                // With the player paused, false leaves it paused on the same song; true then
                // resumes that song rather than picking another.
                globals.PlayRandomSong(false);
                Assert.Equal((MediaState.Paused, played[4]), (MediaPlayer.State, MediaPlayer.Queue.ActiveSong.Name));
                globals.PlayRandomSong(true);
                Assert.Equal((MediaState.Playing, played[4]), (MediaPlayer.State, MediaPlayer.Queue.ActiveSong.Name));
            }
            finally
            {
                // The saved song is played again, then paused or stopped to match the saved state.
                if (song != null)
                    MediaPlayer.Play(song);
                if (state == MediaState.Paused)
                    MediaPlayer.Pause();
                else if (state == MediaState.Stopped)
                    MediaPlayer.Stop();
            }
        }
    }
}

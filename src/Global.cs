/*
 * Holds the game's shared static state and helpers: framework objects, fonts and textures, the
 * looping music track, and save-storage access. Music goes through loadSong, which creates the
 * looping instance, then through playSong and stopSong, which share the musicFadeOut flag. Storage
 * containers are named per gamertag and per trial or full mode. Load and Save use a container with
 * a "2" suffix that holds XML-serialized objects, while LoadOLD, OldSaveFileFound and savePuzzle
 * use the unsuffixed container. DrawText and getBackgroundColor are drawing helpers, and
 * getBackgroundColor also reseeds the shared Random.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using System.Xml.Serialization;

namespace Picbox
{
    public class Global
    {
        /// <summary>
        /// Shared by other classes for random picks; getBackgroundColor replaces it with a freshly
        /// seeded instance on each call.
        /// </summary>
        public static Random rand;
        public static bool DEBUG = false;
        #region Framework Objects

        public static Controller controller;
        public static GraphicsDevice GraphicsDevice;
        public static Picbox root;
        public static ContentManager Content;
        #endregion

        #region Texture2Ds


        public static SpriteFont Font_Comic60;
        public static SpriteFont Font_Numbers;
        public static SpriteFont largeFont;
        public static SpriteFont Font_Buttons;

        public static Texture2D pixel;
        #endregion

        public static GameScreen.Messages messages;

        public static ScreenFade fade;

        public static bool musicFadeOut = false;
        /// <summary>
        /// Surface format used for the avatar render target.
        /// </summary>
        public static SurfaceFormat sf;

        public static Texture2D awardmentImage;
        public static Texture2D awardmentBackgroundImage;
        public static SoundEffect awardmentSound;
        public static Awardments awardments;

        public static SpriteBatch spriteBatch;

        private static SoundEffect music;
        public static SoundEffectInstance musicInstance;
        private static string songPlaying;

        public static int currentSong = 0;

        public static ResultsDataCollection resultsDataCollection;

        public static string fileName_options = "Picbox_Options";

        public static string containerName = "Picbox_Save";
        public static string trialContainerName = "Picbox_Trial";
        public static EasyStorage.IAsyncSaveDevice SaveDevice;

        public static string createResultsString(string puzzleCatagory, string puzzleNumber)
        {
            return puzzleCatagory + puzzleNumber;
        }

        public static void loadSong(string name)
        {
            // Loads the sound and rebuilds the instance only when the name changes, disposing the
            // old instance before replacing it. In both cases the fade flag is cleared and the
            // volume is reset to 0.3, so calling this for the current song cancels a fade in
            // progress.
            if (name != songPlaying)
            {
                music = Content.Load<SoundEffect>("Songs\\" + name);
                if (musicInstance != null) musicInstance.Dispose();
                musicInstance = music.CreateInstance();
                musicInstance.IsLooped = true;
                songPlaying = name;
            }
            musicFadeOut = false;
            musicInstance.Volume = 0.3f;
        }

        public static void playSong()
        {
            // Needs loadSong to have run first, since musicInstance is created there; Play is
            // skipped when the track is already playing, so it does not restart.
            musicInstance.Volume = 0.3f;
            musicFadeOut = false;
            if (musicInstance.State != SoundState.Playing)
                musicInstance.Play();
        }

        public static void stopSong()
        {
            // Only raises the flag and does not touch the instance; playSong or loadSong clear the
            // flag again.
            musicFadeOut = true;
        }

        /// <summary>
        /// Trial and full games use separate containers. For example, a full-mode gamertag Player1
        /// gives "Picbox_Save_Player1", and Load and Save append "2" to this name.
        /// </summary>
        private static string genContainerName()
        {
            string containerToLookIn;
            if (Guide.IsTrialMode)
                containerToLookIn = trialContainerName + "_" + controller.getGamertag();
            else
                containerToLookIn = containerName + "_" + controller.getGamertag();

            return containerToLookIn;
        }

        public static object LoadOLD(string fileName, Type type)
        {
            //Normal container name so we can get access to data previous versions saved to.
            string containerToLookIn = genContainerName();
            if (SaveDevice.FileExists(containerToLookIn, fileName))
            {
                object toReturn = new object();
                // toReturn holds whatever the callback set by the time Load returns: the
                // deserialized object, or null if deserialization threw. A missing file also
                // yields null.
                SaveDevice.Load(containerToLookIn, fileName,
                (stream) =>
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(type);
                        toReturn = serializer.Deserialize(stream);
                    }
                    catch (Exception)
                    {
                        toReturn = null;
                    }
                });
                return toReturn;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// For Awards file...
        /// </summary>
        public static bool OldSaveFileFound()
        {
            // Looks only for the Awards file, in the unsuffixed container that LoadOLD reads.
            string containerToLookIn = genContainerName();
            if (SaveDevice.FileExists(containerToLookIn, "Awards"))
                return true;

            return false;
        }



        public static object Load(string fileName, Type type)
        {
            //New save type.
            string containerToLookIn = genContainerName() + "2";
            // Mirrors LoadOLD against the "2"-suffixed container and returns null for a missing
            // file or a failed deserialization.
            if (SaveDevice.FileExists(containerToLookIn, fileName))
            {
                object toReturn = new object();
                SaveDevice.Load(containerToLookIn, fileName,
                (stream) =>
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(type);
                        toReturn = serializer.Deserialize(stream);
                    }
                    catch (Exception)
                    {
                        toReturn = null;
                    }
                });
                return toReturn;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Writes each string as its own line into the unsuffixed container.
        /// </summary>
        public static bool savePuzzle(string fileName, string[] toWrite)
        {
            string containerToLookIn = genContainerName();
            if (SaveDevice.IsReady)
            {
                try
                {
                    // True means SaveAsync accepted the request without throwing, not that the
                    // write finished; exceptions raised later inside the callback are not caught
                    // by this try. The method returns false when the device is not ready.
                    SaveDevice.SaveAsync(containerToLookIn, fileName, stream =>
                    {
                        TextWriter outputFile = new StreamWriter(stream);

                        for (int i = 0; i < toWrite.Length; i++)
                            outputFile.WriteLine(toWrite[i]);

                        outputFile.Close();
                        outputFile.Dispose();
                    });
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
                return false;
        }

        public static bool Save(string fileName, object toSave, Type type)
        {
            // Serializes toSave as XML of the given type into the "2"-suffixed container that Load
            // reads; the return values mean the same as in savePuzzle.
            string containerToLookIn = genContainerName() + "2";
            //Only save if the device is ready.
            if (SaveDevice.IsReady)
            {
                try
                {
                    SaveDevice.SaveAsync(containerToLookIn, fileName, stream =>
                    {
                        XmlSerializer serializer = new XmlSerializer(type);
                        TextWriter outputFile = new StreamWriter(stream);
                        serializer.Serialize(outputFile, toSave);
                        outputFile.Close();
                    });
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
                return false;
        }

        public static void DrawText(SpriteBatch sb, String text, Color backColor, Color frontColor, float scale, float rotation, Vector2 position, SpriteFont font, float layer)
        {
            // Setting the origin to half the measured size makes position the center of the text
            // and the pivot for rotation.
            Vector2 center = new Vector2(
                font.MeasureString(text).X / 2,
                font.MeasureString(text).Y / 2);
            // Four copies in backColor, offset diagonally by outline times scale pixels, form the
            // outline; at scale 1.5 that is 3 pixels. The front copy gets a slightly smaller
            // depth, so under BackToFront sorting it is drawn over them.
            int outline = 2;
            sb.DrawString(font, text, position + new Vector2(outline * scale, outline * scale), backColor,
                rotation, center, scale, SpriteEffects.None, layer);
            sb.DrawString(font, text, position + new Vector2(-outline * scale, -outline * scale), backColor,
                rotation, center, scale, SpriteEffects.None, layer);
            sb.DrawString(font, text, position + new Vector2(-outline * scale, outline * scale), backColor,
                rotation, center, scale, SpriteEffects.None, layer);
            sb.DrawString(font, text, position + new Vector2(outline * scale, -outline * scale), backColor,
                rotation, center, scale, SpriteEffects.None, layer);
            sb.DrawString(font, text, position, frontColor, rotation, center, scale, SpriteEffects.None, layer - 0.0001f);
        }

        public static Color getBackgroundColor()
        {
            // Seeds from the current millisecond (0 to 999) and replaces the shared Global.rand,
            // then picks one of the twelve light colors.
            rand = new Random(DateTime.Now.Millisecond);
            Color[] colors = new Color[12] {
            Color.LightBlue, Color.LightCoral, Color.LightCyan,Color.LightGoldenrodYellow,
            Color.LightGreen, Color.LightPink, Color.LightSalmon, Color.LightSeaGreen, Color.LightSkyBlue,
            Color.LightSlateGray, Color.LightSteelBlue, Color.LightYellow};
            return colors[Global.rand.Next(colors.Length)];
        }

    }
}

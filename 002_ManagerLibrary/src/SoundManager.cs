using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Managers
{
    /// <summary>
    /// Manages all the Sounds for a game
    /// </summary>
    public static class SoundManager
    {
        /// <summary>
        /// One instance per sound. A numbered sound shares its instance with its named entry, so
        /// every instance in SoundsInt is also in Sounds.
        /// </summary>
        static Dictionary<string, SoundEffectInstance> Sounds;
        static Dictionary<int, SoundEffectInstance> SoundsInt;

        // Content Manager
        static ContentManager content;

        /// <summary>
        /// Initialize the Sound Manager
        /// </summary>
        /// <param name="game">The base game class</param>
        public static void Initialize(Game game)
        {
            // Get the Content Manager
            content = game.Content;
            // 30 is the starting capacity, not a limit.
            Sounds = new Dictionary<string, SoundEffectInstance>(30);
            SoundsInt = new Dictionary<int, SoundEffectInstance>(30);
        }

        /// <summary>
        /// Shutdown the Sound manager
        /// </summary>
        public static void Shutdown()
        {
            // Disposed instances stay in both dictionaries; StopAll skips them.
            foreach (KeyValuePair<string, SoundEffectInstance> effect in Sounds)
            {
                if (effect.Value.IsDisposed == false)
                {
                    effect.Value.Stop();
                    effect.Value.Dispose();
                }
            }
        }

        /// <summary>
        /// Adds a sound to the Sound Manager
        /// </summary>
        /// <param name="file">The file name</param>
        /// <param name="name">The name/alias of the sound</param>
        public static void AddSound(string file, string name, float Volume)
        {
            // Load the sound and create an instance
            SoundEffect snd = content.Load<SoundEffect>(file);
            SoundEffectInstance inst = snd.CreateInstance();
            // Volume is a percentage: 50 gives 0.5, and the default 100 gives full volume.
            inst.Volume = Volume / 100; // Value from 0 to 1

            // Add the file with the name to the dictionary
            if (!Sounds.ContainsKey(name))
            {
                Sounds.Add(name, inst);
                // The number is the count after adding: the first sound gets 1, the second 2. If
                // that number is taken, for example by the overload with Num, the sound has no
                // number and is reachable by name only.
                if (!SoundsInt.ContainsKey(Sounds.Count)) // AUTOMATICALLY ADDS STUFF TO THE DICTIONARY BASED ON THE #
                    SoundsInt.Add(Sounds.Count, inst);
            }
        }
        public static void AddSound(string file, int Num, string name, float Volume)
        {
            // Load the sound and create an instance
            SoundEffect snd = content.Load<SoundEffect>(file);
            SoundEffectInstance inst = snd.CreateInstance();
            inst.Volume = Volume / 100; // Value from 0 to 1

            // Add the file with the name to the dictionary
            if (!Sounds.ContainsKey(name))
            {
                Sounds.Add(name, inst);
                // A number already taken leaves this sound reachable by name only.
                if (!SoundsInt.ContainsKey(Num))
                    SoundsInt.Add(Num, inst);
            }
        }

        /// <summary>
        /// Adds a sound to the Sound Manager
        /// </summary>
        /// <param name="file">The file name</param>
        /// <param name="name">The name/alias of the sound</param>
        public static void AddSound(string file, int Num, string name)
        {
            AddSound(file, Num, name, 100);
        }

        /// <summary>
        /// Adds a sound to the Sound Manager
        /// </summary>
        /// <param name="file">The file name</param>
        /// <param name="name">The name/alias of the sound</param>
        public static void AddSound(string file, string name)
        {
            AddSound(file, name, 100);
        }

        /// <summary>
        /// Plays a sound with the immediate name
        /// </summary>
        /// <param name="name">The name/alias of the sound</param>
        /// <param name="Loop">Whether or not to loop the sound</param>
        public static void PlaySound(string name, bool Loop)
        {
            // Get the object
            SoundEffectInstance obj = Sounds[name];

            // An unknown name throws KeyNotFoundException. Looping is set on every call, so a
            // later call without Loop turns it off.
            obj.IsLooped = Loop;
            obj.Play();
        }

        /// <summary>
        /// Plays a sound with the immediate name
        /// </summary>
        /// <param name="name">The name/alias of the sound</param>
        public static void PlaySound(string name)
        {
            PlaySound(name, false);
        }

        /// <summary>
        /// Plays a sound with the immediate num
        /// </summary>
        /// <param name="Num">The name/alias of the sound</param>
        /// <param name="Loop">Whether or not to loop the sound</param>
        public static void PlaySound(int Num, bool Loop)
        {
            // Get the object
            SoundEffectInstance obj = SoundsInt[Num];

            // An unknown number throws KeyNotFoundException.
            obj.IsLooped = Loop;
            obj.Play();
        }

        /// <summary>
        /// Plays a sound with the immediate num
        /// </summary>
        /// <param name="Num">The name/alias of the sound</param>
        public static void PlaySound(int Num)
        {
            PlaySound(Num, false);
        }

        /// <summary>
        /// Checks to see if a sound effect is playing
        /// </summary>
        /// <param name="name">Name of the Sound effect</param>
        /// <returns>True if the SoundEffect is playing, false otherwise.</returns>
        public static bool IsPlaying(string name)
        {
            return Sounds[name].State == SoundState.Playing;
        }

        /// <summary>
        /// Checks to see if a sound effect is playing
        /// </summary>
        /// <param name="name">Number of the Sound effect</param>
        /// <returns>True if the SoundEffect is playing, false otherwise.</returns>
        public static bool IsPlaying(int num)
        {
            return SoundsInt[num].State == SoundState.Playing;
        }

        /// <summary>
        /// Stops the playing of a named sound
        /// </summary>
        /// <param name="name">Name of the song to stop</param>
        public static void StopSound(string name)
        {
            SoundEffectInstance obj = Sounds[name];
            obj.Stop();
        }

        /// <summary>
        /// Stops the playing of all of the sounds
        /// </summary>
        public static void StopAll()
        {
            foreach (var obj in Sounds.Values)
                if (!obj.IsDisposed)
                    obj.Stop();
        }
    }
}

// Stand-in for Microsoft.Xna.Framework.GamerServices (Xbox LIVE's guide, sign-in, marketplace and
// avatars), which MonoGame lacks. Only the members Picbox calls. The marketplace never sells, so the
// game stays a trial; the guide's screens are printed on the console and its keyboard reads a line there.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { Warning }

    public enum GamerPrivilegeSetting { Blocked }

    public class GamerPrivileges
    {
        /// <summary>
        /// Always false here, whatever the profile, whereas XNA follows the profile's settings.
        /// </summary>
        public bool AllowPurchaseContent { get { return false; } }
        public GamerPrivilegeSetting AllowCommunication { get { return GamerPrivilegeSetting.Blocked; } }
    }

    public class Gamer
    {
        static SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }

        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }
    }

    public class SignedInGamer : Gamer
    {
        public SignedInGamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public bool IsSignedInToLive { get { return false; } }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class SignedInGamerCollection
    {
        SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
            internal set { gamers[(int)index] = value; }
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    class GuideResult : IAsyncResult
    {
        public string Text;
        public object AsyncState { get; set; }
        public WaitHandle AsyncWaitHandle { get { return null; } }
        public bool CompletedSynchronously { get; set; }
        public bool IsCompleted { get { return true; } }
    }

    public static class Guide
    {
        public static bool SimulateTrialMode = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        public static bool IsVisible { get; private set; }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            // Signs in PlayerIndex.One at once under the OS user name and ignores both arguments,
            // whereas XNA opens its sign-in screen.
            Gamer.SignedInGamers[PlayerIndex.One] = new SignedInGamer(Environment.UserName);
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace: Picbox");
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton,
            MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            // Only prints the box and never invokes the callback, whereas XNA's guide calls it
            // once the box is closed.
            Console.WriteLine(title + ": " + text + " [" + string.Join("] [", buttons) + "]");
            return new GuideResult { AsyncState = state, CompletedSynchronously = true };
        }

        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
            Console.WriteLine("Message: " + text);
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText,
            AsyncCallback callback, object state)
        {
            IsVisible = true;
            Console.WriteLine(title + ": " + description);
            GuideResult result = new GuideResult { AsyncState = state };
            new Thread(() =>
            {
                result.Text = Console.ReadLine();
                IsVisible = false;
                if (callback != null)
                    callback(result);
            }) { IsBackground = true }.Start();
            return result;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((GuideResult)result).Text;
        }
    }

    public enum AvatarAnimationPreset
    {
        Celebrate, Clap, FemaleAngry, FemaleConfused, FemaleCry, FemaleShocked, MaleAngry, MaleConfused, MaleCry, MaleShocked,
        Stand0, Stand1, Stand2, Stand3, Stand4, Stand5, Stand6, Stand7, Wave
    }

    public enum AvatarRendererState { Ready }

    public class AvatarDescription
    {
        public bool IsValid { get; private set; }

        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            GuideResult result = new GuideResult { AsyncState = state, CompletedSynchronously = true };
            callback(result);
            return result;
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            // Always returns a description whose IsValid is false, whereas XNA returns the gamer's
            // own avatar.
            return new AvatarDescription();
        }

        public static AvatarDescription CreateRandom()
        {
            return new AvatarDescription { IsValid = true };
        }
    }

    public class AvatarAnimation
    {
        public AvatarAnimation(AvatarAnimationPreset preset)
        {
        }
    }

    public class AvatarBlendedAnimation
    {
        public TimeSpan Length { get { return TimeSpan.FromSeconds(2); } }
        public TimeSpan CurrentPosition { get; private set; }

        public AvatarBlendedAnimation(AvatarAnimation animationIn)
        {
            Play(animationIn);
        }

        public void Play(AvatarAnimation animationIn)
        {
            CurrentPosition = TimeSpan.Zero;
        }

        public void Update(TimeSpan elapsed, bool loop)
        {
            CurrentPosition += elapsed;
            if (CurrentPosition >= Length)
                CurrentPosition = loop ? TimeSpan.Zero : Length;
        }
    }

    public class AvatarRenderer
    {
        public Matrix World, View, Projection;

        public AvatarRenderer(AvatarDescription description)
        {
        }

        public AvatarRendererState State { get { return AvatarRendererState.Ready; } }

        public void Draw(AvatarBlendedAnimation animation)
        {
        }
    }
}

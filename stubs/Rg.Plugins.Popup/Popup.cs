// Stand-in of the popup library: popup pages kept on a stack above the app's pages, pushed and
// popped through PopupNavigation; Init shows the stack on the phone's screen (StandIn.Screen),
// which shows the top one, and SendBackPressed gives it the back button.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions { Center, Left, Top, Right, Bottom }

    /// <summary>Animation settings kept for the page; nothing is drawn.</summary>
    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public Easing EasingIn { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool HasSystemPadding { get; set; }
        public object Animation { get; set; }

        /// <summary>A tap outside the popup closes it unless this returns false.</summary>
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _stack;

        /// <summary>Raised after a page is pushed or popped, so the phone can show the change.</summary>
        public event EventHandler<PopupPage> Pushed, Popped;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            page.Parent = Application.Current;
            _stack.Add(page);
            Pushed?.Invoke(this, page);
            return Task.CompletedTask;
        }

        internal void Clear()
        {
            _stack.Clear();
        }

        public Task PopAsync(bool animate = true)
        {
            if (_stack.Count == 0)
                return Task.FromException(new IndexOutOfRangeException("No Page in PopupStack"));
            var page = _stack.Last();
            _stack.Remove(page);
            Popped?.Invoke(this, page);
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        static bool _shown;

        /// <summary>A new start begins with no popup; the phone's screen shows the stack and is
        /// told of each push and pop.</summary>
        public static void Init(Android.Content.Context context)
        {
            PopupNavigation.Instance.Clear();
            StandIn.Screen.Popups = () => PopupNavigation.Instance.PopupStack;
            if (_shown)
                return;
            _shown = true;
            PopupNavigation.Instance.Pushed += (sender, page) => StandIn.Screen.Changed();
            PopupNavigation.Instance.Popped += (sender, page) => StandIn.Screen.Changed();
        }

        /// <summary>
        /// With a popup open the back button goes to it and is handled here; otherwise the
        /// fallback runs and false is returned.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top != null)
            {
                if (!top.SendBackButtonPressed())
                    PopupNavigation.Instance.PopAsync();
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}

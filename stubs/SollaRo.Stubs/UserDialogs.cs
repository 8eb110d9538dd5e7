// Stand-in for Acr.UserDialogs, which no registry here serves: Init, and the loading indicator
// that the screen shows while it is up.
using Android.App;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; private set; }

        public static void Init(Activity activity)
        {
            Instance = new UserDialogs();
        }

        /// <summary>The loading indicator's text while it is shown, else null.</summary>
        public string Loading { get; private set; }

        public void ShowLoading(string title = null)
        {
            Loading = title ?? "Loading";
        }

        public void HideLoading()
        {
            Loading = null;
        }
    }
}

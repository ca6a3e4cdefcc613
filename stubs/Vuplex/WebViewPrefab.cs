// Stand-in for the Vuplex.WebView plug-in (a renderer, not on these machines): a WebViewPrefab whose
// WebView records the url it loads and its size, and raises UrlChanged when the page navigates.
// Written for OA-App from its callers.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public class UrlChangedEventArgs : EventArgs
    {
        public string Url { get; }
        public UrlChangedEventArgs(string url) { Url = url; }
    }

    public class WebView
    {
        public string Url { get; private set; }
        public Vector2 Size { get; private set; }
        public event EventHandler<UrlChangedEventArgs> UrlChanged;

        public void LoadUrl(string url)
        {
            Url = url;
            UrlChanged?.Invoke(this, new UrlChangedEventArgs(url));
        }

        public void Resize(float width, float height) => Size = new Vector2(width, height);
    }

    public class WebViewPrefab : MonoBehaviour
    {
        public WebView WebView { get; private set; }
        public bool ClickingEnabled = true;
        public bool HoveringEnabled = true;
        public bool ScrollingEnabled = true;

        public Task WaitUntilInitialized()
        {
            WebView ??= new WebView();
            return Task.CompletedTask;
        }
    }
}

// Stand-in for the trackpad plug-in (a device, not on these machines): it reports, while it runs,
// the pan and pinch of each frame. The host feeds the gestures; stopped, it reports nothing.
// Written for OA-App from its callers.
namespace TrackpadPlugin
{
    public static class Trackpad
    {
        static float panX, panY, pinch;
        public static bool IsRunning { get; private set; }

        public static void Start() => IsRunning = true;
        public static void Stop() => IsRunning = false;

        /// <summary>Host call: a gesture, reported on the next frame.</summary>
        public static void Gesture(float panDeltaX, float panDeltaY, float pinchDelta)
        {
            panX += panDeltaX;
            panY += panDeltaY;
            pinch += pinchDelta;
        }

        /// <summary>The pan and pinch since the last read; nothing while stopped.</summary>
        public static (float panX, float panY, float pinch) Read()
        {
            var frame = IsRunning ? (panX, panY, pinch) : (0f, 0f, 0f);
            panX = panY = pinch = 0;
            return frame;
        }
    }
}

// Stand-in for the engine's VideoPlayer. No video plays: it keeps targetCameraAlpha, and the host ends the video
// with HostFinish(), which raises loopPointReached as the engine does when playback reaches the end.
namespace UnityEngine.Video {
    public class VideoPlayer : Behaviour {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;

        public float targetCameraAlpha { get; set; } = 1;

        public void HostFinish() => loopPointReached?.Invoke(this);
    }
}

// Stand-in for the Unity engine: TextAsset, a text file asset; the host makes one from its text.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }
}

/*
 * Plays direction-dependent sprite animations from the imported sheet data, in the editor as well
 * as in play. Each Update picks a direction from this object's facing, looks up the tag named by
 * the animation name plus that direction's suffix, steps through the tag's frames at each frame's
 * stored duration, and sends the frame's rectangle to the sprite display. It also stretches the
 * object vertically by camera angle and keeps the sprite facing world forward, with a tilt.
 */
using System.Linq;
using UnityEngine;

[ExecuteAlways]
public class TurnSpriteAnimator : MonoBehaviour
{
    public TurnSpriteAnimation Animation;
    public AsepriteImporter Animations;

    public Camera Camera;
    public int StartFrame = 4;
    public int EndFrame = 8;
    public float FrameRate = 10;
    public float TimeScale = 1;

    public bool CorrectScale = true;

    public bool Backwards;
    public float Tilt;

    public string AnimationName = "run_";
    public string[] DirectionSuffixes;
    public int Frame => frame;
    int frame = 0;
    public int FrameCount => frameCount;
    private int frameCount = 1;
    string lastName = "";

    float lastFrame;
    float timer;
    void Start()
    {
        lastFrame = float.MinValue;
        frame = 0;
    }

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime * TimeScale;

        var json = Animations.Imported;

        if (json.meta == null)
            return;

        var index = GetIndexFromDirection(transform.forward);

        var name = AnimationName + DirectionSuffixes[index];
        var tag = json.meta.frameTags.FirstOrDefault(t => t.name == name);
        if (tag == null)
            return;

        // Tag ranges are inclusive of both ends.
        frameCount = tag.to - tag.from + 1;

        var actual = frame + tag.from;

        AsepriteFrame animationFrame = json.frames[actual % json.frames.Length];
        // The frame advances once the current frame's duration, stored in milliseconds, has passed
        // on the scaled timer, or at once when the tag name has changed.
        if (timer - lastFrame >= (animationFrame.duration / 1000f) || name != lastName)
        {
            if (Backwards)
                frame--;
            else
                frame++;

            if (frame < 0)
                frame = frameCount - 1;
            else if (frame >= frameCount)
                frame = 0;

            lastFrame = timer;
            animationFrame = json.frames[frame + tag.from];
            var bounds = animationFrame.frame;
            Animation.Set(bounds.x, bounds.y, bounds.w, bounds.h);
        }
        if (CorrectScale)
        {
            var campos = transform.position - Camera.transform.position;
            // Looking down from above gives a negative y, so the vertical scale grows; a camera
            // straight overhead gives a scale of 1.5.
            var mag = -campos.normalized.y * 0.5f;
            transform.localScale = new Vector3(1, 1 + mag, 1);
        }

        Animation.transform.forward = Vector3.forward;
        Animation.transform.Rotate(0, 0, Tilt);

        lastName = name;
    }



    float GetAngleForIndex(int i)
    {
        // Get direction index from angle
        float bin = (i - 0.5f) / DirectionSuffixes.Length;
        return (Mathf.PI * 2 - bin * Mathf.PI * 2 + Mathf.PI * 0.5f); // Add PIh to offset 0 forward (sprites face forward to begin with)
    }


    int GetIndexFromDirection(Vector3 direction)
    {
        var movedir = direction.normalized;
        float directionAngle = Mathf.PI * 2 - Mathf.Atan2(movedir.z, movedir.x); // Scoot the angle to 0 ~ 360 instead of -180 ~ 180 - angle
        if (directionAngle <= 0)
            directionAngle += Mathf.PI * 2;                                        // Data correction, 0 ~ 360 instead of -180 ~ 180
        var dirbin = (Mathf.PI / DirectionSuffixes.Length);                       // Offset direction angle by half direction bin size to center effect of picking a direction 
        // Adding half a bin centres each bin on its direction, and adding a quarter of the count
        // rotates the indices. For example, with 8 suffixes and facing +z: atan2(1, 0) = π/2, so
        // the angle is 3π/2 and a half bin is π/8. Then floor((3π/2 + π/8) / 2π · 8) = floor(6.5)
        // = 6, plus 2 gives 8, and 8 mod 8 = 0.
        return (Mathf.FloorToInt((directionAngle + dirbin) / (Mathf.PI * 2) * DirectionSuffixes.Length) + DirectionSuffixes.Length / 4) % DirectionSuffixes.Length;  // Get direction index from angle

    }
}

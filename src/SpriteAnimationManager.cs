/*
 * Drives a SpriteRenderer from SpAnimation clips, tracking progress as a step in milliseconds that
 * each clip turns into a sprite. A one-shot started by PlayOnce overrides the looping clip until
 * its duration passes. The last sprite set is cached so that, while stopped, a sprite set by other
 * code is left alone. Recolor maps each pixel's brightness onto a dark-to-bright colour ramp, and
 * RecolorAll rebuilds every frame that way.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteAnimationManager : MonoBehaviour
{
    public SpAnimation[] animations;

    private float step;
    private int currentAnimation;
    public SpAnimation CurrentAnimation
    {
        get { return animations[currentAnimation]; }
    }
    public int CurrentAnimationIndex
    {
        get { return currentAnimation; }
    }

    private bool isPlaying;

    private SpAnimation oneShot;

    private Sprite current;

    void Start ()
    {
        this.current = this.GetComponent<SpriteRenderer>().sprite;
        this.step = 0f;
    }
	
	void Update ()
    {
        // While stopped, a renderer sprite that differs from the cached one was set elsewhere and
        // is kept.
        if (!isPlaying && this.current != this.GetComponent<SpriteRenderer>().sprite) return;

        if (this.oneShot != null)
        {
            this.GetComponent<SpriteRenderer>().sprite = this.oneShot.GetSprite(this.step);
            // The one-shot advances even while stopped. When it finishes, it resets step and falls
            // through to draw the looping clip in the same frame.
            this.step += Time.deltaTime * 1000;
            if (this.step >= this.oneShot.duration)
            {
                this.oneShot = null;
                this.step = 0f;
            }
            else return;
        }

        SpAnimation current = this.animations[this.currentAnimation];
        this.GetComponent<SpriteRenderer>().sprite = current.GetSprite(this.step);
        if (this.isPlaying)
        {
            this.step += Time.deltaTime * 1000;
            // Subtracting the duration keeps the overshoot, so a 1000 ms clip at step 1016 resumes
            // at 16.
            if (this.step >= current.duration) this.step -= current.duration;
        }

        this.current = this.GetComponent<SpriteRenderer>().sprite;
    }

    public void Play()
    {
        this.isPlaying = true;
    }

    public void Stop()
    {
        this.isPlaying = false;
        // Step is kept during a one-shot so its progress is not lost.
        if (this.oneShot == null) this.step = 0f;
    }

    /// <summary>
    /// On a 4-frame clip of 100 ms frames, frame 7 clamps to 3, giving step 300.
    /// </summary>
    public void SetFrame(int frame)
    {
        // Step is measured in milliseconds: the clamped frame times the frame length.
        this.step = Mathf.Clamp(frame, 0, this.animations[this.currentAnimation].frames - 1) * this.animations[this.currentAnimation].frameMS;
    }

    public void PlayOnce(int animation)
    {
        this.oneShot = this.animations[animation];
        this.step = 0f;
    }

    /// <summary>
    /// The first clip with a matching name is used; unknown names do nothing.
    /// </summary>
    public void PlayOnce(string name)
    {
        for (int i = 0; i < this.animations.Length; i++)
        {
            if (name == this.animations[i].name)
            {
                this.PlayOnce(i);
                return;
            }
        }
    }

    public bool OneShotPlaying()
    {
        return this.oneShot != null;
    }

    public void SwitchAnimation(int animation, bool play = false)
    {
        // Progress resets only when the clip or the play state changes, and not during a one-shot.
        if (this.currentAnimation != animation || play != this.isPlaying)
        {
            this.currentAnimation = animation;
            if (this.oneShot == null)
                this.step = 0f;
        }
        if (play)
        {
            this.Play();
        }
        else
        {
            this.Stop();
        }
    }
    public void SwitchAnimation(string name, bool play = false)
    {
        for (int i = 0; i < this.animations.Length; i++)
        {
            if (name == this.animations[i].name)
            {
                this.SwitchAnimation(i, play);
                return;
            }
        }
    }

    public void RecolorAll(Color darkest, Color brightest)
    {
        foreach (var animation in this.animations)
        {
            for (int i = 0; i < animation.frames; i++)
            {
                Sprite old = animation.sprites[i];
                // Each frame gets a new sprite over a recoloured copy of its whole source texture,
                // keeping rect, pivot, pixels per unit and border.
                animation.sprites[i] = Sprite.Create(Recolor(animation.sprites[i].texture, darkest, brightest), old.rect, old.pivot, old.pixelsPerUnit, 0, SpriteMeshType.FullRect, old.border);
            }
        }
        
    }

    public static Texture2D Recolor(Texture2D sprite, Color darkest, Color brightest)
    {
        int width = sprite.width;
        int height = sprite.height;
        Texture2D output = new Texture2D(width, height);

        float luma;
        float minLuma = 1f;
        float maxLuma = 0f;

        float darkH, darkS, darkV, brightH, brightS, brightV, newH, newS, newV, h, s, v;

        Color.RGBToHSV(darkest, out darkH, out darkS, out darkV);
        Color.RGBToHSV(brightest, out brightH, out brightS, out brightV);

        for (int row = 0; row < height; row++)
        {
            for (int col = 0; col < width; col++)
            {
                // GetPixel needs a readable texture. Pixels below 0.1 alpha are left out of the
                // value range.
                Color pixel = sprite.GetPixel(col, row);
                if (pixel.a < 0.1) continue;
                Color.RGBToHSV(pixel, out h, out s, out v);
                if (v < minLuma) minLuma = v;
                if (v > maxLuma) maxLuma = v;
            }
        }
        // If every opaque pixel has the same value, range is taken as 1 so they get the darkest
        // colour. If no pixel has alpha of at least 0.1, minLuma stays 1 and maxLuma 0.
        float range = maxLuma - minLuma;
        if (range == 0f) range = 1f;

        for (int row = 0; row < height; row++)
        {
            for (int col = 0; col < width; col++)
            {
                Color pixel = sprite.GetPixel(col, row);

                if (pixel.a == 0f)
                {
                    output.SetPixel(col, row, pixel);
                }
                else
                {
                    Color.RGBToHSV(pixel, out h, out s, out v);
                    // With values spanning 0.2 to 0.8, a pixel at 0.5 gives luma 0.5 and lands
                    // halfway between the two colours. Hue is interpolated linearly without
                    // wrapping, and Mathf.Lerp clamps faint pixels outside the range to 0..1.
                    luma = (v - minLuma) / range;
                    newH = Mathf.Lerp(darkH, brightH, luma);
                    newS = Mathf.Lerp(darkS, brightS, luma);
                    newV = Mathf.Lerp(darkV, brightV, luma);
                    Color newPixel = Color.HSVToRGB(newH, newS, newV);
                    newPixel.a = pixel.a;
                    output.SetPixel(col, row, newPixel);
                }
            }
        }

        // Apply uploads the pixel changes so the texture can be drawn.
        output.Apply();
        return output;
    }
}

/*
 * Plays a frame animation on the Image. It loads all sprites under path combined with the
 * texture's name from Resources and steps to the next sprite every animSpeed seconds, using scaled
 * or unscaled time as realTime chooses.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UISpriteAnimation : MonoBehaviour
{
    [SerializeField]
    private string path = string.Empty;
    [SerializeField]
    private Texture2D texture;
    [SerializeField]
    private float animSpeed;
    [SerializeField]
    private bool realTime;
    [SerializeField]
    private bool loop = true;
    [SerializeField]
    private bool autoPlay = true;

    private string pathImg = string.Empty;
    private Sprite[] sprites;
    private bool play = true;
    private Image img;
    private float updateTime;
    private int spriteId;

    private void Start()
    {
        Reset(loop, autoPlay);
    }

    private void Update()
    {
        float t = realTime ? Time.unscaledTime : Time.time;

        // Advances at most one frame per animSpeed; because updateTime is set to the current time,
        // a slow frame does not make it skip ahead.
        if (!play || updateTime + animSpeed > t)
            return;

        updateTime = t;
        ++spriteId;

        if (spriteId >= sprites.Length)
        {
            // At the end a looping animation restarts at 0, while a one-shot one holds the last
            // sprite and stops.
            if (loop)
            {
                spriteId = 0;
            }
            else
            {
                spriteId = sprites.Length - 1;
                play = false;
                return;
            }
        }

        img.sprite = sprites[spriteId];
    }

    private void Reset(bool loop, bool autoPlay)
    {
        // Only the texture's name is used, to build the resource path.
        Init(path, texture.name, loop, autoPlay);
    }

    private void Init(string path, string name, bool loop, bool autoPlay)
    {
        this.loop = loop;
        this.autoPlay = autoPlay;
        this.play = autoPlay;

        string pathImg = Path.Combine(path, name);

        // Sprites are reloaded only when the path changes.
        if (!this.pathImg.Equals(pathImg))
        {
            this.pathImg = pathImg;
            sprites = Resources.LoadAll<Sprite>(this.pathImg);
        }

        if (img == null)
            img = GetComponent<Image>();

        updateTime = realTime ? Time.unscaledTime : Time.time;
        spriteId = 0;
        // At least one sprite must exist at that path, or indexing the array throws.
        img.sprite = sprites[spriteId];
    }
}

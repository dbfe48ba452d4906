/*
 * Keeps one social manager alive across scene loads and sets the texture of each profile icon
 * image listed by the public UI panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class SocialManager : Singleton<SocialManager>
{
    [SerializeField]
    private bool isFBActive = false;

    [SerializeField]
    private Texture defaultProfileIcon;
    [SerializeField]
    private Texture defaultGuestAvatar;
    [SerializeField]
    private Texture defaultProfileAvatar;

    public bool IsFBActive => isFBActive;

    /// <summary>
    /// Declaring Awake here hides the base Awake, so the singleton slot is filled lazily by the
    /// Instance getter instead.
    /// </summary>
    private void Awake()
    {
        DontDestroyOnLoad(this);
    }

    public override void Start()
    {
        base.Start();
    }

    public void UpdateAvatar()
    {
    }

    private void SetAvatar(Texture avatar, Texture icon)
    {
        foreach (RawImage rawImage in UIPublicPanel.I.FacebookProfileIcons)
        {
            rawImage.texture = icon;
        }
    }
}

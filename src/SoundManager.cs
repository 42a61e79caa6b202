using UnityEngine;

public class SoundManager : MonoBehaviour
{
    // Make it a singleton so other scripts can invoke it
    public static SoundManager Instance { get; private set; }

    public AudioClip buttonClick;
    public AudioClip smallButtonClick;
    public AudioClip warDeclaration;
    public AudioClip peaceResolution;
    public AudioClip death;
    AudioSource audioSource;

    /// <summary>
    /// A second SoundManager removes only the component, not its GameObject, and keeps the first
    /// Instance.
    /// </summary>
    void Awake()
    {
        // If there is an instance, and it's not me, delete myself.
        if (Instance != null && Instance != this)
            Destroy(this);
        else
        {
            Instance = this;
            audioSource = GetComponent<AudioSource>();
        }
    }


    /// <summary>
    /// Plays a AudioClip sound.
    /// </summary>
    /// <param name="clip">The AudioClip to play</param>
    public void PlaySound(AudioClip clip)
    {
        audioSource.PlayOneShot(clip);
    }

    /// <summary>
    /// Play Button Click sound.
    /// </summary>
    public void PlayButtonClick()
    {
        // The UI click sounds play even when muteOn is set; only game-event sounds check it.
        audioSource.PlayOneShot(buttonClick);
    }

    /// <summary>
    /// Play Small Button Click sound.
    /// </summary>
    public void PlaySmallButtonClick()
    {
        audioSource.PlayOneShot(smallButtonClick);
    }

    /// <summary>
    /// Play War Declaration sound.
    /// </summary>
    public void PlayWarSound()
    {
        // War, peace and death sounds are silenced by the mute setting.
        if (!Settings.muteOn)
        {
            audioSource.PlayOneShot(warDeclaration);
        }
    }

    /// <summary>
    /// Play Peace Resolution sound.
    /// </summary>
    public void PlayPeaceSound()
    {
        if (!Settings.muteOn)
        {
            audioSource.PlayOneShot(peaceResolution);
        }
    }

    public void PlayDeathSound()
    {
        if (!Settings.muteOn)
        {
            audioSource.PlayOneShot(death);
        }
    }
}

/*
 * Central audio player: one instance, reached through the static field, owns six AudioSources
 * created at start, one per clip, with volumes from the inspector fields. Other code calls the
 * Play methods for effects, MuteSounds to silence everything, and LeaveGamePlaySound to stop the
 * gameplay effects.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {

    public static SoundManager instance;

    public AudioClip bgclip;
    public AudioClip buttonclip;
    public AudioClip destroyclip;
    public AudioClip missileclip;
    public AudioClip bulletclip;
    public AudioClip helicopterclip;

    public float bgvolume;
    public float buttonclipvolume;
    public float destroyclipvolume;
    public float missileclipvolume;
    public float bulletclipvolume;
    public float helicopterclipvolume;

    public AudioSource bg;
    public AudioSource buttonsource;
    public AudioSource destroysource;
    public AudioSource missilesource;
    public AudioSource bulletsource;
    public AudioSource helicoptersource;

    void Start()
    {
        // instance stays null until Start runs, so calls made before then find no SoundManager.
        instance = this;
        AudiosAdd();
    }

    void AudiosAdd()
    {

        // All sources sit on this GameObject; only the background starts now, looping, while the
        // helicopter loop waits for PlayHelicopter.
        bg = gameObject.AddComponent<AudioSource>();
        bg.clip = bgclip;
        bg.loop = true;
        bg.volume = bgvolume;
        // playOnAwake is set after the component already exists, so the explicit Play below is
        // what starts the music.
        bg.playOnAwake = true;
        bg.Play();

        buttonsource = gameObject.AddComponent<AudioSource>();
        buttonsource.clip = buttonclip;
        buttonsource.loop = false;
        buttonsource.volume = buttonclipvolume;
        buttonsource.playOnAwake = false;
        buttonsource.Stop();

        destroysource = gameObject.AddComponent<AudioSource>();
        destroysource.clip = destroyclip;
        destroysource.loop = false;
        destroysource.volume = destroyclipvolume;
        destroysource.playOnAwake = false;
        destroysource.Stop();

        missilesource = gameObject.AddComponent<AudioSource>();
        missilesource.clip = missileclip;
        missilesource.loop = false;
        missilesource.volume = missileclipvolume;
        missilesource.playOnAwake = false;
        missilesource.Stop();

        helicoptersource = gameObject.AddComponent<AudioSource>();
        helicoptersource.clip = helicopterclip;
        helicoptersource.loop = true;
        helicoptersource.volume = helicopterclipvolume;
        helicoptersource.playOnAwake = false;
        helicoptersource.Stop();

        bulletsource = gameObject.AddComponent<AudioSource>();
        bulletsource.clip = bulletclip;
        bulletsource.loop = false;
        bulletsource.volume = bulletclipvolume;
        bulletsource.playOnAwake = false;
        bulletsource.Stop();
    }

    public void MuteSounds(bool isoff)
    {
        // Mute keeps each source playing silently, so unmuting resumes at the current position
        // instead of restarting.
        bg.mute = isoff;
        buttonsource.mute = isoff;
        destroysource.mute = isoff;
        missilesource.mute = isoff;
        helicoptersource.mute = isoff;
        bulletsource.mute = isoff;
    }

    public void LeaveGamePlaySound()
    {
        // Background music and the button source keep running.
        bulletsource.Stop();
        helicoptersource.Stop();
        missilesource.Stop();
        destroysource.Stop();
    }

    public void PlayButton()
    {
        // Stop then Play restarts the clip from its start, so rapid calls cut off the previous
        // sound rather than layering it.
        buttonsource.Stop();
        buttonsource.Play();
    }

    public void PlayMissile()
    {
        missilesource.Stop();
        missilesource.Play();
    }

    public void PlayBullet()
    {
        // Bullet and destroy sounds do nothing while their source field is null.
        if (bulletsource != null)
        {
            bulletsource.Stop();
            bulletsource.Play();
        }
    }

    public void PlayDestroyer()
    {
        if (destroysource != null)
        {
            destroysource.Stop();
            destroysource.Play();
        }
    }

    public void PlayHelicopter()
    {
        helicoptersource.Stop();
        helicoptersource.Play();
    }

}

using System.Collections;
using UnityEngine;

/// <summary>
/// Persistent singleton that plays the game's sounds from SoundsData and loops the music.
/// </summary>
public class SoundsManager : MonoBehaviour
{
    [System.Serializable]
    public class SoundItem
    {
        public string name;
        public SoundType type;
        public AudioClip[] clips;
        public bool isSequence;
        public int maxActive = 3;
    }

    private static SoundsManager instance;
    public static SoundsManager Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<SoundsManager>();
            return instance;
        }
    }

    private static float musicVolume = 1f;

    public static float SoundsVolume { get; set; } = 1f;

    public static float MusicVolume
    {
        get
        {
            return musicVolume;
        }
        set
        {
            musicVolume = value;
            // Before the manager's Awake there is no music source yet; Awake reads the value then.
            if (Instance != null && Instance.musicSource != null)
                Instance.musicSource.volume = value;
        }
    }

    public SoundsData soundsData;
    public AudioClip musicClip;

    private AudioSource musicSource;
    /// <summary>
    /// maxActive sources per item of soundsData, in the same order.
    /// </summary>
    private AudioSource[][] sources;

    void Awake()
    {
        // A second copy destroys itself, so the manager from the first menu load stays.
        if (Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);

            sources = new AudioSource[soundsData.sounds.Length][];
            for (int i = 0; i < sources.Length; i++)
            {
                sources[i] = new AudioSource[soundsData.sounds[i].maxActive];
                for (int j = 0; j < sources[i].Length; j++)
                {
                    sources[i][j] = gameObject.AddComponent<AudioSource>();
                }
            }

            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.clip = musicClip;
            musicSource.loop = true;
            musicSource.volume = MusicVolume;
            musicSource.Play();
        }
    }

    public void PlaySoundType(SoundType type, float delay = 0f)
    {
        for (int i = 0; i < soundsData.sounds.Length; i++)
        {
            if (soundsData.sounds[i].type == type)
            {
                StartCoroutine(PlayCoroutine(soundsData.sounds[i], sources[i], delay));
                return;
            }
        }
    }

    /// <summary>
    /// A source is taken while its clip is set and freed when the sound (a whole sequence for a
    /// sequence item) has ended. With all the item's sources taken, the sound is dropped.
    /// </summary>
    IEnumerator PlayCoroutine(SoundItem item, AudioSource[] itemSources, float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        if (SoundsVolume == 0)
        {
            yield break;
        }

        AudioSource source = null;
        for (int i = 0; i < itemSources.Length; i++)
        {
            if (itemSources[i].clip == null)
            {
                source = itemSources[i];
                break;
            }
        }
        if (source == null)
        {
            yield break;
        }

        source.volume = SoundsVolume;
        if (item.isSequence)
        {
            for (int i = 0; i < item.clips.Length; i++)
            {
                source.clip = item.clips[i];
                source.Play();
                while (source.isPlaying)
                {
                    yield return null;
                }
            }
        }
        else
        {
            // The clips of a plain item are variations: one is picked.
            source.clip = item.clips.RandomItem();
            source.Play();
            while (source.isPlaying)
            {
                yield return null;
            }
        }
        source.clip = null;
    }
}

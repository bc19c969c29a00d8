/*
 * Cycles the background sprite's tint through Colors. Start can snap to a random colour first.
 * FadeToRandomColor then waits ShowTime, tweens to a new colour over FadeTime and, when Repeat is
 * set, calls itself again on completion. FixedUpdate mirrors the GameManager pause flag into the
 * circle particles, acting only when that flag changes.
 */
using UnityEngine;

public class Background : MonoBehaviour
{
    #region "Public Variables"

    /// <summary>
    /// Assigned in Awake, so the last instance to wake is the one kept.
    /// </summary>
    public static Background instance;

    public SpriteRenderer SpriteRef;

    public ParticleSystem[] CircleParticles;

    /// <summary>
    /// This alpha replaces the alpha of every colour that is picked.
    /// </summary>
    public float ColorAlpha = 0.5f;

    public Color[] Colors;

    public float FadeTime = 10;
    public float ShowTime = 20;

    public bool Repeat = true;
    public bool StartWithRandomColor = true;

    #endregion

    #region "Private Variables"

    /// <summary>
    /// Holds the index of the last colour picked, so the next pick avoids repeating it.
    /// </summary>
    private int _randomIndex = 0;

    private bool _paused;

    #endregion

    #region "Monobehaviour Functions"

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        if (StartWithRandomColor && Colors.Length > 0)
        {
            OnFadeUpdate(GetRandomColor());
        }

        FadeToRandomColor();
    }

    #endregion

    #region "Fade Functions"

    private void FadeToRandomColor()
    {
        if (SpriteRef && Colors.Length > 0)
        {
            // The tween starts from the current sprite colour; when Repeat is false, oncomplete is
            // an empty string.
            iTween.ValueTo(this.gameObject, iTween.Hash("to", GetRandomColor(), "from", SpriteRef.color, "delay", ShowTime,
                                                        "time", FadeTime, "onupdate", "OnFadeUpdate", "oncomplete", (Repeat) ? "FadeToRandomColor" : string.Empty));
        }
    }

    /// <summary>
    /// Every caller first checks that Colors is non-empty.
    /// </summary>
    private Color GetRandomColor()
    {
        int index = _randomIndex;

        // The index is rerolled until it differs; for example, with 3 colours and a last index of
        // 1, the pick is 0 or 2. Because the start value is 0, the first pick with several colours
        // is never 0.
        if (Colors.Length > 1)
        {
            while (index == _randomIndex)
            {
                index = Random.Range(0, Colors.Length);
            }
        }
        else
        {
            index = 0;
        }

        _randomIndex = index;
        Color col = Colors[_randomIndex];
        col.a = ColorAlpha;

        return col;
    }

    private void OnFadeUpdate(Color value)
    {
        SpriteRef.color = value;
    }

    #endregion

    #region "Particle Functions"

    private void FixedUpdate()
    {
        // Work happens only when the pause flag differs from the value last seen.
        if (GameManager.instance != null && _paused != GameManager.instance.Paused)
        {
            _paused = GameManager.instance.Paused;
            PauseParticles(GameManager.instance.Paused);
        }       
    }

    private void PauseParticles(bool pause)
    {
        for (int i = 0; i < CircleParticles.Length; i++)
        {
            if (CircleParticles[i] != null)
            {
                // Only playing systems are paused, and only stopped ones are played, so repeated
                // calls change nothing.
                if (pause && CircleParticles[i].isPlaying)
                {
                    CircleParticles[i].Pause();
                }
                else if (!pause && !CircleParticles[i].isPlaying)
                {
                    CircleParticles[i].Play();
                }
            }
        }
    }

    #endregion
}

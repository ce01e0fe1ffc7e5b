/*
 * Keeps one persistent clock in seconds that other code reads and sets through the static Timer
 * property.
 */
using UnityEngine;

public class Timestamp : MonoBehaviour
{
    public double timer;

    private static Timestamp instance;

    public static double Timer
    {
        get
        {
            return instance.timer;
        }
        set
        {
            instance.timer = value;
        }
    }


    private void Awake()
    {
        if (instance == null)
        {
            instance = this;

            DontDestroyOnLoad(gameObject);

            timer = 0;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
    }
    private void Update()
    {
        // Unscaled time keeps the clock at real speed whatever Time.timeScale is.
        timer += Time.unscaledDeltaTime;
    }
}

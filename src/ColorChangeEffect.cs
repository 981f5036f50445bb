/*
 * Plays a sound and restarts a particle burst on this tank when the colour menu reports a colour
 * change for the same player. Start subscribes ColorEffect to ColorMenu.OnColorChange, and
 * OnDestroy unsubscribes it. On the first event, the tank's properties are fetched and handed once
 * to the particle's listener.
 */
using FMODUnity;
using UnityEngine;

public class ColorChangeEffect : MonoBehaviour
{
    protected ColorChangeListener colorChangeListener;
    [SerializeField] protected ParticleSystem colorChangeParticle;
    protected TankPropertiesContent tankProperties;
    [SerializeField] [EventRef] private string colorChangeSnd;
    protected bool initialized;

    protected virtual void Start()
    {
        if (initialized)
            return;

        colorChangeListener = colorChangeParticle.GetComponent<ColorChangeListener>();
        ColorMenu.OnColorChange += ColorEffect;
    }

    protected virtual void OnDestroy()
    {
        ColorMenu.OnColorChange -= ColorEffect;
    }

    protected virtual void ColorEffect(TankPropertiesContent tank)
    {
        // Properties are fetched lazily on the first event, so the listener is initialised only
        // once a TankProperties value exists.
        if (tankProperties == null)
        {
            tankProperties = this.GetComponent<TankProperties>().Properties;
            if (tankProperties != null)
            {
                colorChangeListener.Initialize(tankProperties);
            }
        }
        if (tank.Player == tankProperties.Player)
        {
            RuntimeManager.PlayOneShot(colorChangeSnd, this.transform.position);
            // Stopping before playing restarts the burst even if it is still running.
            colorChangeParticle.Stop();
            colorChangeParticle.Play();
        }
    }
}

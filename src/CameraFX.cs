using UnityEngine;

/// <summary>
/// Screen effects over the game camera: a vignette that UpdateVignette darkens at once (when a
/// player drops in, for instance) and that eases back to its resting strength in real time. The
/// strength goes to the vignette material's "_VignetteIntensity".
/// </summary>
public class CameraFX : Singleton<CameraFX>
{
    [Header("Vignette")]
    public Material vignetteMaterial;
    public float restingVignette = 0.2f;
    [Tooltip("Strength recovered per second.")]
    public float vignetteRecovery = 0.5f;
    public float vignetteIntensity = 0.2f;

    public void UpdateVignette(float intensity)
    {
        vignetteIntensity = intensity;
        ApplyVignette();
    }

    private void Update()
    {
        if (vignetteIntensity != restingVignette)
        {
            vignetteIntensity = Mathf.MoveTowards(vignetteIntensity, restingVignette, vignetteRecovery * Time.unscaledDeltaTime);
            ApplyVignette();
        }
    }

    private void ApplyVignette()
    {
        if (vignetteMaterial != null)
        {
            vignetteMaterial.SetFloat("_VignetteIntensity", vignetteIntensity);
        }
    }
}

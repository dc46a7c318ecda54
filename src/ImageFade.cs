/*
 * Fades this object's white-tinted Image out over about three seconds of unscaled time, then
 * destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageFade : MonoBehaviour
{
    private Image m_image;
    
    private float m_alpha = 3;
    
    private void Start()
    {
        this.m_image = this.GetComponent<Image>();
    }
    
    private void Update()
    {
        // Unscaled time keeps the fade running even while timeScale is zero.
        this.m_alpha -= Time.unscaledDeltaTime;
        this.m_image.color = new Color(1, 1, 1, this.m_alpha);
        if (this.m_alpha < 0)
        {
            Object.Destroy(this.gameObject);
        }
    }
}

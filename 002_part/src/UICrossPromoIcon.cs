/*
 * Shows the "small" texture from CrossPromo.DownloadedTextures in Start and again after each
 * successful availability event. Each enable adds one campaign impression.
 */
using UnityEngine;

public class UICrossPromoIcon : MonoBehaviour
{
    [SerializeField]
    private UITexture m_texture;

    private void Awake()
    {
    }

    private void Start()
    {
        set_texture();
        CrossPromo.on_cross_promo_is_available += on_change_promotion;
    }

    private void OnEnable()
    {
        // Unity calls OnEnable before Start, so the first appearance is counted too.
        CrossPromo.increase_campaign_impression_count(1);
    }

    private void OnDestroy()
    {
        CrossPromo.on_cross_promo_is_available -= on_change_promotion;
    }

    private void on_change_promotion(bool is_successful)
    {
        if (!is_successful)
        {
            return;
        }
            
        set_texture();
    }

    private void set_texture()
    {
        Texture texture;
        // A missing "small" texture leaves the current texture unchanged.
        if (CrossPromo.DownloadedTextures.TryGetValue("small", out texture))
        {
            m_texture.mainTexture = texture;
        }
    }
}

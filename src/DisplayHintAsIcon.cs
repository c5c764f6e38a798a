/*
 * Fades a panel and an SVG icon in over 0.2 seconds while the pointer is over the object, and
 * fades both out when it leaves. The panel fades up to the alpha it had at Start, not to full
 * opacity.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Unity.VectorGraphics;

public class DisplayHintAsIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public SVGImage Icon;
    public Image Panel;
    private float ColorAPanel;

    private void Start()
    {
      ColorAPanel = Panel.color.a;  
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Panel.gameObject.SetActive(true);
        // Both alphas are zeroed first, so every enter starts the fade from transparent.
        Icon.color = new Color(Icon.color.r, Icon.color.g, Icon.color.b, 0);
        Panel.color = new Color(Panel.color.r, Panel.color.g, Panel.color.b, 0);
        Panel.DOFade(ColorAPanel, 0.2f);
        Icon.DOFade(1, 0.2f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Icon.DOFade(0, 0.2f);
        Panel.DOFade(0, 0.2f);
    }
}

/*
 * Runs the same hover fade as DisplayHintAsIcon for a single panel. On enter the panel is
 * activated, made transparent and faded over 0.2 seconds to its alpha from Start; on exit it fades
 * to zero.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DisplayPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Image Panel;
    private float ColorAPanel;
    private void Start()
    {
      ColorAPanel = Panel.color.a;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Panel.gameObject.SetActive(true);
        Panel.color = new Color(Panel.color.r, Panel.color.g, Panel.color.b, 0);
        Panel.DOFade(ColorAPanel, 0.2f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Panel.DOFade(0, 0.2f);
    }
}

using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

// Press on a text and drag to select characters; Ctrl+C copies them. The text itself is not
// changed.
public class HighlightCopyFreeform : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler
{
    public TMP_Text Text;

    // Only the text last pressed copies, so one Ctrl+C copies one selection.
    private static HighlightCopyFreeform _selected;
    private string _text = "";
    private int _start = -1;
    private int _end = -1;

    // MessageView calls this again after setting the text.
    public void Start()
    {
        _text = Text.text ?? "";
        _start = -1;
        _end = -1;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        _selected = this;
        _start = GetCharacterIndex(eventData);
        _end = -1;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        OnDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        int index = GetCharacterIndex(eventData);

        if (index >= 0)
        {
            _end = index;
        }
    }

    private void Update()
    {
        if (_selected != this || _start < 0 || _end < 0)
        {
            return;
        }

        if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && Input.GetKeyDown(KeyCode.C))
        {
            int from = Mathf.Min(_start, _end);
            int to = Mathf.Min(Mathf.Max(_start, _end), _text.Length - 1);

            if (from <= to)
            {
                GUIUtility.systemCopyBuffer = _text.Substring(from, to - from + 1);
            }
        }
    }

    private int GetCharacterIndex(PointerEventData eventData)
    {
        return TMP_TextUtilities.FindIntersectingCharacter(Text, eventData.position, null, true);
    }
}

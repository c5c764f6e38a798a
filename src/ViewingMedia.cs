/*
 * Full-screen viewer for a message's attached images. Open shows the background, takes the grid's
 * image list and a start index, and sets up navigation. Back and Forward then move a clamped
 * index, redraw the image and refresh the buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ViewingMedia : MonoBehaviour
{
    public GameObject Background;
    public Image Image;
    public RectTransform Content;
    public RectTransform ContentMedia;
    public Button Close;
    public Button Back;
    public Button Forward;
    
    public static ViewingMedia Instance;

    private List<MessageImageView> _images;
    private int _currentIndexImage;

    private void Start()
    {
        Instance = this;
        // Listeners run in the order they were added, so the index moves before UpdateImage and
        // SwitchStateButtons read it.
        Close.onClick.AddListener(OnClose);
        
        Back.onClick.AddListener(OnBack);
        Forward.onClick.AddListener(OnForward);
        
        Back.onClick.AddListener(UpdateImage);
        Forward.onClick.AddListener(UpdateImage);
        
        Back.onClick.AddListener(SwitchStateButtons);
        Forward.onClick.AddListener(SwitchStateButtons);
    }

    public void Open(PhotoGridLayout grid, int i)
    {
        Background.SetActive(true);
        _currentIndexImage = i;
        _images = grid.MessageImagesView;
        
        // Both buttons are enabled when there is more than one image. SwitchStateButtons then
        // turns off whichever side has no neighbour.
        if (_images.Count > 1)
        {
            OnButtonSwitch(true);
        }
        else
        {
            OnButtonSwitch(false);
        }
        
        SwitchStateButtons();
        UpdateImage();
    }

    private void OnBack()
    {
        // The index stops at 0.
        _currentIndexImage = _currentIndexImage - 1 >= 0 ? _currentIndexImage -= 1 : 0;
    }

    private void OnForward()
    {
        // The index stops at the last image: with 3 images, Forward from index 2 leaves it at 2.
        _currentIndexImage = _currentIndexImage + 1 <= _images.Count - 1 ? _currentIndexImage += 1 : _images.Count - 1;
    }

    private void OnClose()
    {
        Background.SetActive(false);
    }

    private void UpdateImage()
    {
        // Shows the stored sprite and lays it out from the width and height recorded on that image
        // view.
        Image.sprite = _images[_currentIndexImage].Image.sprite;
        GetLaoutUtil.CalculateLayout(ContentMedia, 
            Image,
            Image.GetComponent<AspectRatioFitter>(),
            _images[_currentIndexImage].Width,
            _images[_currentIndexImage].Height, 0.75f);
    }

    private void SwitchStateButtons()
    {
        // A button is switched off, both its child and its enabled flag, when its neighbour index
        // falls outside the list.
        if (_currentIndexImage - 1 < 0)
        {
            OnTurnButton(Back, false);
        }
        else
        {
            OnTurnButton(Back, true);
        }
        
        if (_currentIndexImage + 1 > _images.Count - 1)
        {
            OnTurnButton(Forward, false);
        }
        else
        {
            OnTurnButton(Forward, true);
        }
    }

    public void OnButtonSwitch(bool state)
    {
        // Turns both Button components and their first children on or off together.
        Back.enabled = state;
        Back.transform.GetChild(0).gameObject.SetActive(state);
        Forward.enabled = state;
        Forward.transform.GetChild(0).gameObject.SetActive(state);
    }

    public void OnTurnButton(Button button, bool state)
    {
        button.transform.GetChild(0).gameObject.SetActive(state);
        button.enabled = state;
    }
}

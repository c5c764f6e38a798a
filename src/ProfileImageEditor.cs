using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Lets the user pan and zoom a picked photo behind Square, then crops what Square covers and
/// uploads it.
/// </summary>
public class ProfileImageEditor : MonoBehaviour, IDragHandler, IBeginDragHandler, IScrollHandler
{
    public RectTransform Content;

    public Image Image;
    public MaskableGraphic Square;

    public string URLUpload;

    public ImageUploader ImageUploader;

    public bool isBanner;

    [Header("Settings")]
    // Максимальное/минимальное преображение фотографии
    public float zoomSpeed = 0.1f;
    public float minScale;
    public float maxScale;

    public GameObject PanelEditor;

    protected float currentScale; // Текущий размер фотографии

    protected Vector2 lastMousePosition; // Последнее положение мыши
    protected Vector2 contentStartPosition; // Начальная позиция изображения перед перетаскиванием

    protected string _filePath;

    // Открыть изображение
    public async void OpenDialog()
    {
        _filePath = ImagePicker.OnOpenDialogGetPath();

        // Matches the empty string OnOpenDialogGetPath returns when the dialog is cancelled.
        if (_filePath == "")
        {
            Debug.Log("Выбор файла отменён");
            return;
        }

        // Кодировка файла в текстуру
        Sprite newSprite = await ImagePicker.LoadTexture(_filePath);

        // Размер контейнера
        float width = Content.sizeDelta.x;

        // Новые размеры фотографии по ширине и высоте
        Vector2 pixelSize = newSprite.texture.texelSize;
        // texelSize is 1/width and 1/height, so y/x gives height/width; e.g. 1920x1080 in a 400
        // container gives 400x225.
        Rect size = new Rect(0, 0, width, width * (pixelSize.y / pixelSize.x));

        // Инверсия ширины и высоты для изменения положения фотографии
        Image.rectTransform.sizeDelta = new Vector2(size.height, size.width);

        // Коэффициенты для изменения размера фотографии на грани по контейнеру
        if (size.width < Square.rectTransform.rect.width)
        {
            // Scale is raised until the image's short side fills Square; e.g. Square 300, image
            // width 200 gives min 1.5 and max 3.
            minScale = Square.rectTransform.rect.width / size.width;
            maxScale = minScale * 2;
        } else if (size.height < Square.rectTransform.rect.height)
        {
            minScale = Square.rectTransform.rect.height / size.height;
            maxScale = minScale * 2;
        } else
        {
            minScale = 1;
            maxScale = 2f;
        }

        if (isBanner)
        {
            // Banners may shrink below full cover to 0.45, and the upper limit grows with how much
            // larger the image is than Square.
            if (Square.rectTransform.rect.width < size.width)
            {
                minScale = .45f;
                maxScale = size.width / Square.rectTransform.rect.width * 2;
            }
            if (Square.rectTransform.rect.height < size.height)
            {
                minScale = .45f;
                maxScale = size.height / Square.rectTransform.rect.height * 2;
            }
        }

        // Изменение scale у ImageProfileEditor
        Image.transform.localScale = new Vector2(minScale, minScale);

        // Назначение нового спрайта Image
        Image.sprite = newSprite;
        // preserveAspect keeps the sprite undistorted within the swapped width and height set
        // above.
        Image.preserveAspect = true;

        PanelEditor.SetActive(true);

        // Симуляция прокрутки для адпатации размера фотографии под размер квадрата (размер будет установленным)
        SimulateScroll(0.001f);

        // Позиционируем изображение по маске
        Image.transform.position = Vector2.zero;
    }

    // Отправить файл на сервер
    public async void LoadToServer()
    {
        // Обрезка изображения
        Sprite cropSprite = CropSpriteToSquare();

        // Отправка файла на сервер с обработкой изображения
        string URL = await ImageUploader.SendFileToServer(_filePath, cropSprite, URLUpload);


        // Обновление информации о картинках в игре
        if (isBanner)
        {
            // The banner only changes local user views; PathImage is left as it was.
            for (int i = 0; i < G.UsersInfo.Length; i++)
            {
                G.UsersInfo[i].Initialization(cropSprite);
            }
        }
        else
        {
            // Добавления в номер для клиента(боссу) пути до фотографии
            ClientInfo.Instance.PathImage = URL;

            for (int i = 0; i < G.UsersInfo.Length; i++)
            {
                G.UsersInfo[i].Initialization(ClientInfo.Instance.Username, cropSprite, "");
            }
        }
    }

    // Закрыть редактор
    public void ExitEditor()
    {
        _filePath = "";

        // Scale is reset to 1, not minScale, so the next OnScroll clamps it back into range.
        currentScale = 1f;
        Image.sprite = null;

        contentStartPosition = Vector2.zero;

        // Возвращение начального размера и позиции
        Image.rectTransform.transform.localScale = Vector3.one * currentScale;
        Image.rectTransform.anchoredPosition = Vector2.zero;
    }

    // Сбросить текущие настройки
    public void ResetEditor()
    {
        currentScale = 1f;

        contentStartPosition = Vector2.zero;

        // Возвращение начального размера и позиции
        Image.rectTransform.transform.localScale = Vector3.one * currentScale;
        Image.rectTransform.anchoredPosition = Vector2.zero;
    }

    // Скроллинг
    public void OnScroll(PointerEventData eventData)
    {
        // Исходное положение мыши в локальном пространстве Image
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            Image.rectTransform, eventData.position, eventData.pressEventCamera, out Vector2 imgMousePositionBeforeZoom
        );

        // Центр итоговой фотографии
        Vector2 directionToCenter = Image.rectTransform.rect.center - imgMousePositionBeforeZoom;

        // Нормализованное расстояние от мыши до центра по осям
        Vector2 normalizedDirectionToCenter = new Vector2(
            directionToCenter.x / Image.rectTransform.rect.width,
            directionToCenter.y / Image.rectTransform.rect.height
        );

        // Преобразование скролла в увеличение/уменьшение масштаба
        float scrollDelta = eventData.scrollDelta.y;

        // scrollDelta.y times zoomSpeed; e.g. 1 notch at 0.1 raises 1.2 to 1.3 within
        // minScale..maxScale.
        float newScale = Mathf.Clamp(currentScale + scrollDelta * zoomSpeed, minScale, maxScale);

        // Проверка на изменение scale
        if (Mathf.Approximately(newScale, currentScale))
            return;

        float previousScale = currentScale;
        currentScale = newScale;
        Image.rectTransform.transform.localScale = Vector3.one * currentScale;

        // Смещение позиции фотографии после масштабирования
        Vector2 imageSizeAfterScale = new Vector2(
            Image.rectTransform.rect.width * currentScale,
            Image.rectTransform.rect.height * currentScale
        );

        Vector2 directionToCenterAfterScale = new Vector2(
            normalizedDirectionToCenter.x * imageSizeAfterScale.x,
            normalizedDirectionToCenter.y * imageSizeAfterScale.y
        );

        // The fractional offset rescaled to the new size, less its size at the previous scale, moves
        // the image so the point under the cursor stays put.
        Vector2 anchoredPositionToCenterAfterZoom = Image.rectTransform.anchoredPosition + directionToCenterAfterScale - directionToCenter * previousScale;

        // Установка позиции с учетом границ контейнера
        Image.rectTransform.anchoredPosition = CalculateElasticPosition(anchoredPositionToCenterAfterZoom);
    }

    // Симуляция прокрутки
    public void SimulateScroll(float scrollDelta)
    {
        // The position comes from the real mouse, so the zoom pivot is wherever the cursor is when
        // this runs.
        PointerEventData simulatedEventData = new PointerEventData(EventSystem.current)
        {
            scrollDelta = new Vector2(0, scrollDelta), // Прокрутка в обратную сторону
            position = Input.mousePosition // Положение мыши
        };

        // Вызов события прокрутки
        ExecuteEvents.Execute(gameObject, simulatedEventData, ExecuteEvents.scrollHandler);
    }

    // Функция для позиционирования фотографии внутри квадрата
    private Vector2 CalculateClampedPosition(Vector2 targetPosition)
    {
        // По щирине
        float maxX = (Image.rectTransform.rect.width * currentScale - Square.rectTransform.rect.width) / 2;
        // По высоте
        float maxY = (Image.rectTransform.rect.height * currentScale - Square.rectTransform.rect.height) / 2;

        return new Vector2(
            Mathf.Clamp(targetPosition.x, -maxX, maxX),
            Mathf.Clamp(targetPosition.y, -maxY, maxY)
        );
    }

    // Перетаскивание
    public void OnDrag(PointerEventData eventData)
    {
        Vector2 delta = eventData.position - lastMousePosition;
        // Screen pixels are divided by the canvas scale factor to get anchored units; at scale 2,
        // 10 pixels move the image 5.
        Vector2 correctedDelta = delta / CanvasLink.Transform.GetComponent<Canvas>().scaleFactor;

        // Offsets from the drag start, not the previous frame, so errors do not add up.
        Vector2 targetPosition = contentStartPosition + correctedDelta;

        // Установка позиции с учетом границ
        Image.rectTransform.anchoredPosition = CalculateElasticPosition(targetPosition);
    }

    // Эластичное перетаскивание по контейнеру
    private Vector2 CalculateElasticPosition(Vector2 targetPosition)
    {
        Rect rect = Image.rectTransform.rect;

        // Границы по осям X и Y
        float maxX = Mathf.Max(0, (rect.width * currentScale - Square.rectTransform.rect.width) / 2);
        float maxY = Mathf.Max(0, (rect.height * currentScale - Square.rectTransform.rect.height) / 2);

        // Проверяем, вышли ли мы за пределы оси X
        float excessX = 0f;
        if (Mathf.Abs(targetPosition.x) > maxX && maxX > 0)
        {
            // How far the target passes the limit, with its sign; e.g. x 120 against limit 100
            // gives 20.
            excessX = targetPosition.x > 0 ? targetPosition.x - maxX : targetPosition.x + maxX;
        }

        // Проверяем, вышли ли мы за пределы оси Y
        float excessY = 0f;
        if (Mathf.Abs(targetPosition.y) > maxY && maxY > 0)
        {
            excessY = targetPosition.y > 0 ? targetPosition.y - maxY : targetPosition.y + maxY;
        }

        // Эластичное смещение
        float resistanceFactor = 0.3f;
        Vector2 elasticOffset = new Vector2(excessX * resistanceFactor, excessY * resistanceFactor);
        Vector2 elasticPosition = new Vector2(
            Mathf.Clamp(targetPosition.x, -maxX - Mathf.Abs(elasticOffset.x), maxX + Mathf.Abs(elasticOffset.x)),
            Mathf.Clamp(targetPosition.y, -maxY - Mathf.Abs(elasticOffset.y), maxY + Mathf.Abs(elasticOffset.y))
        );

        // Overshoot is damped to 70%; e.g. 20 past the limit with 0.3 lands at 120 - 6 = 114.
        return elasticPosition - elasticOffset;
    }

    // Метод начала перетаскивания
    public void OnBeginDrag(PointerEventData eventData)
    {
        lastMousePosition = eventData.position;
        contentStartPosition = Image.rectTransform.anchoredPosition;
    }

    // Метод для обрезки изображения
    public Sprite CropSpriteToSquare()
    {
        // Проверка "инициализации" изображения и квадрата
        if (Image.sprite == null || Square == null)
        {
            Debug.LogError("Missing image or square reference!");
            return null;
        }

        try
        {
            // Проверка положения квадрата на пересечение фотографии и квадра
            RectTransform squareRect = Square.rectTransform;
            Vector3[] corners = new Vector3[4];
            squareRect.GetWorldCorners(corners);

            RectTransform imageRect = Image.rectTransform;
            Matrix4x4 worldToImageMatrix = imageRect.worldToLocalMatrix;

            Vector2 minUV = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 maxUV = new Vector2(float.MinValue, float.MinValue);

            foreach (Vector3 corner in corners)
            {
                // Square's corners go into Image's local space, where the image's scale and
                // position are already included.
                Vector3 localPoint = worldToImageMatrix.MultiplyPoint3x4(corner);
                Vector2 uv = new Vector2(
                    Mathf.Clamp01((localPoint.x + imageRect.rect.width * imageRect.pivot.x) / imageRect.rect.width),
                    Mathf.Clamp01((localPoint.y + imageRect.rect.height * imageRect.pivot.y) / imageRect.rect.height)
                );

                // Минимальные и максимальные значения относительно размеров квадрата по сиям X и Y
                minUV = Vector2.Min(minUV, uv);
                maxUV = Vector2.Max(maxUV, uv);
            }

            // Получение текстуры из спрайта
            Texture2D originalTexture = Image.sprite.texture;
            // Проверка текстуры по X и Y
            int x = Mathf.Clamp(Mathf.FloorToInt(minUV.x * originalTexture.width), 0, originalTexture.width);
            int y = Mathf.Clamp(Mathf.FloorToInt(minUV.y * originalTexture.height), 0, originalTexture.height);
            // Sizes stay at least 1 pixel and never run past the texture edge from x and y.
            int width = Mathf.Clamp(Mathf.FloorToInt((maxUV.x - minUV.x) * originalTexture.width), 1, originalTexture.width - x);
            int height = Mathf.Clamp(Mathf.FloorToInt((maxUV.y - minUV.y) * originalTexture.height), 1, originalTexture.height - y);

            // Обрезка изображения
            Texture2D croppedTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            // GetPixels needs a texture with Read/Write on; a texture from LoadImage has it.
            croppedTexture.SetPixels(originalTexture.GetPixels(x, y, width, height));
            croppedTexture.Apply();

            // Возвращение нового спрайта с текстурой, которую обрезали
            return Sprite.Create(croppedTexture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 
                Image.sprite.pixelsPerUnit);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Crop failed: " + e.Message);
            return null;
        }
    }
}

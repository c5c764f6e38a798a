/*
 * Component for one attached image, holding its image, button and copy helper, plus the width,
 * height and index recorded by SetDefaultSize.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageImageView : MonoBehaviour
{
   public Image Image;
   public Button Button;
   public float Width;
   public float Height;
   public int Index;
   public CopyImage CopyImage;

   public void SetDefaultSize(float width, float height, int index)
   {
      Width = width;
      Height = height;
      Index = index;
   }
}

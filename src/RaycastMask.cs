/*
 * Lets a UI Image accept pointer raycasts only where the sprite pixel under the pointer is not
 * fully transparent. It does this as an ICanvasRaycastFilter that Unity UI queries on hit tests.
 * The screen point is converted to the rect's local space and mapped to a texel of the sprite's
 * texture, through nine-slice borders for Sliced images and by plain scaling otherwise. The
 * texel's alpha then decides the hit. If reading the texture fails, the component logs an error
 * and removes itself.
 */
using UnityEngine;
using UnityEngine.UI;
 
 [RequireComponent(typeof(RectTransform))]
 [RequireComponent(typeof(Image))]
 public class RaycastMask : MonoBehaviour, ICanvasRaycastFilter {
     Image _image;
     Sprite _sprite;
     public RaycastMask() {}
 
     void Start() {
         _image = GetComponent<Image>();
     }
 
     public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) {
         // The sprite is read again on every test, so sprite swaps on the Image take effect
         // immediately.
         _sprite = _image.sprite;
         var rectTransform = (RectTransform) transform;
 
         Vector2 localPositionPivotRelative;
         RectTransformUtility.ScreenPointToLocalPointInRectangle(
                 (RectTransform) transform, sp, eventCamera, out localPositionPivotRelative);
 
         // The local point is relative to the pivot; adding pivot times size moves the origin to
         // the bottom-left corner. For example, with a centered pivot on a 200-wide rect, -100
         // becomes 0.
         var localPosition = new Vector2(localPositionPivotRelative.x + rectTransform.pivot.x * rectTransform.rect.width,
                 localPositionPivotRelative.y + rectTransform.pivot.y * rectTransform.rect.height);
 
         Rect spriteRect = _sprite.textureRect;
         Rect rect = rectTransform.rect;
 
         int x = 0;
         int y = 0;
 
         switch (_image.type) {
         case (Image.Type.Sliced):
             Vector4 border = _sprite.border;
             // Sliced images map the border bands pixel for pixel, each anchored to its own sprite
             // edge, and stretch only the middle band proportionally.
             if (localPosition.x < border.x) {
                 x = Mathf.FloorToInt(spriteRect.x + localPosition.x);
             } else if (localPosition.x > rect.width - border.z) {
                 x = Mathf.FloorToInt(spriteRect.x + spriteRect.width - (rect.width - localPosition.x));
             } else {
                 // Example: a 300-wide rect, a 100-wide sprite at x 0 and side borders of 20;
                 // local x 150 gives 20 + (130 / 260) * 60 = 50.
                 x = Mathf.FloorToInt(spriteRect.x + border.x + ((localPosition.x - border.x) / (rect.width - border.x - border.z)) * (spriteRect.width - border.x - border.z));
             }
 
             if (localPosition.y < border.y) {
                 y = Mathf.FloorToInt(spriteRect.y + localPosition.y);
             } else if (localPosition.y > rect.height - border.w) {
                 y = Mathf.FloorToInt(spriteRect.y + spriteRect.height - (rect.height - localPosition.y));
             } else {
                 y = Mathf.FloorToInt(spriteRect.y + border.y + ((localPosition.y - border.y) / (rect.height - border.y - border.w)) * (spriteRect.height - border.y - border.w));
             }
             break;
         default:
             // Other image types scale linearly; for example, local x 50 on a 200-wide rect with a
             // 64-wide sprite at x 0 gives texel 16.
             x = Mathf.FloorToInt(spriteRect.x + spriteRect.width * localPosition.x / rect.width);
             y = Mathf.FloorToInt(spriteRect.y + spriteRect.height * localPosition.y / rect.height);
             break;
         }
 
         try {
             // GetPixel throws UnityException when the texture is not readable.
             Color color = _sprite.texture.GetPixel(x, y);
             // Any nonzero alpha counts as a hit.
             return color.a > 0;
         } catch (UnityException) {
             Debug.LogError("Mask texture not readable, set your sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'");
             // Only this filter component is removed, so later hit tests no longer go through the
             // alpha check.
             DestroyObject(this);
             return false;
         }
     }
 }

/*
 * Tints this object's UISprite with the arrow's target colour.
 */
using UnityEngine;

namespace BelnoRix.Gui
{
    public class ArrowColorSprite : MonoBehaviour
    {

        internal void Init(Color targetColor)
        {
            GetComponent<UISprite>().color = targetColor;
        }
    } 
}

/*
 * Writes the target horse's name into this object's UILabel.
 */
using UnityEngine;

namespace BelnoRix.Gui
{
    public class ArrowNameLabel : MonoBehaviour
    {
        public void Init(string targetHorseName)
        {
            GetComponent<UILabel>().text = targetHorseName;
        }
    }
}

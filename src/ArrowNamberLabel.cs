/*
 * Shows a target number as text on this object's UILabel.
 */
using UnityEngine;

public class ArrowNamberLabel : MonoBehaviour
{
    public void Init(int targetNumber)
    {
        GetComponent<UILabel>().text = targetNumber.ToString();
    }
}

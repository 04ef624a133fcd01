/*
 * Sets a loading label to a one-shot race name held in a static field, falling back to the label's
 * own design-time text when that name is empty.
 */
using System;
using strange.extensions.mediation.impl;
using BelnoRix.Gui;
using UnityEngine;
using UnityLibrary.Extensions;

public class LoadingRaceName2 : MonoBehaviour
{
  public static string RaceName = string.Empty;

  [SerializeField]
  private UILabel label;

  private string defaultName = string.Empty;

  private void Awake()
  {
    if (this.Check("label", label != null))
    {
      defaultName = label.text;
    }
  }

  private void Start()
  {
    if (label != null)
    {
      if (string.IsNullOrEmpty(RaceName))
      {
        label.text = defaultName;
      }
      else
      {
        label.text = RaceName.ToUpper();
        // Clearing the name means it applies once; the next load shows the default text.
        RaceName = string.Empty;
      }
    }
  }
}

/*
 * Shows the outline and floppy-disk images only while selected and hides them, with the up arrow,
 * in Awake and on deselect; nothing here shows the up arrow.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UIButtonReplayStyle : UIButtonStyle
{
  public RectTransform wrapper;
  public Image outlineImage;
  public Image floppyDisk;
  public Image upArrow;

  public override void Awake()
  {
    base.Awake();
    outlineImage.enabled = false;
    floppyDisk.enabled = false;
    upArrow.enabled = false;
  }

  protected override void OnEnable()
  {
    base.OnEnable();
  }

  /// <summary>
  /// Left empty, so this style applies no colours.
  /// </summary>
  public override void UpdateButtonColors()
  {

  }

  public override void OnSelect(BaseEventData eventData)
  {
    base.OnSelect(eventData);

    outlineImage.enabled = true;
    floppyDisk.enabled = true;
  }

  public override void OnDeselect(BaseEventData eventData)
  {
    base.OnDeselect(eventData);

    outlineImage.enabled = false;
    floppyDisk.enabled = false;
    upArrow.enabled = false;
  }
}

/*
 * Styles an announcement button. Selecting it applies the dark selected colours, shows the hide
 * prompt and character container, and slides each character up into place; deselecting applies
 * announceColor and hides both. Awake records the resting positions that OnSelect animates back
 * to, and while the button is selected, Update fires OnHideEvent whenever the UIRestore input is
 * pressed.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UIButtonAnnouncementStyle : UIButtonStyle
{
  [System.Serializable]
  public class HideEvent : UnityEvent { }

  public RectTransform wrapper;
  public Image outlineImage;
  public Image buttonImage;
  public GameObject hideAnnouncementsPrompt;
  public GameObject characterContainer;
  public RectTransform[] characters;
  public AnimationCurve characterAnimCurve;
  public Color announceColor;

  /// <summary>
  /// Filled once in Awake, index for index with characters, and OnSelect reads it by the same
  /// index, so characters must not gain entries after Awake.
  /// </summary>
  private List<Vector2> characterInitPositions = new List<Vector2>();

  [SerializeField]
  private HideEvent onHideEvent = new HideEvent();
  public HideEvent OnHideEvent { get { return onHideEvent; } set { onHideEvent = value; } }

  public override void Awake()
  {
    base.Awake();
    for (int i = 0; i < characters.Length; i++)
    {
      characterInitPositions.Add(characters[i].localPosition);
    }

    outlineImage.color = Singleton<ColorManager>.Instance.buttonDarkBorderedNormalColor;
    buttonImage.color = outlineImage.color;
    hideAnnouncementsPrompt.SetActive(false);
  }

  protected override void OnEnable()
  {
    base.OnEnable();
  }

  void Update()
  {
    if (isSelected && Singleton<UIManager>.Instance.GetButtonDownFromEventSystem("UIRestore"))
    {
      onHideEvent.Invoke();
    }
  }

  public override void OnSelect(BaseEventData eventData)
  {
    base.OnSelect(eventData);

    outlineImage.color = Singleton<ColorManager>.Instance.buttonDarkSelectedColor;
    buttonImage.color = outlineImage.color;
    hideAnnouncementsPrompt.SetActive(true);
    characterContainer.SetActive(true);

    for (int i = 0; i < characters.Length; i++)
    {
      // Each character starts 120 units below its resting point and tweens back over 0.3 s,
      // delayed 0.1 s per index, so the third character (index 2) starts at 0.2 s and lands at 0.5
      // s.
      characters[i].localPosition = characterInitPositions[i] - new Vector2(0f, 120f);
      characters[i].DOLocalMove(characterInitPositions[i], 0.3f).SetDelay(i * 0.1f).SetEase(characterAnimCurve);
    }
  }

  public override void OnDeselect(BaseEventData eventData)
  {
    base.OnDeselect(eventData);

    outlineImage.color = announceColor;
    buttonImage.color = outlineImage.color;
    hideAnnouncementsPrompt.SetActive(false);
    characterContainer.SetActive(false);
  }

  public override void UpdateButtonColors()
  {
    // Skips colouring outside play mode or before the colour manager exists; when not selected,
    // the image takes announceColor rather than a normal colour.
    if (selectable == null) return;
    if (!Application.isPlaying) return;
    if (!Singleton<ColorManager>.InstanceExists) return;


    if (isSelected)
    {
      if (text != null)
      {
        text.color = Singleton<ColorManager>.Instance.buttonDarkSelectedTextColor;
      }
      selectable.image.color = Singleton<ColorManager>.Instance.buttonDarkSelectedColor;
    }
    else
    {
      if (text != null)
      {
        text.color = Singleton<ColorManager>.Instance.buttonDarkTextColor;
      }
      selectable.image.color = announceColor;
    }
  }
}

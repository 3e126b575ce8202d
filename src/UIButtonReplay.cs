/*
 * Drives a replay-save button through its states: PrepareThumbnailReplay sizes the thumbnail and
 * shows the save prompt, SaveReplay disables the button, and OnReplayProcessingDone then
 * OnReplaySaved advance the label, flags and progress bar. Awake finds the child parts by fixed
 * paths, so renaming them makes Awake throw a null reference.
 */
using I2.Loc;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public class UIButtonReplay : UIButton
{
  TextMeshProUGUI text;
  LayoutElement thumbnailLayout;
  public RawImage thumbnailReplay;
  GameObject spinner;
  GameObject progressBar;
  Moments.Recorder recorder;

  public bool replayStartedProcessing;
  public bool replayStartedSaving;
  public bool replaySaved;

  protected override void Awake()
  {
    base.Awake();
    text = transform.Find("Label/Text").GetComponent<TextMeshProUGUI>();
    thumbnailLayout = transform.Find("Outline/Thumbnail").GetComponent<LayoutElement>();
    thumbnailReplay = transform.Find("Outline/Thumbnail/ThumbnailReplay").GetComponent<RawImage>();
    spinner = transform.Find("Outline/Spinner").gameObject;
    progressBar = transform.Find("Outline/Thumbnail/ProgressBar").gameObject;
  }

  public void PrepareThumbnailReplay()
  {
    thumbnailReplay.enabled = false;
    spinner.SetActive(true);
    replayStartedSaving = false;
    replaySaved = false;

    // The button goes non-interactable and shows the spinner, but ThumbnailReplayReady at the end
    // of this call undoes both at once.
    interactable = false;
    enabled = true;
    if(recorder == null) recorder = Singleton<Camera3D>.Instance.GetComponent<Moments.Recorder>();
    // Width follows the recorder's aspect ratio: a preferred height of 90 with a 16:9 ratio gives
    // a width of 160.
    thumbnailLayout.preferredWidth = thumbnailLayout.preferredHeight * recorder.AspectRatio;
    ThumbnailReplayReady();
  }

  public void ThumbnailReplayReady()
  {
    interactable = true;
    spinner.SetActive(false);
    thumbnailReplay.enabled = true;
    text.text = LocalizationManager.GetTranslation("ui_savereplay");
    SetProgressBar(0f);
    var style = GetComponent<UIButtonStyle>();
    if (style != null)
    {
      style.Bounce();
    }
  }

  public void SaveReplay()
  {
    text.text = LocalizationManager.GetTranslation("ui_preparingreplay");
    // The disabled component ignores input until OnReplaySaved enables it; UIButton.OnDisable also
    // restores navigation if a delayed submit was pending.
    enabled = false;
    spinner.SetActive(true);
  }

  public void OnReplayProcessingDone()
  {
    replayStartedProcessing = false;
    replayStartedSaving = true;
    SetProgressBar(0.1f);
    text.text = LocalizationManager.GetTranslation("ui_savingreplay");
  }

  public void OnReplaySaved()
  {
    text.text = LocalizationManager.GetTranslation("ui_savedreplay");
    spinner.SetActive(false);
    replayStartedSaving = false;
    replayStartedProcessing = false;
    replaySaved = true;
    enabled = true;
    SetProgressBar(1f);
  }

  public void SetProgressBar(float progress)
  {
    progress = Mathf.Clamp01(progress);
    // Progress is clamped to 0..1 and sets the bar's x scale, and exactly zero hides the bar, so
    // 0.1 shows a tenth and 1 a full bar.
    progressBar.gameObject.SetActive(progress == 0 ? false : true);
    progressBar.transform.localScale = new Vector3(progress, 1f, 1f);
  }
}

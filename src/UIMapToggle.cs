/*
 * Shows one level map as a Toggle whose lock icon, tint and submit behaviour follow whether the
 * level's required DLC is unlocked. SetLevelAsset must run first, because it finds the selection
 * image that the select, deselect and disable handlers use. Locked maps shake on submit instead of
 * toggling.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class UIMapToggle : Toggle {
    [SerializeField]
    public LevelAsset levelAsset;
    private Image selectionImage;
    private Image mapBackground;
    private Image mapForeground;
    private GameObject lockIcon;

    public bool IsUnlocked {
        get {
            // This is re-read on every access, so it follows the current DLC state, and it needs
            // levelAsset set and a GameManager instance.
            return Singleton<GameManager>.Instance.IsDLCUnlocked(levelAsset.requiredDLC, false);
        }
    }

    public void SetLevelAsset(LevelAsset levelAsset) {
        this.levelAsset = levelAsset;
        // These lookups expect a child Background that holds Selection, Graphic and Lock.
        selectionImage = transform.Find("Background/Selection").GetComponent<Image>();
        mapBackground  = transform.Find("Background").GetComponent<Image>();
        mapForeground  = transform.Find("Background/Graphic").GetComponent<Image>();
        lockIcon       = transform.Find("Background/Lock").gameObject;

        if (levelAsset != null && levelAsset.mapSprite != null) {
            mapBackground.sprite = levelAsset.mapSprite;
            mapForeground.sprite = levelAsset.mapSprite;
        }

        // Without a GameManager the lock state is left alone; locked maps get a grey background at
        // 60% opacity.
        if (levelAsset != null && Singleton<GameManager>.InstanceExists) {
            lockIcon.SetActive(!IsUnlocked);
            if (!IsUnlocked) {
                mapBackground.color = new Color(0.5f, 0.5f, 0.5f, 0.6f);
            }
        }
    }
    
    protected override void Start() {
        base.Start();
    }

    protected override void OnEnable() {
        base.OnEnable();
        // Any tween cut off by a disable is finished first, so scale and position start clean,
        // then z is zeroed.
        transform.DOComplete();
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0f);
    }

    protected override void OnDisable() {
        base.OnDisable();
        // The highlight is hidden so the toggle is not showing as selected when it is enabled
        // again.
        OnDeselect(null);
    }

    public override void OnSelect(BaseEventData eventData) {
        base.OnSelect(eventData);

        selectionImage.enabled = true;
        selectionImage.color = Singleton<ColorManager>.Instance.buttonNormalSelectedColor;

        if (gameObject.activeInHierarchy) {
            transform.DOComplete();
            transform.localScale = Vector3.one;
            // Scale is set to one first, so From() animates from 1.1 back down to 1 over 0.16 s.
            transform.DOScale(1.1f, 0.16f).From();
        }

        // The sound plays only when UIManager reports a user-made selection change and eventData
        // is not null.
        if (Singleton<UIManager>.Instance.UserChangedSelection && eventData != null) {
            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/nope");
        }
    }

    public override void OnDeselect(BaseEventData eventData) {
        base.OnDeselect(eventData);
        selectionImage.enabled = false;
    }

    public override void OnSubmit(BaseEventData eventData) {
        // Returning before base.OnSubmit leaves isOn unchanged; the punch moves the map 15 units
        // left over 0.4 s.
        if (!IsUnlocked) {
            if (gameObject.activeInHierarchy) {
                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/shake");
                transform.DOComplete();
                transform.DOPunchPosition(new Vector3(-15f, 0f, 0f), 0.4f, 15, 1);
            }
            return;
        }

        base.OnSubmit(eventData);

        if (gameObject.activeInHierarchy) {
            transform.DOComplete();
            transform.localScale = Vector3.one;
            transform.DOScale(0.7f, 0.2f).From().SetEase(Ease.OutBack);
        }

        selectionImage.color = selectionImage.color = Singleton<ColorManager>.Instance.buttonNormalSelectedColor;
        // base.OnSubmit has already flipped isOn, so this picks the sound for the new state.
        if (isOn) {
            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/on");
        }
        else {
            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/off");
        }
    }
}

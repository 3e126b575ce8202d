/*
 * A selectable option picker holding an integer value between minValue and maxValue. Left/right
 * navigation and clicks on either arrow step the value, while submit steps forward and wraps
 * around; all of these skip values listed in hiddenValues. SetValue clamps and stores the value,
 * refreshes the visuals, then raises OnValueChanged. UpdateVisuals shows the translated string for
 * the value and enables each arrow only if a visible value lies that way. Up/down navigation uses
 * its own search over the active selectables.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

public class UISliderButton : Selectable, ICanvasElement, ISubmitHandler
{
	public UIArrow leftArrow;
	public UIArrow rightArrow;
	
    public int minValue = 0;
	public int maxValue = 1;
	public int value = 0;
	
    public TextMeshProUGUI text;
	/// <summary>
	/// Indexed directly by value, so it needs an entry for every value from 0 to maxValue.
	/// </summary>
	public I2.Loc.LocalizedString[] stringMap;
	public TextMeshProUGUI label;

    /// <summary>
    /// When set and a button style exists, submit also calls buttonStyle.OnValueChanged(true) and
    /// plays the on sound.
    /// </summary>
    public bool specialSubmitAction = false;

    [SerializeField]
    public SlideButtonEvent OnValueChanged = new SlideButtonEvent();
    public SlideButtonEvent OnSubmitEvent = new SlideButtonEvent();
    public UnityEvent OnDeselectEvent = new UnityEvent();

    /// <summary>
    /// When false, submit leaves the value unchanged but still raises OnSubmitEvent.
    /// </summary>
    public bool allowOnSubmit = true;
    /// <summary>
    /// Skipped by arrow, move and submit stepping; SetValue itself can still land on them.
    /// </summary>
    public List<int> hiddenValues = new List<int>();
    public bool playSliderSFX = true;

	protected ScrollRect scrollRect;
    protected UIHelperText helperText;
    protected UIButtonStyle buttonStyle;

    protected override void Awake()
    {
        base.Awake();

        this.buttonStyle = GetComponent<UIButtonStyle>();
		this.scrollRect = GetComponentInParent<ScrollRect>();
    }

    protected override void Start()
    {
        base.Start();

        if (this.helperText == null)
        {
            this.helperText = GetComponent<UIHelperText>();
        }

        if (this.leftArrow == null)
        {
            // Without an assigned arrow, this expects children named LeftArrow and RightArrow that
            // carry UIArrow.
            this.leftArrow = this.transform.Find("LeftArrow").GetComponent<UIArrow>();
		}

        if (this.rightArrow == null)
        {
            this.rightArrow = this.transform.Find("RightArrow").GetComponent<UIArrow>();
		}

        this.UpdateVisuals();
    }

    /// <summary>
    /// Clamps the input first. An unchanged value only refreshes the visuals and sends no callback.
    /// Example: with min 0, max 3 and value 2, an input of 7 becomes 3 and OnValueChanged receives
    /// 3.
    /// </summary>
    public virtual void SetValue(int input, bool sendCallback = true)
    {
		int newValue = Mathf.Clamp(input, this.minValue, this.maxValue);

        if (this.value == newValue)
        {
            this.UpdateVisuals();
            return;
        }
        else
        {
			this.value = newValue;
            this.UpdateVisuals();                
		}

        // Invoke our OnValueChanged event passing this objects value
        if (sendCallback && OnValueChanged != null)
        {
            OnValueChanged.Invoke(newValue);

            if (buttonStyle != null) { buttonStyle.OnValueChanged(false); }
        }
    }

    /// <summary>
    /// Compares against the current value, so it must run before SetValue changes it. LightBoolean
    /// styles play off for 0 and on for anything else.
    /// </summary>
    protected void PlayValueChangedSound(int input)
    {
        if (!playSliderSFX) { return; }

        int newValue = Mathf.Clamp(input, this.minValue, this.maxValue);

        if (newValue != this.value)
        {
            if (this.buttonStyle != null && this.buttonStyle.style == UIButtonStyle.Style.LightBoolean)
            {
				if (newValue == 0)
				{
					Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/off");
				}
                else
                {
					Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/on");
				}
            }
            else
            {
				Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/slider");
            }
		}
    }

    /// <summary>
    /// Steps past hidden values but stops once it leaves the range, so a result outside
    /// minValue..maxValue means no visible value lies that way. Example: value 1, max 3, hidden
    /// {2}, step +1 gives 3; with hidden {2,3} it gives 4, which callers reject.
    /// </summary>
    protected int GetNextVisibleValue(int current, int step)
    {
        int newValue = current + step;

        while ((newValue >= minValue && newValue <= maxValue) && hiddenValues.Contains(newValue))
        {
            newValue += step;
        }

        return newValue;
    }

    /// <summary>
    /// Does not reclamp the value; only the visuals update.
    /// </summary>
    public void SetMaxValue(int max)
    {
        if (max == maxValue) { return; }

        maxValue = max;
        UpdateVisuals();
    }

    public void SetMinValue(int min)
    {
        if (min == minValue) { return; }

        minValue = min;
        UpdateVisuals();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Re-applies the stored value clamped to the current range, without firing OnValueChanged.
        SetValue(this.value, false);
        // The arrows start shown only if the control is already highlighted.
        ToggleArrowVisibility(currentSelectionState == SelectionState.Highlighted);
    }

	public override void OnSelect(BaseEventData eventData)
	{
		base.OnSelect(eventData);

        if (this.scrollRect != null)
        {
            this.scrollRect.transform.InverseTransformPoint(this.transform.position);
        }

        ToggleArrowVisibility(true);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        ToggleArrowVisibility(false);
    
        if (OnDeselectEvent != null)
        {
            OnDeselectEvent.Invoke();
        }
    }

    /// <summary>
    /// Advances to the next visible value and wraps from maxValue to minValue. The loop stops if it
    /// comes back to the current value. Example: min 0, max 2, value 2, hidden {0}: 3 wraps to 0,
    /// which is hidden, so the result is 1.
    /// </summary>
    public void OnSubmit(BaseEventData eventData)
    {
        if (allowOnSubmit)
        {
            int newValue = this.value + 1;
            if (newValue > this.maxValue) { newValue = minValue; }

            while (hiddenValues.Contains(newValue) && (newValue != value))
            {
                newValue++;
                if (newValue > maxValue) { newValue = minValue; }
            }

            PlayValueChangedSound(newValue);
            SetValue(newValue);
        }

        // Receives the value after any change above.
        if (OnSubmitEvent != null)
        {
            OnSubmitEvent.Invoke(value);

            if (specialSubmitAction && buttonStyle != null) 
            {
                buttonStyle.OnValueChanged(true);
                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/on");
            }
        }
    }

	protected virtual void UpdateVisuals()
    {
		if (this.text != null)
        {
			// An out-of-range value only logs and leaves the text as it is.
			if (this.value > (this.stringMap.Length - 1) || this.value < 0)
			{
				Debug.LogError("Slider toggle is missing string for value " + this.value.ToString());
			}

            else if (string.IsNullOrEmpty(I2.Loc.LocalizationManager.GetTranslation(this.stringMap[this.value].mTerm)))
            {
				this.text.text = this.stringMap[this.value].mTerm + " missing";
            }
            else
            {
				this.text.text = I2.Loc.LocalizationManager.GetTranslation(this.stringMap[this.value].mTerm);
			}
		}

		if (this.leftArrow != null)
        {
            this.leftArrow.SetEnabled(GetNextVisibleValue(this.value, -1) >= this.minValue);
		}

		if (this.rightArrow != null)
        {
            this.rightArrow.SetEnabled(GetNextVisibleValue(this.value, 1) <= this.maxValue);
		}

        if (this.helperText != null)
        {
            this.helperText.SetValue(this.value);
        }

        if (buttonStyle != null)
        {
            buttonStyle.UpdateButtonColors();
        }
	}

	void ToggleArrowVisibility(bool visible)
    {
        if (this.leftArrow != null)
        {
            this.leftArrow.SetVisible(visible);
        }
        
        if (this.rightArrow != null)
        {
            this.rightArrow.SetVisible(visible);
        }
    }

    /// <summary>
    /// Inactive or non-interactable controls hand every move to the base Selectable. Left/right
    /// change the value only if a visible value exists in range and never wrap, unlike submit.
    /// </summary>
    public override void OnMove(AxisEventData eventData)
	{
		if (!IsActive () || !IsInteractable ())
		{
			base.OnMove (eventData);
			return;
		}

		switch (eventData.moveDir)
        {
            case MoveDirection.Left:
            {
                int newValue = GetNextVisibleValue(this.value, -1);
    
                if (newValue >= this.minValue)
                {
					PlayValueChangedSound(newValue);
					SetValue(newValue);
				}

                break;
            }
            case MoveDirection.Right:
            {
                int newValue = GetNextVisibleValue(this.value, 1);

                if (newValue <= this.maxValue)
                {
					PlayValueChangedSound(newValue);
					SetValue(newValue);
				}

                break;
            }
			case MoveDirection.Up:
			case MoveDirection.Down:
				base.OnMove(eventData);
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// A release inside an arrow's rect steps one visible value that way; unlike OnMove, this plays
	/// no value sound.
	/// </summary>
	public override void OnPointerUp(PointerEventData eventData)
	{
        base.OnPointerUp(eventData);

        if (this.leftArrow != null && RectTransformUtility.RectangleContainsScreenPoint(this.leftArrow.GetRect(), eventData.position, eventData.enterEventCamera))
        {
            int newValue = GetNextVisibleValue(this.value, -1);

            if (newValue >= this.minValue)
            {
                SetValue(newValue);
            }
        }

        if (this.rightArrow != null && RectTransformUtility.RectangleContainsScreenPoint(this.rightArrow.GetRect(), eventData.position, eventData.enterEventCamera))
        {
            int newValue = GetNextVisibleValue(this.value, 1);

            if (newValue <= this.maxValue )
            {
                SetValue(newValue);
            }
        }
	}

	#region ICanvasElement
	/// <summary>
	/// These ICanvasElement members are empty, so nothing is rebuilt here.
	/// </summary>
	public virtual void Rebuild(CanvasUpdate executing){}
	public void LayoutComplete(){}
	public void GraphicUpdateComplete(){}
	Transform ICanvasElement.transform { get { return transform; } }
	#endregion

	#region Keyboard/Controller Navigation
	/// <summary>
	/// Explicit mode returns the assigned target, and any mode with the vertical flag searches with
	/// FindSelectable; otherwise the result is null.
	/// </summary>
	public override Selectable FindSelectableOnUp()
	{
		if(navigation.mode == Navigation.Mode.Explicit)
		{
			return navigation.selectOnUp;
		}
		else if((navigation.mode & Navigation.Mode.Vertical) != 0)
		{
			return FindSelectable(transform.rotation * Vector3.up);
		}
		return null;
	}

	public override Selectable FindSelectableOnDown()
	{
		if(navigation.mode == Navigation.Mode.Explicit)
		{
			return navigation.selectOnDown;
		}
		else if((navigation.mode & Navigation.Mode.Vertical) != 0)
		{
			return FindSelectable(transform.rotation * Vector3.down);
		}
		return null;
	}

	/// <summary>
	/// Measures from this rect's min corner to each candidate's min corner and scores the offset as
	/// dot(dir, offset)/|offset|², skipping candidates at or behind the direction. Example going
	/// up: (0,50) scores 0.02 and beats (0,100) at 0.01. Because only a strictly higher score
	/// replaces the pick, the first of two ties wins.
	/// </summary>
	private Selectable FindSelectable(Vector3 dir)
	{
		Vector3 from = transform.TransformPoint((transform as RectTransform).rect.min);
		float maxScore = float.NegativeInfinity;
		Selectable bestPick = null;
		for (int i = 0; i < allSelectablesArray.Length; ++i)
		{
			Selectable sel = allSelectablesArray[i];
			if(sel == this)
				continue;
			if(!sel.IsInteractable())
				continue;
			if(sel.navigation.mode == Navigation.Mode.None)
				continue;

			RectTransform selRect = sel.transform as RectTransform;
			// A selectable without a RectTransform is measured from its local origin.
			Vector3 selCorner = selRect != null ? (Vector3)selRect.rect.min : Vector3.zero;
			Vector3 myVector = sel.transform.TransformPoint(selCorner) - from;

			float dot = Vector3.Dot(dir, myVector);

			if(dot <= 0)
				continue;

			float score = dot / myVector.sqrMagnitude;

			if(score <= maxScore)
				continue;

			maxScore = score;
			bestPick = sel;
		}
		return bestPick;
	}
	#endregion

	/// <summary>
	/// A concrete UnityEvent&lt;int&gt; subclass so the events can be serialized and edited in the
	/// Inspector.
	/// </summary>
	[System.Serializable]
	public class SlideButtonEvent : UnityEvent<int> { }
}

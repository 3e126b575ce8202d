using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
	public float averageTimePeriod = 3f;
	public float updateInterval = 0.5f;
	
	readonly Queue<float> _deltaSamples = new();
	public TextMeshProUGUI text;

	private float _windowDeltaSum = 0;
	private float _updateTimer;

	private void Update()
	{
		var delta = Time.unscaledDeltaTime;

		_deltaSamples.Enqueue(delta);
		_windowDeltaSum += delta;

		// Trims the oldest samples until the window covers at most averageTimePeriod seconds, so
		// the average tracks only recent frames; the newest sample always stays.
		while (_windowDeltaSum > averageTimePeriod && _deltaSamples.Count > 1)
		{
			_windowDeltaSum -= _deltaSamples.Dequeue();
		}
		
		_updateTimer += delta;
		if (_updateTimer < updateInterval) return;
		_updateTimer = 0;
		
		// Frames over seconds in the window; e.g. 180 samples summing to 3.0 s gives 60 fps.
		var fps = Mathf.RoundToInt(_deltaSamples.Count / _windowDeltaSum);

		var worstDelta = 0f;
		foreach (var val in _deltaSamples)
		{
			if (val > worstDelta)
				worstDelta = val;
		}
		
		// Longest frame in the window, shown in milliseconds; 0.05 s becomes 50.0 ms.
		var worstMs = worstDelta * 1000f;

		// Invariant culture keeps the decimal point fixed whatever the system locale.
		text.text = $"{fps}fps | Worst: {worstMs.ToString("F1", CultureInfo.InvariantCulture)}ms";
	}
}
